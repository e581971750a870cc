/*
 * Assigns one line style to every line item in a selection. Like the colour action, it merges with
 * a following style action on the same selection unless that action starts a new interaction.
 */
using System;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    internal class SetLineItemStyleAction : BaseAction
    {
        public SetLineItemStyleAction( LineItemSelection selection, LineStyle value, bool newInteraction )
            : base( selection )
        {
            _Value = value;
            _NewInteraction = newInteraction;
        }

        public override string Description
        {
            get { return Properties.Resources.Sheet_SetLineItemStyleActionDescription; }
        }

        public LineItemSelection Selection
        {
            get { return (LineItemSelection)base.Selection; }
        }

        protected override void Execute( IModel model )
        {
            foreach( var item in Selection.GetLines( model ) )
            {
                // There is no null fallback here, so every selected line receives the stored
                // style.
                item.LineStyle = _Value;
            }
        }

        public override bool Coalesce( IAction action )
        {
            var setLineItemStyleAction = action as SetLineItemStyleAction;
            // Merging requires the same action type, a false _NewInteraction on the incoming
            // action, and the same selection. A differing style value does not block a merge.
            return setLineItemStyleAction != null && !setLineItemStyleAction._NewInteraction && Selection.IsSameSelection( setLineItemStyleAction.Selection );
        }

        private LineStyle _Value;
        private bool _NewInteraction;
    }
}
