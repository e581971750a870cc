/*
 * An undoable edit that writes one fixed pair of corner coordinates onto every annotation in an
 * annotation selection. Execute copies the stored X0/Y0/X1/Y1 onto each annotation. Coalesce lets
 * a later edit of the same kind on the same selection be folded into this one, unless that later
 * edit begins a new interaction.
 */
using System;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class ModifyAnnotationPositionAction : BaseAction, IPlotItemModificationAction
    {
        #region Constructors
        public ModifyAnnotationPositionAction(AnnotationSelection selection, bool newInteraction, double x0, double y0, double x1, double y1)
            : base(selection)
        {
            _StartsNewInteraction = newInteraction;
            X0 = x0;
            Y0 = y0;
            X1 = x1;
            Y1 = y1;
            // The plural text is used only when more than one annotation is selected; a count of
            // zero or one gets the singular text.
            _Description = selection.Count > 1
                ? Properties.Resources.Sheet_Action_ModifyAnnotation_Plural
                : Properties.Resources.Sheet_Action_ModifyAnnotation_Singular;
        }
        #endregion

        public override string Description
        {
            get { return _Description; }
        }

        public new AnnotationSelection Selection
        {
            // Uses an 'as' cast, so it returns null if the base selection is not an
            // AnnotationSelection. The constructor only accepts that type.
            get { return base.Selection as AnnotationSelection; }
        }

        #region Ugly?
        public bool StartsNewInteraction
        {
            get { return _StartsNewInteraction; }
        }

        #endregion

        #region Action Members

        protected override void Execute(IModel model)
        {
            // Every annotation receives the same absolute coordinates, not an offset, so several
            // selected annotations end up stacked at one position.
            foreach (var ann in Selection.GetAnnotations(model))
            {
                ann.X0 = this.X0;
                ann.Y0 = this.Y0;

                ann.X1 = this.X1;
                ann.Y1 = this.Y1;
            }
        }

        /// <summary>
        /// Checks the incoming action's StartsNewInteraction flag, not this action's. Successive
        /// drag updates carrying false therefore merge into this one, while an action flagged as
        /// new stays separate.
        /// </summary>
        public override bool Coalesce(IAction action)
        {
            ModifyAnnotationPositionAction item = action as ModifyAnnotationPositionAction;
            return item != null && !item.StartsNewInteraction && Selection.IsSameSelection(item.Selection);
        }
        #endregion

        private string _Description;
        private bool _StartsNewInteraction;
        private double X0;
        private double Y0;
        private double X1;
        private double Y1;
    }
}
