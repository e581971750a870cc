/*
 * Undoable action that adds one gate to the gate list of each statistics item in the selection.
 * The gate is held as a GateSelection, built either from the worklist entry, data set index and
 * gate name or from a gate instance, and it is resolved against the model only when the action
 * runs. The description shows the gate's name.
 */
using System;
using System.Globalization;
using System.Linq;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class AddLegendPlotGateAction : BaseAction
    {
        #region Data Members

        private GateSelection TargetGate;
        private string _Description;

        #endregion Data Members


        #region Constructors

        public AddLegendPlotGateAction(SheetItemSelection selection, int dataSetIndex, string gateName)
            : base(selection)
        {
            // There is no gate instance on this path, so null is passed; the worklist entry index
            // comes from the sheet selection.
            TargetGate = new GateSelection(null, selection.WorklistEntryIndex, dataSetIndex, gateName);
            _Description = string.Format(CultureInfo.CurrentCulture, Resources.Sheet_AddLegendPlotGateActionDescription, gateName);
        }


        public AddLegendPlotGateAction(SheetItemSelection selection, Gate gateToAdd)
            : base(selection)
        {
            TargetGate = new GateSelection(gateToAdd);
            _Description = string.Format(CultureInfo.CurrentCulture, Resources.Sheet_AddLegendPlotGateActionDescription, gateToAdd.Name);
        }

        #endregion Constructors


        #region Properties

        /// <summary><see cref="BaseAction"/></summary>
        public override String Description
        {
            get { return _Description; }
        }


        /// <summary>Gets the selection</summary>
        public SheetItemSelection Selection
        {
            get { return (SheetItemSelection)base.Selection; }
        }

        #endregion Properties


        protected override void Execute(IModel model)
        {
            // The gate is resolved against the model at execute time, so it is the gate present in
            // the model at that moment.
            Gate gate = TargetGate.GetSingleGate(model);

            var StatisticsSheetItems = Selection.GetSheetItems((AnalysisModel)model).OfType<StatisticsSheetItem>();
            foreach (var statItem in StatisticsSheetItems)
            {
                // Gates already in the list are skipped, so running the action again leaves each
                // list unchanged.
                if (!statItem.Gates.Contains(gate))
                    statItem.Gates.Add(gate);
            }
        }
    }
}
