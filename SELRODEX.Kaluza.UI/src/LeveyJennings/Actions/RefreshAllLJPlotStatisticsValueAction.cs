/*
 * Marks Levey-Jennings QC sheet items as needing their statistics recomputed, then runs that work
 * as one compound action. One constructor flags the QC items on the selected sheet of the first
 * worklist entry and adds no child action. The other flags a given list and adds the compute
 * action. Each static Execute builds the action, performs it on the model, and then raises a model
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.LeveyJennings.Actions
{
    [Serializable]
    public class RefreshAllLJPlotStatisticsValueAction : CompoundAction
    {

        /// <summary>
        /// Flags every QC item on the currently selected sheet of the first worklist. With no
        /// worklist, nothing is flagged.
        /// </summary>
        public RefreshAllLJPlotStatisticsValueAction(AnalysisModel model)
            : base(Description)
        {

            if (model.Worklist.Count <= 0)
                return;
           // 找到当前需要更新的SheetItemList
            List<SheetItem> allQCSheetItem = new List<SheetItem>();
            // The sheet comes from the protocol of the entry at index 0, whatever entry is
            // selected; the count check above ensures that entry exists.
            SELRODEX.Kaluza.Model.Sheet plotSheet = model.Worklist[0].Protocol.Sheets.SelectedSheet;
      
            foreach (var item in plotSheet)
            {
                // Enumerating the sheet yields wrappers, so the type test is on their Item rather
                // than on the wrapper itself.
                if (item.Item is QCSheetItem)
             {
                 QCSheetItem qcSheetItem = item.Item as QCSheetItem;
                 qcSheetItem.UpdateComputeIsRequired = true;
                 allQCSheetItem.Add(item.Item);
             }
            }
        }

        /// <summary>
        /// Flags the given QC items, ignoring other item types, then adds the compute action, which
        /// recomputes flagged items and clears the flags.
        /// </summary>
        public RefreshAllLJPlotStatisticsValueAction(List<SheetItem> sheetItemList)
            : base(Description)
        {
            foreach (SheetItem item in sheetItemList)
            {
                if (item is QCSheetItem)
                {
                    QCSheetItem qcSheetItem = item as QCSheetItem;
                    qcSheetItem.UpdateComputeIsRequired = true;
                }
            }

            Add(new ComputeLJSatatisticsDataAction());

        }

        public static void Execute(AnalysisModel model)
        {
            var action = new RefreshAllLJPlotStatisticsValueAction(model);
                    action.Perform(model);
                    // Listeners are notified only after Perform has run every child action, so
                    // they observe the final flags and values.
                    model.PerformChange(new ModelChangedEventArgs(null));
        }

        public static void Execute(AnalysisModel model, List<SheetItem> sheetItemList)
        {
            var action = new RefreshAllLJPlotStatisticsValueAction(sheetItemList);
            action.Perform(model);
                    model.PerformChange(new ModelChangedEventArgs(null));
        }
   
        public static string Description
        {
            get { return ""; }
        }
    
    }
}
