using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Changes the datasets used to analyze a list of sheetitems.
    /// </summary>
    [Serializable]
    public class SelectDataSetAction : BaseAction
    {
        /// <summary>
        /// Index into the protocol's DataSetRefs, passed to DataSetRefs.Find; -1 is only the
        /// field's initial value and the constructor always overwrites it.
        /// </summary>
        private int _SelectedDataSetIndex = -1;

        /// <summary>
        /// Initializes a new instance of the SelectDataSetAction class, based on a selection.
        /// </summary>
        /// <param name="selection">The selection of sheetitems.</param>
        /// <param name="dataSetIndex">The DataSet index.</param>
        public SelectDataSetAction(IDisplaysEventsSelection selection, int dataSetIndex)
            : base(selection)
        {
            _SelectedDataSetIndex = dataSetIndex;
        }

        /// <summary>
        /// Gets a description of the effect of the action.
        /// </summary>
        /// <value>A string describing the action.</value>
        public override string Description
        {
            get { return Properties.Resources.Sheet_SelectDataSetActionDescription; }
        }

        /// <summary>
        /// Gets the selection associated with this action.
        /// </summary>
        /// <value>The stored selection.</value>
        public new IDisplaysEventsSelection Selection
        {
            get
            {
                return (IDisplaysEventsSelection)base.Selection;
            }
        }

        /// <summary>
        /// Actually executes the receiver.
        /// </summary>
        /// <param name="model">The model to execute the action with.</param>
        protected override void Execute(IModel model)
        {
            // All selected items are resolved against this one protocol, so the target dataset and
            // the gate lookups below come from the same gate list.
            Protocol protocol = Selection.GetProtocol(model);

            DataSetRef newDataSetRef = protocol.DataSetRefs.Find(_SelectedDataSetIndex);
            IEnumerable<Gate> chosenGates = protocol.Gates.GetGatesIn(newDataSetRef);

            // Gates already in the target dataset are flagged for automatic gate updating; gates
            // that move over are cleared again below, so only gates already in the target keep the
            // flag.
            foreach (Gate gate in chosenGates)
            {
                gate.IsAutoGateUpdated = true;
            }

            foreach (var sheetitem in Selection.GetIDisplaysEventsItems(model))
            {
                // Items already on the target dataset are skipped, so their gates are neither
                // renamed nor flagged.
                if (sheetitem.DataSetRef == newDataSetRef) continue;

                var plot = sheetitem as TransformationPlotSheetItem;
                if (plot != null)
                {
                    // The time-gate visitor runs before DataSetRef is reassigned, so it sees the
                    // plot's gates while they still belong to the old dataset.
                    var visitor = new SetTimeGateVisitor(plot);
                    plot.VisibleGates.VisitAll(visitor);
                }

                sheetitem.DataSetRef = newDataSetRef;

                // Update gates belonging to this item
                var definesGates = sheetitem as IDefinesGates;
                if (definesGates != null)
                {
                    var sheet = ((SheetItem)definesGates).Owner;

                    if (sheet != null)
                    {
                        // The list is created once and kept, so the owning sheet of every item
                        // that defines gates stays recorded.
                        if (protocol.DataChangedPlotIDList == null)
                        {
                            protocol.DataChangedPlotIDList = new List<int>();
                        }
                        protocol.DataChangedPlotIDList.Add(sheet.ID);
                    }

                    // Each gate that moves is renamed if its name clashes in the target dataset;
                    // IsAutoGateUpdated is cleared so it is not marked like the target's own
                    // gates.
                    foreach (Gate gate in definesGates.VisibleGates)
                    {
                        gate.IsAutoGateUpdated = false;
                        ChangeDataSet(newDataSetRef, gate);
                    }
                }

                var plotItem = sheetitem as TransformationPlotSheetItem;
                if (plotItem != null)
                {
                    // This runs after the gates have moved, so the gate ranges are computed
                    // against the new dataset.
                    var visitor = new SetGateRangeVisitor(plotItem);
                    visitor.IsTimeLoaded = true;
                    plotItem.VisibleGates.VisitAll(visitor);
                }
            }

            // Visit all gates, update their DataSetRefs
            GateList allGates = protocol.Gates;

            var refVisitor = new UpdateGateReferenceVisitor(newDataSetRef);
            var instVisitor = new InstantiateMissingMeasurementsVisitor();

            // This second pass needs every gate already moved, because input gates and gate lists
            // are looked up by name in the target dataset.
            foreach (var sheetItem in Selection.GetIDisplaysEventsItems(model))
            {
                var item = sheetItem as IDisplaysGatedEvents;
                if ((item != null) && (item.InputGate != null))
                {
                    // Update input gate
                    Gate newInputGate = allGates.Find(newDataSetRef, item.InputGate.Name);
                    ChangeInputGate(item, newInputGate);
                }

                OverlayLayer layer = sheetItem as OverlayLayer;
                if (layer != null)
                {
                    // For overlay layers, measurements are instantiated on the owner's owner,
                    // since the layer itself is not visited.
                    layer.Owner.Owner.Accept(instVisitor);
                }

                var sheet = sheetItem as SheetItem;
                if (sheet != null)
                {
                    sheet.Accept(refVisitor);
                    // The reference visitor must run first so that missing measurements are
                    // instantiated for the gates that have been swapped in.
                    sheet.Accept(instVisitor); // Must occur later to get doubles/floats right
                }
            }

            // Every dataset in the protocol is checked, not just the target, because renames and
            // moves can remove a bead gate from any of them.
            foreach (DataSetRef dataSet in protocol.DataSetRefs)
            {
                AbsoluteCountSetting acSetting = dataSet.DataSet.ACSetting;
                if (acSetting != null && !string.IsNullOrEmpty(acSetting.FactorSetting.BeadsGateName))
                {
                    List<Gate> activeGates = protocol.Gates.GetGatesIn(dataSet).ToList();
                    Gate beadGate = activeGates.Find(g => g.Name == acSetting.FactorSetting.BeadsGateName && g.DataSetRef == dataSet);

                    // If bead gate in protocol has been removed or filtered completely, reset bead gate ID
                    if (beadGate == null) dataSet.DataSet.ACSetting.FactorSetting.BeadsGateEngineId = -1;
                }
            }

            PlotSheet plotSheet = Selection.GetSheet(model) as PlotSheet;
            if (plotSheet != null)
            {
                if (plotSheet.GroupingMode == GroupingMode.Keywords)
                {
                    // Keyword grouping is re-sorted because the items now carry another dataset.
                    SetGroupingModeAction.RefreshGroupSort(plotSheet);
                }
            }

            newDataSetRef.Protocol.IsDatasetChanged = true;
        }

        /// <summary>
        /// Moves a gate into newDataSet. On a name clash, the gate left behind under the old
        /// dataset is renamed first and the moved gate takes a disambiguated name, so names stay
        /// unique within each dataset.
        /// </summary>
        private static void ChangeDataSet(DataSetRef newDataSet, Gate gate)
        {
            // Check if we already have this gate in the desired dataset
            Gate existingGate = gate.Owner.Find(newDataSet, gate.Name);

            string gateName = gate.Name;

            // We already have this gate in the desired dataset
            if (existingGate != null)
            {
                // Don't rename ourselves!
                gateName = GateNames.GenerateDisambiguatedGateName(newDataSet, gate);

                // Disambiguate the existing target first
                string newName = newDataSet.Owner.Owner.Gates.GenerateNextName().Base;

                gate.Owner.Rename(gate.DataSetRef, gate.Name, newName);
            }

            gate.DataSetRef = newDataSet;

            // The second rename happens only when a clash occurred; otherwise the gate keeps its
            // name.
            if (!Gate.NameComparer.Equals(gateName, gate.Name))
            {
                // This might trigger a rename, which will affect other items in the same dataset, but they shouldn't be
                // affected because they'll get updated at the end of SelectDataSetAction.Execute() anyway
                gate.Owner.Rename(gate.DataSetRef, gate.Name, gateName);
            }
        }

        /// <summary>
        /// The item and every gate it defines get the same input gate, so the plot and its gates
        /// filter the same events; null clears them all.
        /// </summary>
        private static void ChangeInputGate(IDisplaysGatedEvents gatedItem, Gate newInputGate)
        {
            gatedItem.InputGate = newInputGate;

            var definesGates = gatedItem as IDefinesGates;
            if (definesGates != null)
            {
                foreach (Gate gate in definesGates.VisibleGates)
                {
                    gate.InputGate = newInputGate;
                }
            }
        }

        /// <summary>
        /// Returns true if this action should cause the given action to be discarded from the same command.
        /// </summary>
        /// <param name="action">The action to compare with the receiver.</param>
        /// <returns>True if the given action should be discarded if this action is also applied to the model.</returns>
        public override bool Coalesce(IAction action)
        {
            // A pending auto-gate point update is dropped, since this action recomputes gate
            // ranges itself.
            var updateGatePointsAction = action as UpdateAutoGatePointsAction;
            if (updateGatePointsAction != null)
            {
                return true;
            }

            return base.Coalesce(action);
        }

        /// <summary>
        /// Changes any gate references to the given gate to refer to the same gate in to the new datasetref
        /// </summary>
        private class UpdateGateReferenceVisitor : ISheetItemVisitor
        {
            private DataSetRef TargetDataSet;

            public UpdateGateReferenceVisitor(DataSetRef target)
            {
                TargetDataSet = target;
            }

            /// <summary>
            /// Rebuilds the list: gates with no same-named match in the target dataset are dropped,
            /// the rest are mapped to the target's gate, and order is kept.
            /// </summary>
            private void UpdateGateList(IPlotGateList list)
            {
                var newGates = new List<Gate>(list.Count);

                foreach (Gate gate in list)
                {
                    if (gate.DataSetRef != TargetDataSet)
                    {
                        Gate newGate = gate.Owner.Find(TargetDataSet, gate.Name);

                        if (newGate != null)
                        {
                            // Only add some gates so that we can still shift dataset without losing all plots
                            newGates.Add(newGate);
                        }
                    }
                    else
                    {
                        newGates.Add(gate);
                    }
                }

                // The list is cleared and refilled rather than edited in place, so it is never
                // changed while being enumerated.
                list.Clear();

                foreach (Gate gate in newGates)
                {
                    list.Add(gate);
                }
            }

            public void Visit(StatisticsSheetItem item)
            {
                UpdateGateList(item.Gates);
            }

            public void Visit(TreePlotSheetItem item)
            {
                UpdateGateList(item.BranchGates);
                UpdateGateList(item.LeafGates);
            }

            public void Visit(CorrelationSheetItem item)
            {

            }

            public void Visit(QCSheetItem item)
            {

            }

            public void Visit(DateTimeSheetItem item)
            {

            }

            public void Visit(HistogramPlotSheetItem item)
            {

            }

            public void Visit(CellCyclePlotSheetItem item)
            {

            }

            public void Visit(ImageSheetItem item)
            {

            }

            public void Visit(CytoSettingsSheetItem item)
            {

            }

            public void Visit(InformationSheetItem item)
            {

            }

            public void Visit(InformationExSheetItem item)
            {

            }

            public void Visit(OverlaySheetItem item)
            {

            }

            public void Visit(PageNumberSheetItem item)
            {

            }

            public void Visit(RadarPlotSheetItem item)
            {

            }

            public void Visit(ScatterPlotSheetItem item)
            {

            }

            public void Visit(TextSheetItem item)
            {

            }
        }
    }
}
