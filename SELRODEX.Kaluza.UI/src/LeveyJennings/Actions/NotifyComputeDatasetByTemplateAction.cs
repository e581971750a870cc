/*
 * Flags QC plot items for recomputation, using the template protocol of the worklist entry named
 * by the first report entry. Execute converts that entry's one-based IndexString into a Children
 * index and makes the entry's template protocol current. It then sets UpdateComputeIsRequired on
 * every QCSheetItem of the selected sheet, which ComputeLJSatatisticsDataAction later collects.
 * Only the first entry in the list decides which protocol is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Worklist.QCReport;

namespace SELRODEX.Kaluza.UI.LeveyJennings.Actions
{
    [Serializable]
    public class NotifyComputeDatasetByTemplateAction:BaseAction
    {
        [NonSerialized]
        private List<QCReportEntryWrapper> _entryList;

        public NotifyComputeDatasetByTemplateAction(List<QCReportEntryWrapper> entryList)
        {
            _entryList = entryList;
        }

        public override string Description
        {
            get { return  ""; }
        }

        protected override void Execute(IModel model)
        {
            AnalysisModel am = model as AnalysisModel;
            // Returns without any change when there is no worklist or the entry list is empty.
            if (am.Worklist.Count <= 0)
                return;
            if (_entryList.Count < 1)
                return;
            //通过Model选择一些sheetList   ，得到这些sheetList的索引
            var plotSheetList = am.Worklist[0].Protocol.Sheets.Where(s => s.IsQCPlotSheet);
            int currentSheetIndex = am.Worklist[0].Protocol.Sheets.FirstIndex(s => s.Equals(am.Worklist[0].Protocol.Sheets.SelectedSheet));

            // IndexString is one-based, so "3" selects Children[2]; short.Parse throws
            // FormatException on non-numeric text.
            int worklistEntryIndex = short.Parse(_entryList[0].IndexString) - 1;
            WorklistEntry worklistEntry = am.Worklist[0].Children[worklistEntryIndex];
            Protocol tmpLockedProtocol = am.Worklist[0].GetTemplateProtocol(worklistEntry);

            am.Worklist[0].SetCurrentProtocol(tmpLockedProtocol, am.Worklist[0].Protocol, plotSheetList, currentSheetIndex);

               // 找到当前需要更新的SheetItemList
            List<SheetItem> allQCSheetItem = new List<SheetItem>();
            SELRODEX.Kaluza.Model.Sheet plotSheet = am.Worklist[0].Protocol.Sheets.SelectedSheet;

            // Walks the sheet that is selected after the protocol swap and flags each QC item on
            // it, whether or not its data changed.
            foreach (var item in plotSheet)
            {
                if (item.Item is QCSheetItem)
                {
                    QCSheetItem qcSheetItem = item.Item as QCSheetItem;
                    qcSheetItem.UpdateComputeIsRequired = true;
                    allQCSheetItem.Add(item.Item);
                }
            }
           
        }
    }
}
