using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Represents a plot gate in the shape of a rectangle.
    /// </summary>
    public class RectanglePlotGate : QuadrantGate
    {
        /// <summary>
        /// The four edges are stored as given and are never sorted, so X0 may be greater than X1
        /// and Y0 greater than Y1. Every method below handles both orders.
        /// </summary>
        private double _X0;
        private double _X1;
        private double _Y0;
        private double _Y1;

        internal RectanglePlotGate(GateLayer layer)
            : base(layer)
        {
        }

        /// <summary>
        /// The logical x-coordinate of the left edge of the rectangle.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The position of the left edge represented by <see cref="X0"/> does not necessarily
        /// align to the <see cref="PlotGate.X"/> coordinate of an <see cref="PlotItemPoint"/>.
        /// The axis of an <see cref="ItemPlot"/> can be scaled (e.g. inverted) which transforms
        /// the <see cref="PlotGate.X"/> coordinate, but the actual point value of the gate's coordinate
        /// remains unchanged.
        /// </para>
        /// <para>
        /// To hit test whether an <see cref="PlotItemPoint"/> is positioned within this gate,
        /// examine the polygons returned by <see cref="ItemPlot.GetPlotGateParts"/>, not whether
        /// the <see cref="PlotItemPoint"/> lies within the rectangle.
        /// </para>
        /// </remarks>
        public double X0
        {
            get { return _X0; }
            set
            {
                // A value within DoubleUtilities tolerance of the stored one is dropped, so no
                // change notification is raised for it.
                if (DoubleUtilities.AreClose(_X0, value))
                    return;
                _X0 = value;
                OnChanged();
            }
        }

        /// <summary>
        /// The logical x-coordinate of the right edge of the rectangle.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The position of the right edge represented by <see cref="X1"/> does not necessarily
        /// align to the <see cref="PlotGate.X"/> coordinate of an <see cref="PlotItemPoint"/>.
        /// The axis of an <see cref="ItemPlot"/> can be scaled (e.g. inverted) which transforms
        /// the <see cref="PlotGate.X"/> coordinate, but the actual point value of the gate's coordinate
        /// remains unchanged.
        /// </para>
        /// <para>
        /// To hit test whether an <see cref="PlotItemPoint"/> is positioned within this gate,
        /// examine the polygons returned by <see cref="ItemPlot.GetPlotGateParts"/>, not whether
        /// the <see cref="PlotItemPoint"/> lies within the rectangle.
        /// </para>
        /// </remarks>
        public double X1
        {
            get { return _X1; }
            set
            {
                if (DoubleUtilities.AreClose(_X1, value))
                    return;
                _X1 = value;
                OnChanged();
            }
        }

        /// <summary>
        /// The logical y-coordinate of the bottom edge of the rectangle.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The position of the bottom edge represented by <see cref="Y0"/> does not necessarily
        /// align to the <see cref="PlotGate.Y"/> coordinate of an <see cref="PlotItemPoint"/>.
        /// The axis of an <see cref="ItemPlot"/> can be scaled (e.g. inverted) which transforms
        /// the <see cref="PlotGate.Y"/> coordinate, but the actual point value of the gate's coordinate
        /// remains unchanged.
        /// </para>
        /// <para>
        /// To hit test whether an <see cref="PlotItemPoint"/> is positioned within this gate,
        /// examine the polygons returned by <see cref="ItemPlot.GetPlotGateParts"/>, not whether
        /// the <see cref="PlotItemPoint"/> lies within the rectangle.
        /// </para>
        /// </remarks>
        public double Y0
        {
            get { return _Y0; }
            set
            {
                if (DoubleUtilities.AreClose(_Y0, value))
                    return;
                _Y0 = value;
                OnChanged();
            }
        }

        /// <summary>
        /// The logical y-coordinate of the top edge of the rectangle.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The position of the top edge represented by <see cref="Y1"/> does not necessarily
        /// align to the <see cref="PlotGate.Y"/> coordinate of an <see cref="PlotItemPoint"/>.
        /// The axis of an <see cref="ItemPlot"/> can be scaled (e.g. inverted) which transforms
        /// the <see cref="PlotGate.Y"/> coordinate, but the actual point value of the gate's coordinate
        /// remains unchanged.
        /// </para>
        /// <para>
        /// To hit test whether an <see cref="PlotItemPoint"/> is positioned within this gate,
        /// examine the polygons returned by <see cref="ItemPlot.GetPlotGateParts"/>, not whether
        /// the <see cref="PlotItemPoint"/> lies within the rectangle.
        /// </para>
        /// </remarks>
        public double Y1
        {
            get { return _Y1; }
            set
            {
                if (DoubleUtilities.AreClose(_Y1, value))
                    return;
                _Y1 = value;
                OnChanged();
            }
        }

        internal Rect Shape
        {
            get
            {
                // GetCorners returns two opposite corners in display space. Rect normalises them,
                // so Shape always has a non-negative size whatever the order of the edges.
                Point[] c = GetCorners();
                return new Rect(c[0], c[1]);
            }
        }

        /// <summary>
        /// Indices into the array from GetHandles. A quadrant gate exposes only its intersection
        /// handle. A full rectangle exposes all eight handles, the four corners and the four edge
        /// midpoints.
        /// </summary>
        internal IEnumerable<int> SelectionHandles
        {
            get
            {
                switch (this.Quadrant)
                {
                    case Quadrant.TopLeft:
                    case Quadrant.TopRight:
                    case Quadrant.BottomLeft:
                    case Quadrant.BottomRight:
                        yield return this.QuadrantHandleIndex;
                        break;
                    case Quadrant.None:
                        for (int i = 0; i < 2 * 4; ++i)
                            yield return i;
                        break;
                    default:
                        throw new System.NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Gets the index of the handle for a gate with a specific <see cref="QuadrantGate.Quadrant"/>.
        /// </summary>
        public override int QuadrantHandleIndex
        {
            get
            {
                switch (this.Quadrant)
                {
                    // Even handle indices are corners. The corner chosen depends on whether each
                    // edge pair is reversed. For example, TopLeft with X0 <= X1 and Y0 <= Y1 gives
                    // 6, and reversing only X gives 0.
                    case Quadrant.TopLeft:
                        {
                            // QuadrantHandleIndex refers to a handle that remains at a constant
                            // logical corner of the graph even if the plot is scaled

                            if (X0 <= X1)
                                if (Y0 <= Y1)
                                    return 6;
                                else
                                    return 4;
                            else
                                if (Y0 <= Y1)
                                    return 0;
                                else
                                    return 2;
                        }
                    case Quadrant.TopRight:
                        {
                            if (X0 <= X1)
                                if (Y0 <= Y1)
                                    return 0;
                                else
                                    return 2;
                            else
                                if (Y0 <= Y1)
                                    return 6;
                                else
                                    return 4;
                        }
                    case Quadrant.BottomLeft:
                        {
                            if (X0 <= X1)
                                if (Y0 <= Y1)
                                    return 4;
                                else
                                    return 6;
                            else
                                if (Y0 <= Y1)
                                    return 2;
                                else
                                    return 0;
                        }
                    case Quadrant.BottomRight:
                        {
                            if (X0 <= X1)
                                if (Y0 <= Y1)
                                    return 2;
                                else
                                    return 0;
                            else
                                if (Y0 <= Y1)
                                    return 4;
                                else
                                    return 6;
                        }
                    // Quadrant.None has no single handle. Callers that index with this value must
                    // only do so for a quadrant gate.
                    default:
                        return -1;
                }
            }
        }

        protected override Point LabelOrigin
        {
            get
            {
                Point result = new Point();
                switch (this.Quadrant)
                {
                    // For a full rectangle the label sits at the smaller x and the larger y,
                    // whatever the order of the edges.
                    case Quadrant.None:
                        result = new Point(
                            System.Math.Min(X0, X1),
                            System.Math.Max(Y0, Y1) // account for the flipped y axis
                            );
                        break;
                    case Quadrant.TopLeft:
                    case Quadrant.TopRight:
                    case Quadrant.BottomLeft:
                    case Quadrant.BottomRight:
                        // Quadrant edges may lie outside the plot, so they are clamped before use
                        // to keep the label visible. With LogicalWidth 1024, X0 = -50 and X1 =
                        // 2000 become 0 and 1024.
                        double x0 = GetLabelPointBound(X0, true);
                        double x1 = GetLabelPointBound(X1, true);
                        double y0 = GetLabelPointBound(Y0, false);
                        double y1 = GetLabelPointBound(Y1, false);
                        result = new Point(System.Math.Min(x0, x1), System.Math.Max(y0, y1));
                        break;
                }
                return result;
            }
        }

        protected override bool IsGateGraphInLogicalRigion()
        {
            Rect logicalRigionRect = new Rect(new Point(0, 0), new Size(1024, 1024));
            Rect rect = new Rect(new Point(X0, Y0), new Point(X1, Y1));

            // True when the rectangle overlaps the fixed 1024 by 1024 logical area. Rect
            // normalises reversed edges first.
            if (logicalRigionRect.IntersectsWith(rect))
                return true;
            else
                return false;
        }

        public override Rect GetLabelBounds()
        {
            switch (this.Quadrant)
            {
                case Quadrant.None:
                    return base.GetLabelBounds();
                case Quadrant.TopLeft:
                case Quadrant.TopRight:
                case Quadrant.BottomLeft:
                case Quadrant.BottomRight:
                    double x0 = GetLabelPointBound(X0, true);
                    double x1 = GetLabelPointBound(X1, true);
                    double y0 = GetLabelPointBound(Y0, false);
                    double y1 = GetLabelPointBound(Y1, false);
                    // Rect normalises the clamped corners, so reversed edges still give a valid
                    // bounds rectangle for the label.
                    return new Rect(new Point(x0, y0), new Point(x1, y1));
                default:
                    throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Clamps a logical coordinate to the range 0 to the plot's logical width or height. A
        /// value equal to the size is returned as the size itself, so the range is inclusive at
        /// both ends.
        /// </summary>
        private double GetLabelPointBound(double coordinate, bool width)
        {
            double size = (width ? Layer.LogicalWidth : Layer.LogicalHeight);
            double bound = coordinate;
            if (bound >= 0 && bound < size)
            {
                return bound;
            }
            if (bound < 0)
            {
                bound = 0;
            }
            else
            {
                bound = size;
            }
            return bound;
        }

        /// <summary>
        /// Determines whether a point in display space lies on or inside the gate.
        /// </summary>
        /// <param name="displayPoint">A logical coordinate to hit test.</param>
        /// <returns>If <paramref name="displayPoint"/> lies on or inside the gate, a
        /// value indicating how to draw the gate with respect to the inside and outside
        /// regions; otherwise, <see cref="PlotElementHandle.Empty"/>.</returns>
        public override PlotElementHandle HitTest(Point displayPoint)
        {
            switch (this.Quadrant)
            {
                case Quadrant.None:
                    return HitTestRectangle(displayPoint);
                case Quadrant.TopLeft:
                case Quadrant.TopRight:
                case Quadrant.BottomLeft:
                case Quadrant.BottomRight:
                    return HitTestQuadrantRectangle(displayPoint);
                default:
                    throw new System.NotSupportedException();
            }
        }

        public override PlotElementHandle CreateHandle(PlotElementHandleType handleType)
        {
            return new RectanglePlotGateHandle(this, handleType);
        }
        public override PlotElementHandle CreateHandle(PlotElementHandleType handleType, int index)
        {
            return new RectanglePlotGateHandle(this, handleType, index);
        }
        /// <summary>
        /// The base class runs even for a zero move. Only the geometry update is skipped when both
        /// components are within tolerance of zero.
        /// </summary>
        public override void MoveHandle(PlotElementHandle handle, Vector moveAmount)
        {
            base.MoveHandle(handle, moveAmount);
            if (DoubleUtilities.IsZero(moveAmount.X) && DoubleUtilities.IsZero(moveAmount.Y))
                return;

            switch (handle.HandleType)
            {
                case PlotElementHandleType.Vertex:
                // An Intersection handle carries a vertex index, not a handle index, so it is
                // moved exactly like a corner.
                case PlotElementHandleType.Intersection:
                    MoveVertexHandle(handle.Index, moveAmount);
                    break;
                case PlotElementHandleType.Edge:
                    MoveEdgeHandle(handle.Index, moveAmount);
                    break;
                case PlotElementHandleType.Center:
                    MoveCenterHandle(moveAmount);
                    break;
            }
        }

        public override Rect GetHandleRectangle(PlotElementHandle handle)
        {
            // GetHandleCursor passes the handle on without this check.
            if (handle == null)
                throw new System.ArgumentNullException("handle");
            switch (handle.HandleType)
            {
                case PlotElementHandleType.Vertex:
                case PlotElementHandleType.Intersection:
                    return RectangleGateVisual.GetVertexHandleRectangle(handle.Index, X0, Y0, X1, Y1);
                case PlotElementHandleType.Edge:
                    return RectangleGateVisual.GetEdgeHandleRectangle(handle.Index, X0, Y0, X1, Y1);
                case PlotElementHandleType.Center:
                    return RectangleGateVisual.GetCenterHandleRectangle(X0, Y0, X1, Y1);
                default:
                    return base.GetHandleRectangle(handle);
            }
        }
        public override string GetHandleCursor(PlotElementHandle handle)
        {
            return RectangleGateVisual.GetHandleCursor(handle, X0, Y0, X1, Y1);
        }

        internal override void Draw(DrawingContext dc)
        {
            // The label is drawn first so the gate lines paint over it.
            DrawLabel(dc);

            Rect rectangle = Shape;
            Pen pen = Layer.Pen;

            // Draws the gate
            // only draw the edges of the rectangle included in the quadrant
            switch (this.Quadrant)
            {
                case Quadrant.TopLeft:
                    GateVisual.DrawLine(dc, pen, rectangle.BottomLeft, rectangle.BottomRight);
                    break;
                case Quadrant.TopRight:
                    GateVisual.DrawLine(dc, pen, rectangle.BottomLeft, rectangle.TopLeft);
                    break;
                case Quadrant.BottomLeft:
                    GateVisual.DrawLine(dc, pen, rectangle.TopRight, rectangle.BottomRight);
                    break;
                case Quadrant.BottomRight:
                    GateVisual.DrawLine(dc, pen, rectangle.TopLeft, rectangle.TopRight);
                    break;
                case Quadrant.None:
                    GateVisual.DrawRectangle(dc, null, pen, rectangle);
                    break;
                default:
                    throw new System.NotSupportedException();
            }

            // Handles are drawn only while the gate is highlighted or under the pointer.
            if (Highlight || Rollover)
            {
                // Draws the handles
                Point[] handles = GetHandles();
                foreach (int index in SelectionHandles)
                    GateVisual.DrawHandle(this, dc, handles[index]);
            }
        }

        /// <summary>
        /// Vertex index mapping: 0 = (X0, Y0), 1 = (X0, Y1), 2 = (X1, Y1), 3 = (X1, Y0). Each
        /// setter raises its own change notification, so a corner drag can raise two.
        /// </summary>
        private void MoveVertexHandle(int vertex, Vector amount)
        {
            switch (vertex)
            {
                case 0:
                    X0 += amount.X;
                    Y0 += amount.Y;
                    break;
                case 1:
                    X0 += amount.X;
                    Y1 += amount.Y;
                    break;
                case 2:
                    X1 += amount.X;
                    Y1 += amount.Y;
                    break;
                case 3:
                    X1 += amount.X;
                    Y0 += amount.Y;
                    break;
                default:
                    throw new System.NotSupportedException();
            }
        }
        /// <summary>
        /// Edge index mapping: 0 = X0, 1 = Y1, 2 = X1, 3 = Y0. Only the axis that edge controls
        /// takes the move amount.
        /// </summary>
        private void MoveEdgeHandle(int edge, Vector amount)
        {
            switch (edge)
            {
                case 0:
                    X0 += amount.X;
                    break;
                case 1:
                    Y1 += amount.Y;
                    break;
                case 2:
                    X1 += amount.X;
                    break;
                case 3:
                    Y0 += amount.Y;
                    break;
                default:
                    throw new System.NotSupportedException();
            }
        }
        /// <summary>
        /// All four edges shift by the same amount, so size and orientation are kept. Up to four
        /// change notifications are raised.
        /// </summary>
        private void MoveCenterHandle(Vector amount)
        {
            X0 += amount.X;
            X1 += amount.X;
            Y0 += amount.Y;
            Y1 += amount.Y;
        }

        private PlotElementHandle HitTestRectangle(Point displayPoint)
        {
            Point[] handles = GetHandles();

            // Handles are tested before the label and the body, so a handle wins where they
            // overlap.
            PlotElementHandle hit = RectangleGateVisual.HitTestHandles(this, handles, displayPoint);
            if (!hit.IsEmpty)
                return hit;
            if (HitTestLabel(displayPoint))
                return CreateHandle(PlotElementHandleType.Label);

            Rect rectangle = Shape;
            if (PlotUtilities.IsPointInRectangle(displayPoint, rectangle, Layer.ClickSlop))
            {
                hit = CreateHandle(PlotElementHandleType.Center);
                // Shrinking by ClickSlop separates the border band from the interior. A point on
                // the border is opaque, and a point well inside is marked transparent.
                rectangle.Inflate(-Layer.ClickSlop, -Layer.ClickSlop);
                hit.IsTransparent = PlotUtilities.IsPointInRectangle(displayPoint, rectangle, 0);
                return hit;
            }
            return PlotElementHandle.Empty;
        }
        private PlotElementHandle HitTestQuadrantRectangle(Point displayPoint)
        {
            Point[] handles = GetHandles();
            // Only the intersection handle can be grabbed in quadrant mode. It maps to a vertex
            // index so that it matches the Intersection handle check.
            int index = QuadrantHandleIndex;
            if (GateVisual.HitTestHandle(this, handles[index], displayPoint))
                return CreateHandle(PlotElementHandleType.Intersection, RectangleGateVisual.HandleIndexToVertexIndex(index));

            // Handle indices run around the rectangle, so a step of 2 reaches the next corner,
            // with wraparound. The rectangle between the two corners is the edge line, widened by
            // ClickSlop.
            int oppositeIndex = index + 2;
            if (oppositeIndex >= handles.Length)
                oppositeIndex -= handles.Length;

            if (PlotUtilities.IsPointInRectangle(displayPoint, new Rect(handles[index], handles[oppositeIndex]), Layer.ClickSlop))
                return CreateHandle(PlotElementHandleType.Edge, RectangleGateVisual.HandleIndexToEdgeIndex(index + 1));

            // Same test for the corner on the other side of the intersection, giving the second
            // edge that meets there.
            oppositeIndex = index - 2;
            if (oppositeIndex < 0)
                oppositeIndex += handles.Length;

            if (PlotUtilities.IsPointInRectangle(displayPoint, new Rect(handles[index], handles[oppositeIndex]), Layer.ClickSlop))
                return CreateHandle(PlotElementHandleType.Edge, RectangleGateVisual.HandleIndexToEdgeIndex(oppositeIndex + 1));

            // The label is tested after the edges, so an edge wins where they overlap.
            if (HitTestLabel(displayPoint))
                return CreateHandle(PlotElementHandleType.Label);

            return PlotElementHandle.Empty;
        }

        private Point[] GetHandles()
        {
            Point[] corners = GetCorners();
            return RectangleGateVisual.GetHandles(corners);
        }

        /// <summary>
        /// Returns two opposite corners in display space. In quadrant mode the edges away from the
        /// intersection are pushed to the plot's extents (0 or the logical width or height). The
        /// edge that is replaced depends on the edge order, so the user's corner always survives.
        /// </summary>
        private Point[] GetCorners()
        {
            // This method transforms the edge(s) of
            // the quadrant rectangle to the corners of the graph if necessary

            double x0 = X0;
            double y0 = Y0;
            double x1 = X1;
            double y1 = Y1;

            switch (this.Quadrant)
            {
                case Quadrant.TopLeft:
                    {
                        // Whichever of x0 and x1 is smaller is the left edge, and that one is
                        // replaced.
                        if (x0 <= x1)
                            x0 = 0;
                        else
                            x1 = 0;

                        if (y0 <= y1)
                            y1 = Layer.LogicalHeight;
                        else
                            y0 = Layer.LogicalHeight;
                        break;
                    }
                case Quadrant.TopRight:
                    {
                        if (x0 <= x1)
                            x1 = Layer.LogicalWidth;
                        else
                            x0 = Layer.LogicalWidth;

                        if (y0 <= y1)
                            y1 = Layer.LogicalHeight;
                        else
                            y0 = Layer.LogicalHeight;
                        break;
                    }
                case Quadrant.BottomLeft:
                    {
                        if (x0 <= x1)
                            x0 = 0;
                        else
                            x1 = 0;

                        if (y0 <= y1)
                            y0 = 0;
                        else
                            y1 = 0;
                        break;
                    }
                case Quadrant.BottomRight:
                    {
                        if (x0 <= x1)
                            x1 = Layer.LogicalWidth;
                        else
                            x0 = Layer.LogicalWidth;

                        if (y0 <= y1)
                            y0 = 0;
                        else
                            y1 = 0;
                        break;
                    }
                case Quadrant.None:
                    {
                        break;
                    }
                default:
                    throw new System.NotSupportedException();
            }

            // The conversion to display space happens after clamping, so axis scaling or inversion
            // applies to the final corners.
            Point p0 = Layer.LogicalToDisplay(new Point(x0, y0), true);
            Point p1 = Layer.LogicalToDisplay(new Point(x1, y1), true);

            return new Point[] { p0, p1 };
        }
    }
}
