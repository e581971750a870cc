/*
 * An undoable edit of hinged gates. For each selected gate it finds the hinged constraint and
 * moves its centre and its four intersection points. Points arrive in logical axis units and are
 * converted to world units through the gate's two axes. The centre is also passed through a helper
 * built from the constraint before it is stored. All writes are wrapped in BeginUpdate/EndUpdate
 * on the constraint. Null points leave the matching constraint value alone.
 */
using System;
using System.Windows;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]    
    public class ModifyHingedGateAction : BaseAction, IPlotItemModificationAction
    {
        #region Constructors
        /// <summary>
        /// Sets only the centre. StartsNewInteraction keeps its default of false, so this action
        /// can be merged into an earlier hinged edit on the same gates.
        /// </summary>
        public ModifyHingedGateAction(GateSelection selection, double centerX, double centerY)
            : base(selection)
        {
            _center = new Point(centerX, centerY);
        }

        /// <summary>
        /// Supplies no points, so Execute only brackets each constraint with BeginUpdate/EndUpdate.
        /// </summary>
        public ModifyHingedGateAction(GateSelection selection, bool newInteraction)
            : base(selection)
        { 
            _StartsNewInteraction = newInteraction;
        }

        public ModifyHingedGateAction(GateSelection selection, bool newInteraction, Point? center, Point? upper, Point? lower, Point? left, Point? right)
            : base(selection)
        {
            _StartsNewInteraction = newInteraction;
            _center = center;
            _left = left;
            _right = right;
            _lower = lower;
            _upper = upper;
        }
        #endregion

        public override string Description
        {
            get { return Properties.Resources.Sheet_Action_ModifyHingedGates; }
        }

        public new GateSelection Selection
        {
            get { return (GateSelection)base.Selection; }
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
            foreach (var gate in Selection.GetGates(model))
            {
                HingedGateConstraint constraint = null;
                // Each pass overwrites constraint with the 'as' result, and the break keeps the
                // first HingedGateConstraint found.
                foreach (var c in gate.Constraints)
                {
                    constraint = c as HingedGateConstraint;
                    if (constraint != null) break;
                }

                var xAxis = gate.Axes[0];
                var yAxis = gate.Axes[1];

                // The helper receives the constraint before any values change, so ConstraintCenter
                // works from the constraint's current state.
                var helper = new HingedGateHelper(constraint);

                // Brackets all five assignments so the constraint sees them as one update rather
                // than one change per point.
                constraint.BeginUpdate();
                if (_center.HasValue)
                {
                    // The converted centre is not stored directly; it goes through
                    // ConstraintCenter first. The intersections below are stored as converted.
                    constraint.Center = helper.ConstraintCenter(new PointM(xAxis.LogicalToWorld(_center.Value.X),
                                                                            yAxis.LogicalToWorld(_center.Value.Y)));
                }
                if (_left.HasValue)
                {
                    constraint.LeftIntersection = new PointM(xAxis.LogicalToWorld(_left.Value.X), yAxis.LogicalToWorld(_left.Value.Y));
                }
                if (_right.HasValue)
                {
                    constraint.RightIntersection = new PointM(xAxis.LogicalToWorld(_right.Value.X), yAxis.LogicalToWorld(_right.Value.Y));
                }
                if (_upper.HasValue)
                {
                    constraint.UpperIntersection = new PointM(xAxis.LogicalToWorld(_upper.Value.X), yAxis.LogicalToWorld(_upper.Value.Y));
                }
                if (_lower.HasValue)
                {
                    constraint.LowerIntersection = new PointM(xAxis.LogicalToWorld(_lower.Value.X), yAxis.LogicalToWorld(_lower.Value.Y));
                }
                constraint.EndUpdate();
            }
        }

        public override bool Coalesce(IAction action)
        {
            ModifyHingedGateAction item = action as ModifyHingedGateAction;
            // Checks the incoming action's flag and compares the gate sets through
            // GateSelection.AreSameSelection.
            return item != null && !item.StartsNewInteraction && GateSelection.AreSameSelection(Selection, item.Selection);
        }
        #endregion

        private bool _StartsNewInteraction;
        private Point? _center;
        private Point? _left;
        private Point? _right;
        private Point? _lower;
        private Point? _upper;
    }
}
