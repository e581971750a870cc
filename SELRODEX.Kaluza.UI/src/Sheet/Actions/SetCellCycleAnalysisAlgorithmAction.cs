/*
 * Records a cell cycle fit algorithm and, when executed, assigns it to each selected cell cycle
 * plot. The constructor stores the selection and algorithm; Execute resolves the selection against
 * the analysis model and writes the algorithm to every resolved item; Description maps the
 * algorithm to a localized name for the action's text.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System.Collections.Generic;
using SELRODEX.Kaluza.UI.Sheet;
using System.Globalization;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetCellCycleAnalysisAlgorithmAction : BaseAction
    {
        /// <summary>
        /// Execute reads the selection from this field, not from the base class selection.
        /// </summary>
        private SheetItemSelection _Selection;
        private CellCycleAnalysis.Alogrithm _Algorithm;
         
        public SetCellCycleAnalysisAlgorithmAction(SheetItemSelection Selection, CellCycleAnalysis.Alogrithm algorithm)
        {
            this._Selection = Selection;
            this._Algorithm = algorithm;
        }

        protected override void Execute(IModel model)
        {
            AnalysisModel analysisModel = model as AnalysisModel;
            // Items are resolved from the model when the action runs, so the action changes
            // whichever items the selection names at that time.
            IEnumerable<SheetItem> items = _Selection.GetSheetItems(analysisModel);
            foreach (SheetItem si in items)
            {
               // Every selected item is expected to be a cell cycle plot; any other kind gives
               // null and throws on the next line.
               CellCyclePlotSheetItem item = si as CellCyclePlotSheetItem;
               item.AlgorithmType = _Algorithm;
            }
        }

        public override string Description
        {
            get
            {
                string algName = "";
                // Each known algorithm maps to its own resource string; OrmerodJVWartson uses the
                // Watson name.
                switch (_Algorithm)
                {
                    case CellCycleAnalysis.Alogrithm.Fox:
                        algName = Properties.Resources.CellCycle_FitModel_Fox;
                        break;
                    case CellCycleAnalysis.Alogrithm.PNDean:
                        algName = Properties.Resources.CellCycle_FitModel_PNDean;
                        break;
                    case CellCycleAnalysis.Alogrithm.OrmerodJVWartson:
                        algName = Properties.Resources.CellCycle_FitModel_Watson;
                        break;
                    // An algorithm with no mapping gives an empty name in the description.
                    default:
                        break;
                }
                // The name is placed into the description template using the current culture.
                return string.Format(CultureInfo.CurrentCulture,Properties.Resources.Sheet_SetCellCycleAlgorithmActionDescription,algName);
            }
        }
    }
}
