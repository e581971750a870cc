/*
 * An undoable edit of one row in information table sheet items. The action stores a list of
 * (column index, text) changes. Execute writes each change into the same row of every information
 * item in the selection. Coalesce merges any following row edit on the same selection and row.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;


namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class ModifyInformationTableRowAction : BaseAction
    {
        #region Constructors

        /// <summary>
        /// Records a single cell change: column columnIndex of row rowIndex.
        /// </summary>
        public ModifyInformationTableRowAction(SheetItemSelection selection, int rowIndex, int columnIndex, string text)
            : base(selection)
        {
            _RowIndex = rowIndex;
            _Changes = new Pair<int, string>[]
           {
              new Pair<int, string>(columnIndex, text)
           };
       }

       /// <summary>
       /// Records a name/value pair as two changes, column 0 gets name and column 1 gets value.
       /// </summary>
       public ModifyInformationTableRowAction(SheetItemSelection selection, int rowIndex, string name, string value)
          : base(selection)
       {
          _RowIndex = rowIndex;
          _Changes = new Pair<int, string>[]
          {
             new Pair<int, string>(0, name),
             new Pair<int, string>(1, value)
          };
       }

       #endregion

       public new SheetItemSelection Selection
       {
          get { return (SheetItemSelection)base.Selection; }
       }

       public int RowIndex
       {
          get { return _RowIndex; }
       }

       public override string Description
       {
          get { return Properties.Resources.Sheet_ModifyInformationTableRowActionDescription; }
       }

       protected override void Execute(IModel model)
       {
          // OfType skips selected sheet items that are not information items instead of failing on
          // them. The model is cast directly to AnalysisModel.
          foreach (InformationSheetItem informationSheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<InformationSheetItem>())
          {
             // Changes are applied in stored order. In the name/value case, column 0 is written
             // before column 1.
             foreach (var change in _Changes)
                informationSheetItem[_RowIndex][change.First] = change.Second;
          }
       }

       public override bool Coalesce(IAction action)
       {
          var otherAction = action as ModifyInformationTableRowAction;
          // Uses no interaction flag and does not compare columns. An edit to a different cell of
          // the same row on the same selection is still merged.
          return otherAction != null && Selection.IsSameSelection(otherAction.Selection) && otherAction.RowIndex == RowIndex;
       }

       private int _RowIndex;
       /// <summary>
       /// Each Pair holds the column index (First) and the new text (Second).
       /// </summary>
       private Pair<int, string>[] _Changes;
    }
}
