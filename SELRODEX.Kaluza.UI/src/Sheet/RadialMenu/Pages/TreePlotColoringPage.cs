/*
 * Builds a radial-menu page for picking one color per branch of a single selected tree plot.
 * Update rebuilds the page content: with exactly one selected item it shows a background-color
 * component, a divider and a scrollable list of TreeColorRow controls, and otherwise an error
 * message. The row list is resized to 2 to the power of the leaf gate count, and rows are reused
 * by position, each keeping the index it was created with. When the user picks a color, a row
 * calls back into UpdateColor with its index, and the page turns that into a model action on the
 * current selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Common.Resources;
using Grid = System.Windows.Controls.Grid;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    public class TreePlotColoringPage : BaseColorRadialPage
    {
        private StackPanel _StackPanel;
        /// <summary>
        /// Selection given to the last Update; UpdateColor reads it, so a picked color goes to
        /// whatever was selected at the last refresh.
        /// </summary>
        private SelectionState _CurrentState;
        private StackPanel _PickerPanel;
        private ScrollViewer _ScrollViewer;
        private TextBlock _ErrorText;
        private Rectangle _Rectangle;
        private BackgroundColorComponent _BackgroundComponent;
        
        public TreePlotColoringPage()
        {
            MinWidth = 125;
            _StackPanel = new StackPanel();

            _ScrollViewer = new ScrollViewer();
            _ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            _ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            _PickerPanel = new StackPanel();
            // The rows live in their own panel inside the scroll viewer, so they survive the outer
            // panel being cleared and can be kept across updates; MaxHeight 400 makes long branch
            // lists scroll.
            _ScrollViewer.Content = _PickerPanel;
            _ScrollViewer.MaxHeight = 400;

            _ErrorText = new TextBlock();
            _ErrorText.MaxWidth = 175;
            _ErrorText.HorizontalAlignment = HorizontalAlignment.Center;
            _ErrorText.Text = Properties.Resources.Sheet_TreePlotColorPageError;

            _Rectangle = new Rectangle { Margin = new Thickness(5, 4, 5, 4), Style = AllStyles.FindGlobalResource<Style>("rectHorizontalLineStyle") };

            _BackgroundComponent = new BackgroundColorComponent();
            // Every Click routed from a button inside the page is marked handled here, so it does
            // not bubble on to enclosing elements' ordinary Click handlers.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        public override void Update(SelectionState state)
        {
            _CurrentState = state;
            // The background component is updated before the null check, so it also receives a
            // null state.
            _BackgroundComponent.Update(state);

            if (_CurrentState == null)
                return;

            // Only the outer panel is cleared; _PickerPanel keeps its rows and is trimmed or grown
            // below.
            _StackPanel.Children.Clear();
            if (_CurrentState.SheetItems.Count != 1)
            {
                _StackPanel.Children.Add(_ErrorText);
            }
            else
            {
                _StackPanel.Children.Add(_BackgroundComponent);
                _StackPanel.Children.Add(_Rectangle);
                var item = (TreePlotSheetItem)_CurrentState.SheetItems[0].Item;
                var used = item.ClassifierColors.ToList();
                // For example, 3 leaf gates give 1 << 3 = 8 rows, and no leaf gates give 1 << 0 =
                // 1 row.
                var total = 1 << item.LeafGates.Count;

                // The Panel has too many Children (# Branches = 2 ^ (# Leaves))
                while (_PickerPanel.Children.Count > total)
                {
                    // Rows are removed from the end, so the row left at position i is still the
                    // one created with index i.
                    _PickerPanel.Children.RemoveAt(_PickerPanel.Children.Count - 1);
                }

                // The Panel does not have enough Children (# Branches = 2 ^ (# Leaves))
                while (_PickerPanel.Children.Count < total)
                {
                    // A new row takes its position as its index, keeping Index equal to its place
                    // in the panel and to the ClassifierColors slot it edits.
                    _PickerPanel.Children.Add(new TreeColorRow(_PickerPanel.Children.Count, UpdateColor));
                }

                IReadOnlyCollectionSource<Model.Gate> gCollection = item.LeafGates;
                List<string> gateNames = gCollection.ConvertAll(g => g.Name);

                // No Leaves
                if (item.LeafGates.Count == 0)
                {
                    // With no leaves the panel holds exactly one row, which is labeled and colored
                    // from slot 0.
                    var row = (TreeColorRow)_PickerPanel.Children[0];
                    row.SetLabel(TreePlot.FormClassifierLabel(gateNames, 0));
                    row.Color = item.ClassifierColors[0];
                    row.SetUsedColors(used);
                }
                // Standard Tree
                else
                {
                    foreach (var row in _PickerPanel.Children.Cast<TreeColorRow>())
                    {
                        row.SetLabel(TreePlot.FormClassifierLabel(gateNames, row.Index));
                        // Setting Color goes through the row's _Updating guard, so refreshing
                        // colors here does not fire UpdateColor and execute an action.
                        row.Color = item.ClassifierColors[row.Index];
                        // Each picker receives the full list of colors in use across all branches,
                        // not just the other rows' colors.
                        row.SetUsedColors(used);
                    }
                }
                _StackPanel.Children.Add(_ScrollViewer);
            }
            Content = _StackPanel;
        }

        private void UpdateColor(ColorPattern color, int index)
        {
            if (_CurrentState == null)
                return;

            // The index is the row's branch index; the change is run through the model against the
            // current selection rather than written to the item directly.
            _CurrentState.Host.Model.Execute(new SetTreePlotBarColorAction(_CurrentState.SheetItemSelection, index, color));
        }
    }

    internal class TreeColorRow : UserControl
    {
        private TextBlock _TextBlock;
        private ColorPicker _Picker;
        /// <summary>
        /// True while Color is set from code; PickerSelectionChanged returns early then, so only
        /// the user's choices reach _Action.
        /// </summary>
        private bool _Updating;
        private int _Index;
        private System.Action<ColorPattern, int> _Action;

        public TreeColorRow(int index, System.Action<ColorPattern, int> callback)
        {
            _Index = index;
            _Action = callback;

            // A one-row grid: the picker in column 0 at a fixed 45 by 20, and the label to its
            // right in column 1.
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            _TextBlock = new TextBlock();
            _TextBlock.SetValue(Grid.RowProperty, 0);
            _TextBlock.SetValue(Grid.ColumnProperty, 1);
            grid.Children.Add(_TextBlock);

            _Picker = new ColorPicker();
            _Picker.Mode = SELRODEX.Kaluza.UI.Common.ColorMode.ColorPatterns;
            _Picker.SelectionChanged += PickerSelectionChanged;
            
            _Picker.SetValue(Grid.RowProperty, 0);
            _Picker.SetValue(Grid.ColumnProperty, 0);
            _Picker.Width = 45;
            _Picker.Height = 20;
            _Picker.Margin = new Thickness(3.0);
            grid.Children.Add(_Picker);

            Content = grid;
        }

        public void SetLabel(string value)
        {
            _TextBlock.Text = value;
        }

        public ColorPattern Color
        {
            get { return (ColorPattern)_Picker.SelectedItem; }
            set 
            { 
                _Updating = true;
                _Picker.SelectedItem = value;
                _Updating = false;
            }
        }

        public void SetUsedColors(IEnumerable<ColorPattern> used)
        {
            _Picker.UsedColors = used;
        }

        public int Index
        {
            get { return _Index; }
        }

        private void PickerSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_Updating)
                return;
            // Reports the newly selected pattern together with this row's fixed index.
            _Action(Color, Index);
        }
    }
}
