/*
 * Adds the items produced by AddNewSheetItemHelper.AddAllPlotsHelper for the selected worklist
 * entry to the selected sheet. PrepareSheetItems places them with no fixed positions, and the
 * first new item is then selected.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class AddAllPlotsAction : BaseAction
    {
        /// <summary>
        /// False when built with the one-argument constructor; it is passed both to the helper and
        /// to placement.
        /// </summary>
        private bool _AddToMaster;
        public AddAllPlotsAction(SheetSelection selection, bool master)
            : base(selection)
        {
            _AddToMaster = master;
        }

        public AddAllPlotsAction(SheetSelection selection)
            : this(selection, false)
        { }

        public override string Description
        {
            get
            {
                return Resources.Sheet_AddAllPlotsActionDescription;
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
            var sheet = Selection.GetSheet(model);
            var items = AddNewSheetItemHelper.AddAllPlotsHelper(worklist, sheet, _AddToMaster);

            AddNewSheetItemAction.PrepareSheetItems(sheet, items, null, _AddToMaster, model);
            // PrepareSheetItems has already selected every new node; this narrows the selection to
            // the first one, and only when something was added.
            if (items.Count > 0)
                sheet.ReplaceSheetItemSelection(items[0]);
        }
    }
}
