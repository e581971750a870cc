/*
 * Builds handles for a rectangle gate, rejecting an index that does not fit the gate when the
 * handle is made. Label handles are kept within the gate's label bounds while they are dragged,
 * while other handles use the base move limits.
 */
using System.Windows;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Represents a handle used to manipulate the vertices and edges of a rectangle gate.
    /// </summary>
    public class RectanglePlotGateHandle : PlotGateHandle
    {
        public RectanglePlotGateHandle(RectanglePlotGate gate, PlotElementHandleType handleType)
            : base(gate, handleType)
        { }
        public RectanglePlotGateHandle(RectanglePlotGate gate, PlotElementHandleType handleType, int index)
            : base(gate, handleType, index)
        {
            if (handleType == PlotElementHandleType.Intersection)
            {
                // QuadrantHandleIndex gives 0, 2, 4 or 6, so the vertex index must be half of it;
                // for example, handle index 6 passes only with index 3.
                if (gate.Quadrant == Quadrant.None || gate.QuadrantHandleIndex != index * 2)
                {
                    throw new System.ArgumentException("The Intersection handle type is only valid for the intersection point of a quadrant rectangle gate.", "handleType");
                }
            }
            // Vertices and edges are numbered 0 to 3. This check runs after the Intersection test,
            // so a mismatched Intersection index raises that error first.
            if (index > 3)
            {
                throw new System.ArgumentOutOfRangeException("index");
            }
        }

        public new RectanglePlotGate Element
        {
            get { return (RectanglePlotGate)base.Element; }
        }

        /// <summary>
        /// For quadrant gates, GetLabelBounds clamps the edges to the layer's logical size.
        /// </summary>
        protected override Rect GetMoveLimits(Point trackingOrigin, Point trackingPosition, Rect handleRectangle)
        {
            return (HandleType != PlotElementHandleType.Label) ?
                base.GetMoveLimits(trackingOrigin, trackingPosition, handleRectangle) :
                Element.GetLabelBounds();
        }
    }
}
