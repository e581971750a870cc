/*
 * Stores a fill colour for a selection of line items and writes it to each line when executed.
 * Successive colour changes on the same selection merge into one action unless the incoming action
 * starts a new interaction.
 */
using System;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetLineItemColorAction : BaseAction
    {
        public SetLineItemColorAction( LineItemSelection selection, ColorPattern? fillColor, bool newInteraction )
            : base( selection )
        {
            _FillColor = fillColor;
            _NewInteraction = newInteraction;
        }

        public override string Description
        {
            get { return Properties.Resources.Sheet_SetLineItemColorActionDescription; }
        }

        public LineItemSelection Selection
        {
            get { return (LineItemSelection)base.Selection; }
        }

        protected override void Execute( IModel model )
        {
            foreach( var item in Selection.GetLines( model ) )
            {
                // A null colour keeps each item's current fill, so executing with no colour leaves
                // every line unchanged.
                item.FillColor = _FillColor ?? item.FillColor;
            }
        }

        public override bool Coalesce( IAction action )
        {
            var setLineItemColorAction = action as SetLineItemColorAction;
            // Only the incoming action's _NewInteraction flag is checked. This action's own flag
            // plays no part in the decision.
            return setLineItemColorAction != null && !setLineItemColorAction._NewInteraction && Selection.IsSameSelection( setLineItemColorAction.Selection );
        }

        ColorPattern? _FillColor;
        bool _NewInteraction;
    }
}
