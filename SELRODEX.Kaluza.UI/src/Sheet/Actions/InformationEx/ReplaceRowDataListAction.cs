using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System.Data;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Sheet.Actions.InformationEx
{
    /// <summary>
    /// A re-do/un-do supported command to replace rowData in a DataTable for a list of sheet items for a given worklist selection.
    /// </summary>
    [System.Serializable]
    public class ReplaceRowDataListAction : BaseAction
    {
        /// <summary>
        /// Set once in the constructor and reused on each execution, including redo.
        /// </summary>
        private readonly DataTable _NewData;

        /// <summary>
        /// Construct a BaseAction for this heirarchy to operate upon.
        /// </summary>
        /// <param name="selection"></param>
        /// <param name="newData"></param>
        public ReplaceRowDataListAction(SheetItemSelection selection, DataTable newData) : base(selection)
        {
            this._NewData = newData;
        }

        /// <summary>
        /// Action Description
        /// </summary>
        public override string Description
        {
            get
            {
                return InfoTableRes.EditPage_ActionDesc_ReplaceRowData;
            }
        }

        /// <summary>
        /// Child Selection
        /// </summary>
        public new SheetItemSelection Selection
        {
            get
            {
                return (SheetItemSelection)base.Selection;
            }
        }

        /// <summary>
        /// this is the main body section
        /// </summary>
        protected override void Execute(IModel model)
        {
            // Only InformationExSheetItem entries in the selection are touched; other sheet item
            // kinds are skipped, and an empty selection leaves the model unchanged.
            foreach (InformationExSheetItem sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<InformationExSheetItem>())
            {
                // Every matching sheet item receives the same DataTable instance held by this
                // action, so the table must not be modified after the action is built.
                sheetItem.ReplaceRowDataList(_NewData);
            }
        }
    }
}
