/*
 * Radial menu page for a radar plot's display settings. Update pushes the selection to the child
 * blocks and sets the resolution slider from the merged image sizes. With exactly one item
 * selected and axes options on, it builds one label editor row per radar axis. Edits in the slider
 * or the label boxes go back to the model as actions. The _Updating flag suppresses those actions
 * while Update itself fills the controls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Entities;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for RadarPlotDisplayPage.xaml
    /// </summary>
    public partial class RadarPlotDisplayPage : BaseDisplayRadialPage
    {
        private SelectionState _CurrentState;
        private bool _Updating;

        /// <summary>
        /// Kept index-aligned with _CustomBlocks and with the rows of _AxesNameGrid; entry i
        /// belongs to the i-th axis.
        /// </summary>
        private List<TextBoxEx> _CustomBoxes = new List<TextBoxEx>(); 
        private List<TextBlock> _CustomBlocks = new List<TextBlock>();

        public RadarPlotDisplayPage()
        {
            InitializeComponent();
            // Marks every button click inside the page as handled, so it stops bubbling to
            // ancestor elements.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        public override void Update(SelectionState state)
        {
            _CurrentState = state;
            MaximizeBlock.Update(_CurrentState);
            _CustomTitleBlock.Update(_CurrentState);
            // Called before the null check so the child blocks are also updated with a null state;
            // the flag says whether exactly one sheet item is selected.
            var axesOptions = _AxesOptionsBlock.Update(_CurrentState, _CurrentState == null ? false : _CurrentState.SheetItems.Count == 1);
            if (_CurrentState == null)
                return;

            // Visits every selected item so the slider is set only when the visitor reports a
            // value.
            var mergeImageSizes = new MergeSelectedImageSizeVisitor();
            foreach (var node in _CurrentState.SheetItems)
                node.Item.Accept(mergeImageSizes);

            try
            {
                // The finally block clears the flag even if filling the controls throws, so later
                // user edits are not ignored for good.
                _Updating = true;
                if (mergeImageSizes.SelectedImageSize.HasValue)
                    ResolutionSlider.PlotResolution = mergeImageSizes.SelectedImageSize.Value;
                if (axesOptions == true && _CurrentState.SheetItems.Count == 1)
                {
                    DoCustomAxisBoxes();
                    _AxesNameGrid.Visibility = Visibility.Visible; 
                }
                else
                    _AxesNameGrid.Visibility = Visibility.Collapsed; 
            }
            finally
            {
              _Updating = false;  
            }
        }

        void DoCustomAxisBoxes()
        {
            // Assumes the single selected item is a radar plot; another item type would fail this
            // cast.
            var item = (RadarPlotSheetItem)_CurrentState.SheetItems[0].Item; 

            int i = 0;
            foreach (var axis in item.Axes)
            {
                // Controls are reused across updates and created only for axes beyond the existing
                // count; for example, 3 existing rows and 5 axes add rows 3 and 4.
                if (i >= _CustomBoxes.Count)
                {
                    _AxesNameGrid.RowDefinitions.Add(new RowDefinition());
                    _CustomBoxes.Add(new TextBoxEx());
                    _CustomBlocks.Add(new TextBlock());

                    _CustomBoxes[i].MaxLength = 128;
                    _CustomBoxes[i].ValueChanged += UpdateModelAxisInfo;
                    _CustomBoxes[i].SetValue(Grid.RowProperty, i);
                    _CustomBoxes[i].SetValue(Grid.ColumnProperty, 1);
                    _CustomBoxes[i].Margin = new Thickness(2.0);

                    _CustomBlocks[i].MaxWidth = 200;
                    _CustomBlocks[i].TextWrapping = TextWrapping.NoWrap;
                    _CustomBlocks[i].SetValue(Grid.RowProperty, i);
                    _CustomBlocks[i].SetValue(Grid.ColumnProperty, 0);
                    _AxesNameGrid.Children.Add(_CustomBlocks[i]);
                    _AxesNameGrid.Children.Add(_CustomBoxes[i]);
                }

                // Setting Value here can raise ValueChanged, which UpdateModelAxisInfo ignores
                // because _Updating is set.
                _CustomBoxes[i].Value = axis.Label;
                _CustomBlocks[i].Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Sheet_RadarAxisCustomTextLabel, LabelUtilities.GenerateLabel(new AxisSettings(axis), false, true, true));

                i++;
            }

            // Trims surplus rows, with i left unchanged because RemoveAt shifts the next entry
            // into index i; 5 rows and 3 axes remove index 3 twice.
            while (i < _CustomBlocks.Count)
            {
                _AxesNameGrid.Children.Remove(_CustomBlocks[i]);
                _AxesNameGrid.Children.Remove(_CustomBoxes[i]);
                // Unsubscribed so a discarded box can no longer send actions.
                _CustomBoxes[i].ValueChanged -= UpdateModelAxisInfo;  

                _CustomBlocks.RemoveAt(i);
                 _CustomBoxes.RemoveAt(i);
                 _AxesNameGrid.RowDefinitions.RemoveAt(i);

            }
        }

        void UpdateModelAxisInfo(object sender, EventArgs e)
        {
            if (_CurrentState == null || _Updating || _CurrentState.SheetItems.Count != 1 || _AxesNameGrid.Visibility != System.Windows.Visibility.Visible)
                return;

            // Sends the values of all boxes in axis order, so one action carries the full label
            // list rather than only the edited one.
            _CurrentState.Host.Model.Execute(new SetAxisDisplayPropertiesAction(_CurrentState.SheetItemSelection, _CustomBoxes.ConvertAll(a => a.Value)));
        }

        private void PlotResolutionChanged(object sender, PlotResolutionChangedEventArgs e)
        {
            if (_CurrentState == null)
                return;

            // Ignores the change Update makes when it sets the slider from the current selection.
            if (_Updating)
                return;

            _CurrentState.Host.Model.Execute(new SetPlotResolutionAction(_CurrentState.SheetItemSelection, e.NewResolution));
        }
    }
}
