/*
 * Deletes the sheet named by a sheet selection. The sheet is resolved from the model passed to
 * Execute and removed by name from the sheet list that owns it.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class DeleteSheetAction : BaseAction
    {
        public DeleteSheetAction(SheetSelection selection) : base(selection)
        {
        }

        public override string Description
        {
            get { return Resources.Sheet_DeleteSheetActionDescription; }
        }

        public SheetSelection Selection
        {
            get { return (SheetSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            Model.Sheet sheet = Selection.GetSheet(model);

            // The sheet is removed through its owning list, by name.
            sheet.SheetList.Remove(sheet.Name);
        }
    }
}
