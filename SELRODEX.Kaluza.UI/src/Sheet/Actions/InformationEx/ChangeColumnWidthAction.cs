/*
 * Sheet action that sets column widths on each InformationExSheetItem in its selection, for one
 * column or for several at once. The constructor used decides the mode: the single form stores a
 * column id and a width, while the dictionary form stores a map and sets SetMultipleColumnsWidth.
 * Execute reads that flag to pick the matching ChangeColumnWidth overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions.InformationEx
{
    [Serializable]
    public class ChangeColumnWidthAction : BaseAction
    {
        public ChangeColumnWidthAction(SheetItemSelection selection, Guid columnId, double columnWidth)
            : base(selection)
        {
            this.ColumnId = columnId;
            this.ColumnWidth = columnWidth;
        }

        /// <summary>
        /// In this mode ColumnId and ColumnWidth stay at Guid.Empty and 0 and are never read.
        /// </summary>
        public ChangeColumnWidthAction(SheetItemSelection selection, Dictionary<Guid, double> columnsWidthDictionary)
            : base(selection)
        {
            this.ColumnsWidthDictionary = columnsWidthDictionary;
            SetMultipleColumnsWidth = true;
        }


        public SheetItemSelection Selection
        {
            get { return (SheetItemSelection)base.Selection; }
        }


        private Guid ColumnId { get; set; }
        private double ColumnWidth { get; set; }
        /// <summary>
        /// Null in single-column mode. The map is kept by reference, so later changes the caller
        /// makes to it show up when Execute runs.
        /// </summary>
        private Dictionary<Guid, double> ColumnsWidthDictionary { get; set; }
        private bool SetMultipleColumnsWidth { get; set; }


        public override string Description
        {
            get { return InfoTableRes.ActionDesc_ChangeColumnWidth; }
        }

        protected override void Execute(IModel model)
        {
            foreach (var sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<InformationExSheetItem>())
            {
                // For example, a map {A: 120, B: 80} gives one call per sheet item that carries
                // both entries, not two separate calls.
                if (SetMultipleColumnsWidth)
                {
                    sheetItem.ChangeColumnWidth(this.ColumnsWidthDictionary);
                }
                else
                {
                    sheetItem.ChangeColumnWidth(this.ColumnId, this.ColumnWidth);
                }
            }
        }
    }
}
