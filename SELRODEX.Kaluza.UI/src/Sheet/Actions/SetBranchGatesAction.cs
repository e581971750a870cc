/*
 * Replaces the branch gates of every tree plot in a sheet item selection. Either constructor
 * captures the wanted gates as a gate selection, built from gate objects or from names within a
 * worklist entry and data set. Execute resolves that selection against the model at run time,
 * clears each tree plot's list and refills it in resolved order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetBranchGatesAction : BaseAction
    {
        private UI.Common.Actions.GateSelection TargetGates;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetBranchGatesAction"/> class.
        /// </summary>
        /// <param name="selection">The sheet item selection.</param>
        /// <param name="branchGates">The branch gates.</param>
        public SetBranchGatesAction(SheetItemSelection selection, IList<Gate> branchGates)
            : base(selection)
        {
            // A null or empty list leaves TargetGates null, which Execute treats as clearing the
            // branch gates.
            if (branchGates != null && branchGates.Count > 0)
            {
                TargetGates = new UI.Common.Actions.GateSelection(branchGates);
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="SetBranchGatesAction"/> class.
        /// </summary>
        /// <param name="selection">The sheet item selection.</param>
        /// <param name="dataSetIndex">Index of the data set.</param>
        /// <param name="branchGateNames">The branch gate names.</param>
        public SetBranchGatesAction(SheetItemSelection selection, Int32 dataSetIndex, IList<String> branchGateNames)
            : base(selection)
        {
            if (branchGateNames != null && branchGateNames.Count > 0)
            {
                // Gates are found by name under the selection's worklist entry index and the given
                // data set index.
                TargetGates = new UI.Common.Actions.GateSelection(null, selection.WorklistEntryIndex, dataSetIndex, branchGateNames);
            }
        }
        public override string Description
        {
            get
            {
                return Properties.Resources.Sheet_Action_SetBranchGates;
            }
        }
        public new SheetItemSelection Selection
        {
            get { return (SheetItemSelection)base.Selection; }
        }
        protected override void Execute(IModel model)
        {
            AnalysisModel analysisModel = model as AnalysisModel;

            IList<Gate> gates = null;
            if (this.TargetGates != null)
            {
                gates = this.TargetGates.GetGates(model);
            }

            // Items of other types in the selection are skipped by the type filter.
            foreach (TreePlotSheetItem item in this.Selection.GetSheetItems(analysisModel).OfType<TreePlotSheetItem>())
            {
                // Clearing first makes this a replacement rather than an append, so executing
                // again does not duplicate gates.
                item.BranchGates.Clear();
                if (gates != null)
                {
                    foreach (Gate gate in gates)
                    {
                        item.BranchGates.Add(gate);
                    }
                }
            }
        }
    }
}
