/*
 * Applies one show-or-hide value for the cell-cycle algorithm name to the cell-cycle plots in a
 * stored sheet selection when the action runs against the model.
 */
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [System.Serializable]
    internal class SetShowCellCycleAlgorithmNameAction : BaseAction
    {
        bool _ShowAlgorithm;

        SheetItemSelection _Selection;

        public SetShowCellCycleAlgorithmNameAction(SheetItemSelection selection, bool showAlgorithm)
        {
            _ShowAlgorithm = showAlgorithm;
            _Selection = selection;
        }

        public override string Description
        {
            get { return Resources.Show_CellCycleAlgorithmActionDescription; }
        }

        protected override void Execute(IModel model)
        {
            AnalysisModel analysisModel = model as AnalysisModel;
            // The stored selection is turned into sheet items against the analysis model only when
            // the action executes.
            IEnumerable<SheetItem> sheetItems = _Selection.GetSheetItems(analysisModel);
            foreach(SheetItem sheetItem in sheetItems)
            {
                CellCyclePlotSheetItem ccSheetItem = sheetItem as CellCyclePlotSheetItem;
                // Each item is treated as a cell-cycle plot and receives the same flag value.
                ccSheetItem.ShowCellCycleAlgorithmName = _ShowAlgorithm;
            }
        }
    }
}
