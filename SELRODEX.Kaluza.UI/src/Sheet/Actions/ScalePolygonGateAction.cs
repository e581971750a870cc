/*
 * Writes a new set of polygon points, a center and an angle into the first selected gate after an
 * interactive scale. Plain polygonal gates receive values converted from logical to world
 * coordinates through their X and Y axes. Radar polygonal gates take the values directly and have
 * their angle reset to zero. Consecutive actions from one interaction can merge through Coalesce.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class ScalePolygonGateAction : BaseAction
    {
        private string _Description;
        private bool IsNewInteraction;
        private double Angle;
        private Point Center;
        [NonSerialized]
        private IList<Point> Points;

        public new GateSelection Selection
        {
            get { return (GateSelection)base.Selection; }
        }

        public ScalePolygonGateAction(GateSelection selection, bool newInteraction, IList<Point> newPoints, double angle, Point center)
            : base(selection)
        {
            // The description is built once at construction, from the first gate name.
            _Description = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_Action_ScalePolygonGate, selection.GateNames[0]);
            Angle = angle;
            Center = center;
            IsNewInteraction = newInteraction;
            Points = newPoints;
        }

        public override string Description
        {
            get
            {
                return _Description;
            }
        }

        protected override void Execute(IModel model)
        {
            IList<Gate> gates = Selection.GetGates(model);

            // Need to be careful because we cannot count polygon gates if they have radar plots because they act radial
            Gate gate = gates[0];
            bool isPolygonGate = (gate is PolygonalGate || gate is RadarPolygonalGate);

            if (!isPolygonGate)
            {
                // Any other gate type is rejected before any point is changed.
                throw new InvalidOperationException();
            }

            // Rescale the points
            for (int n = 0; n < Points.Count; ++n)
            {
                if (gate is PolygonalGate)
                {
                    // X is converted through axis 0 and Y through axis 1.
                    gate.Points[n] = new PointM(gate.Axes[0].LogicalToWorld(Points[n].X), gate.Axes[1].LogicalToWorld(Points[n].Y));
                }
                else
                {
                    gate.Points[n] = new PointM(Points[n].X, Points[n].Y);
                }
            }

            // Reset the center, rotation, etc.
            if (gate is PolygonalGate)
            {
                gate.CenterX = gate.Axes[0].LogicalToWorld(Center.X);
                gate.CenterY = gate.Axes[1].LogicalToWorld(Center.Y);
                gate.Angle = Angle;
            }
            else
            {
                gate.CenterX = Center.X;
                gate.CenterY = Center.Y;
                gate.Angle = 0.0;
            }
        }

        public override bool Coalesce(IAction action)
        {
            var other = action as ScalePolygonGateAction;
            // The given action merges into this one only when its newInteraction flag was false
            // and its selection matches this action's gates.
            return (other != null && !other.IsNewInteraction && Selection.IsSameSelection(other.Selection));
        }
    }
}
