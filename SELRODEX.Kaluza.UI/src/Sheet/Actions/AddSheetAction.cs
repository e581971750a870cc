/*
 * Adds a sheet of the given type to the selected worklist entry's protocol under a unique name and
 * selects it. Plot and QC report types both create a plot sheet, and the QC one is flagged with
 * IsQCPlotSheet. The report type creates a report sheet with a regional page size and a page
 * number item on its master. Any other type adds nothing here but still moves the selection to the
 * last sheet.
 */
using System;
using System.Globalization;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class AddSheetAction : BaseAction
    {
        private SheetType _Type;

        public AddSheetAction(SheetSelection selection, SheetType type)
            : base(selection)
        {
            _Type = type;
        }

        public override string Description
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, Resources.Sheet_CreateSheetActionDescription, _Type.Description());
            }
        }

        public SheetSelection Selection
        {
            get
            {
                return (SheetSelection)base.Selection;
            }
        }

        protected override void Execute(IModel model)
        {
            var worklist = Selection.GetWorklistEntry(model);
            var sheetName = worklist.Protocol.Sheets.MakeUniqueSheetName(_Type);

            if (_Type == SheetType.Plot || _Type == SheetType.QCReport)
            {
                 worklist.Protocol.Sheets.AddNewPlotSheet(sheetName);
                if (_Type == SheetType.QCReport)
                {
                    // Flags the last sheet, which is assumed to be the one AddNewPlotSheet just
                    // appended.
                    worklist.Protocol.Sheets[worklist.Protocol.Sheets.Count - 1].IsQCPlotSheet = true;
                }
            }
            else if (_Type == SheetType.Report)
            {
                var sheet = worklist.Protocol.Sheets.AddNewReportSheet(sheetName);
                // Metric regions get an A4 page (210 by 297 mm converted to inches); other regions
                // get 8.5 by 11 inches.
                if (RegionInfo.CurrentRegion.IsMetric)
                    sheet.PageSize = new SizeM(UnitConverter.MillimetersToInches(210), UnitConverter.MillimetersToInches(297));
                else
                    sheet.PageSize = new SizeM(8.5, 11);

                // An id of -1 makes AddItem ignore the Before direction, and master true puts the
                // page number on the report sheet's master.
                var node = AddNewSheetItemAction.AddItem(sheet, AddNewSheetItemHelper.CreateItem(Common.Actions.SheetItemType.PageNumber, worklist), -1, NodePlacement.Before, true);
                // Centers the item horizontally, 0.125 inch below the bottom margin line. For
                // example, with width 8.5, item width 1.5 and bottom margin 0.5: x = (8.5 - 1.5) /
                // 2 = 3.5 and y = 11 - 0.5 + 0.125 = 10.625.
                node.Item.Location = new PointM((sheet.PageSize.Width - node.Item.Size.Width) / 2, sheet.PageSize.Height - sheet.BottomMargin + 0.125);
            }

            // Selection moves to the last sheet even when _Type matched no branch above.
            worklist.Protocol.Sheets.SelectedSheet = worklist.Protocol.Sheets[worklist.Protocol.Sheets.Count - 1];
        }
    }
}
