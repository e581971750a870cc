/*
 * Defines the abstract per-mode behaviour a polygon gate hands work to: vertex move limits, handle
 * rectangles, hit testing, handle moves, label bounds, clipping and drawing. The gate's own
 * members forward to whichever strategy sits in InteractionStrategy. Each strategy keeps the gate
 * it was built with and reaches the layer through it.
 */
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
    public partial class PolygonPlotGate : QuadrantGate
    {
        /// <summary>
        /// The constructor leaves this unset, so it stays null until assigned; assigning it picks
        /// which mode handles hit testing, handle moves, label bounds and drawing.
        /// </summary>
        public PolygonGateStrategy InteractionStrategy { get; set; }

        public abstract class PolygonGateStrategy
        {
            private readonly PolygonPlotGate _gate;

            internal abstract Rect GetVertexMoveLimits(int index);
            
            public abstract Rect EdgeHandleRectangle { get; }

            public abstract Rect GetVertexHandleRectangle(int vertex);

            public abstract Rect GetLabelBounds();

            public abstract void MoveHandle(PolygonPlotGateHandle handle, Vector moveAmount);

            public abstract Rect GetLabelBounds(Rect labelRectangle);

            public abstract PlotElementHandle HitTest(Point displayPoint);

            public abstract bool IsSelectionHandle(int index);

            internal abstract void Draw(DrawingContext dc);

            public abstract int QuadrantHandleIndex { get; }

            public abstract bool IsQuadrantEdge(int index);

            internal abstract Geometry LabelDisplayClippingBoundary { get; }

            public PolygonPlotGate Gate => _gate;

            protected PolygonGateStrategy(PolygonPlotGate gate)
            {
                _gate = gate;
            }

            protected GateLayer Layer => Gate.Layer;
        }
    }
}
