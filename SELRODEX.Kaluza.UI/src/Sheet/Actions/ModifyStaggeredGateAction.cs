namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using System;
    using System.Linq;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Common.Actions;
    using SELRODEX.Kaluza.UI.Properties;

    /// <summary>
    /// Action taken when a staggered gate is modified by moving the gate vertices.
    /// </summary>
    [Serializable]
    public class ModifyStaggeredGateAction : BaseAction, IPlotItemModificationAction
    {
        /// <summary>
        /// Whether or not this action should start a new atomic interaction.
        /// </summary>
        private bool _StartsNewInteraction;

        /// <summary>
        /// Left-top hinge position in logical coordinates.
        /// </summary>
        private double? _leftPosition;

        /// <summary>
        /// Right-bottom hinge position in logical coordinates.
        /// </summary>
        private double? _rightPosition;

        /// <summary>
        /// Left-bottom hinge position in logical coordinates.
        /// </summary>
        private double? _lowerPosition;

        /// <summary>
        /// Right-top hinge position in logical coordinates.
        /// </summary>
        private double? _upperPosition;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModifyStaggeredGateAction"/> class.
        /// </summary>
        /// <param name="selection">
        /// The selection of gates to be modified.
        /// </param>
        /// <param name="centerX">
        /// The horizontal position to change the gate's center in logical coordinates.
        /// </param>
        /// <param name="centerY">
        /// The vertical position to change the gate's center in logical coordinates.
        /// </param>
        public ModifyStaggeredGateAction(GateSelection selection, double centerX, double centerY)
            : base(selection)
        {
            // Given one center, both vertical hinges take the Y value and both horizontal hinges
            // take the X value, so the first branch of Execute always runs.
            this._leftPosition = centerY;
            this._rightPosition = centerY;
            this._lowerPosition = centerX;
            this._upperPosition = centerX;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModifyStaggeredGateAction"/> class.
        /// </summary>
        /// <param name="selection">
        /// The selection of gates to be modified.
        /// </param>
        /// <param name="newInteraction">
        /// Whether or not this action should start a new atomic interaction.
        /// </param>
        /// <param name="left">
        /// The left-top hinge position in logical coordinates.
        /// </param>
        /// <param name="right">
        /// The right-bottom hinge position in logical coordinates.
        /// </param>
        /// <param name="lower">
        /// The left-bottom hinge position in logical coordinates.
        /// </param>
        /// <param name="upper">
        /// The right-top hinge position in logical coordinates.
        /// </param>
        public ModifyStaggeredGateAction(GateSelection selection, bool newInteraction, double? left, double? right, double? lower, double? upper)
            : base(selection)
        {
            this._StartsNewInteraction = newInteraction;
            this._leftPosition = left;
            this._rightPosition = right;
            this._lowerPosition = lower;
            this._upperPosition = upper;
        }

        /// <summary>
        /// Gets a localized string describing the action.
        /// </summary>
        public override string Description
        {
            get { return Resources.Sheet_Action_ModifyHingedGates; }
        }

        /// <summary>
        /// Gets the <see cref="GateSelection"/> to which this action is applied.
        /// </summary>
        public new GateSelection Selection
        {
            get { return (GateSelection)base.Selection; }
        }

        /// <summary>
        /// Gets a value indicating whether or not this action should start a new atomic interaction.
        /// </summary>
        public bool StartsNewInteraction
        {
            get { return this._StartsNewInteraction; }
        }

        /// <summary>
        /// Changes the center positions of staggered gates.
        /// </summary>
        /// <param name="model">
        /// The document on which to modify.
        /// </param>
        protected override void Execute(IModel model)
        {
            // Set the position
            foreach (Gate gate in Selection.GetGates(model))
            {
                // Find the staggered constraint on the gate
                StaggeredGateConstraint staggeredConstraint = null;
                // Gates with no StaggeredGateConstraint leave this null, and the calls below need
                // a staggered gate in the selection.
                foreach (GateConstraint constraint in gate.Constraints)
                {
                    staggeredConstraint = constraint as StaggeredGateConstraint;
                    if (staggeredConstraint != null)
                    {
                        break;
                    }
                }
                
                var XAxis = gate.Axes[0];
                var YAxis = gate.Axes[1];
                // With all four positions set, the whole center moves; with only one matching pair
                // set, a single axis moves; otherwise each flex point that has a value moves on
                // its own.
                if (this._leftPosition != null && this._rightPosition != null
                    && this._lowerPosition != null && this._upperPosition != null)
                {
                    // The center is taken from the lower value and the left value; the right and
                    // upper values are only used as a presence check here.
                    staggeredConstraint.SetCenterPosition(
                        XAxis.LogicalToWorld(this._lowerPosition.Value),
                        YAxis.LogicalToWorld(this._leftPosition.Value));
                }
                else if (this._leftPosition != null && this._rightPosition != null)
                {
                    staggeredConstraint.SetVerticalPosition(YAxis.LogicalToWorld(this._leftPosition.Value));
                }
                else if (this._lowerPosition != null && this._upperPosition != null)
                {
                    staggeredConstraint.SetHorizontalPosition(XAxis.LogicalToWorld(this._lowerPosition.Value));
                }
                else
                {
                    if (this._leftPosition != null)
                    {
                        staggeredConstraint.LeftFlexPosition = YAxis.LogicalToWorld(this._leftPosition.Value);
                    }

                    if (this._rightPosition != null)
                    {
                        staggeredConstraint.RightFlexPosition = YAxis.LogicalToWorld(this._rightPosition.Value);
                    }

                    if (this._lowerPosition != null)
                    {
                        staggeredConstraint.LowerFlexPosition = XAxis.LogicalToWorld(this._lowerPosition.Value);
                    }

                    if (this._upperPosition != null)
                    {
                        staggeredConstraint.UpperFlexPosition = XAxis.LogicalToWorld(this._upperPosition.Value);
                    }
                }

                // This runs after every change to the hinges so that links which no longer fit the
                // new geometry are removed.
                DeleteVerticalAndStaggeredConstraint(staggeredConstraint);
            }
        }

        /// <summary>
        /// Verifies that a staggered gate being modified has a valid <see cref="LinkVerticalAndStaggeredGatesConstraint"/>
        /// when it can be linked to a quadrant set of gates.
        /// </summary>
        /// <param name="staggeredConstraint">
        /// A new staggered gates constraint with modified flex points.
        /// </param>
        private static void DeleteVerticalAndStaggeredConstraint(StaggeredGateConstraint staggeredConstraint)
        {
            // A standard quadrant keeps its vertical/staggered link; only a quadrant that has been
            // staggered is taken out of it.
            if (staggeredConstraint.IsStandardQuadrant)
            {
                return;
            }

            // A copy is made because Unlink can change LowerLeft.Constraints while the loop is
            // running.
            GateConstraint[] gateConstraintArray = staggeredConstraint.LowerLeft.Constraints.ToArray();
            for (var i = gateConstraintArray.Length - 1; i >= 0; i--)
            {
                GateConstraint gateConstraint = gateConstraintArray[i];
                if (gateConstraint is LinkVerticalAndStaggeredGatesConstraint)
                {
                    var gatesVerticalAndQuadrantLink = gateConstraint as LinkVerticalAndStaggeredGatesConstraint;
                    gatesVerticalAndQuadrantLink.Unlink(staggeredConstraint);
                }
            }
        }

        /// <summary>
        /// Determines whether or not this action can be coalesced with another action. Two move tracker actions on the
        /// same selection can be coalesced, provided the new action does not start a new interaction.
        /// </summary>
        /// <param name="action">
        /// The action to attempt to coalesce with.
        /// </param>
        /// <returns>
        /// Whether or not the given action and this one were coalesced.
        /// </returns>
        public override bool Coalesce(IAction action)
        {
            var ms = action as ModifyStaggeredGateAction;
            // Later drag steps are merged into this action, so one undo reverts the whole drag
            // until a step marks a new interaction.
            return ms != null && !ms.StartsNewInteraction && GateSelection.AreSameSelection(this.Selection, ms.Selection);
        }
    }
}
