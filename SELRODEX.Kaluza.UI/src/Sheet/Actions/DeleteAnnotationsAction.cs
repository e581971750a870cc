/*
 * Removes every annotation in an annotation selection. Execute resolves the selection against the
 * model and asks each annotation's owner to remove it. The description is a fixed resource string.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class DeleteAnnotationsAction : BaseAction
    {
        public DeleteAnnotationsAction(AnnotationSelection selection)
            : base(selection)
        {
        }

        public override string Description
        {
            get { return Properties.Resources.Sheet_DeleteAnnotationActionDescription; }
        }

        public AnnotationSelection Selection
        {
            get { return (AnnotationSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            // Removal goes through each annotation's own Owner, so annotations that belong to
            // different owners are deleted in one pass.
            foreach (Annotation annotation in Selection.GetAnnotations(model))
            {
                annotation.Owner.Remove(annotation);
            }
        }
    }
}
