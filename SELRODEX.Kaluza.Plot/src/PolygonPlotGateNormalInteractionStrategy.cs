/*
 * Implements the free-form polygon mode (no quadrant): vertices move one at a time, the center
 * handle translates the whole shape, the frame's corner and edge handles scale it, and a pivot
 * handle rotates it about its center. Scale drags recompute every point from the handle's
 * OriginalPoints and its accumulated drag, working in the un-rotated frame and rotating the
 * results back. Hit testing returns the first handle found in a fixed priority order. Draw
 * refreshes the gate's rotation center and pushes it to the model gate whenever no rotation is in
 * progress. Several members throw when the gate's quadrant is not None.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System.Linq;

namespace SELRODEX.Kaluza.Plot
{
    public partial class PolygonPlotGate : QuadrantGate
    {
        public class PolygonGateStrategyNormal : PolygonGateStrategy
        {
            public PolygonGateStrategyNormal(PolygonPlotGate gate) : base(gate)
            {
            }

            private void CheckQuadrantType()
            {
                if (Gate.Quadrant != Quadrant.None)
                    throw new NotSupportedException("The Quadrant type should be Quadrant.None for PolygonGateStrategyNormal instance.");
            }

            /// <summary>
            /// Shifts one stored vertex with no clamping, leaving the rotation state alone.
            /// </summary>
            private void MoveVertexHandle(int vertex, Vector amount)
            {
                Gate._Points[vertex] += amount;
            }

            /// <summary>
            /// Any vertex may move anywhere in the logical area, whatever its index.
            /// </summary>
            internal override Rect GetVertexMoveLimits(int index)
            {
                return new Rect(0, 0, Layer.LogicalWidth, Layer.LogicalHeight);
            }

            /// <summary>
            /// Edge handles have no rectangle in this mode, so the getter always throws.
            /// </summary>
            public override Rect EdgeHandleRectangle
            {
                get
                {
                    throw new NotSupportedException();
                }
            }

            public override Rect GetVertexHandleRectangle(int vertex)
            {
                var point = Gate._Points[vertex];
                return new Rect(point.X, point.Y, 0, 0);
            }

            /// <summary>
            /// Moves every vertex and the center by the same vector, keeping the frame aligned with
            /// the shape. Each center setter raises its own change notification.
            /// </summary>
            private void MoveCenterHandle(Vector amount)
            {
                for (var i = 0; i < Gate._Points.Count; i++)
                    Gate._Points[i] += amount;

                Gate.X += amount.X;
                Gate.Y += amount.Y;
            }

            /// <summary>
            /// Stretches the shape along one axis of the un-rotated frame, anchored at the opposite
            /// side.
            /// </summary>
            private void MoveScaleEdgeHandle(PolygonPlotGateHandle handle, Vector amount)
            {
                var rect = handle.OriginalBounds;
                Point pointI;
                double widthI;
                double heightI;
                {
                    // The drag is converted into the un-rotated frame by un-rotating both ends of
                    // the drag at the handle and subtracting. The off-axis part is then dropped:
                    // edges 0 and 2 keep only X, edges 1 and 3 keep only Y.
                    var handleRect = handle.HandleRectangle;
                    var p1 = new Point(handleRect.X, handleRect.Y);
                    var p2 = new Point(handleRect.X + amount.X, handleRect.Y + amount.Y);
                    p1 = Gate.ReverseFullRotationTransform.Transform(p1);
                    p2 = Gate.ReverseFullRotationTransform.Transform(p2);

                    amount.X = p2.X - p1.X;
                    amount.Y = p2.Y - p1.Y;
                    if (handle.Index == 0 || handle.Index == 2)
                    {
                        amount.Y = 0;
                    }
                    else
                    {
                        amount.X = 0;
                    }
                }

                // The left (0) and top (3) edges anchor at BottomRight with negative extents, so
                // dragging them toward -X or -Y grows the shape. The right (2) and bottom (1)
                // edges anchor at TopLeft with positive extents.
                switch (handle.Index)
                {
                    case 0:
                        pointI = rect.BottomRight;
                        widthI = -rect.Width;
                        heightI = -rect.Height;
                        break;
                    case 1:
                        pointI = rect.TopLeft;
                        widthI = rect.Width;
                        heightI = rect.Height;
                        break;
                    case 2:
                        pointI = rect.TopLeft;
                        widthI = rect.Width;
                        heightI = rect.Height;
                        break;
                    case 3:
                        pointI = rect.BottomRight;
                        widthI = -rect.Width;
                        heightI = -rect.Height;
                        break;
                    default:
                        throw new NotSupportedException();
                }

                // Adding the cumulative drag lets each step rescale from OriginalPoints, so
                // rounding does not build up across mouse moves. Example: right edge, original X
                // from 10 to 30 (width 20), total drag +10: the factor is (20 + 10) / 20 = 1.5, so
                // x = 30 becomes 10 + 20 * 1.5 = 40 and x = 10 stays put.
                amount += handle.CumulativeAmount;

                for (var i = 0; i < Gate._Points.Count; i++)
                {
                    var point = Gate.RotatePointWithAngle(handle.OriginalPoints[i], false);

                    // A zero extent skips that axis, so the division never hits zero. The axis an
                    // edge drag does not use has zero amount, which gives a factor of 1.
                    if (!widthI.IsZero())
                        point.X = pointI.X + (point.X - pointI.X) * (widthI + amount.X) / widthI;
                    if (!heightI.IsZero())
                        point.Y = pointI.Y + (point.Y - pointI.Y) * (heightI + amount.Y) / heightI;

                    Gate._Points[i] = Gate.RotatePointWithAngle(point, true);
                }

                // Stores the running total so the next move builds on it.
                handle.CumulativeAmount = amount;
            }

            public bool CanBeRotated()
            {
                return Gate.CanBeRotated;
            }

            /// <summary>
            /// Needs Tag to be a PolygonalGate with at least two axes; axes 0 and 1 give the
            /// allowed X and Y ranges. That range is intersected with a rectangle offset by the
            /// shape's bounds relative to the center and widened by the logical size. If they do
            /// not overlap, Intersect leaves Rect.Empty.
            /// </summary>
            public Rect GetMoveLimits()
            {
                var gate = Gate.Tag as PolygonalGate;

                var limitValue = new Point[gate.Axes.Count];
                for (int i = 0; i < gate.Axes.Count; i++)
                {
                    var axis = gate.Axes[i];
                    limitValue[i].X = SELRODEX.Kaluza.Model.Measurement.AxisLogicalMin(axis.Measurement, axis.Scale);
                    limitValue[i].Y = SELRODEX.Kaluza.Model.Measurement.AxisLogicalMax(axis.Measurement, axis.Scale);
                }

                Rect limitRect = new Rect(new Point(limitValue[0].X, limitValue[1].X), new Point(limitValue[0].Y, limitValue[1].Y));
                var rect0 = Gate.GetMoveLimitBoudingRect(Gate.Points);
                var rect1 = new Rect(rect0.X - Gate.X, rect0.Y - Gate.Y, Layer.LogicalWidth + rect0.Width, Layer.LogicalHeight + rect0.Height);
                rect1.Intersect(limitRect);

                return rect1;
            }

            /// <summary>
            /// Does nothing unless rotation is allowed. The dragged pivot's direction from the
            /// center sets Angle = 90 - atan2 in degrees, wrapped into [0, 360), and every point is
            /// then turned by only the step from the previous angle. Example: a pivot dragged
            /// straight along +X from the center gives atan2 of 0 and Angle 90; straight along +Y
            /// gives 90 degrees and Angle 0.
            /// </summary>
            private void MovePivotHandle(Vector amount)
            {
                if (!Gate.CanBeRotated)
                    return;

                var handle = Gate.FullRotationTransform.Transform(Gate.PivotHandle);
                handle += amount;
                // _LastAngle is saved before Angle changes, so DeltaRotationTransform rotates by
                // the step alone.
                Gate._LastAngle = Gate.Angle;
                var radians = Math.Atan2(handle.Y - Gate.Center.Y, handle.X - Gate.Center.X);
                var degrees = radians * 180 / Math.PI;
                Gate.Angle = 90 - degrees;
                if (Gate.Angle < 0.0)
                {
                    Gate.Angle += 360.0;
                }                
                else if(Gate.Angle >= 360.0)
                { Gate.Angle -= 360.0; }

                for (int i = 0; i < Gate._Points.Count; i++)
                {
                    Gate._Points[i] = Gate.DeltaRotationTransform.Transform(Gate._Points[i]);
                }
            }

            /// <summary>
            /// Same scheme as the edge drag but on both axes. Each corner anchors at the opposite
            /// corner (0 at BottomRight, 1 at TopRight, 2 at TopLeft, 3 at BottomLeft), and the
            /// sign of each extent makes an outward drag grow the shape. Throws unless the quadrant
            /// is None.
            /// </summary>
            private void MoveScaleVertexHandle(PolygonPlotGateHandle handle, Vector amount)
            {
                CheckQuadrantType();

                var rect = handle.OriginalBounds;

                {
                    var handleRect = handle.HandleRectangle;
                    var p1 = new Point(handleRect.X, handleRect.Y);
                    var p2 = new Point(handleRect.X + amount.X, handleRect.Y + amount.Y);
                    p1 = Gate.ReverseFullRotationTransform.Transform(p1);
                    p2 = Gate.ReverseFullRotationTransform.Transform(p2);

                    amount.X = p2.X - p1.X;
                    amount.Y = p2.Y - p1.Y;
                }

                Point pointI;
                double widthI, heightI;
                switch (handle.Index)
                {
                    case 0:
                        pointI = rect.BottomRight;
                        widthI = -rect.Width;
                        heightI = -rect.Height;
                        break;
                    case 1:
                        pointI = rect.TopRight;
                        widthI = -rect.Width;
                        heightI = rect.Height;
                        break;
                    case 2:
                        pointI = rect.TopLeft;
                        widthI = rect.Width;
                        heightI = rect.Height;
                        break;
                    case 3:
                        pointI = rect.BottomLeft;
                        widthI = rect.Width;
                        heightI = -rect.Height;
                        break;
                    default:
                        throw new NotSupportedException();
                }

                // Example: corner 2 with original bounds (0,0) to (10,20) and total drag (5, -10)
                // gives factors 15/10 and 10/20, so the point (10, 20) moves to (15, 10).
                amount += handle.CumulativeAmount;

                for (var i = 0; i < Gate._Points.Count; i++)
                {
                    var point = Gate.RotatePointWithAngle(handle.OriginalPoints[i], false);

                    if (!widthI.IsZero())
                        point.X = pointI.X + (point.X - pointI.X) * (widthI + amount.X) / widthI;
                    if (!heightI.IsZero())
                        point.Y = pointI.Y + (point.Y - pointI.Y) * (heightI + amount.Y) / heightI;

                    Gate._Points[i] = Gate.RotatePointWithAngle(point, true);
                }

                handle.CumulativeAmount = amount;
            }

            /// <summary>
            /// Vertex and scale drags hide the rotation band, while center and pivot drags show it.
            /// A pivot drag also sets IsRotating, which stops Draw from recomputing the center
            /// mid-rotation. Other handle types, such as Edge, are ignored.
            /// </summary>
            public override void MoveHandle(PolygonPlotGateHandle handle, Vector moveAmount)
            {
                switch (handle.HandleType)
                {
                    case PlotElementHandleType.Vertex:
                        MoveVertexHandle(handle.Index, moveAmount);
                        Gate.IsShowRotationBand = false;
                        break;

                    case PlotElementHandleType.ScaleVertex:
                        MoveScaleVertexHandle(handle, moveAmount);
                        Gate.IsShowRotationBand = false;
                        break;

                    case PlotElementHandleType.ScaleEdge:
                        MoveScaleEdgeHandle(handle, moveAmount);
                        Gate.IsShowRotationBand = false;
                        break;
                    case PlotElementHandleType.Center:
                        MoveCenterHandle(moveAmount);
                        Gate.IsShowRotationBand = true;
                        break;
                    case PlotElementHandleType.Pivot:
                        {
                            Gate.IsShowRotationBand = true;
                            Gate.IsRotating = true;
                            MovePivotHandle(moveAmount);
                            break;
                        }
                }
            }

            /// <summary>
            /// False in this mode; any quadrant throws.
            /// </summary>
            public override bool IsQuadrantEdge(int index)
            {
                if(Gate.Quadrant == Quadrant.None)
                {
                    return false;
                }
                throw new NotSupportedException();
            }

            /// <summary>
            /// -1 means this mode has no quadrant handle.
            /// </summary>
            public override int QuadrantHandleIndex => -1;

            /// <summary>
            /// Once there is at least one point, the label may sit anywhere in the logical area;
            /// with none, the result is Rect.Empty. The overload below ignores its labelRectangle
            /// argument.
            /// </summary>
            public override Rect GetLabelBounds()
            {
                CheckQuadrantType();
                var rect = new Rect(0, 0, Layer.LogicalWidth, Layer.LogicalHeight);
                if (Gate._Points.Count <= 0)
                {
                    return Rect.Empty;
                }
                return rect;
            }

            public override Rect GetLabelBounds(Rect labelRectangle)
            {
                return GetLabelBounds();
            }

            public override PlotElementHandle HitTest(Point displayPoint)
            {
                return HitTestPolygon(displayPoint);
            }

            /// <summary>
            /// Checks in priority order: scale corners, scale edges and the pivot (only when
            /// highlighted with scale handles shown), then vertices and edges (when vertex handles
            /// are shown), then the label, then the interior. The first hit wins, so overlapping
            /// handles resolve in that order. A miss, or a shape with no points, returns
            /// PlotGateHandle.Empty.
            /// </summary>
            private PlotElementHandle HitTestPolygon(Point displayPoint)
            {
                CheckQuadrantType();
                var points = GetShape();
                if (points.Length > 0)
                {
                    if(Gate.Highlight && Gate.ShowScaleHandles)  
                    {
                        var handles = Gate.GetScaleHandleDisplayPoints();
                        // Even frame indices are corners and odd indices are edge midpoints, as
                        // GetScaleRectHandles lays them out. RectangleGateVisual converts them to
                        // the corner and edge numbering used when moving.
                        for (int i = 0; i < handles.Length; i += 2)
                        {
                            if (GateVisual.HitTestHandle(Gate, handles[i], displayPoint))
                            {
                                var index = RectangleGateVisual.HandleIndexToVertexIndex(i);
                                return Gate.CreateHandle(PlotElementHandleType.ScaleVertex, index);
                            }
                        }

                        for (int i = 1; i < handles.Length; i += 2)
                        {
                            if (GateVisual.HitTestHandle(Gate, handles[i], displayPoint))
                            {
                                var index = RectangleGateVisual.HandleIndexToEdgeIndex(i);
                                return Gate.CreateHandle(PlotElementHandleType.ScaleEdge, index);
                            }
                        }

                        if (Gate.IsShowRotationBand &&
                                   GateVisual.HitTestHandle(Gate, Layer.LogicalToDisplay(Gate.FullRotationTransform.Transform(Gate.PivotHandle)), displayPoint))
                            return Gate.CreateHandle(PlotElementHandleType.Pivot);
                    }

                    if (Gate.ShowVertexHandles)
                    {
                        foreach (var index in Gate.SelectionHandles)
                            if (GateVisual.HitTestHandle(Gate, points[index], displayPoint))
                                return Gate.CreateHandle(PlotElementHandleType.Vertex, index);

                        // Edge index i names the segment from the previous vertex (wrapping
                        // around) to vertex i. Example: with three vertices, index 0 is the edge
                        // from vertex 2 to vertex 0.
                        if (Gate.Tag is PolygonalGate) // don't create quadrant type polygon handle
                        {
                            var lastIndex = SelectionHandles.Last();
                            foreach (var index in SelectionHandles)
                            {
                                if (PlotUtilities.IsPointOnLine(displayPoint, points[lastIndex], points[index], Layer.ClickSlop))
                                    return Gate.CreateHandle(PlotElementHandleType.Edge, index);
                                lastIndex = index;
                            }
                        }
                    }

                    if (Gate.HitTestLabel(displayPoint))
                        return Gate.CreateHandle(PlotElementHandleType.Label);

                    // An interior hit yields the center handle. It is marked non-transparent when
                    // the point also lies within click slop of an edge.
                    if (PlotUtilities.IsPointInPolygon(displayPoint, points, Gate.Layer.ClickSlop))
                    {
                        var result = Gate.CreateHandle(PlotElementHandleType.Center);
                        // detect if this point is on any edges
                        var prev = points[points.Length - 1];
                        foreach (var p in points)
                        {
                            if (PlotUtilities.IsPointOnLine(displayPoint, prev, p, Gate.Layer.ClickSlop))
                            {
                                // set transparent to false to detect edge
                                result.IsTransparent = false;
                                break;
                            }
                            prev = p;
                        }
                        return result;
                    }
                }

                return PlotGateHandle.Empty;
            }

            /// <summary>
            /// Valid indices in this mode run from 0 to Count - 1.
            /// </summary>
            public override bool IsSelectionHandle(int index)
            {
                if (Gate.Quadrant == Quadrant.None)
                {
                    return index >= 0 && index < Gate._Points.Count;
                }
                throw new NotSupportedException();
            }

            private IEnumerable<int> SelectionHandles
            {
                get
                {
                    var n = Gate._Points.Count;
                    for (var i = 0; i < n; ++i)
                        yield return i;
                }
            }

            /// <summary>
            /// Converts the stored vertices to display points; unlike the gate's GetVertex, no
            /// quadrant pinning applies.
            /// </summary>
            private Point[] GetShape()
            {
                var n = Gate._Points.Count;
                var points = new Point[Gate._Points.Count];
                for (var i = 0; i < n; i++)
                    points[i] = Layer.LogicalToDisplay(Gate._Points[i], true);
                return points;
            }

            /// <summary>
            /// With no points nothing is drawn, and a single point gets only handles, with no
            /// outline or label. An incomplete shape draws the open polyline, the label and a
            /// dashed closing segment from the last point to the first. A complete shape first
            /// refreshes the rotation center, unless a rotation is in progress, so the label and
            /// frame use it.
            /// </summary>
            internal override void Draw(DrawingContext dc)
            {
                var points = GetShape();
                if (points.Length <= 0)
                    return;

                var pen = Layer.Pen;
                if (points.Length > 1)
                {
                    if (Gate.Incomplete)
                    {
                        DrawPolyline(dc, pen, points, false);
                        pen = new Pen(Layer.Stroke, Layer.StrokeThickness) { DashStyle = DashStyles.Dash };
                        if (pen.CanFreeze)
                            pen.Freeze();
                        Gate.DrawLabel(dc);
                        GateVisual.DrawLine(dc, pen, points[points.Length - 1], points[0]);
                    }
                    else
                    {
                        if (!Gate.IsRotating)
                        {
                            // Recomputing here keeps the frame and label centered on the current
                            // shape. The model gate receives the center converted to world units
                            // through axes 0 and 1.
                            Gate.ResetRotatedCenter();
                            if (Gate.Tag is PolygonalGate gate)
                            {
                                // push the rotated center into gate
                                gate.CenterX = gate.Axes[0].LogicalToWorld(Gate.X);
                                gate.CenterY = gate.Axes[1].LogicalToWorld(Gate.Y);
                            }
                        }
                        Gate.DrawLabel(dc);
                        // Auto gates are outlined with a dashed line in the rollover highlight
                        // brush, at twice the stroke thickness.
                        if(Gate.IsAutoGate)
                        {
                            pen = new Pen(PlotBrushes.DefaultRolloverHighlight, Layer.StrokeThickness * 2) { DashStyle = DashStyles.Dash };
                            DrawPolyline(dc, pen, points, true);
                        }
                        else
                        {
                            DrawPolyline(dc, pen, points, true);
                        }
                    }
                }

                // Vertex handles appear on highlight or on rollover.
                if (Gate.Highlight || Gate.Rollover)
                {
                    if (Gate.ShowVertexHandles)
                    {
                        foreach (var index in SelectionHandles)
                            GateVisual.DrawHandle(Gate, dc, points[index]);
                    }
                }

                // The scale frame and pivot appear only when the gate is highlighted, scale
                // handles are enabled and the shape is complete.
                if (!Gate.Highlight || !Gate.ShowScaleHandles || Gate.Incomplete)
                    return;

                // Reading the handles also refreshes _A and _B, which the pivot position below
                // depends on.
                var handles = Gate.GetScaleHandleDisplayPoints();
                pen = new Pen(Layer.Stroke, 0.25) { DashStyle = DashStyles.Dash };
                if (pen.CanFreeze)
                    pen.Freeze();
                DrawPolyline(dc, pen, handles, true);

                foreach (var point in handles)
                    GateVisual.DrawScaleHandle(Gate, dc, point, Gate.Angle);

                var pivotPoint = new Point();
                // The pivot handle is drawn from the center to the rotated pivot point, both
                // converted to display units.
                if (Gate.IsShowRotationBand)
                {
                    pivotPoint = Gate.FullRotationTransform.Transform(Gate.PivotHandle);
                    GateVisual.DrawPivotHandle(Gate, dc, Layer.LogicalToDisplay(Gate.Center, true), Layer.LogicalToDisplay(pivotPoint, true));
                }
            }

            /// <summary>
            /// Never valid in this mode; the gate asks for it only in quadrant modes.
            /// </summary>
            internal override Geometry LabelDisplayClippingBoundary
            {
                get
                {
                    throw new InvalidOperationException();
                }
            }
        }
    }
}
