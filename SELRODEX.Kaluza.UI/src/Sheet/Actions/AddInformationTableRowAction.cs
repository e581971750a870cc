/*
 * Undoable action that appends a name/value row to every information table in the selection. It
 * records the index the new row received, so that a later modify action on that same row can be
 * merged into it by Coalesce.
 */
using System;
using System.Linq;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class AddInformationTableRowAction : BaseAction
    {
        private string _Name;
        private string _Value;
        private int _RowIndex;

        public AddInformationTableRowAction(SheetItemSelection selection)
            : this(selection, string.Empty, string.Empty)
        {
        }
        /// <summary>
        /// Column 0 fills the name and column 1 the value; any other index gives an empty row. For
        /// example, (1, "abc") yields name "" and value "abc".
        /// </summary>
        public AddInformationTableRowAction(SheetItemSelection selection, int columnIndex, string text)
            : this(selection, columnIndex == 0 ? text : string.Empty, columnIndex == 1 ? text : string.Empty)
        {
        }
        public AddInformationTableRowAction(SheetItemSelection selection, string name, string value)
            : base(selection)
        {
            _Name = name;
            _Value = value;
        }

        public SheetItemSelection Selection
        {
            get { return (SheetItemSelection)base.Selection; }
        }

        public int RowIndex
        {
            get { return _RowIndex; }
        }

        public override string Description
        {
            get { return Resources.Sheet_AddInformationTableRowActionDescription; }
        }

        protected override void Execute(IModel model)
        {
            var items = Selection.GetSheetItems((AnalysisModel)model).OfType<InformationSheetItem>();
            foreach (var item in items)
            {
                // RowCount taken before AddRow is the new row's index: a table with 3 rows gets
                // index 3. With several tables selected, the last table's index is the one kept.
                _RowIndex = item.RowCount;
                item.AddRow(_Name, _Value);
            }
        }

        public override bool Coalesce(IAction action)
        {
            var setAction = action as ModifyInformationTableRowAction;
            // Merges only with a modify action on the same selection and the same row index.
            return setAction != null && Selection.IsSameSelection(setAction.Selection) && setAction.RowIndex == RowIndex;
        }
    }
}
