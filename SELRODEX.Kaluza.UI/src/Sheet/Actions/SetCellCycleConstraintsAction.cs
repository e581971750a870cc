/*
 * Copies one set of cell cycle constraints onto each sheet item in a selection: the constraint
 * type, the G1 and G2 minimum and maximum bounds, and the ratio.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
     [Serializable]
    public class SetCellCycleConstraintsAction : BaseAction 
    {
       

        private SheetItemSelection _Selection;
        private CellCycleConstraints _Constraints;

        public SetCellCycleConstraintsAction(SheetItemSelection selection, CellCycleConstraints constraints)
        {
            _Selection = selection;
            _Constraints = constraints;
        }
        public override string Description
        {
            get 
            {
                return Properties.Resources.Sheet_SetCellCycleConstraintsActionDescription;
            }
        }

        protected override void Execute(IModel model)
        {
            AnalysisModel analysisModel = model as AnalysisModel;
            // Items are resolved from the stored selection each time Execute runs, so the values
            // go to whichever items it names in the model at that moment.
            IEnumerable<SheetItem> items = _Selection.GetSheetItems(analysisModel);
            foreach (SheetItem si in items)
            {
                CellCyclePlotSheetItem item = si as CellCyclePlotSheetItem;
                // Each item receives the same six values from the one constraints object.
                item.ConstraintType = _Constraints.Type;
                item.G1Min = _Constraints.G1Min;
                item.G1Max = _Constraints.G1Max;
                item.G2Min = _Constraints.G2Min;
                item.G2Max = _Constraints.G2Max;
                item.Ratio = _Constraints.Ratio;
            }
        }  
    }
}
