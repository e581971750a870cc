/*
 * Builds and shows a movable context menu that configures a Levey-Jennings QC plot. Its extra
 * content area holds an input-gate combo box. For parameter-based index types, the menu also has
 * one parent item per valid measurement name, with Linear, Logarithmic and Logicle children. The
 * constructor builds the content and fills it from the first worklist entry's protocol, and
 * Display then opens the menu asynchronously on a target element. Picking a gate or a parameter
 * and scale executes ChangeLJPlotParameterAction on the active sheet; where QCUtilities reports a
 * locked data set, the user is asked to confirm first. Closing detaches the menu and raises
 * Closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.LeveyJennings.Actions;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common.Utilities;
using SELRODEX.Kaluza.UI.Common.Resources;
using Grid = System.Windows.Controls.Grid;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    class LeveyJenningsPlotConfigurationDisplay
    {
        TwoTemplateComboBox InputGateComboBox;
        /// <summary>
        /// The one scale item currently checked, tracked so a new check can clear the old one.
        /// </summary>
        MenuItem LastCheckedItem;
        EnhancedContextMenu Menu;
        IModel Model;
        /// <summary>
        /// True while Initialize sets the combo's value, so InputGateSelectionChanged does not
        /// execute an action for that programmatic change.
        /// </summary>
        bool Updating;
        private QCSheetItem _SheetItem;


        public event EventHandler Closed;

        public LeveyJenningsPlotConfigurationDisplay(IModel model, QCSheetItem sheetItem)
        {
            this.Model = model;
            _SheetItem = sheetItem;
            this.Menu = new EnhancedContextMenu();
            this.Menu.AdditionalContentTitle = Properties.Resources.Sheet_LJMenuConfiguration;
            // Must run before Initialize, which fills and selects InputGateComboBox created here.
            this.Menu.AdditionalContent = CreateAdditionalContent();
            this.Menu.IsMovable = true;
            // Registered on the menu itself so Click events bubbling from parent items and their
            // nested scale items all reach MenuItemClicked.
            this.Menu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(this.MenuItemClicked));
            Initialize(_SheetItem);

        }

        private FrameworkElement CreateAdditionalContent()
        {
            Grid grid = new Grid();
            Uri resourceUri = new Uri("pack://application:,,,/Kaluza.UI;component/Sheet/SheetItems/SheetItemTemplates.xaml");
            // Merging this dictionary lets the FindResource calls below resolve GateTemplate and
            // SelectedGateTemplate from the grid.
            grid.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = resourceUri });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = 150, MaxWidth = 250 });
            grid.RowDefinitions.Add(new RowDefinition());

            // Button clicks and selection changes inside the content are marked handled at the
            // grid, so they stop bubbling out of the content area; the combo's own
            // SelectionChanged handler still runs first because it is attached to the source.
            grid.AddHandler(Button.ClickEvent, new RoutedEventHandler(ClickHandler));
            grid.AddHandler(Selector.SelectionChangedEvent, new RoutedEventHandler(ClickHandler));
            
            TextBlock gateTextBlock = new TextBlock{ HorizontalAlignment = HorizontalAlignment.Left, Text = Properties.Resources.Sheet_InputGate };
            Grid.SetRow(gateTextBlock, 0);
            Grid.SetColumn(gateTextBlock, 0);
            grid.Children.Add(gateTextBlock);

            this.InputGateComboBox = new TwoTemplateComboBox()
            {
                ItemTemplate = AllStyles.FindResource<DataTemplate>(grid, "GateTemplate"),
                SelectedItemTemplate = AllStyles.FindResource<DataTemplate>(grid, "SelectedGateTemplate"),
                SelectedValuePath = "ActualName"
            };
            this.InputGateComboBox.SelectionChanged += InputGateSelectionChanged;
            // Closing the gate drop-down also closes the whole menu.
            this.InputGateComboBox.DropDownClosed += InputGateComboBox_DropDownClosed;
            
            Grid.SetRow(this.InputGateComboBox, 0);
            Grid.SetColumn(this.InputGateComboBox, 1);
            grid.Children.Add(this.InputGateComboBox);

            // Hardware index types hide the gate label and combo box.
            if (_SheetItem.EvaluatedIndex.IndexType != null && _SheetItem.EvaluatedIndex.IndexType.IsHardwareIndex)
            {
                gateTextBlock.Visibility = Visibility.Collapsed;
                InputGateComboBox.Visibility = Visibility.Collapsed;
            }
            return grid;
        }

        private void InputGateComboBox_DropDownClosed(object sender, EventArgs e)
        {
            this.Menu.IsOpen = false;
        }

        public void Display(FrameworkElement placementTarget, PlacementMode placement)
        {
            // Queued on the dispatcher at Input priority rather than opened immediately, so the
            // menu opens only after the current work on the dispatcher has run.
            this.Menu.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
            {
                placementTarget.ContextMenu = this.Menu;
                // The target is kept in Tag so MenuClosed can find it and remove the ContextMenu
                // assignment.
                this.Menu.Tag = placementTarget;
                this.Menu.Closed += this.MenuClosed;
                this.Menu.Placement = placement;
                this.Menu.PlacementTarget = placementTarget;
                this.Menu.IsOpen = true;
            }));
        }


        #region Menu Initialization Methods

        private IEnumerable<string> GetAllMeasurementNames(SELRODEX.Kaluza.Model.Protocol protocol)
        {
            // Names are deduplicated with Measurement.NameComparer, so a measurement present in
            // several data sets yields one entry; only valid measurements from each data set's own
            // protocol count.
            HashSet<string> names = new HashSet<string>(SELRODEX.Kaluza.Model.Measurement.NameComparer);
            foreach (SELRODEX.Kaluza.Model.DataSetRef dataSetRef in protocol.DataSetRefs)
            {
                foreach (SELRODEX.Kaluza.Model.Measurement measurement in dataSetRef.Protocol.Measurements.Where(M => M.IsValid))
                {
                    names.Add(measurement.Name);
                }
            }
            return names;
        }

        /// <summary>
        /// Returns an empty string for a null or empty name, otherwise the description of the first
        /// valid measurement whose name equals it exactly, searching data sets in order, or null if
        /// none matches.
        /// </summary>
        private string Description(string measurementName, SELRODEX.Kaluza.Model.Protocol protocol)
        {
            if (string.IsNullOrEmpty(measurementName)) return string.Empty;
            SELRODEX.Kaluza.Model.Measurement measurement = null;
            foreach (SELRODEX.Kaluza.Model.DataSetRef dataSetRef in protocol.DataSetRefs)
            {
                measurement = dataSetRef.Protocol.Measurements.FirstOrDefault(m => m.Name == measurementName && m.IsValid);
                if (measurement != null)
                {
                    break;
                }
            }
            return measurement != null ? measurement.Description : null;
        }


        private string Header(string measurement, SELRODEX.Kaluza.Model.Protocol protocol)
        {
            string description = this.Description(measurement, protocol);
            // A description that is empty or equal to the name adds nothing, so the bare name is
            // returned; for name "A" with description "B", the Common_HeaderAndValue resource
            // formats both.
            if (string.Compare(measurement, description, StringComparison.CurrentCulture) == 0 || string.IsNullOrEmpty(description))
                return measurement;
            else
                return string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Common_HeaderAndValue, measurement, description);
        }

        private void AddParameterItems(SELRODEX.Kaluza.Model.Protocol parent, string selectedMeasurement, Scale? selectedScale)
        {
            IEnumerable<string> measurements = GetAllMeasurementNames(parent);
            // Scale.Unknown here only carries the name; the parent item uses each axis's
            // DefaultScale instead.
            IEnumerable<CompositeAxisSettings> axes = measurements.Select(M => new CompositeAxisSettings(parent, M, Scale.Unknown));

            // measurements
            foreach (CompositeAxisSettings measurement in axes)
            {
                CompositeAxisSettings parentAxis = new CompositeAxisSettings(parent, measurement.Measurement, measurement.DefaultScale);

                // The parent's Tag holds the axis at its default scale, which MenuItemClicked uses
                // when the parent itself is clicked.
                ClickableParentMenuItem parentItem = new ClickableParentMenuItem { Header = Header(measurement.Measurement, parent), StaysOpenOnClick = true, Tag = parentAxis };
                this.Menu.Items.Add(parentItem);

                // Time and sort-index measurements, and sheets without an index type, get no scale
                // children; non-hardware types get them, and hardware types get none.
                if (!parentAxis.IsTimeMeasurementAnyDataSet && !parentAxis.IsSortIndexMeasurementAnyDataSet && _SheetItem.EvaluatedIndex.IndexType != null)
                {
                    // scale options
                    if (_SheetItem.EvaluatedIndex.IndexType != null && !_SheetItem.EvaluatedIndex.IndexType.IsHardwareIndex)
                    {
                        foreach (Scale scale in new System.Collections.Generic.List<Scale> { Scale.Linear, Scale.Logarithmic, Scale.Logicle })
                        {
                            CompositeAxisSettings compositeAxis = new CompositeAxisSettings(parent, measurement.Measurement, scale);
                            MenuItem item = new MenuItem
                            {
                                Header = LabelUtilities.GenerateLabel(compositeAxis, true, false, true),
                                IsChecked = (Measurement.NameComparer.Equals(compositeAxis.Measurement, selectedMeasurement) && compositeAxis.Scale == selectedScale.GetValueOrDefault() && selectedScale.HasValue),
                                StaysOpenOnClick = true,
                                Tag = compositeAxis
                            };
                            // Remembering the pre-checked item lets the first click elsewhere
                            // uncheck it.
                            if (item.IsChecked)
                                this.LastCheckedItem = item;
                            parentItem.Items.Add(item);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Moves the single check mark to item and returns true only when a different item was
        /// checked before; the first check, or re-clicking the checked item, returns false, and
        /// that result decides whether a locked data set needs a prompt.
        /// </summary>
        private bool CheckMenuItem(MenuItem item)
        {
            bool mustPromptIfLocked = false;
            if (this.LastCheckedItem != null && item != this.LastCheckedItem)
            {
                this.LastCheckedItem.IsChecked = false;
                mustPromptIfLocked = true;
            }
            item.IsChecked = true;
            this.LastCheckedItem = item;
            return mustPromptIfLocked;
        }


        private void ClickHandler(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// With an empty worklist it returns early, leaving the combo and item list empty; finally
        /// always resets Updating, including on that early return.
        /// </summary>
        private void Initialize(QCSheetItem SheetItem)
        {
            this.Updating = true;
            try
            {
                AnalysisModel am = Model as AnalysisModel;
                if (am.Worklist.Count < 1) return;
                SELRODEX.Kaluza.Model.Protocol defaultProtocol = null;
                defaultProtocol = am.Worklist[0].Protocol;

                // The combo is filled only while empty, so gate entries are not added twice.
                if (this.InputGateComboBox.Items.Count == 0)
                {
                    // The first entry is built from a null gate.
                    this.InputGateComboBox.Items.Add(new GateDisplayInformation(null));
                    // Gates are grouped by name and ordered by it, giving one entry per name built
                    // from the group's first gate with colour info merged from every gate in the
                    // group; with 3 data sets and a gate present in 2, Highlight is true.
                    foreach (var group in defaultProtocol.Gates.AllGates.GroupBy(g => g.Name).OrderBy(group => group.Key))
                    {
                        GateDisplayInformation itemToDisplay = new GateDisplayInformation(group.First());
                        itemToDisplay.Highlight = group.Count() != defaultProtocol.DataSetRefs.Count;
                        foreach (Gate gate in group)
                        {
                            itemToDisplay.MergeColorInfo(gate);
                        }
                        this.InputGateComboBox.Items.Add(itemToDisplay);
                    }
                }

                // A null and an empty gate name both select "".
                if (_SheetItem.EvaluatedIndex.InputGateName == null)
                {
                    this.InputGateComboBox.SelectedValue = "";
                }
                else
                {
                    this.InputGateComboBox.SelectedValue = (string.IsNullOrEmpty(_SheetItem.EvaluatedIndex.InputGateName) ? "" : _SheetItem.EvaluatedIndex.InputGateName);
                }

                // The parameter list is built for hardware index types and for non-hardware types
                // whose statistic is a parameter statistic; otherwise the title is removed and the
                // items are cleared.
                if (_SheetItem.EvaluatedIndex.IndexType != null && (_SheetItem.EvaluatedIndex.IndexType.IsHardwareIndex || (!_SheetItem.EvaluatedIndex.IndexType.IsHardwareIndex && QCIndexType.IsParameterStatistic(_SheetItem.EvaluatedIndex.IndexType.StatisticIndex))))
                {
                    this.Menu.MenuTitle = Properties.Resources.Sheet_Parameters;
                    AddParameterItems(defaultProtocol, _SheetItem.EvaluatedIndex.ParameterName, _SheetItem.EvaluatedIndex.ParameterScale);
                }
                else
                {
                    this.Menu.MenuTitle = null;
                    this.Menu.Items.Clear();
                }
            }
            finally
            {
                this.Updating = false;
            }
        }

        #region event handlers

        /// <summary>
        /// While Updating, nothing executes; in every path the menu closes, including when the user
        /// declines the prompt and the action is discarded.
        /// </summary>
        void InputGateSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.Updating)
            {
                SheetItemSelection selection = SheetItemSelection.FromActiveSheet(Model);

                // Only the gate changes; the current parameter name and scale are passed through
                // unchanged.
                ChangeLJPlotParameterAction action = new ChangeLJPlotParameterAction(selection, _SheetItem.EvaluatedIndex.ParameterName, _SheetItem.EvaluatedIndex.ParameterScale, (string)this.InputGateComboBox.SelectedValue);
                if (QCUtilities.ExistedLockedDataSet(Model))
                {
                    bool isUserOk = QCUtilities.ShowQCLJChangeHintMessageBox(Properties.Resources.QC_ParameterChanged_Hint);
                    if (!isUserOk)
                    {
                        this.Menu.IsOpen = false;
                        return;
                    }
                }
                this.Model.Execute(action);
            }
            this.Menu.IsOpen = false;
        }


        /// <summary>
        /// Resets check tracking, detaches the menu from its target and removes the combo and
        /// Closed subscriptions, so further combo changes on this instance execute nothing; Closed
        /// is raised last.
        /// </summary>
        void MenuClosed(object sender, RoutedEventArgs e)
        {
            this.LastCheckedItem = null;
            FrameworkElement placementTarget = this.Menu.Tag as FrameworkElement;
            placementTarget.ContextMenu = null;
            this.Menu.PlacementTarget = null;
            this.Menu.Tag = null;
            this.InputGateComboBox.SelectionChanged -= this.InputGateSelectionChanged;
            this.InputGateComboBox.DropDownClosed -= InputGateComboBox_DropDownClosed;
            this.Menu.Closed -= this.MenuClosed;
            if (this.Closed != null)
            {
                Closed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Source is either a parent measurement item or one of its scale children, and both carry
        /// a CompositeAxisSettings Tag.
        /// </summary>
        void MenuItemClicked(object sender, RoutedEventArgs e)
        {
            ClickableParentMenuItem parent = e.Source as ClickableParentMenuItem;
            MenuItem item = e.Source as MenuItem;
            CompositeAxisSettings axis = item.Tag as CompositeAxisSettings;
            bool doNotify = false;
            if (parent != null)
            {
                bool childFound = false;
                // A parent click looks for its own child with the same name and the parent's
                // default scale and checks that child.
                foreach (MenuItem childItem in parent.Items)
                {
                    CompositeAxisSettings cas = childItem.Tag as CompositeAxisSettings;
                    if (Measurement.NameComparer.Equals(cas.Measurement, axis.Measurement) && cas.Scale == axis.Scale)
                    {
                        doNotify = this.CheckMenuItem(childItem);
                        childFound = true;
                        break;
                    }
                }
                // Without a matching scale entry, a prompt is needed whenever the parameter changes.
                if (!childFound)
                    doNotify = !Measurement.NameComparer.Equals(axis.Measurement, _SheetItem.EvaluatedIndex.ParameterName);
            }
            else
            {
                // Clicking a scale child checks it directly; a prompt is considered only when the
                // check moved from another item.
                doNotify = this.CheckMenuItem(item);
            }

            if (doNotify && QCUtilities.ExistedLockedDataSet(Model))
            {
                bool isUserOk = QCUtilities.ShowQCLJChangeHintMessageBox(Properties.Resources.QC_ParameterChanged_Hint);
                if (!isUserOk)
                {
                    // Declining returns before executing, leaving the menu open and the event
                    // unhandled.
                    return;
                }
            }

            SheetItemSelection selection = SheetItemSelection.FromActiveSheet(Model);
            // The chosen measurement and scale are sent with the currently selected gate.
            ChangeLJPlotParameterAction action = new ChangeLJPlotParameterAction(selection, axis.Measurement, axis.Scale, (string)this.InputGateComboBox.SelectedValue);
            this.Model.Execute(action);

            this.Menu.IsOpen = false;
            e.Handled = true;
        }

        #endregion
    }
}
