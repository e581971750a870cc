/*
 * Renames the selected sheet. It also offers a helper that decides whether a proposed name clashes
 * with the sheet names already in a worklist entry's protocol.
 */
using System;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class RenameSheetAction : BaseAction
    {
        private string _NewName;

        public RenameSheetAction(SheetSelection selection, string newName)
            : base(selection)
        {
            _NewName = newName;
        }

        public override string Description
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_RenameSheetActionDescription, _NewName);
            }
        }

        public new SheetSelection Selection
        {
            get
            {
                return (SheetSelection)base.Selection;
            }
        }

        protected override void Execute(IModel model)
        {
            var sheet = Selection.GetSheet(model);          
            // The name is applied exactly as given; this method does not call IsDuplicateName.
            sheet.Name = _NewName;
        }

        public static bool IsDuplicateName(WorklistEntry entry, string originalName, string newName)
        {
            // If the names are the same ignoring case, then we won't say it is duplicate
            if (string.Compare(originalName, newName, true, CultureInfo.CurrentCulture) == 0)
            {
                // For example, renaming "Plot" to "PLOT" returns false here even though the
                // collection holds "Plot", since that match is the sheet's own name.
                return false;
            }

             // Otherwise, anything that looks like a duplicate name counts
            return entry.Protocol.Sheets.ContainsName(newName);
        }
    }
}
