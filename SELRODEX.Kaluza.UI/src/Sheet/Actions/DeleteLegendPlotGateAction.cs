using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Deletes a legend plot gate from a sheet item
    /// </summary>
    [Serializable]
    public class DeleteLegendPlotGateAction : BaseAction
    {
        /// <summary>
        /// Localized description of this action, some string resource manipulation
        /// </summary>
        private string _Description;

        /// <summary>
        /// Selection of a gate
        /// </summary>
        private GateSelection TargetGate;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteLegendPlotGateAction"/> class
        /// </summary>
        /// <param name="selection">Sheet items to which the action should be applied</param>
        /// <param name="gate">Gate to be removed</param>
        public DeleteLegendPlotGateAction(SheetItemSelection selection, Gate gate)
            : base(selection)
        {
            // The name is captured at construction, so the description keeps the old name if the
            // gate is renamed later.
            _Description = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_DeleteLegendPlotGateActionDescription, gate.Name);
            // The gate is stored as a selection and resolved again against the model in Execute,
            // instead of keeping the Gate object.
            TargetGate = new GateSelection(gate);
        }

        /// <inheritdoc />
        public override string Description
        {
            get { return _Description; }
        }

        /// <summary>
        /// Gets the sheet item to which this action should be applied
        /// </summary>
        public SheetItemSelection Selection
        {
            get { return (SheetItemSelection)base.Selection; }
        }

        /// <inheritdoc />
        protected override void Execute(IModel model)
        {
            Gate target = TargetGate.GetSingleGate(model);
            // Only statistics sheet items are affected; other selected items are ignored.
            foreach (StatisticsSheetItem item in Selection.GetSheetItems((AnalysisModel)model).OfType<StatisticsSheetItem>())
            {
                item.Gates.Remove(target);
            }
        }
    }
}
