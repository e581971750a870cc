/*
 * Applies one line thickness to every line item in a selection. It merges with a following
 * thickness action on the same selection unless that action starts a new interaction, matching the
 * style and colour actions.
 */
using System;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    internal class SetLineItemThicknessAction : BaseAction
    {
        public SetLineItemThicknessAction( LineItemSelection selection, double value, bool newInteraction )
            : base( selection )
        {
            _Value = value;
            _NewInteraction = newInteraction;
        }

        public override string Description
        {
            get { return Properties.Resources.Sheet_SetLineItemThicknessActionDescription; }
        }

        public LineItemSelection Selection
        {
            get { return (LineItemSelection)base.Selection; }
        }

        protected override void Execute( IModel model )
        {
            foreach( var item in Selection.GetLines( model ) )
            {
                // The double is assigned as passed, with no clamping in this action, so every
                // selected line gets exactly _Value.
                item.LineThickness = _Value;
            }
        }

        public override bool Coalesce( IAction action )
        {
            var setLineItemThicknessAction = action as SetLineItemThicknessAction;
            // The thickness values themselves are not compared, so two different thicknesses on
            // one selection still merge.
            return setLineItemThicknessAction != null && !setLineItemThicknessAction._NewInteraction && Selection.IsSameSelection( setLineItemThicknessAction.Selection );
        }

        private double _Value;
        private bool _NewInteraction;
    }
}
