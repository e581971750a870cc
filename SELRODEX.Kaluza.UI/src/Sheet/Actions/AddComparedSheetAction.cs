/*
 * Adds a compared report sheet built from the left and right sheet ids in a
 * SheetComparedInformation, gives it a unique name and selects it.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class AddComparedSheetAction : AddSheetAction
    {
        private SheetComparedInformation _SheetComparedInfo;

        public AddComparedSheetAction(SheetSelection selection, SheetComparedInformation sheetComparedInfo)
            : base(selection, SheetType.ComparedReport)
        {
            _SheetComparedInfo = sheetComparedInfo;
        }

        protected override void Execute(IModel model)
        {
            var worklist = Selection.GetWorklistEntry(model);
            var sheetName = worklist.Protocol.Sheets.MakeUniqueSheetName(SheetType.ComparedReport);

            worklist.Protocol.Sheets.AddNewComparedReportSheet(sheetName, _SheetComparedInfo.LeftSheetId, _SheetComparedInfo.RightSheetId);
            // Selects the last sheet in the collection, assuming AddNewComparedReportSheet
            // appended the new sheet at the end.
            worklist.Protocol.Sheets.SelectedSheet = worklist.Protocol.Sheets[worklist.Protocol.Sheets.Count - 1];
        }

    }
}
