/*
 * Appends one vertex to every gate in a gate selection, converting the given coordinates according
 * to each gate's kind. Execute builds a single AppendVertexVisitor that holds X and Y, then passes
 * it to each gate the selection returns for the model. Polygonal gates convert the point through
 * their axes. Radar polygonal gates take it unchanged, and every other gate kind throws
 * InvalidOperationException.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable()]
    public class AppendPolygonVertexAction : BaseAction, IPlotItemModificationAction
    {
        private double X;

        private double Y;

        public AppendPolygonVertexAction(GateSelection selection, double x, double y)
            : base(selection)
        {
            this.X = x;
            this.Y = y;
        }

        public override String Description
        {
            get { return null; }
        }

        /// <summary>
        /// Narrows the base selection to a GateSelection with as, so any other selection type
        /// yields null.
        /// </summary>
        public new GateSelection Selection
        {
            get { return base.Selection as GateSelection; }
        }

        public bool StartsNewInteraction
        {
            get { return false; }
        }

        protected override void Execute(IModel model)
        {
            var visitor = new AppendVertexVisitor(this.X, this.Y);
            // Gates are visited in selection order. If one is of an unsupported kind, its
            // exception ends the loop, and gates visited before it keep their new vertex.
            foreach (var gate in this.Selection.GetGates(model))
            {
                gate.Accept(visitor);
            }
        }

        private class AppendVertexVisitor : IGateVisitor
        {
            private double X;

            private double Y;

            public AppendVertexVisitor(double x, double y)
            {
                this.X = x;
                this.Y = y;
            }

            public void Visit(PolygonalGate gate)
            {
                // Polygonal gates hold points in world units, so X goes through the first axis and
                // Y through the second. The gate therefore needs at least two axes.
                var xAxis = gate.Axes[0];
                var yAxis = gate.Axes[1];

                gate.Points.Add(new PointM(xAxis.LogicalToWorld(this.X), yAxis.LogicalToWorld(this.Y)));
            }

            public void Visit(RadarPolygonalGate gate)
            {
                // Radar polygonal gates store the values as given, with no axis conversion.
                gate.Points.Add(new PointM(this.X, this.Y));
            }

            public void Visit(BooleanGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(EllipticalGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(LinearGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(RadarEllipticalGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(RadarRectangularGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(RectangularGate gate)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
