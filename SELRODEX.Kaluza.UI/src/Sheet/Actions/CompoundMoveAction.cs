namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using SELRODEX.Kaluza.Core;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents an action that performs other move actions.
    /// This action type is intended to be used when dragging a group of items or gates.
    /// </summary>
    [Serializable]
    public class CompoundMoveAction : CompoundAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CompoundMoveAction"/> class.
        /// </summary>
        /// <param name="description">A textual description of the action.</param>
        /// <param name="actions">The actions to perform on the model.</param>
        /// <exception cref="ArgumentNullException">Thrown if any of the parameters is null.</exception>
        public CompoundMoveAction(string description, IList<IAction> actions)
            : base(description, actions)
        {
        }

        /// <summary>
        /// Determines whether this instance is able to coalesce with the specified action that occurred after it began.
        /// </summary>
        /// <param name="action">The action that may occur after this instance.</param>
        /// <returns><c>true</c> if this instance is able to coalesce with the specified action that occurred after it began; otherwise, <c>false</c>.</returns>
        public override bool Coalesce(IAction action)
        {
            CompoundMoveAction move = action as CompoundMoveAction;
            if (move == null)
            {
                return false;
            }

            // Coalescing requires the same number of child actions with the very same selection
            // objects in the same order; reference identity is used, not IsSameSelection.
            if (Actions.Count != move.Actions.Count)
            {
                return false;
            }

            for (int i = 0; i < Actions.Count; i++)
            {
                // Only child selections are compared; the child action types and offsets may
                // differ.
                if (!object.ReferenceEquals(Actions[i].Selection, move.Actions[i].Selection))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
