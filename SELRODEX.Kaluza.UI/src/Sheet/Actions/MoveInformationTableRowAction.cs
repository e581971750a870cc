using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Represents a change to the order in which information sheet table rows are drawn within an information sheet item.
    /// </summary>
    [Serializable]
    public class MoveInformationTableRowAction : BaseAction
    {
        private int _OldRowIndex;
        private int _RowOffset;
        private int _NewRowIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveInformationTableRowAction" /> class.
        /// </summary>
        /// <param name="selection">The selection for this instance.</param>
        /// <param name="rowIndex">Index of the old row.</param>
        /// <param name="rowOffset">How much to offset the row index.</param>
        public MoveInformationTableRowAction(SheetItemSelection selection, int rowIndex, int rowOffset)
            : base(selection)
        {
            _OldRowIndex = rowIndex;
            _RowOffset = rowOffset;
        }

        /// <summary>
        /// Gets the selection.
        /// </summary>
        public SheetItemSelection Selection
        {
            get
            {
                return (SheetItemSelection)base.Selection;
            }
        }

        /// <summary>
        /// Gets a description of the edit that can be displayed in a user interface.
        /// </summary>
        /// <value>A description of the edit that can be displayed in a user interface.</value>
        public override string Description
        {
            get { return Resources.Sheet_MoveInformationTableRowActionDescription; }
        }

        /// <summary>
        /// Performs the specified action.
        /// </summary>
        /// <param name="model">The model.</param>
        protected override void Execute(IModel model)
        {
            AnalysisModel analysis = model as AnalysisModel;
            var sheets = Selection.GetSheetItems(analysis);

            foreach (InformationSheetItem info in sheets.OfType<InformationSheetItem>())
            {
                // The target row is clamped to 0..RowCount-1. With 5 rows, old row 3 and offset 4,
                // the target is 4. The last clamped value is kept for Coalesce.
                _NewRowIndex = Math.Min(Math.Max(_OldRowIndex + _RowOffset, 0), info.RowCount-1);
                info.Move(_OldRowIndex, _NewRowIndex);
            }
        }

        /// <summary>
        /// Determines whether this instance is able to coalesce with the specified action that occurred after it began.
        /// </summary>
        /// <param name="action">The action that may occur after this instance.</param>
        /// <returns><c>true</c> if this instance is able to coalesce with the specified action that occurred after it began; otherwise, <c>false</c>.</returns>
        public override bool Coalesce(IAction action)
        {
            MoveInformationTableRowAction that = action as MoveInformationTableRowAction;
            // A later row move merges only when it starts where this one ended, so a chain of
            // single-step drags of one row becomes one undo step.
            return (that != null) && Selection.IsSameSelection(that.Selection) && _NewRowIndex == that._OldRowIndex;
        }
    }
}
