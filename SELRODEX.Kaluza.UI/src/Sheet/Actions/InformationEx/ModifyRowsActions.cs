/*
 * Groups the row actions of an InformationEx table: paste, delete, and four kinds of move for the
 * highlighted rows. Each concrete class passes the stored row index list to one method of every
 * InformationExSheetItem in the selection and takes its description from InfoTableRes. Apart from
 * the selection, the list is the only state. How the indexes are read, ordered or checked is
 * decided by the sheet item methods, not here.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions.InformationEx
{
    [Serializable]
    public abstract class SelectedRowsBaseAction : BaseAction
	{
        /// <summary>
        /// Set once in the constructor and held by reference, so every selected sheet item receives
        /// the same list. An empty list is passed on as it is.
        /// </summary>
        protected IReadOnlyList<int> HighlightedRowsIndexList;

        protected SelectedRowsBaseAction(SheetItemSelection selection, IReadOnlyList<int> highlightedRowsIndexList)
            : base(selection)
        {
            this.HighlightedRowsIndexList = highlightedRowsIndexList;
        }

        /// <summary>
        /// Typed view of base.Selection, which the constructor fills with a SheetItemSelection.
        /// </summary>
        public SheetItemSelection Selection
        {
            get { return (SheetItemSelection)base.Selection; }
        }
	}

    [Serializable]
    public class PasteSelectedRowsAction : SelectedRowsBaseAction
    {
        public PasteSelectedRowsAction(SheetItemSelection selection, IReadOnlyList<int> highlightedRowsIndexList)
            : base(selection, highlightedRowsIndexList)
		{
        }

        public override string Description
        {
            get { return InfoTableRes.Rows_ActionDesc_PasteSelected; }
        }

        /// <summary>
        /// The model must be an AnalysisModel or the cast throws. Sheet items of other types in the
        /// selection are skipped.
        /// </summary>
        protected override void Execute(IModel model)
        {
            foreach (var sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<InformationExSheetItem>())
            {
                sheetItem.PasteSelectedRows(this.HighlightedRowsIndexList);
            }
        }
    }

    [Serializable]
    public class DeleteSelectedRowsAction : SelectedRowsBaseAction
    {
        public DeleteSelectedRowsAction(SheetItemSelection selection, IReadOnlyList<int> highlightedRowsIndexList)
			: base(selection, highlightedRowsIndexList)
		{
        }

        public override string Description
        {
            get { return InfoTableRes.Rows_ActionDesc_DeleteSelected; }
        }

        /// <summary>
        /// All of the deletion happens in DeleteSelectedRows, including whether later indexes shift
        /// as earlier rows go.
        /// </summary>
        protected override void Execute(IModel model)
        {
            foreach (var sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<InformationExSheetItem>())
            {
                sheetItem.DeleteSelectedRows(this.HighlightedRowsIndexList);
            }
        }
    }

    [Serializable]
    public class MoveSelectedRowsDownAction : SelectedRowsBaseAction
    {
        public MoveSelectedRowsDownAction(SheetItemSelection selection, IReadOnlyList<int> highlightedRowsIndexList)
			: base(selection, highlightedRowsIndexList)
		{
        }

        public override string Description
        {
            get { return InfoTableRes.Rows_ActionDesc_MoveSelectedDown; }
        }

        /// <summary>
        /// Each selected sheet item gets its own MoveSelectedRowsDown call with the same index
        /// list, so a selection spanning two tables moves rows in both.
        /// </summary>
        protected override void Execute(IModel model)
        {
            foreach (var sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<InformationExSheetItem>())
            {
                sheetItem.MoveSelectedRowsDown(this.HighlightedRowsIndexList);
            }
        }
    }

    [Serializable]
    public class MoveSelectedRowsUpAction : SelectedRowsBaseAction
    {
        public MoveSelectedRowsUpAction(SheetItemSelection selection, IReadOnlyList<int> highlightedRowsIndexList)
			: base(selection, highlightedRowsIndexList)
		{
        }

        public override string Description
        {
            get { return InfoTableRes.Rows_ActionDesc_MoveSelectedUp; }
        }

        /// <summary>
        /// Differs from the down move only in which sheet item method it calls.
        /// </summary>
        protected override void Execute(IModel model)
        {
            foreach (var sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<InformationExSheetItem>())
            {
                sheetItem.MoveSelectedRowsUp(this.HighlightedRowsIndexList);
            }
        }
    }

    [Serializable]
    public class MoveSelectedRowsToBottomAction : SelectedRowsBaseAction
    {
        public MoveSelectedRowsToBottomAction(SheetItemSelection selection, IReadOnlyList<int> highlightedRowsIndexList)
			: base(selection, highlightedRowsIndexList)
		{
        }

        public override string Description
        {
            get { return InfoTableRes.Rows_ActionDesc_MoveSelectedToBottom; }
        }

        /// <summary>
        /// The to-bottom and to-top variants follow the same pattern and differ only in the target
        /// method and the description resource.
        /// </summary>
        protected override void Execute(IModel model)
        {
            foreach (var sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<InformationExSheetItem>())
            {
                sheetItem.MoveSelectedRowsToBottom(this.HighlightedRowsIndexList);
            }
        }
    }

    [Serializable]
    public class MoveSelectedRowsToTopAction : SelectedRowsBaseAction
    {
        public MoveSelectedRowsToTopAction(SheetItemSelection selection, IReadOnlyList<int> highlightedRowsIndexList)
			: base(selection, highlightedRowsIndexList)
		{
        }

        override public string Description
        {
            get { return InfoTableRes.Rows_ActionDesc_MoveSelectedToTop; }
        }

        /// <summary>
        /// If the selection holds no InformationExSheetItem, the loop body never runs and the
        /// action changes nothing.
        /// </summary>
        protected override void Execute(IModel model)
        {
            foreach (var sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<InformationExSheetItem>())
            {
                sheetItem.MoveSelectedRowsToTop(this.HighlightedRowsIndexList);
            }
        }
    }
}
