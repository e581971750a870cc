using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Action to delete a row from an information table
    /// </summary>
    [Serializable]
    public class DeleteInformationTableRowAction : BaseAction
    {
        /// <summary>
        /// Position of the row to delete
        /// </summary>
        private int _RowIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteInformationTableRowAction"/> class using supplied parameters
        /// </summary>
        /// <param name="selection">Which information tables to use</param>
        /// <param name="rowIndex">Which rows should be deleted</param>
        public DeleteInformationTableRowAction(SheetItemSelection selection, int rowIndex) : base(selection)
        {
            // One row index is applied to every selected table, so it must be in range for each of
            // them.
            _RowIndex = rowIndex;
        }

        /// <summary>
        /// Gets the selection underpinning this deletion action
        /// </summary>
        public SheetItemSelection Selection
        {
            get { return (SheetItemSelection)base.Selection; }
        }
        
        /// <summary>
        /// Gets the description for this action
        /// </summary>
        public override string Description
        {
            get
            {
                return SELRODEX.Kaluza.UI.Properties.Resources.Sheet_DeleteInformationTableRowActionDescription;
            }
        }

        /// <inheritdoc />
        protected override void Execute(IModel model)
        {
            // Sheet items that are not information tables are skipped. The model is cast to
            // AnalysisModel, so any other model type throws.
            foreach (InformationSheetItem item in Selection.GetSheetItems((AnalysisModel)model).OfType<InformationSheetItem>())
            {
                // Each table loses the row at the same position, whatever that row holds in that
                // table.
                item.RemoveAt(_RowIndex);
            }
        }
    }
}
