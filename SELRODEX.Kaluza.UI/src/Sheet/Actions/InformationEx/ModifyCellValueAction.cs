/*
 * Sheet action that writes one string into one cell of each InformationExSheetItem in the
 * selection, at a row and column index fixed when the action is built.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions.InformationEx
{
    [Serializable]
    public class ModifyCellValueAction : BaseAction
    {
        /// <summary>
        /// These values are readonly, so every run of Execute applies the same edit. No range check
        /// happens here; that is left to UpdateCellValue.
        /// </summary>
        private readonly int _RowIndex;
        private readonly int _ColIndex;
        private readonly string _NewValue;
        

        public override string Description
        {
            get { return InfoTableRes.Sheet_ModifyCellValueActionDescription; }
        }

        public ModifyCellValueAction(SheetItemSelection selection, int iRow, int iColumn, string sValue)
            : base(selection)
        {
            this._RowIndex = iRow;
            this._ColIndex = iColumn;
            this._NewValue = sValue;
        }

        public SheetItemSelection Selection
        {
            get { return (SheetItemSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            // With iRow 2, iColumn 0 and "x", each matching sheet item receives UpdateCellValue(2,
            // 0, "x"). Items of other types are filtered out by OfType.
            foreach (var sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<InformationExSheetItem>())
            {
                 sheetItem.UpdateCellValue(this._RowIndex, this._ColIndex, this._NewValue);
            }
        }
    }
}
