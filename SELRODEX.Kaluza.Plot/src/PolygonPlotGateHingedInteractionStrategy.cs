/*
 * Drives one gate of a hinged quadrant set through a three-entry Shape built once from
 * Gate.Points: a border point, the shared corner at index 1, and a second border point. A corner
 * drag is first constrained by HingedGateHelper in world units. Every gate in QuadrantGates then
 * moves its corner by the same amount and slides its two border points so each edge keeps its
 * slope. LimitLocation stops a border point from passing the points on the crossing sides, some of
 * which live in the diagonal gate's Shape. Edge drags become one-axis corner drags, and labels are
 * fitted between two rays taken from Gate.Points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using LineSegment = SELRODEX.Kaluza.Model.LineSegment;

namespace SELRODEX.Kaluza.Plot
{
    public partial class PolygonPlotGate : QuadrantGate
    {
        /// <summary>
        /// One of four quadrant gates that share a hinge corner (Shape[1]). Each Shape holds three
        /// points: a border point, the corner and another border point. Neighbors change through
        /// DiagonalStrategy and QuadrantGates.
        /// </summary>
        public class PolygonGateStrategyHinged : PolygonGateStrategy
        {
            /// <summary>
            /// Supplies the LowerLeft axes used by WorldToLogical and LogicalToWorld, and is handed
            /// to a new HingedGateHelper on every corner drag.
            /// </summary>
            private readonly HingedGateConstraint _constraint;

            /// <summary>
            /// CalculateShape reads Gate.Points and Gate.Quadrant here, so both are taken as they
            /// are at construction; with Quadrant.None and any points it throws
            /// NotImplementedException.
            /// </summary>
            public PolygonGateStrategyHinged(PolygonPlotGate gate, HingedGateConstraint constraint) : base(gate)
            {
                _constraint = constraint;
                // Shape is built once from Points when the strategy is created; later point
                // changes do not rebuild it.
                CalculateShape();
            }

            /// <summary>
            /// Which Shape index lies on the vertical split line for each quadrant; the order
            /// inside Shape differs by quadrant.
            /// </summary>
            internal static int GetQuadrantVerticalEdgeIndex(PolygonPlotGate gate)
            {
                // TopLeft 0 and BottomLeft 2 are the points LimitLocation restrains with
                // LimitLocationLeft; TopRight 2 and BottomRight 0 are the ones it restrains with
                // LimitLocationRight.
                switch (gate.Quadrant)
                {
                    // Across this method and GetQuadrantHorizontalEdgeIndex each quadrant gets
                    // index 0 once and index 2 once, so together they name both border ends of
                    // Shape and never the corner at 1.
                    case Quadrant.TopLeft:
                        return 0;
                    case Quadrant.TopRight:
                        return 2;
                    case Quadrant.BottomLeft:
                        return 2;
                    case Quadrant.BottomRight:
                        return 0;
                    default:
                        throw new NotSupportedException();
                }
            }

            /// <summary>
            /// Returns the Shape index that LimitLocation restrains with LimitLocationTop or
            /// LimitLocationBottom: TopLeft 2 and TopRight 0 go to the top, BottomLeft 0 and
            /// BottomRight 2 to the bottom.
            /// </summary>
            internal static int GetQuadrantHorizontalEdgeIndex(PolygonPlotGate gate)
            {
                switch (gate.Quadrant)
                {
                    case Quadrant.TopLeft:
                        return 2;
                    case Quadrant.TopRight:
                        return 0;
                    case Quadrant.BottomLeft:
                        return 0;
                    case Quadrant.BottomRight:
                        return 2;
                    default:
                        throw new NotSupportedException();
                }
            }

            internal override Rect GetVertexMoveLimits(int index)
            {
                // Each non-corner result is a zero-thickness strip along one plot side. Example on
                // a 1024 by 1024 layer: TopLeft index 0 gives Rect(0, 0, 0, 1024), so Left and
                // Right are both 0 and y may run from 0 to 1024, the x = 0 side; TopLeft index 2
                // gives Rect(0, 1024, 1024, 0), the y = 1024 side.
                double left = 0;
                double top = 0;
                double right = 0;
                double bottom = 0;
                // A vertex outside the plot is not limited at all (infinite rect). Note the rect
                // is built from left, top, right, bottom passed as x, y, width, height.
                if (LineSegment.IsInRange(0, Layer.LogicalWidth, Shape[index].X) && LineSegment.IsInRange(0, Layer.LogicalHeight, Shape[index].Y))
                {
                    switch (Gate.Quadrant)
                    {
                        case Quadrant.TopLeft:
                            if (index == 0)
                            {
                                bottom = Layer.LogicalHeight;
                            }
                            else if (index == 1)
                            {
                                // Index 1 is the corner; in every quadrant it gets the whole plot,
                                // Rect(0, 0, W, H).
                                left = 0;
                                top = 0;
                                right = Layer.LogicalWidth;
                                bottom = Layer.LogicalHeight;
                            }
                            else if (index == 2)
                            {
                                top = Layer.LogicalHeight;
                                right = Layer.LogicalWidth;
                            }
                            break;
                        // TopRight index 0 is held to the y = H side and index 2 to the x = W
                        // side, matching the top, corner, right order built by CalculateShape.
                        case Quadrant.TopRight:
                            if (index == 0)
                            {
                                top = Layer.LogicalHeight;
                                right = Layer.LogicalWidth;
                            }
                            else if (index == 1)
                            {
                                left = 0;
                                top = 0;
                                right = Layer.LogicalWidth;
                                bottom = Layer.LogicalHeight;
                            }
                            else if (index == 2)
                            {
                                left = Layer.LogicalWidth;
                                bottom = Layer.LogicalHeight;
                            }
                            break;
                        // BottomLeft index 0 is held to y = 0, Rect(0, 0, W, 0), and index 2 to x
                        // = 0, Rect(0, 0, 0, H).
                        case Quadrant.BottomLeft:
                            if (index == 0)
                            {
                                right = Layer.LogicalWidth;
                            }
                            else if (index == 1)
                            {
                                left = 0;
                                top = 0;
                                right = Layer.LogicalWidth;
                                bottom = Layer.LogicalHeight;
                            }
                            else if (index == 2)
                            {
                                bottom = Layer.LogicalHeight;
                            }
                            break;
                        // BottomRight index 0 is held to x = W, Rect(W, 0, 0, H), and index 2 to y
                        // = 0, Rect(0, 0, W, 0).
                        case Quadrant.BottomRight:
                            if (index == 0)
                            {
                                left = Layer.LogicalWidth;
                                bottom = Layer.LogicalHeight;
                            }
                            else if (index == 1)
                            {
                                left = 0;
                                top = 0;
                                right = Layer.LogicalWidth;
                                bottom = Layer.LogicalHeight;
                            }
                            else if (index == 2)
                            {
                                right = Layer.LogicalWidth;
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    return new Rect(Double.NegativeInfinity, Double.NegativeInfinity, Double.PositiveInfinity, Double.PositiveInfinity);
                }

                // An index other than 0, 1 or 2, or Quadrant.None, leaves all four values at zero
                // and gives Rect(0, 0, 0, 0).
                return new Rect(left, top, right, bottom);
            }
                        
            /// <summary>
            /// The edge handle is anchored at Shape[1], the corner, whichever edge was grabbed,
            /// since an edge drag is carried out as a corner move.
            /// </summary>
            public override Rect EdgeHandleRectangle
            {
                get
                {
                    var edge = Shape[QuadrantHandleIndex];
                    return new Rect(edge.X, edge.Y, 0, 0);
                }
            }

            /// <summary>
            /// Vertex handles read Shape, not Gate.Points, so they follow the border points as
            /// moved by MoveVertexHandle; an index outside Shape throws.
            /// </summary>
            public override Rect GetVertexHandleRectangle(int vertex)
            {
                var point = Shape[vertex];
                return new Rect(point.X, point.Y, 0, 0);
            }

            /// <summary>
            /// Only Shape changes here; Gate.Points keeps its values.
            /// </summary>
            private void MoveVertexHandle(int vertex, Vector amount)
            {
                // The border constraint is applied after the move so a dragged border vertex
                // cannot slide past a neighbor's border point.
                Shape[vertex] = new PointM(Shape[vertex].X + amount.X, Shape[vertex].Y + amount.Y);
                RestrainVertex(vertex);
            }

            private void RestrainVertex(int vertex)
            {
                LimitLocation(vertex);
            }

            /// <summary>
            /// Vertex 0 and every other index are split by quadrant so each call restrains a point
            /// this gate owns: TopLeft 0 is its left point and 2 its top point, TopRight 0 top and
            /// 2 right, BottomLeft 0 bottom and 2 left, BottomRight 0 right and 2 bottom.
            /// </summary>
            private void LimitLocation(int vertex)
            {
                switch (Gate.Quadrant)
                {
                    case Quadrant.TopLeft:
                        if (vertex == 0)
                        {
                            LimitLocationLeft();
                        }
                        else
                        {
                            LimitLocationTop();
                        }
                        break;
                    case Quadrant.TopRight:
                        if (vertex == 0)
                        {
                            LimitLocationTop();
                        }
                        else
                        {
                            LimitLocationRight();
                        }
                        break;
                    case Quadrant.BottomLeft:
                        if (vertex == 0)
                        {
                            LimitLocationBottom();
                        }
                        else
                        {
                            LimitLocationLeft();
                        }
                        break;
                    case Quadrant.BottomRight:
                        if (vertex == 0)
                        {
                            LimitLocationRight();
                        }
                        else
                        {
                            LimitLocationBottom();
                        }
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }

            /// <summary>
            /// The shared border point on each side belongs to this gate or to the diagonal gate
            /// depending on the quadrant, so reads and writes are routed to whichever owns it.
            /// </summary>
            private PointM LeftBorderIntersection
            {
                get
                {
                    switch (Gate.Quadrant)
                    {
                        case Quadrant.TopLeft:
                            return Shape[0];
                        case Quadrant.TopRight:
                            return DiagonalStrategy.Shape[2];
                        case Quadrant.BottomLeft:
                            return Shape[2];
                        case Quadrant.BottomRight:
                            return DiagonalStrategy.Shape[0];
                        default:
                            throw new NotSupportedException();
                    }
                }
                set
                {
                    // For TopRight and BottomRight this setter writes into the other gate's Shape,
                    // so restraining one gate can move a point that the other gate draws and hit
                    // tests.
                    switch (Gate.Quadrant)
                    {
                        case Quadrant.TopLeft:
                            Shape[0] = value;
                            break;
                        case Quadrant.TopRight:
                            DiagonalStrategy.Shape[2] = value;
                            break;
                        case Quadrant.BottomLeft:
                            Shape[2] = value;
                            break;
                        case Quadrant.BottomRight:
                            DiagonalStrategy.Shape[0] = value;
                            break;
                        default:
                            throw new NotSupportedException();
                    }
                }
            }

            private PointM RightBorderIntersection
            {
                get
                {
                    // The left-hand quadrants read their right point from the QuadrantTag gate,
                    // which needs that gate's Shape to be filled; an empty Shape there throws on
                    // the index.
                    switch (Gate.Quadrant)
                    {
                        case Quadrant.TopLeft:
                            return DiagonalStrategy.Shape[0];
                        case Quadrant.TopRight:
                            return Shape[2];
                        case Quadrant.BottomLeft:
                            return DiagonalStrategy.Shape[2];
                        case Quadrant.BottomRight:
                            return Shape[0];
                        default:
                            throw new NotSupportedException();
                    }
                }
                set
                {
                    switch (Gate.Quadrant)
                    {
                        case Quadrant.TopLeft:
                            DiagonalStrategy.Shape[0] = value;
                            break;
                        case Quadrant.TopRight:
                            Shape[2] = value;
                            break;
                        case Quadrant.BottomLeft:
                            DiagonalStrategy.Shape[2] = value;
                            break;
                        case Quadrant.BottomRight:
                            Shape[0] = value;
                            break;
                        default:
                            throw new NotSupportedException();
                    }
                }
            }

            private PointM BottomBorderIntersection
            {
                get
                {
                    // Only the bottom quadrants own a bottom point; the top quadrants take it from
                    // the other gate. LimitLocationVertical reads it as the lower bound for a side
                    // point.
                    switch (Gate.Quadrant)
                    {
                        case Quadrant.TopLeft:
                            return DiagonalStrategy.Shape[2];
                        case Quadrant.TopRight:
                            return DiagonalStrategy.Shape[0];
                        case Quadrant.BottomLeft:
                            return Shape[0];
                        case Quadrant.BottomRight:
                            return Shape[2];
                        default:
                            throw new NotSupportedException();
                    }
                }
                set
                {
                    switch (Gate.Quadrant)
                    {
                        case Quadrant.TopLeft:
                            DiagonalStrategy.Shape[2] = value;
                            break;
                        case Quadrant.TopRight:
                            DiagonalStrategy.Shape[0] = value;
                            break;
                        case Quadrant.BottomLeft:
                            Shape[0] = value;
                            break;
                        case Quadrant.BottomRight:
                            Shape[2] = value;
                            break;
                        default:
                            throw new NotSupportedException();
                    }
                }
            }

            private PointM TopBorderIntersection
            {
                get
                {
                    // The top quadrants own the top point, and LimitLocationVertical uses it as
                    // the upper bound for a side point; the bottom quadrants read it from the
                    // other gate.
                    switch (Gate.Quadrant)
                    {
                        case Quadrant.TopLeft:
                            return Shape[2];
                        case Quadrant.TopRight:
                            return Shape[0];
                        case Quadrant.BottomLeft:
                            return DiagonalStrategy.Shape[0];
                        case Quadrant.BottomRight:
                            return DiagonalStrategy.Shape[2];
                        default:
                            throw new NotSupportedException();
                    }
                }
                set
                {
                    switch (Gate.Quadrant)
                    {
                        case Quadrant.TopLeft:
                            Shape[2] = value;
                            break;
                        case Quadrant.TopRight:
                            Shape[0] = value;
                            break;
                        case Quadrant.BottomLeft:
                            DiagonalStrategy.Shape[0] = value;
                            break;
                        case Quadrant.BottomRight:
                            DiagonalStrategy.Shape[2] = value;
                            break;
                        default:
                            throw new NotSupportedException();
                    }
                }
            }

            private PolygonGateStrategyHinged DiagonalStrategy
            {
                get
                {
                    {
                        // Requires QuadrantTag to be a PolygonPlotGate using the hinged strategy;
                        // otherwise this throws a null reference.
                        var gate = Gate.QuadrantTag as PolygonPlotGate;
                        return gate.InteractionStrategy as PolygonGateStrategyHinged;
                    }
                }
            }

            /// <summary>
            /// Each LimitLocation helper reads a border point, clamps it against the points on the
            /// two crossing sides, and writes it back through the same property, so the result
            /// lands in whichever Shape owns that point.
            /// </summary>
            private void LimitLocationLeft()
            {
                LeftBorderIntersection = LimitLocationVertical(LeftBorderIntersection);
            }

            private void LimitLocationRight()
            {
                RightBorderIntersection = LimitLocationVertical(RightBorderIntersection);
            }

            private void LimitLocationBottom()
            {
                BottomBorderIntersection = LimitLocationHorizontal(BottomBorderIntersection);
            }

            private void LimitLocationTop()
            {
                TopBorderIntersection = LimitLocationHorizontal(TopBorderIntersection);
            }

            /// <summary>
            /// A point on a horizontal border is kept between the left and right border points when
            /// it shares their y, so it cannot pass a corner of the plot.
            /// </summary>
            private PointM LimitLocationHorizontal(PointM input)
            {
                // Example: the top point sits at (-50, 1024) and the left point at (0, 1024); the
                // y values match, so x becomes max(0, -50) = 0 and the top point stops at the plot
                // corner. When the y values differ, x is left alone.
                var left = LeftBorderIntersection;
                var right = RightBorderIntersection;
                var x = input.X;
                if (input.Y.AreClose(left.Y))
                    x = Math.Max(left.X, x);
                if (input.Y.AreClose(right.Y))
                    x = Math.Min(right.X, x);
                return new PointM(x, input.Y);
            }

            private PointM LimitLocationVertical(PointM input)
            {
                // Example: the left point is dragged to (0, 1100) while the top point is at (0,
                // 1024); the x values match, so y becomes min(1024, 1100) = 1024. A bottom point
                // at (300, 0) has another x and sets no lower bound.
                var top = TopBorderIntersection;
                var bottom = BottomBorderIntersection;
                var y = input.Y;
                if (input.X.AreClose(bottom.X))
                    y = Math.Max(bottom.Y, y);
                if (input.X.AreClose(top.X))
                    y = Math.Min(top.Y, y);
                return new PointM(input.X, y);
            }

            private void MoveIntersectionHandle(Vector amount)
            {
                // Example: corner at (500, 500) dragged by (30, 0); if the constraint brings it
                // back to (520, 500), amount is recomputed as (20, 0) and every quadrant gate
                // below moves by that.
                var handlePoint = PlotUtilities.ToPoint(Shape[1]) + amount;
                // A new helper is made for each drag step from the same constraint, so it keeps no
                // state between steps.
                var helper = new HingedGateHelper(_constraint);
                // The corner is checked in world coordinates by the hinged constraint, then the
                // move is recomputed from the constrained position.
                handlePoint = PlotUtilities.ToPoint(WorldToLogical(helper.ConstraintCenter(LogicalToWorld(PlotUtilities.ToPointM(handlePoint)))));
                amount = new Vector(handlePoint.X - Shape[1].X, handlePoint.Y - Shape[1].Y);
                // Each entry is cast to PolygonPlotGate and its strategy to the hinged type; an
                // entry of another gate type throws on the cast, and a gate with a different
                // strategy fails on the null strategy.
                foreach (PolygonPlotGate other in Gate.QuadrantGates)
                {
                    var strategy = other.InteractionStrategy as PolygonGateStrategyHinged;
                    var center = strategy.QuadrantHandleIndex;
                    var ver = GetQuadrantVerticalEdgeIndex(other);
                    // Edge amounts are computed before the corner moves, since they read the old
                    // corner position.
                    var verAmount = strategy.MoveQuadrantVerticalEdge(other, center, ver, amount);
                    var hor = GetQuadrantHorizontalEdgeIndex(other);
                    var horAmount = strategy.MoveQuadrantHorizontalEdge(other, center, hor, amount);
                    // The corner moves by the full constrained amount. The two border points then
                    // move by their own amounts and are restrained, which may also change points
                    // held in the other gate's Shape.
                    strategy.Shape[center] = new PointM(strategy.Shape[center].X + amount.X, strategy.Shape[center].Y + amount.Y);
                    strategy.MoveVertexHandle(ver, verAmount);
                    strategy.MoveVertexHandle(hor, horAmount);
                }
            }

            private Vector MoveQuadrantVerticalEdge(PolygonPlotGate gate, int center, int edge, Vector amount)
            {
                // Used for a point on a left or right side. Such a point may only move in y, so
                // the result has x = 0 unless the corner crosses the point.
                var strategy = gate.InteractionStrategy as PolygonGateStrategyHinged;
                var o = strategy.Shape[center];
                var edgePos = strategy.Shape[edge];
                var dx = edgePos.X - o.X;
                var dy = edgePos.Y - o.Y;
                // dx2 is the x distance from the corner's new position to the point.
                var dx2 = dx - amount.X;
                // If the move carries the corner past the edge point in x, the edge point just
                // follows the full move.
                if(!DoubleUtilities.IsZero(dx) && !DoubleUtilities.IsZero(dx2) && Math.Sign(dx) != Math.Sign(dx2))
                {
                    return amount;
                }
                // Keeps the edge point on the line through the corner: its new y is the old slope
                // applied to the new x distance. Example: dx 10, dy 20, move x 5 gives y 10
                // relative to the corner.
                var y = !DoubleUtilities.IsZero(dx) ? (dx - amount.X) * dy / dx : 0;
                // ny is the offset added to the corner's new y. When dx is zero the offset is 0,
                // so the point takes the corner's new y.
                var ny = o.Y + amount.Y + y;
                // The limits come from the gate's strategy through GetVertexMoveLimits. For a side
                // point they form a strip such as x = 0 with y from 0 to H, so Left and Right both
                // equal the side's x.
                var limit = gate.GetVertexMoveLimits(edge);
                // The y clamp applies only while the point lies on a left or right limit, within a
                // 1e-5 tolerance.
                if (edgePos.X.AreClose(limit.Left, 1e-05) || edgePos.X.AreClose(limit.Right, 1e-05))
                {
                    if (LineSegment.IsInRange(limit.Top, limit.Bottom, edgePos.Y))
                    {
                        if (ny < limit.Top)
                            ny = limit.Top;
                        if (ny > limit.Bottom)
                            ny = limit.Bottom;
                    }
                }
                // Example: corner (500, 500), point (0, 900), move (0, 200) gives dx -500, dy 400,
                // dx2 -500 and an offset of 400, so ny is 1100. The point lies on Left = 0 of
                // Rect(0, 0, 0, 1024), so ny is cut to 1024 and (0, 124) is returned.
                return new Vector(0, ny - edgePos.Y);
            }

            /// <summary>
            /// Mirror of MoveQuadrantVerticalEdge for a top or bottom point. Example: corner (500,
            /// 500), point (700, 1024), move (0, 100) give dx 200, dy 524 and dy2 424. The offset
            /// is 424 * 200 / 524, about 161.8, so nx is about 661.8 and the point moves about
            /// -38.2 in x.
            /// </summary>
            private Vector MoveQuadrantHorizontalEdge(PolygonPlotGate gate, int center, int edge, Vector amount)
            {
                var strategy = gate.InteractionStrategy as PolygonGateStrategyHinged;
                var o = strategy.Shape[center];
                var edgePos = strategy.Shape[edge];
                var dx = edgePos.X - o.X;
                var dy = edgePos.Y - o.Y;
                var dy2 = dy - amount.Y;
                // If the move carries the corner past the point in y, the point follows the whole
                // move instead.
                if (!DoubleUtilities.IsZero(dy) && !DoubleUtilities.IsZero(dy2) && Math.Sign(dy) != Math.Sign(dy2))
                {
                    return amount;
                }
                var x = !DoubleUtilities.IsZero(dy) ? (dy - amount.Y) * dx / dy : 0;
                var nx = o.X + amount.X + x;
                var limit = gate.GetVertexMoveLimits(edge);
                if (edgePos.Y.AreClose(limit.Top, 1e-05) || edgePos.Y.AreClose(limit.Bottom, 1e-05))
                {
                    if (LineSegment.IsInRange(limit.Left, limit.Right, edgePos.X))
                    {
                        if (nx < limit.Left)
                            nx = limit.Left;
                        if (nx > limit.Right)
                            nx = limit.Right;
                    }
                }
                return new Vector(nx - edgePos.X, 0);
            }

            /// <summary>
            /// Edge 0 is the segment Shape[0] to Shape[1] and edge 1 is Shape[1] to Shape[2], as
            /// numbered by HitTestQuadrantPolygon. In TopLeft and BottomRight edge 0 starts on a
            /// left or right side, so its drag keeps only y. In TopRight and BottomLeft edge 0
            /// starts on the top or bottom side, so it keeps only x. moveAmount is a struct copy,
            /// so zeroing an axis does not reach the caller.
            /// </summary>
            internal void MoveEdgeHandle(int edge, Vector moveAmount)
            {
                switch (Gate.Quadrant)
                {
                    case Quadrant.TopRight:
                    case Quadrant.BottomLeft:
                        if (edge == 1)
                        {
                            moveAmount.X = 0;
                        }
                        else
                        {
                            moveAmount.Y = 0;
                        }
                        break;
                    case Quadrant.TopLeft:
                    case Quadrant.BottomRight:
                        if (edge == 0)
                        {
                            moveAmount.X = 0;
                        }
                        else
                        {
                            moveAmount.Y = 0;
                        }
                        break;
                    default:
                        throw new NotSupportedException();
                }
                // The edge drag becomes a move of the shared corner along one axis, so all
                // quadrant gates update together.
                Gate.CreateHandle(PlotElementHandleType.Intersection, QuadrantHandleIndex).Move(moveAmount);
            }

            /// <summary>
            /// Only Intersection, Vertex and Edge handles move anything; label and other handle
            /// types return with no change.
            /// </summary>
            public override void MoveHandle(PolygonPlotGateHandle handle, Vector moveAmount)
            {
                switch (handle.HandleType)
                {
                    case PlotElementHandleType.Intersection:
                        MoveIntersectionHandle(moveAmount);
                        break;
                    case PlotElementHandleType.Vertex:
                        MoveVertexHandle(handle.Index, moveAmount);
                        break;
                    case PlotElementHandleType.Edge:
                        MoveEdgeHandle(handle.Index, moveAmount);
                        break;
                    default:
                        return;
                }
            }

            /// <summary>
            /// Every quadrant has the same two edges, 0 and 1, because a filled Shape holds three
            /// points in the same border, corner, border pattern.
            /// </summary>
            public override bool IsQuadrantEdge(int index)
            {
                switch (Gate.Quadrant)
                {
                    case Quadrant.TopLeft:
                        return index == 0 || index == 1;
                    case Quadrant.TopRight:
                        return index == 0 || index == 1;
                    case Quadrant.BottomLeft:
                        return index == 0 || index == 1;
                    case Quadrant.BottomRight:
                        return index == 0 || index == 1;
                    default:
                        throw new KaluzaException("invalid quadrant type");
                }
            }

            /// <summary>
            /// Shape[1] is the corner in every quadrant, as CalculateShape places it.
            /// </summary>
            public override int QuadrantHandleIndex => 1;

            /// <summary>
            /// The empty check is needed because GetPolygonBound reads Points[0]. The per-quadrant
            /// label methods below return Rect.Empty when they get it.
            /// </summary>
            public override Rect GetLabelBounds()
            {
                if (Gate._Points.Count == 0)
                {
                    return Rect.Empty;
                }
                return Gate.GetPolygonBound();
            }

            public override Rect GetLabelBounds(Rect labelRectangle)
            {
                switch (Gate.Quadrant)
                {
                    case Quadrant.TopLeft:
                        return GetTopLeftQuadrantLabelBounds(labelRectangle);
                    case Quadrant.TopRight:
                        return GetTopRightQuadrantLabelBounds(labelRectangle);
                    case Quadrant.BottomLeft:
                        return GetBottomLeftQuadrantLabelBounds(labelRectangle);
                    case Quadrant.BottomRight:
                        return GetBottomRightQuadrantLabelBounds(labelRectangle);
                    default:
                        throw new NotSupportedException();
                }
            }

            public override PlotElementHandle HitTest(Point displayPoint)
            {
                return HitTestQuadrantPolygon(displayPoint);
            }

            /// <summary>
            /// Works in three stages on the clipped polygon bounds. First, both rays cut the bounds
            /// using the label's width and height. Then the label rectangle is slid back inside the
            /// cut bounds. Finally, the label's actual corners cut the bounds again. Each step
            /// pulls one side inward and stops it at the opposite side.
            /// </summary>
            private Rect GetTopLeftQuadrantLabelBounds(Rect labelRectangle)
            {
                var bound = GetLabelBounds();
                if (bound.IsEmpty)
                {
                    return Rect.Empty;
                }

                double left = bound.Left;
                double top = bound.Top;
                double right = bound.Right;
                double bottom = bound.Bottom;

                double left0 = labelRectangle.Left;
                double top0 = labelRectangle.Top;
                double right0 = labelRectangle.Right;
                double bottom0 = labelRectangle.Bottom;

                var width = right0 - left0;
                var height = bottom0 - top0;

                // The label rect is shrunk so it stays on the gate side of both rays from the
                // corner; each slope sign decides which side of the rect is cut.
                var pivot = PlotUtilities.ToPoint(LeftRay.EndPoint);
                // Both slopes run from the corner Points[1] toward Points[0] and Points[2]. A flat
                // ray gives 0 and a vertical one gives infinity, and either value skips the
                // first-stage cut for that ray.
                var leftSlope = Slope(pivot, PlotUtilities.ToPoint(LeftRay.PassPoint));
                var topSlope = Slope(pivot, PlotUtilities.ToPoint(TopRay.PassPoint));

                if (!DoubleUtilities.IsZero(leftSlope) && !double.IsInfinity(leftSlope))
                {
                    if (leftSlope > 0)
                    {
                        // Example: corner (500, 500), left slope 0.5, bound.Left 0 and label width
                        // 100. The left ray's y at x = 100 is (100 - 500) * 0.5 + 500 = 300, so
                        // top is raised to at least 300.
                        top = Math.Min(bottom, Math.Max(top, (bound.Left + width - pivot.X) * leftSlope + pivot.Y));
                    }
                    else
                    {
                        // With a falling left ray, left moves to the x where the ray reaches y =
                        // bound.Bottom - height.
                        left = Math.Min(right, Math.Max(left, (bound.Bottom - height - pivot.Y) / leftSlope + pivot.X));
                        if (double.IsInfinity(topSlope))
                        {
                            // A vertical top ray leaves only the left ray to bound the label, so
                            // top is set from the left ray's y one label width right of the
                            // corner.
                            top = Math.Min(bottom, Math.Max(top, width * leftSlope + pivot.Y));
                        }
                        else if (topSlope.AreClose(leftSlope))
                        {
                            // Equal slopes leave no gap between the rays, so the height collapses
                            // to zero.
                            top = bottom;
                        }
                        else
                        {
                            // Height where a label of this width fits between the two rays: the
                            // rays' gap grows as width times slope difference.
                            top = Math.Min(bottom, Math.Max(top, leftSlope * topSlope * width / (leftSlope - topSlope) + pivot.Y));
                        }
                    }
                }
                if (!DoubleUtilities.IsZero(topSlope) && !double.IsInfinity(topSlope))
                {
                    if (topSlope > 0)
                    {
                        // A rising top ray caps right at the x where it reaches y = bound.Bottom -
                        // height.
                        right = Math.Max(left, Math.Min(right, (bound.Bottom - height - pivot.Y) / topSlope + pivot.X));
                    }
                    else
                    {
                        // A falling top ray caps bottom at its y at x = bound.Left + width. Right
                        // is then cut to where the two rays are one label height apart, or set to
                        // left when they have no gap.
                        bottom = Math.Max(top, Math.Min(bottom, (bound.Left + width - pivot.X) * topSlope + pivot.Y));
                        if (double.IsInfinity(leftSlope) || leftSlope.AreClose(topSlope))
                        {
                            right = left;
                        }
                        else
                        {
                            right = Math.Max(left, Math.Min(right, height / (topSlope - leftSlope) + pivot.X));
                        }
                    }
                }

                // The label is slid back inside the bound before the final cut by the rays at its
                // actual corners.
                if (right0 > right)
                {
                    // A label that sticks out on a side is shifted flush with that side, keeping
                    // its size. The right check runs before the left, so a label wider than the
                    // bound ends flush on the left; likewise a taller one ends flush on the top.
                    left0 = right - width;
                    right0 = right;
                }
                if (left0 < left)
                {
                    right0 = left + width;
                    left0 = left;
                }
                if (bottom0 > bottom)
                {
                    top0 = bottom - height;
                    bottom0 = bottom;
                }
                if (top0 < top)
                {
                    bottom0 = top + height;
                    top0 = top;
                }

                // The left ray's y at the label's left and right x, each capped at the corner's x,
                // raises top again. The top ray's x at the label's top and bottom y, each floored
                // at the corner's y, lowers right. A vertical top ray caps right at the corner's
                // x.
                top = Math.Min(bottom, Math.Max(top, ((Math.Min(pivot.X, left0) - pivot.X) * leftSlope) + pivot.Y));
                top = Math.Min(bottom, Math.Max(top, ((Math.Min(pivot.X, right0) - pivot.X) * leftSlope) + pivot.Y));
                right = Math.Max(left, Math.Min(right, double.IsInfinity(topSlope) ? pivot.X : (Math.Max(pivot.Y, top0) - pivot.Y) / topSlope + pivot.X));
                right = Math.Max(left, Math.Min(right, double.IsInfinity(topSlope) ? pivot.X : (Math.Max(pivot.Y, bottom0) - pivot.Y) / topSlope + pivot.X));

                // The cut area is returned, not a moved label; labelRectangle only feeds its size
                // and position into the cuts.
                bound.X = left;
                bound.Y = top;
                bound.Width = right - left;
                bound.Height = bottom - top;

                return bound;
            }

            /// <summary>
            /// Mirror of the top-left case with the corner at Points[0], the right ray toward
            /// Points[1] and the top ray toward Points[3]. The label lies right of the corner, so
            /// the final pass floors x at the corner with Math.Max.
            /// </summary>
            private Rect GetTopRightQuadrantLabelBounds(Rect labelRectangle)
            {
                var bound = GetLabelBounds();
                if (bound.IsEmpty)
                {
                    return Rect.Empty;
                }

                double left = bound.Left;
                double top = bound.Top;
                double right = bound.Right;
                double bottom = bound.Bottom;

                double left0 = labelRectangle.Left;
                double top0 = labelRectangle.Top;
                double right0 = labelRectangle.Right;
                double bottom0 = labelRectangle.Bottom;
                var width = right0 - left0;
                var height = bottom0 - top0;

                var pivot = PlotUtilities.ToPoint(RightRay.EndPoint);
                var rightSlope = Slope(pivot, PlotUtilities.ToPoint(RightRay.PassPoint));
                var topSlope = Slope(pivot, PlotUtilities.ToPoint(TopRay.PassPoint));

                if (!DoubleUtilities.IsZero(rightSlope) && !double.IsInfinity(rightSlope))
                {
                    if (rightSlope > 0)
                    {
                        // A rising right ray caps right at the x where it reaches y = bound.Bottom
                        // - height. Top then gets the same between-ray height test as the top-left
                        // case, or bottom when the slopes match.
                        right = Math.Max(left, Math.Min(right, (bound.Bottom - height - pivot.Y) / rightSlope + pivot.X));
                        if (double.IsInfinity(topSlope))
                        {
                            top = Math.Min(bottom, Math.Max(top, width * rightSlope + pivot.Y));
                        }
                        else if (topSlope.AreClose(rightSlope))
                        {
                            top = bottom;
                        }
                        else
                        {
                            top = Math.Min(bottom, Math.Max(top, topSlope * rightSlope * width / (topSlope - rightSlope) + pivot.Y));
                        }
                    }
                    else
                    {
                        // A falling right ray raises top to its y at x = bound.Right - width.
                        top = Math.Min(bottom, Math.Max(top, (bound.Right - width - pivot.X) * rightSlope + pivot.Y));
                    }
                }
                if (!DoubleUtilities.IsZero(topSlope) && !double.IsInfinity(topSlope))
                {
                    if (topSlope > 0)
                    {
                        // A rising top ray caps bottom at its y at x = bound.Right - width. It
                        // then raises left to where the rays are one label height apart, or moves
                        // left to right when they have no gap.
                        bottom = Math.Max(top, Math.Min(bottom, (bound.Right - width - pivot.X) * topSlope + pivot.Y));
                        if (double.IsInfinity(rightSlope) || (rightSlope.AreClose(topSlope)))
                        {
                            left = right;
                        }
                        else
                        {                            
                            left = Math.Min(right, Math.Max(left, height / (topSlope - rightSlope) + pivot.X));
                        }
                    }
                    else
                    {
                        // A falling top ray raises left to its x at y = bound.Bottom - height.
                        left = Math.Min(right, Math.Max(left, (bound.Bottom - height - pivot.Y) / topSlope + pivot.X));
                    }
                }

                // Same slide as the top-left case: right is checked before left, and bottom before
                // top.
                if (right0 > right)
                {
                    left0 = right - width;
                    right0 = right;
                }
                if (left0 < left)
                {
                    right0 = left + width;
                    left0 = left;
                }
                if (bottom0 > bottom)
                {
                    top0 = bottom - height;
                    bottom0 = bottom;
                }
                if (top0 < top)
                {
                    bottom0 = top + height;
                    top0 = top;
                }

                // Final pass: top is raised by the right ray's y at the label's x values, floored
                // at the corner's x. Left is raised by the top ray's x at the label's top and
                // bottom y, or goes to the corner's x when the top ray is vertical.
                top = Math.Min(bottom, Math.Max(top, (Math.Max(pivot.X, left0) - pivot.X) * rightSlope + pivot.Y));
                top = Math.Min(bottom, Math.Max(top, (Math.Max(pivot.X, right0) - pivot.X) * rightSlope + pivot.Y));
                left = Math.Min(right, Math.Max(left, double.IsInfinity(topSlope) ? pivot.X : (Math.Max(pivot.Y, top0) - pivot.Y) / topSlope + pivot.X));
                left = Math.Min(right, Math.Max(left, double.IsInfinity(topSlope) ? pivot.X : (Math.Max(pivot.Y, bottom0) - pivot.Y) / topSlope + pivot.X));

                bound.X = left;
                bound.Y = top;
                bound.Width = right - left;
                bound.Height = bottom - top;

                return bound;
            }

            /// <summary>
            /// Bottom-left mirror with the corner at Points[2], the left ray toward Points[3] and
            /// the bottom ray toward Points[1]. Here the rays cut bottom and right, and the final
            /// pass caps y at the corner with Math.Min.
            /// </summary>
            private Rect GetBottomLeftQuadrantLabelBounds(Rect labelRectangle)
            {
                var bound = GetLabelBounds();
                if (bound.IsEmpty)
                {
                    return Rect.Empty;
                }

                double left = bound.Left;
                double top = bound.Top;
                double right = bound.Right;
                double bottom = bound.Bottom;

                double left0 = labelRectangle.Left;
                double top0 = labelRectangle.Top;
                double right0 = labelRectangle.Right;
                double bottom0 = labelRectangle.Bottom;

                var width = right0 - left0;
                var height = bottom0 - top0;

                var pivot = PlotUtilities.ToPoint(LeftRay.EndPoint);
                var leftSlope = Slope(pivot, PlotUtilities.ToPoint(LeftRay.PassPoint));
                var bottomSlope = Slope(pivot, PlotUtilities.ToPoint(BottomRay.PassPoint));

                if (!DoubleUtilities.IsZero(leftSlope) && !double.IsInfinity(leftSlope))
                {
                    if (leftSlope > 0)
                    {
                        // A rising left ray raises left to its x at y = bound.Top + height. Bottom
                        // then drops to the between-ray height, or to top when the slopes match.
                        left = Math.Min(right, Math.Max(left, (bound.Top + height - pivot.Y) / leftSlope + pivot.X));

                        if (double.IsInfinity(bottomSlope))
                        {
                            bottom = Math.Max(top, Math.Min(bottom, width * leftSlope + pivot.Y));
                        }
                        else if (bottomSlope.AreClose(leftSlope))
                        {
                            bottom = top;
                        }
                        else
                        {
                            bottom = Math.Max(top, Math.Min(bottom, leftSlope * bottomSlope * width / (leftSlope - bottomSlope) + pivot.Y));
                        }
                    }
                    else
                    {
                        // A falling left ray caps bottom at its y at x = bound.Left + width.
                        bottom = Math.Max(top, Math.Min(bottom, (bound.Left + width - pivot.X) * leftSlope + pivot.Y));
                    }
                }
                if (!DoubleUtilities.IsZero(bottomSlope) && !double.IsInfinity(bottomSlope))
                {
                    if (bottomSlope > 0)
                    {
                        // A rising bottom ray raises top to its y at x = bound.Left + width. It
                        // then caps right where the rays are one label height apart, or sets right
                        // to left when there is no gap.
                        top = Math.Min(bottom, Math.Max(top, (bound.Left + width - pivot.X) * bottomSlope + pivot.Y));
                        if (double.IsInfinity(leftSlope) || leftSlope.AreClose(bottomSlope))
                        {
                            right = left;
                        }
                        else
                        {
                            right = Math.Max(left, Math.Min(right, height / (leftSlope - bottomSlope) + pivot.X));
                        }
                    }
                    else
                    {
                        // A falling bottom ray caps right at its x at y = bound.Top + height.
                        right = Math.Max(left, Math.Min(right, (bound.Top + height - pivot.Y) / bottomSlope + pivot.X));
                    }
                }

                if (right0 > right)
                {
                    left0 = right - width;
                    right0 = right;
                }
                if (left0 < left)
                {
                    right0 = left + width;
                    left0 = left;
                }
                if (bottom0 > bottom)
                {
                    top0 = bottom - height;
                    bottom0 = bottom;
                }
                if (top0 < top)
                {
                    bottom0 = top + height;
                    top0 = top;
                }

                // Final pass: bottom is capped by the left ray's y at the label's x values, each
                // capped at the corner x. Right is capped by the bottom ray's x at the label's y
                // values, each capped at the corner y; a vertical bottom ray caps right at the
                // corner's x.
                bottom = Math.Max(top, Math.Min(bottom, (Math.Min(pivot.X, left0) - pivot.X) * leftSlope + pivot.Y));
                bottom = Math.Max(top, Math.Min(bottom, (Math.Min(pivot.X, right0) - pivot.X) * leftSlope + pivot.Y));
                right = Math.Max(left, Math.Min(right, double.IsInfinity(bottomSlope) ? pivot.X : (Math.Min(pivot.Y, top0) - pivot.Y) / bottomSlope + pivot.X));
                right = Math.Max(left, Math.Min(right, double.IsInfinity(bottomSlope) ? pivot.X : (Math.Min(pivot.Y, bottom0) - pivot.Y) / bottomSlope + pivot.X));

                bound.X = left;
                bound.Y = top;
                bound.Width = right - left;
                bound.Height = bottom - top;

                return bound;
            }

            /// <summary>
            /// Bottom-right mirror with the corner at Points[3], the right ray toward Points[2] and
            /// the bottom ray toward Points[0]; the final pass floors x and caps y at the corner.
            /// </summary>
            private Rect GetBottomRightQuadrantLabelBounds(Rect labelRectangle)
            {
                var bound = GetLabelBounds();
                if (bound.IsEmpty)
                {
                    return Rect.Empty;
                }

                double left = bound.Left;
                double top = bound.Top;
                double right = bound.Right;
                double bottom = bound.Bottom;

                double left0 = labelRectangle.Left;
                double top0 = labelRectangle.Top;
                double right0 = labelRectangle.Right;
                double bottom0 = labelRectangle.Bottom;

                var width = right0 - left0;
                var height = bottom0 - top0;

                var pivot = PlotUtilities.ToPoint(RightRay.EndPoint);
                var rightSlope = Slope(pivot, PlotUtilities.ToPoint(RightRay.PassPoint));
                var bottomSlope = Slope(pivot, PlotUtilities.ToPoint(BottomRay.PassPoint));

                if (!DoubleUtilities.IsZero(rightSlope) && !double.IsInfinity(rightSlope))
                {
                    if (rightSlope > 0)
                    {
                        // A rising right ray caps bottom at its y at x = bound.Right - width.
                        bottom = Math.Max(top, Math.Min(bottom, (bound.Right - width - pivot.X) * rightSlope + pivot.Y));
                    }
                    else
                    {
                        // A falling right ray caps right at its x at y = bound.Top + height.
                        // Bottom is then cut to the between-ray height, or to top when the slopes
                        // match.
                        right = Math.Max(left, Math.Min(right, (bound.Top + height - pivot.Y) / rightSlope + pivot.X));
                        if (double.IsInfinity(bottomSlope))
                        {
                            bottom = Math.Max(top, Math.Min(bottom, width * rightSlope + pivot.Y));
                        }
                        else if (bottomSlope.AreClose(rightSlope))
                        {
                            bottom = top;
                        }
                        else
                        {
                            bottom = Math.Max(top, Math.Min(bottom, bottomSlope * rightSlope * width / (bottomSlope - rightSlope) + pivot.Y));
                        }
                    }
                }
                if (!DoubleUtilities.IsZero(bottomSlope) && !double.IsInfinity(bottomSlope))
                {
                    if (bottomSlope > 0)
                    {
                        // A rising bottom ray raises left to its x at y = bound.Top + height.
                        left = Math.Min(right, Math.Max(left, (bound.Top + height - pivot.Y) / bottomSlope + pivot.X));
                        
                    }
                    else
                    {
                        // A falling bottom ray raises top to its y at x = bound.Right - width. It
                        // then raises left to where the rays are one label height apart, or to
                        // right when there is no gap.
                        top = Math.Min(bottom, Math.Max(top, (bound.Right - width - pivot.X) * bottomSlope + pivot.Y));
                        if (double.IsInfinity(rightSlope) || (rightSlope.AreClose(bottomSlope)))
                        {
                            left = right;
                        }
                        else
                        {                            
                            left = Math.Min(right, Math.Max(left, height / (rightSlope - bottomSlope) + pivot.X));
                        }
                    }
                }

                // Same slide as the other quadrants: right before left, bottom before top.
                if (right0 > right)
                {
                    left0 = right - width;
                    right0 = right;
                }
                if (left0 < left)
                {
                    right0 = left + width;
                    left0 = left;
                }
                if (bottom0 > bottom)
                {
                    top0 = bottom - height;
                    bottom0 = bottom;
                }
                if (top0 < top)
                {
                    bottom0 = top + height;
                    top0 = top;
                }

                // Final pass: bottom is capped by the right ray's y at the label's x values,
                // floored at the corner x. Left is raised by the bottom ray's x at the label's y
                // values, capped at the corner y.
                bottom = Math.Max(top, Math.Min(bottom, (Math.Max(pivot.X, left0) - pivot.X) * rightSlope + pivot.Y));
                bottom = Math.Max(top, Math.Min(bottom, (Math.Max(pivot.X, right0) - pivot.X) * rightSlope + pivot.Y));
                left = Math.Min(right, Math.Max(left, double.IsInfinity(bottomSlope) ? pivot.X : (Math.Min(pivot.Y, top0) - pivot.Y) / bottomSlope + pivot.X));
                left = Math.Min(right, Math.Max(left, double.IsInfinity(bottomSlope) ? pivot.X : (Math.Min(pivot.Y, bottom0) - pivot.Y) / bottomSlope + pivot.X));

                bound.X = left;
                bound.Y = top;
                bound.Width = right - left;
                bound.Height = bottom - top;

                return bound;
            }

            /// <summary>
            /// Works in display units on Shape. Vertices are tried in the order 1, 2, 0, while
            /// edges use the unshifted order, so only segments 0-1 and 1-2 are tried, as edges 0
            /// and 1. Example: a click near Shape[2] returns Vertex 2; a click on the middle of the
            /// segment from Shape[1] to Shape[2] returns Edge 1.
            /// </summary>
            private PlotElementHandle HitTestQuadrantPolygon(Point displayPoint)
            {
                var points = GetShape();
                if (points.Length > 0)
                {
                    int last = -1;
                    int prev = -1;
                    foreach (var vertex in SelectionHandles)
                    {
                        // Vertex order is shifted by one so the shared corner is tested first; a
                        // hit there returns an Intersection handle.
                        var index = (vertex + 1) % points.Length;
                        if (GateVisual.HitTestHandle(Gate, points[index], displayPoint))
                        {
                            var handleType = index == QuadrantHandleIndex ?
                                PlotElementHandleType.Intersection :
                                PlotElementHandleType.Vertex;
                            return Gate.CreateHandle(handleType, index);
                        }
                        // The first edge under the cursor is remembered, but vertex hits still win
                        // over it.
                        if (last >= 0 && prev < 0 && PlotUtilities.IsPointOnLine(displayPoint, points[last], points[vertex], Gate.Layer.ClickSlop))
                        {
                            prev = last;
                        }
                        last = vertex;
                    }
                    if (prev >= 0)
                        return Gate.CreateHandle(PlotElementHandleType.Edge, prev);
                    if (Gate.HitTestLabel(displayPoint))
                        return Gate.CreateHandle(PlotElementHandleType.Label);
                }
                return PlotGateHandle.Empty;
            }

            /// <summary>
            /// Indices 0, 1 and 2 match the three Shape entries in every quadrant.
            /// </summary>
            public override bool IsSelectionHandle(int index)
            {
                switch (Gate.Quadrant)
                {
                    case Quadrant.TopLeft:
                        return index >= 0 && index < 3;
                    case Quadrant.TopRight:
                        return index >= 0 && index < 3;
                    case Quadrant.BottomLeft:
                        return index >= 0 && index < 3;
                    case Quadrant.BottomRight:
                        return index >= 0 && index < 3;
                    default:
                        throw new NotSupportedException();
                }
            }

            /// <summary>
            /// Counts Shape entries, unlike the gate's own SelectionHandles, which counts
            /// Gate.Points.
            /// </summary>
            private IEnumerable<int> SelectionHandles
            {
                get
                {
                    var n = Shape.Length;
                    for (var i = 0; i < n; ++i)
                        yield return i;
                }
            }

            /// <summary>
            /// Public and written by the other gates through MoveIntersectionHandle and the border
            /// properties, so it can change without any of this gate's own handles moving.
            /// </summary>
            public PointM[] Shape { get; set; }

            /// <summary>
            /// Display points are rebuilt from Shape on each call, so hit tests and drawing see the
            /// latest moved positions.
            /// </summary>
            public Point[] GetShape()
            {
                var length = Shape.Length;
                var points = new Point[length];
                for (var i = 0; i < length; i++)
                    points[i] = Layer.LogicalToDisplay(new Point(Shape[i].X, Shape[i].Y), true);
                return points;
            }

            private PointM WorldToLogical(PointM pt)
            {
                // Both conversions use only LowerLeft's axes, so every quadrant shares one x axis
                // and one y axis here.
                var axis0 = _constraint.LowerLeft.Axes[0];
                var axis1 = _constraint.LowerLeft.Axes[1];
                return new PointM(axis0.WorldToLogical(pt.X), axis1.WorldToLogical(pt.Y));
            }

            private PointM LogicalToWorld(PointM pt)
            {
                var axis0 = _constraint.LowerLeft.Axes[0];
                var axis1 = _constraint.LowerLeft.Axes[1];
                return new PointM(axis0.LogicalToWorld(pt.X), axis1.LogicalToWorld(pt.Y));
            }

            private Ray LeftRay
            {
                get
                {
                    // Each ray starts at this quadrant's corner in Gate.Points and passes through
                    // one of its border points. Asking for a side the quadrant lacks throws
                    // InvalidOperationException, and the label methods only ask for their own two
                    // sides.
                    switch (Gate.Quadrant)
                    {
                        case Quadrant.BottomLeft:
                            return new Ray(PlotUtilities.ToPointM(Gate.Points[2]), PlotUtilities.ToPointM(Gate.Points[3]));
                        case Quadrant.TopLeft:
                            return new Ray(PlotUtilities.ToPointM(Gate.Points[1]), PlotUtilities.ToPointM(Gate.Points[0]));
                        default:
                            throw new InvalidOperationException();
                    }
                }
            }

            private Ray RightRay
            {
                get
                {
                    // TopRight's corner is Points[0] and BottomRight's is Points[3], the same
                    // starts used by TopRay and BottomRay.
                    switch (Gate.Quadrant)
                    {
                        case Quadrant.BottomRight:
                            return new Ray(PlotUtilities.ToPointM(Gate.Points[3]), PlotUtilities.ToPointM(Gate.Points[2]));
                        case Quadrant.TopRight:
                            return new Ray(PlotUtilities.ToPointM(Gate.Points[0]), PlotUtilities.ToPointM(Gate.Points[1]));
                        default:
                            throw new InvalidOperationException();
                    }
                }
            }

            private Ray TopRay
            {
                get
                {
                    // The top rays start at Points[1] for TopLeft and Points[0] for TopRight, the
                    // same corners used by LeftRay and RightRay.
                    switch (Gate.Quadrant)
                    {
                        case Quadrant.TopLeft:
                            return new Ray(PlotUtilities.ToPointM(Gate.Points[1]), PlotUtilities.ToPointM(Gate.Points[2]));
                        case Quadrant.TopRight:
                            return new Ray(PlotUtilities.ToPointM(Gate.Points[0]), PlotUtilities.ToPointM(Gate.Points[3]));
                        default:
                            throw new InvalidOperationException();
                    }
                }
            }

            private Ray BottomRay
            {
                get
                {
                    // The bottom rays start at Points[2] for BottomLeft and Points[3] for
                    // BottomRight.
                    switch (Gate.Quadrant)
                    {
                        case Quadrant.BottomLeft:
                            return new Ray(PlotUtilities.ToPointM(Gate.Points[2]), PlotUtilities.ToPointM(Gate.Points[1]));
                        case Quadrant.BottomRight:
                            return new Ray(PlotUtilities.ToPointM(Gate.Points[3]), PlotUtilities.ToPointM(Gate.Points[0]));
                        default:
                            throw new InvalidOperationException();
                    }
                }
            }

            /// <summary>
            /// Points need at least four entries in quadrant mode; the rays index up to 3.
            /// </summary>
            private void CalculateShape()
            {
                var i = Gate.Points.Count;
                // With no points Shape is empty, so GetShape returns no points and both Draw and
                // HitTestQuadrantPolygon return early.
                if (i == 0)
                {
                    Shape = new PointM[] { };
                    return;
                }
                // Each quadrant lists border, corner, border in the order that the index helpers
                // and LimitLocation expect: TopLeft is left, corner, top; TopRight is top, corner,
                // right; BottomLeft is bottom, corner, left; BottomRight is right, corner, bottom.
                switch (Gate.Quadrant)
                {
                    case Quadrant.TopLeft:
                        {
                            var left = GetEdgeVertex(LeftRay);
                            var top = GetEdgeVertex(TopRay);
                            
                            List<PointM> list = new List<PointM>();
                            if (left != null)
                            {
                                list.Add(left.Value);
                            }
                            else
                            {
                                // If a ray does not reach the border, its pass point stands in for
                                // the border point.
                                list.Add(LeftRay.PassPoint);
                            }
                            // The corner is copied from Points[1] here; TopRight, BottomLeft and
                            // BottomRight copy it from Points[0], Points[2] and Points[3].
                            list.Add(new PointM(Gate._Points[1].X, Gate._Points[1].Y));
                            if (top != null)
                            {
                                list.Add(top.Value);
                            }
                            else
                            {
                                list.Add(TopRay.PassPoint);
                            }
                            Shape = list.ToArray();
                        }
                        break;

                    case Quadrant.TopRight:
                        {
                            var right = GetEdgeVertex(RightRay);
                            var top = GetEdgeVertex(TopRay);
                            

                            List<PointM> list = new List<PointM>();
                            if (top != null)
                            {
                                list.Add(top.Value);
                            }
                            else
                            {
                                list.Add(TopRay.PassPoint);
                            }
                            list.Add(new PointM(Gate._Points[0].X, Gate._Points[0].Y));
                            if (right != null)
                            {
                                list.Add(right.Value);
                            }
                            else
                            {
                                list.Add(RightRay.PassPoint);
                            }
                            Shape = list.ToArray();
                        }
                        break;

                    case Quadrant.BottomLeft:
                        {
                            var left = GetEdgeVertex(LeftRay);
                            var bottom = GetEdgeVertex(BottomRay);
                            

                            List<PointM> list = new List<PointM>();
                            if (bottom != null)
                            {
                                list.Add(bottom.Value);
                            }
                            else
                            {
                                list.Add(BottomRay.PassPoint);
                            }
                            list.Add(new PointM(Gate._Points[2].X, Gate._Points[2].Y));
                            if (left != null)
                            {
                                list.Add(left.Value);
                            }
                            else
                            {
                                list.Add(LeftRay.PassPoint);
                            }
                            Shape = list.ToArray();
                        }
                        break;

                    case Quadrant.BottomRight:
                        {
                            var right = GetEdgeVertex(RightRay);
                            var bottom = GetEdgeVertex(BottomRay);
                            

                            List<PointM> list = new List<PointM>();
                            if (right != null)
                            {
                                list.Add(right.Value);
                            }
                            else
                            {
                                list.Add(RightRay.PassPoint);
                            }
                            list.Add(new PointM(Gate._Points[3].X, Gate._Points[3].Y));
                            if (bottom != null)
                            {
                                list.Add(bottom.Value);
                            }
                            else
                            {
                                list.Add(BottomRay.PassPoint);
                            }
                            Shape = list.ToArray();
                        }
                        break;
                    default:
                        throw new NotImplementedException("Quadrant type exception in PolygonGateStrategyHinged.");
                }
            }

            private PointM? GetEdgeVertex(Ray ray)
            {
                // An invalid ray has no border point; callers then fall back to its pass point.
                if(!ray.IsValide)
                {
                    return null;
                }
                // intersection with four lines to get the edge vertex of ray
                var bottom = new LineSegment(new PointM(0, 0), new PointM(0, Layer.LogicalHeight));
                // The variable bottom holds the x = 0 side and left holds the y = 0 side. Every
                // hit goes into one list, so which name holds which side does not change the
                // result.
                var right = new LineSegment(new PointM(Layer.LogicalWidth, 0), new PointM(Layer.LogicalWidth, Layer.LogicalHeight));
                var top = new LineSegment(new PointM(0, Layer.LogicalHeight), new PointM(Layer.LogicalWidth, Layer.LogicalHeight));
                var left = new LineSegment(new PointM(0, 0), new PointM(Layer.LogicalWidth, 0));

                var verBottom = ray.Intersection(bottom);
                var verRight = ray.Intersection(right);
                var verTop = ray.Intersection(top);
                var verLeft = ray.Intersection(left);

                var list = new List<PointM>();
                if (verBottom.HasValue)
                {
                    list.Add(verBottom.Value);
                }
                if (verRight.HasValue)
                {
                    list.Add(verRight.Value);
                }
                if (verTop.HasValue)
                {
                    list.Add(verTop.Value);
                }
                if (verLeft.HasValue)
                {
                    list.Add(verLeft.Value);
                }
                // Picks the border hit farthest along the ray direction, taking direction from the
                // end point to the pass point on each axis.
                var isEndPointOfRayLess = ray.EndPoint.X <= ray.PassPoint.X;
                var isPassPointOfRayLess = ray.EndPoint.Y <= ray.PassPoint.Y;

                if (list.Count <= 0)
                {
                    return null;
                }

                var intersection = list[0];
                for (int j = 1; j < list.Count; j++)
                {
                    // Example: end (500, 500) and pass (0, 700) give falling x and rising y. A
                    // later hit then replaces the current one only when its x is smaller and its y
                    // is not smaller; a hit that is farther along in one axis only is skipped.
                    if ((isEndPointOfRayLess == (intersection.X <= list[j].X)) && (isPassPointOfRayLess == (intersection.Y <= list[j].Y)))
                    {
                        intersection = list[j];
                    }
                }

                return intersection;
            }

            /// <summary>
            /// Reads Gate.Points rather than Shape, so the origin follows the stored points and not
            /// drags that changed only Shape.
            /// </summary>
            public Point CalculateLabelOriginPoint()
            {
                var point = new Point();
                var count = Gate.Points.Count;
                if (count == 0)
                {
                    return point;
                }

                switch (Gate.Quadrant)
                {
                    case Quadrant.TopLeft:
                        {
                            // The x value is clamped at 0 and y at 1024 so the top-left label
                            // starts inside the plot.
                            var left = Gate.Points[3].X < 0 ? 0 : Gate.Points[3].X;
                            var top = (Gate.Points[3].Y > Constants.MaximumLogicalValue) ? Constants.MaximumLogicalValue : Gate.Points[3].Y;
                            point = new Point(left, top);
                        }
                        break;
                    case Quadrant.TopRight:
                        {
                            // TopRight starts at the top ray's border hit, or at its pass point
                            // when the ray reaches no side.
                            var edge = GetEdgeVertex(TopRay);
                            if (edge.HasValue)
                            {
                                var edgeVertex = edge.Value;
                                point = new Point(edgeVertex.X, edge.Value.Y);
                            }
                            else
                            {
                                point = PlotUtilities.ToPoint(TopRay.PassPoint);
                            }
                        }
                        break;
                    case Quadrant.BottomLeft:
                        {
                            // BottomLeft starts at the left ray's border hit, or at its pass point
                            // when there is none.
                            var edge = GetEdgeVertex(LeftRay);
                            if (edge.HasValue)
                            {
                                var edgeVertex = edge.Value;
                                point = new Point(edgeVertex.X, edge.Value.Y);
                            }
                            else
                            {
                                point = PlotUtilities.ToPoint(LeftRay.PassPoint);
                            }
                        }
                        break;
                    case Quadrant.BottomRight:
                        {
                            // BottomRight uses the bottom ray's start, Points[3], with no
                            // clamping.
                            point = PlotUtilities.ToPoint(BottomRay.EndPoint);
                        }
                        break;
                    default:
                        throw new NotImplementedException("Quadrant type exception in PolygonGateStrategyHinged.");
                }

                return point;
            }
            
            internal override void Draw(DrawingContext dc)
            {
                var points = GetShape();
                if (points.Length <= 0)
                    return;

                // The label is drawn first, so the line and handles drawn after it appear on top.
                Gate.DrawLabel(dc);
                var pen = Layer.Pen;

                // Only the segment from Shape[0] to Shape[1] is stroked here; a one-point Shape
                // draws just the label.
                if(points.Length > 1)
                {
                    GateVisual.DrawLine(dc, pen, points[0], points[1]);
                }

                // Handles are shown only while Highlight or Rollover is set and ShowVertexHandles
                // is on, one at each Shape point.
                if (Gate.Highlight || Gate.Rollover)
                {
                    if (Gate.ShowVertexHandles)
                    {
                        foreach (var index in SelectionHandles)
                            GateVisual.DrawHandle(Gate, dc, points[index]);
                    }
                }
            }

            /// <summary>
            /// Every quadrant clips to the gate's polygon intersected with the 1024 square in
            /// display units. The gate asks only when Points is not empty, since
            /// GetIntersectPathGeometry reads Points[0].
            /// </summary>
            internal override Geometry LabelDisplayClippingBoundary
            {
                get
                {
                    switch (Gate.Quadrant)
                    {
                        case Quadrant.TopLeft:
                        case Quadrant.TopRight:
                        case Quadrant.BottomLeft:
                        case Quadrant.BottomRight:
                            return Gate.GetIntersectPathGeometry();
                        default:
                            throw new NotSupportedException();
                    }
                }
            }
        }
    }
}
