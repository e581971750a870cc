/*
 * Shows and edits the data set and input gate of the sheet items picked in a radial menu, through
 * two combo boxes. Update stores the host's model, worklist entry and selection, and re-runs the
 * coercion of ShowDataSet and ShowInputGate against them. It then rebuilds both combo boxes from
 * the entry's protocol while the Updating flag is set. A user change in either combo box executes
 * a select action on the model, and the flag stops the changes made during rebuilding from issuing
 * those actions. A null host clears all state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for EventSourceConfigurationComponent.xaml
    /// </summary>
    public partial class EventSourceConfigurationComponent
    {
        /// <summary>
        /// The sheet items whose data source the component shows, as the radial menu selected them.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(IList<SheetItemNode>), typeof(EventSourceConfigurationComponent));

        public IList<SheetItemNode> Source
        {
            get { return (IList<SheetItemNode>)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Defaults to true. The coercion callback lowers the effective value to false unless the
        /// current worklist entry is a compensation or composite entry.
        /// </summary>
        public static readonly DependencyProperty ShowDataSetProperty = DependencyProperty.Register("ShowDataSet", typeof(Boolean), typeof(EventSourceConfigurationComponent), new UIPropertyMetadata(true, null, CoerceShowDataSet));

        public bool ShowDataSet
        {
            get
            {
                return (bool) GetValue(ShowDataSetProperty);
            }
            set
            {
                SetValue(ShowDataSetProperty, value);
            }
        }

        /// <summary>
        /// WPF keeps the value that was set as the base value. A true request coerced to false
        /// therefore becomes true again when CoerceValue runs later with a suitable entry.
        /// </summary>
        private static object CoerceShowDataSet(DependencyObject element, object value)
        {
            var thisSelf = element as EventSourceConfigurationComponent;
            var logicalValue = (bool)value;
            return logicalValue && thisSelf.CurrentEntryAllowsMultipleDataSets();
        }


        public static readonly DependencyProperty ShowInputGateProperty = DependencyProperty.Register("ShowInputGate", typeof(Boolean), typeof(EventSourceConfigurationComponent), new UIPropertyMetadata(true, null, CoerceShowInputGate));

        public bool ShowInputGate
        {
            get
            {
                return (bool)GetValue(ShowInputGateProperty);
            }
            set
            {
                SetValue(ShowInputGateProperty, value);
            }
        }

        private static object CoerceShowInputGate(DependencyObject element, object value)
        {
            var thisSelf = element as EventSourceConfigurationComponent;
            var logicalValue = (bool)value;
            // The input gate box applies only when the selection is a gated-events selection.
            return logicalValue && thisSelf.SelectedGatedItems != null;
        }

        public EventSourceConfigurationComponent()
        {
            InitializeComponent();
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));
        }

        private void ButtonClicked(Object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private IModel Model;
        private WorklistEntry CurrentWorklistEntry;
        private IDisplaysEventsSelection SelectedItems;
        private IDisplaysGatedEventsSelection SelectedGatedItems;
        /// <summary>
        /// True while the component itself changes the combo boxes, so the selection-changed
        /// handlers do not execute actions.
        /// </summary>
        private Boolean Updating;

        private void Clear()
        {
            // Clearing Items can raise selection changes after Model is set to null. The flag
            // stops the handlers from using the null Model.
            Updating = true;
            try
            {
                Model = null;
                CurrentWorklistEntry = null;
                SelectedItems = null;
                SelectedGatedItems = null;
                InputGateComboBox.Items.Clear();
                DataSetComboBox.Items.Clear();
            }
            finally
            {
                Updating = false;
            }
        }

        private Boolean CurrentEntryAllowsMultipleDataSets()
        {
            return CurrentWorklistEntry != null &&
                (CurrentWorklistEntry.IsCompensation() || CurrentWorklistEntry.IsComposite());
        }

        public void Update(SelectionState radialMenuSelectionState)
        {
            // This overload takes the selection from the state. A null state clears the component
            // through the host overload.
            if (radialMenuSelectionState != null)
            {
                Update(radialMenuSelectionState.Host, radialMenuSelectionState.SheetItemSelection);
                return;
            }

            Update((ISheetItemHost)null, null);
        }

        public void Update(SelectionState radialMenuSelectionState, IDisplaysEventsSelection selectedItems)
        {
            Update(radialMenuSelectionState != null ? radialMenuSelectionState.Host : null, selectedItems);
        }

        public void Update(ISheetItemHost host, IDisplaysEventsSelection selectedItems)
        {
            if (host == null)
            {
                Clear();
                return;
            }

            // Once a host is given, a selection is required.
            if (selectedItems == null)
                throw new ArgumentNullException("selectedItems");
            Model = host.Model;
            CurrentWorklistEntry = host.WorklistEntry;
            SelectedItems = selectedItems;
            SelectedGatedItems = selectedItems as IDisplaysGatedEventsSelection;

            // Coercion is re-run here because its result depends on the fields just assigned, not
            // on the properties' own values.
            this.CoerceValue(ShowDataSetProperty);
            this.CoerceValue(ShowInputGateProperty);

            Protocol sourceProtocol = CurrentWorklistEntry.Protocol;

            Updating = true;
            try
            {
                // Gives the distinct data sets of the selected items, ordered by Index. For
                // example, items on data sets 2, 0 and 2 give [0, 2].
                IList<DataSetRef> selectedDataSets =
                    SelectedItems.GetIDisplaysEventsItems(Model).Select(item => item.DataSetRef).Distinct().OrderBy(
                        item => item.Index).ToList();

                InitializeDataSetItems(sourceProtocol, selectedDataSets);
                InitializeInputGateItems(sourceProtocol, selectedDataSets);

                if (Model is AnalysisModel && ((AnalysisModel)Model).IsQCMode)
                {
                    // We want this column of the multi-column selection listview to remain synchronised with
                    // with the main listview group column quadrant selector.
                    AnalysisModel analysisModel = (AnalysisModel) Model;

                    // The guard avoids indexing an empty worklist. The box is disabled in QC mode
                    // either way, so the user cannot change it.
                    if (analysisModel.Worklist.Count > 0)
                    {
                        DataSetComboBox.SelectedIndex = analysisModel.Worklist[0].Children.SelectedEntryIndex;
                    }

                    DataSetComboBox.IsEnabled = false;
                }
            }
            finally
            {
                Updating = false;
            }
        }

        private void InitializeInputGateItems(Protocol sourceProtocol, IList<DataSetRef> selectedDataSets)
        {
            InputGateComboBox.Items.Clear();
            if (SelectedGatedItems != null)
            {
                // DefaultIfEmpty yields a single null when there is no gated item. First below
                // then does not throw, and the initial name becomes an empty string.
                var gates = SelectedGatedItems.GetIDisplaysGatedEventsItems(Model).Select(item => item.InputGate).DefaultIfEmpty();
                bool allGatesIdentical = false;

                // If the selection includes multiple gates, they might not all be the same.  
                Gate test = gates.First();
                string initialName = test != null ? test.Name : "";
                foreach (Gate gate in gates)
                {
                    var gateName = gate != null ? gate.Name : "";
                    // The flag becomes true as soon as any gate name differs from the first one,
                    // ignoring case, with a null gate counting as the empty name. For "Live" and
                    // "live" it stays false; for "Live" and "Dead" it becomes true.
                    allGatesIdentical |= !String.Equals(initialName, gateName, StringComparison.OrdinalIgnoreCase);
                }

                Dictionary<string, GateDisplayInformation> results = new Dictionary<string, GateDisplayInformation>();
                // Add "first set" of gate items
                if (selectedDataSets.Count > 0)
                {
                    // Gate names must be unique within the first data set, because Dictionary.Add
                    // throws on a repeated key.
                    foreach (var result in sourceProtocol.Gates.GetGatesIn(selectedDataSets[0]).Select(g => new GateDisplayInformation(g)))
                        results.Add(result.ActualName, result);
                    // Add all the following sets, removing gates that don't exist in the following samples
                    for (int i = 1; i < selectedDataSets.Count; i++)
                    {
                        // Each pass keeps only the gates whose names were also in the previous
                        // result, leaving the gates common to all selected data sets. For example,
                        // {A, B, C} then {B, C, D} leaves {B, C}, and a third set {C} leaves {C}.
                        // The entry kept is the one built from the first data set, with colour
                        // information merged in from each later gate.
                        Dictionary<string, GateDisplayInformation> last = results;
                        results = new Dictionary<string, GateDisplayInformation>(last.Count);
                        foreach (Gate gate in sourceProtocol.Gates.GetGatesIn(selectedDataSets[i]))
                        {
                            if (last.ContainsKey(gate.Name))
                            {
                                GateDisplayInformation info = last[gate.Name];
                                info.MergeColorInfo(gate);
                                results.Add(gate.Name, info);
                            }
                        }
                    }
                }

                // The entry for a null gate always comes first, ahead of the others, which are
                // sorted by display name. With no selected data set it is the only entry.
                InputGateComboBox.Items.Add(new GateDisplayInformation(null));
                foreach (var result in results.Values.OrderBy(info => info.DisplayName))
                {
                    InputGateComboBox.Items.Add(result);
                }

                // If any name differs, no entry is shown as selected. Otherwise the shared name is
                // selected by value.
                if (allGatesIdentical)
                {
                    InputGateComboBox.SelectedIndex = -1;
                }
                else
                {
                    InputGateComboBox.SelectedValue = initialName;
                }
            }
        }

        private void InitializeDataSetItems(Protocol sourceProtocol, IList<DataSetRef> selectedDataSets)
        {
            DataSetComboBox.Items.Clear();
            // Adds one title per data set of the protocol, in DataSetRefs order.
            foreach (var dataSet in sourceProtocol.DataSetRefs)
            {
                DataSetComboBox.Items.Add(PlotTitleSettings.GenerateDataSetTitleText(dataSet));
            }

            // A single selected data set is selected by its Index, so Index must match that data
            // set's position in DataSetRefs. Zero or several selected data sets leave the box
            // without a selection.
            if (selectedDataSets.Count == 1)
            {
                DataSetComboBox.SelectedIndex = selectedDataSets[0].Index;
            }
            else
            {
                DataSetComboBox.SelectedIndex = -1;
            }
        }

        private void DataSetSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (!Updating)
            {
                // When the box shows no selection, an index of -1 is passed on as it is.
                Model.Execute(new SelectDataSetAction(SelectedItems, DataSetComboBox.SelectedIndex));
            }
        }

        private void InputGateSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (!Updating)
            {
                // SelectedValue is cast to String, so the combo box's value must be a gate name or
                // null.
                Model.Execute(new SelectInputGateAction(SelectedGatedItems, (String) InputGateComboBox.SelectedValue));
            }
        }
    }
}
