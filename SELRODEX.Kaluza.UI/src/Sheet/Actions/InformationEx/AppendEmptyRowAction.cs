/*
 * Sheet action that adds an empty row to every InformationExSheetItem in its selection and skips
 * other kinds of sheet item.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;
using System.Linq;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions.InformationEx
{
    [Serializable]
    public class AppendEmptyRowAction : BaseAction
    {
        public AppendEmptyRowAction(SheetItemSelection selection)
            : base(selection)
        {
        }

        public override string Description
        {
            get { return InfoTableRes.ActionDesc_AppendEmptyRow; }
        }

        public SheetItemSelection Selection
        {
            get { return (SheetItemSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            // The cast needs the model to be an AnalysisModel; any other IModel throws
            // InvalidCastException before any row is added.
            foreach (var sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<InformationExSheetItem>())
            {
                sheetItem.AppendEmptyRow();
            }
        }
    }
}
