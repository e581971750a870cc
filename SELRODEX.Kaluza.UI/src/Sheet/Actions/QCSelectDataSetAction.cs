using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Pane;
using System;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Changes the datasets used to analyze a list of sheetitems.
    /// </summary>
    [Serializable]
    public class QCSelectDataSetAction : BaseAction
    {
        /// <summary>
        /// Both fields are NonSerialized, so after deserialization the index falls back to -1 and
        /// the entry to null.
        /// </summary>
        [NonSerialized]
        private int _SelectedDataSetIndex = -1;

        [NonSerialized]
        private WorklistEntry _PreEntry;

        /// <summary>
        /// Initializes a new instance of the QCSelectDataSetAction class.
        /// </summary>
        /// <param name="dataSetIndex">The DataSet index.</param>
        /// <param name="preEntry">The previously selected worklist entry.</param>
        public QCSelectDataSetAction(int dataSetIndex, WorklistEntry preEntry)
        {
            _SelectedDataSetIndex = dataSetIndex;
            _PreEntry = preEntry;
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
        /// Actually executes the receiver.
        /// </summary>
        /// <param name="model">The model to execute the action with.</param>
        protected override void Execute(IModel model)
        {
            AnalysisModel Model = model as AnalysisModel;
            // Everything below works only on Worklist[0], so an empty worklist makes this a no-op.
            // The cast result is not checked for null.
            if (Model.Worklist.Count < 1)
                return;

            //Change template protocol.
            if (_PreEntry != null && !_PreEntry.DataSet.IsQCLocked)
            {
                // Before switching, the outgoing entry's protocol is re-captured without the QC
                // sheet, and it is saved only if it differs from the stored unlocked copy. Locked
                // entries are left alone.
                Protocol unlockedProtocol = Model.Worklist[0].CreateProtocolWithoutQCSheet(Model.Worklist[0].Protocol, _PreEntry);
                if (_PreEntry.UnLockedProtocol != null && WorklistEntry.ProtocolIsChanged(unlockedProtocol, _PreEntry.UnLockedProtocol))
                {
                    _PreEntry.UpdateUnLockedProtocol(unlockedProtocol);
                }
            }

            // The QC plot sheets and the index of the selected sheet are taken from the current
            // protocol before it is replaced, so SetCurrentProtocol can carry them over.
            var plotSheets = Model.Worklist[0].Protocol.Sheets.Where(s => s.IsQCPlotSheet);
            int index = Model.Worklist[0].Protocol.Sheets.ToList().FindIndex(s => s.Equals(Model.Worklist[0].Protocol.Sheets.SelectedSheet));

            //restore the protocol from worklistentry to the one selected
            if (Model.Worklist[0].Children[_SelectedDataSetIndex].UnLockedProtocol != null)
            {
                Model.Worklist[0].SetCurrentProtocol(Model.Worklist[0].Children[_SelectedDataSetIndex].UnLockedProtocol, Model.Worklist[0].Protocol, plotSheets, index);
            }
            else
            {
                Protocol newProtocol = Model.Worklist[0].GetTemplateProtocol(Model.Worklist[0].Children[_SelectedDataSetIndex]);
                Model.Worklist[0].SetCurrentProtocol(newProtocol, Model.Worklist[0].Protocol, plotSheets, index);
            }

            // This is looked up after the switch, so it refers to the newly set protocol.
            DataSetRef newDataSetRef = Model.Worklist[0].Protocol.DataSetRefs.Find(_SelectedDataSetIndex);

            if (CommonUtilities.IsSelectedChildIndexValid(Model, _SelectedDataSetIndex))
            {
                // Exactly one child ends up selected, and only when the index is valid.
                for (int i = 0; i < Model.Worklist[0].Children.Count; i++)
                {
                    if (i == _SelectedDataSetIndex)
                        Model.Worklist[0].Children[i].IsSelected = true;
                    else
                        Model.Worklist[0].Children[i].IsSelected = false;
                }
            }

            Model.Worklist[0].IsModified = true;
            newDataSetRef.Protocol.IsDatasetChanged = true;
        }

        /// <summary>
        /// Same rename-on-clash logic as SelectDataSetAction.ChangeDataSet: the gate left behind is
        /// renamed first and the moved gate gets a disambiguated name.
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

            if (!Gate.NameComparer.Equals(gateName, gate.Name))
            {
                // This might trigger a rename, which will affect other items in the same dataset, but they shouldn't be
                // affected because they'll get updated at the end of SelectDataSetAction.Execute() anyway
                gate.Owner.Rename(gate.DataSetRef, gate.Name, gateName);
            }
        }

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
            /// Gates not found by name in the target dataset are dropped; the rest are replaced by
            /// the target's gate, keeping order.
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

            public void Visit(InformationExSheetItem item)
            {
            }
        }
    }
}
