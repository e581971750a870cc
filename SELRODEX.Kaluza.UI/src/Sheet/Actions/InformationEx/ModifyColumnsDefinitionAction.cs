/*
 * Sheet action that replaces the column definitions of each InformationExSheetItem in the
 * selection with one given list. Unlike the other table actions, it takes its description from the
 * caller, so one class can serve several different column edits.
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
    public class ModifyColumnsDefinitionAction : BaseAction
    {
        private IReadOnlyList<InformationExColumnDefinition> _ColumnDefinitions;
        private string _ActionDescription;

        public ModifyColumnsDefinitionAction(SheetItemSelection selection, IReadOnlyList<InformationExColumnDefinition> columnsDefinition, string actionDescription)
            : base(selection)
        {
            // Only the reference is kept, so any change the caller makes to that list after
            // construction changes what Execute applies.
            this._ColumnDefinitions = columnsDefinition;
            this._ActionDescription = actionDescription;
        }

        public override string Description
        {
            get { return _ActionDescription; }
        }

        public SheetItemSelection Selection
        {
            get { return (SheetItemSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            foreach (var sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<InformationExSheetItem>())
            {
                // Every selected sheet item receives the same list instance.
                sheetItem.UpdateColumnsDefinition(this._ColumnDefinitions);
            }
        }
    }
}
