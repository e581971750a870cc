/*
 * Sets one string as the text of the selected items. For a sheet item selection it changes only
 * text sheet items. For an annotation selection it changes the annotations instead. Which path
 * runs depends on the runtime type of the selection.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetTextAction : BaseAction
    {
        private string _NewText;
        /// <summary>
        /// Wraps a single sheet item in a selection by its worklist index.
        /// </summary>
        public SetTextAction(int worklistIndex, Model.SheetItemNode item, string newText)
            : base(new SheetItemSelection(worklistIndex, item))
        {
            _NewText = newText;
        }

        public SetTextAction(ISelection selection, string newText)
            : base(selection)
        {
            _NewText = newText;
        }

        public override string Description
        {
            get { return Properties.Resources.Sheet_SetTextActionDescription; }
        }

        /// <summary>
        /// The "as" cast gives null when the selection is of another type, and Execute uses that to
        /// choose its path.
        /// </summary>
        public SheetItemSelection SheetItemSelection
        {
            get { return Selection as SheetItemSelection; }
        }

        public AnnotationSelection AnnotationSelection
        {
            get { return Selection as AnnotationSelection; }
        }

        /// <summary>
        /// A sheet item selection is checked first. A selection of neither type makes Execute do
        /// nothing.
        /// </summary>
        protected override void Execute(IModel model)
        {
            if (SheetItemSelection != null)
            {
                // OfType drops every item that is not a text sheet item, so mixed selections do
                // not fail.
                foreach (var item in SheetItemSelection.GetSheetItems(model as Model.AnalysisModel).OfType<Model.TextSheetItem>())
                {
                    item.Text = _NewText;
                }
            }
            else if (AnnotationSelection != null)
            {
                foreach (var annotation in AnnotationSelection.GetAnnotations(model))
                {
                    annotation.Text = _NewText;
                }
            }
        }
    }
}
