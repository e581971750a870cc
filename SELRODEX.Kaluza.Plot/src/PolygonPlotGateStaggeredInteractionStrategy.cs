/*
 * Drives one gate of a staggered quadrant set. The constructor computes a two-point
 * InteractionShape once from the StaggeredGateConstraint in world units: the border end at 0 and
 * the shared corner at 1. That shape is used only for hit testing, handle rectangles and drawing.
 * Drags change Gate.Points instead: an edge drag shifts one entry along one axis, and a corner
 * drag shifts that entry plus a second one along the other axis, both chosen by quadrant. Label
 * bounds go through StaggeredPolygonGateHelper, which clips Gate.Points to the 1024 square and
 * fits four-point or six-point shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{

    public partial class PolygonPlotGate : QuadrantGate
    {
        /// <summary>
        /// Staggered quadrant gate: only the shared point and one edge move, and each move changes
        /// specific entries of Points by quadrant.
        /// </summary>
        public class PolygonGateStrategyStaggered : PolygonGateStrategy
        {
            /// <summary>
            /// Not rebuilt after moves, so the handles stay where the constraint placed them when
            /// the strategy was created.
            /// </summary>
            private PointM[] InteractionShape { get; set; }

            /// <summary>
            /// Supplies the four quadrant point lists, the four lengths, the LowerLeft axes used
            /// for conversion, and the IsCenterDoublication flag that HitTest reads.
            /// </summary>
            private readonly StaggeredGateConstraint _constraint;
            public PolygonGateStrategyStaggered(PolygonPlotGate gate, StaggeredGateConstraint constraint) : base(gate)
            {
                _constraint = constraint;
                CalcInteractionShape();
            }

            /// <summary>
            /// Converts InteractionShape, not Gate.Points, to display units for hit testing and
            /// drawing.
            /// </summary>
            private Point[] GetShape()
            {
                var length = InteractionShape.Length;
                var points = new Point[length];
                for (var i = 0; i < length; i++)
                    points[i] = Layer.LogicalToDisplay(PlotUtilities.ToPoint(InteractionShape[i]), true);
                return points;
            }

            /// <summary>
            /// Only world-to-logical conversion is needed here, always through the LowerLeft axes.
            /// </summary>
            private PointM WorldToLogical(PointM pt)
            {
                var axis0 = _constraint.LowerLeft.Axes[0];
                var axis1 = _constraint.LowerLeft.Axes[1];
                return new PointM(axis0.WorldToLogical(pt.X), axis1.WorldToLogical(pt.Y));
            }

            private void CalcInteractionShape()
            {
                // Two points: [0] is the border end and [1] the shared corner, both clamped to a
                // range one plot width or height beyond each side.
                InteractionShape = new PointM[2];
                // Example: with a logical width of 1024, x is kept within -1024 to 2048.
                var minX = -Layer.LogicalWidth;
                var maxX = Layer.LogicalWidth * 2;
                var minY = -Layer.LogicalHeight;
                var maxY = Layer.LogicalHeight * 2;

                switch (Gate.Quadrant)
                {
                    case Quadrant.TopLeft:
                        // left top vertex
                        int edge0Index = 0;
                        InteractionShape[0] = WorldToLogical(_constraint.UpperLeft.Points[edge0Index]);
                        // right top vertex
                        PointM pointU = new PointM(_constraint.UpperLeft.Points[edge0Index].X + _constraint.LeftLength, _constraint.UpperLeft.Points[edge0Index].Y);
                        // LeftLength is added to the world x before conversion, so it is a length
                        // in world units and the corner lies that far right of the upper-left
                        // point.
                        InteractionShape[1] = WorldToLogical(pointU);

                        // In this quadrant only the border end's x is clamped; its y stays as
                        // converted.
                        var xAdjust = Math.Max(minX, Math.Min(maxX, InteractionShape[0].X));
                        InteractionShape[0] = new PointM(xAdjust, InteractionShape[0].Y);
                        break;
                    case Quadrant.TopRight:
                        // right top vertex
                        int edge1Index = _constraint.UpperRight.Points.Count - 1;
                        var rightTopPoint = WorldToLogical(_constraint.UpperRight.Points[edge1Index]);
                        // Raises y to at least the maximum logical value so the edge reaches the
                        // top border.
                        if (rightTopPoint.Y < Constants.MaximumLogicalValue)
                        {
                            rightTopPoint = new PointM(rightTopPoint.X, Constants.MaximumLogicalValue);
                        }
                        InteractionShape[0] = rightTopPoint;
                        // left top vertex
                        PointM pointD = new PointM(_constraint.UpperRight.Points[edge1Index].X, _constraint.UpperRight.Points[edge1Index].Y - _constraint.UpperLength);
                        // UpperLength is subtracted from the original world y, not from the raised
                        // point, so the raise above affects only InteractionShape[0].
                        InteractionShape[1] = WorldToLogical(pointD);

                        // The y clamp runs after the raise; the border end's x stays as converted.
                        var yAdjust = Math.Max(minY, Math.Min(maxY, InteractionShape[0].Y));
                        InteractionShape[0] = new PointM(InteractionShape[0].X, yAdjust);
                        break;
                    case Quadrant.BottomLeft:
                        // left bottom vertex
                        int edge3Index = 1;
                        InteractionShape[0] = WorldToLogical(_constraint.LowerLeft.Points[edge3Index]);
                        // right bottom vertex
                        PointM pointR = new PointM(_constraint.LowerLeft.Points[edge3Index].X, _constraint.LowerLeft.Points[edge3Index].Y + _constraint.LowerLength);
                        // LowerLength is added to the world y of LowerLeft.Points[1], so the
                        // corner sits that far from it in world units along y.
                        InteractionShape[1] = WorldToLogical(pointR);

                        var yAdjust2 = Math.Max(minY, Math.Min(maxY, InteractionShape[0].Y));
                        InteractionShape[0] = new PointM(InteractionShape[0].X, yAdjust2);
                        break;
                    case Quadrant.BottomRight:
                        // right bottom vertex
                        int edge2Index = 2;
                        var rightBottomPoint = WorldToLogical(_constraint.LowerRight.Points[edge2Index]);
                        // As in TopRight, the border end is raised, here in x, to at least
                        // MaximumLogicalValue, while the corner offset starts from the unraised
                        // world point.
                        if (rightBottomPoint.X < Constants.MaximumLogicalValue)
                        {
                            rightBottomPoint = new PointM(Constants.MaximumLogicalValue, rightBottomPoint.Y);
                        }
                        InteractionShape[0] = rightBottomPoint;
                        // left bottom vertex
                        PointM pointL = new PointM(_constraint.LowerRight.Points[edge2Index].X - _constraint.RightLength, _constraint.LowerRight.Points[edge2Index].Y);
                        InteractionShape[1] = WorldToLogical(pointL);

                        var xAdjust2 = Math.Max(minX, Math.Min(maxX, InteractionShape[0].X));
                        InteractionShape[0] = new PointM(xAdjust2, InteractionShape[0].Y);
                        break;
                    default:
                        throw new NotImplementedException("type of polygonal gate of staggered is invalid.");
                }
                // The corner is clamped on both axes in every quadrant, while the border end was
                // clamped on one axis only.
                var xAdjust3 = Math.Max(minX, Math.Min(maxX, InteractionShape[1].X));
                var yAdjust3 = Math.Max(minY, Math.Min(maxY, InteractionShape[1].Y));

                InteractionShape[1] = new PointM(xAdjust3, yAdjust3);
            }

            /// <summary>
            /// Every index gets the whole plot, Rect(0, 0, W, H).
            /// </summary>
            internal override Rect GetVertexMoveLimits(int index)
            {
                return new Rect(0, 0, Layer.LogicalWidth, Layer.LogicalHeight);
            }

            /// <summary>
            /// The edge handle is placed at the corner, InteractionShape[1].
            /// </summary>
            public override Rect EdgeHandleRectangle
            {
                get
                {
                    var edge = InteractionShape[QuadrantHandleIndex];
                    return new Rect(edge.X, edge.Y, 0, 0);
                }
            }

            public override Rect GetVertexHandleRectangle(int vertex)
            {
                var point = InteractionShape[vertex];
                return new Rect(point.X, point.Y, 0, 0);
            }

            /// <summary>
            /// Bounds of Gate.Points clipped to the 1024 square.
            /// </summary>
            public override Rect GetLabelBounds()
            {
                return Gate.GetPolygonBound();
            }
            /// <summary>
            /// Clamps each side of the rect into [0, MaximumLogicalValue] on its own. Example: a
            /// rect from x -10 to 90 becomes x 0 to 90, so its width is 90.
            /// </summary>
            private Rect GetClipLabelBounds(Rect inputRect)
            {
                var topY = GetLabelPointBound(inputRect.Top);
                var leftX = GetLabelPointBound(inputRect.Left);
                var bottomY = GetLabelPointBound(inputRect.Bottom);
                var rightX = GetLabelPointBound(inputRect.Right);
                return new Rect(leftX, topY, rightX - leftX, bottomY - topY);

            }

            private static double GetLabelPointBound(double coordinate)
            {
                // Unlike GetLabelPointBound on the gate, this clamps to 1024 itself, not to 1023.
                var maxValue = Constants.MaximumLogicalValue;

                // A NaN coordinate fails every comparison below and comes back as 0.
                double pointX = 0;
                if (coordinate >= 0 && coordinate < maxValue)
                {
                    pointX = coordinate;
                }

                if (coordinate < 0)
                    pointX = 0;
                else if (coordinate >= maxValue)
                    pointX = maxValue;

                return pointX;

            }

            /// <summary>
            /// Vertex and other handle types are ignored; only edge and corner drags change points.
            /// </summary>
            public override void MoveHandle(PolygonPlotGateHandle handle, Vector moveAmount)
            {
                switch (handle.HandleType)
                {
                    case PlotElementHandleType.Edge:
                        MoveEdgeHandle(handle.Index, moveAmount);
                        break;
                    case PlotElementHandleType.Intersection:
                        MoveIntersectionHandle(moveAmount);
                        break;
                    default:
                        return;
                }
            }

            /// <summary>
            /// The quadrant alone picks the point; the edge argument does not affect it. Example: a
            /// TopLeft drag of (15, 40) becomes (0, 40) and is added to Points[0].
            /// </summary>
            private void MoveEdgeHandle(int edge, Vector moveAmount)
            {
                var index = -1;
                switch (Gate.Quadrant)
                {
                    case Quadrant.BottomLeft:
                        moveAmount.Y = 0;
                        index = 1;
                        break;
                    case Quadrant.TopRight:
                        moveAmount.Y = 0;
                        index = Gate.Points.Count - 1;
                        break;
                    case Quadrant.TopLeft:
                        moveAmount.X = 0;
                        index = 0;
                        break;
                    case Quadrant.BottomRight:
                        moveAmount.X = 0;
                        index = 2;
                        break;
                    default:
                        throw new NotSupportedException();
                }
                    
                // The compound assignment reads the point through the IList indexer, adds the
                // vector, and writes the result back to the same entry.
                Gate.Points[index] += moveAmount;
            }

            /// <summary>
            /// Vector is a struct, so the axis zeroed inside MoveEdgeHandle does not reach amount
            /// here; the second move starts from the full drag. Example for BottomLeft with a drag
            /// of (10, 20): Points[1].X grows by 10, then the last point's Y grows by 20.
            /// </summary>
            private void MoveIntersectionHandle(Vector amount)
            {
                // Moving the corner first moves the edge point, then the neighbor point picked by
                // quadrant along the other axis.
                MoveEdgeHandle(0, amount);
                int index = -1;
                switch (Gate.Quadrant)
                {
                    case Quadrant.BottomLeft:
                        amount.X = 0;
                        index = Gate.Points.Count - 1;
                        break;
                    case Quadrant.BottomRight:
                        amount.Y = 0;
                        index = 0;
                        break;
                    case Quadrant.TopLeft:
                        amount.Y = 0;
                        // TopLeft and TopRight count their second point from the end of Points, at
                        // Count - 2 and Count - 3.
                        index = Gate.Points.Count - 2;
                        break;
                    case Quadrant.TopRight:
                        amount.X = 0;
                        index = Gate.Points.Count - 3;
                        break;
                    default:
                        throw new NotSupportedException();
                }
                Gate.Points[index] += amount;
            }

            /// <summary>
            /// A new helper, and so a fresh clipped copy of Gate.Points, is made on every call.
            /// </summary>
            public Rect GetLabelBounds(Rect labelRectangle, Point trackingOrigin, Point trackingPosition, Rect previousRect)
            {
                var helper = new StaggeredPolygonGateHelper(Gate);
                return helper.GetStaggeredLabelBound(labelRectangle, trackingOrigin, trackingPosition, previousRect);
            }

            public override Rect GetLabelBounds(Rect labelRectangle)
            {
                // Default tracking values mean no drag is under way; the helper then takes its
                // non-tracking branches.
                return GetLabelBounds(labelRectangle, default(Point), default(Point), default(Rect));
            }
            /// <summary>
            /// Only the corner can be grabbed as a handle, and only when IsCenterDoublication is
            /// set; a hit on the border end falls through to the edge test. With two points there
            /// is one edge, from 0 to 1, reported as Edge 0.
            /// </summary>
            public override PlotElementHandle HitTest(Point displayPoint)
            {
                var points = GetShape();
                if (points.Length > 0)
                {
                    var isCenterDoublication = _constraint.IsCenterDoublication;
                        
                    int last = -1;
                    int prev = -1;
                    foreach (var vertex in SelectionHandles)
                    {
                        // The corner is offered as a handle only when the constraint duplicates
                        // the center.
                        if (isCenterDoublication && GateVisual.HitTestHandle(Gate, points[vertex], displayPoint))
                        {
                            if(vertex == QuadrantHandleIndex)
                            {
                                return Gate.CreateHandle(PlotElementHandleType.Intersection, vertex);
                            }
                        }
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

            public override bool IsSelectionHandle(int index)
            {
                switch(Gate.Quadrant)
                {
                    case Quadrant.TopLeft:
                    case Quadrant.TopRight:
                    case Quadrant.BottomLeft:
                    case Quadrant.BottomRight:
                        // Only the corner counts as a selection handle.
                        return  index == 1;
                    default:
                        throw new NotSupportedException();
                }
            }

            internal override void Draw(DrawingContext dc)
            {
                var points = GetShape();
                if (points.Length <= 0)
                    return;

                // Same order as the hinged strategy: label first, then the single line between the
                // two shape points, then handles.
                Gate.DrawLabel(dc);

                var pen = Layer.Pen;

                if (points.Length > 1)
                {
                    GateVisual.DrawLine(dc, pen, points[0], points[1]);
                }


                if (Gate.Highlight || Gate.Rollover)
                {
                    if (Gate.ShowVertexHandles)
                    {
                        foreach (var index in SelectionHandles)
                            GateVisual.DrawHandle(Gate, dc, points[index]);
                    }
                }
            }

            public override int QuadrantHandleIndex => 1;

            /// <summary>
            /// A two-point shape has a single edge, index 0.
            /// </summary>
            public override bool IsQuadrantEdge(int index)
            {
                switch (Gate.Quadrant)
                {
                    case Quadrant.TopLeft:
                        return index == 0;
                    case Quadrant.TopRight:
                        return index == 0;
                    case Quadrant.BottomLeft:
                        return index == 0;
                    case Quadrant.BottomRight:
                        return index == 0;
                    default:
                        throw new KaluzaException("invalid quadrant type");
                }
            }

            private IEnumerable<int> SelectionHandles
            {
                get
                {
                    // Yields 0 and 1, so Draw puts handles on both points, although
                    // IsSelectionHandle accepts only 1.
                    var n = InteractionShape.Length;
                    for (var i = 0; i < n; ++i)
                        yield return i;
                }
            }

            internal override Geometry LabelDisplayClippingBoundary
            {
                get
                {
                    // The clip is Gate.Points clamped into the plot and converted to display
                    // units, as a closed figure whose segment is not stroked; with no points the
                    // geometry is empty.
                    var displayPoints = GetDisplayShape();
                    if (displayPoints.Length != 0)
                        return new PathGeometry(new[]
                        {
                            new PathFigure(displayPoints[0], new PathSegment[] { new PolyLineSegment(displayPoints, false) }, true)
                        });
                    return new PathGeometry();
                }
            }

            private Point[] GetDisplayShape()
            {
                IList<Point> pts = null;
                // Each of the four quadrant methods returns ClampToView(Gate.Points), so the
                // switch differs only in throwing NotSupportedException for other quadrants.
                switch (Gate.Quadrant)
                {
                    case Quadrant.TopLeft:
                        pts = GetTopLeftDisplayShape();
                        break;
                    case Quadrant.TopRight:
                        pts = GetTopRightDisplayShape();
                        break;
                    case Quadrant.BottomLeft:
                        pts = GetBottomLeftDisplayShape();
                        break;
                    case Quadrant.BottomRight:
                        pts = GetBottomRightDisplayShape();
                        break;
                    default:
                        throw new NotSupportedException();
                }
                return LogicalToDisplay(pts).ToArray();
            }

            private IList<Point> LogicalToDisplay(IList<Point> pts)
            {
                // Builds a new list; the input points are not changed.
                IList<Point> displayShape = new List<Point>();
                for(int i = 0; i < pts.Count; i++)
                {
                    displayShape.Add(Layer.LogicalToDisplay(pts[i]));
                }

                return displayShape;
            }

            private IList<Point> GetTopLeftDisplayShape()
            {
                var x = Gate.Points[Gate.Points.Count - 2].X;
                var y = Gate.Points[0].Y;

                // ClampToView clamps a copy, so drawing the clip leaves the stored points as they
                // are.
                return ClampToView(Gate.Points);
            }

            private IList<Point> ClampToView(IList<Point> pts)
            {
                // Example on a 1024 by 1024 layer: (-30, 1100) becomes (0, 1024).
                pts = pts.ToList();
                for (var i = 0; i < pts.Count; i++)
                {
                    pts[i] = new Point(Math.Min(Math.Max(pts[i].X, 0), Layer.LogicalWidth),
                                     Math.Min(Math.Max(pts[i].Y, 0), Layer.LogicalHeight));
                }
                return pts;
            }

            private PointM[] ClampToView(PointM[] pts)
            {
                // This overload clamps the array in place and returns the same array, unlike the
                // list overload, which works on a copy.
                for (var i = 0; i < pts.Length; i++)
                {
                    pts[i] = new PointM(Math.Min(Math.Max(pts[i].X, 0), Layer.LogicalWidth),
                                     Math.Min(Math.Max(pts[i].Y, 0), Layer.LogicalHeight));
                }
                return pts;

            }

            private IList<Point> GetTopRightDisplayShape()
            {
                var x = Gate.Points[Gate.Points.Count - 1].X;
                var y = Gate.Points[Gate.Points.Count - 3].Y;

                return ClampToView(Gate.Points);
            }

            private IList<Point> GetBottomLeftDisplayShape()
            {
                var x = Gate.Points[1].X;

                var y = Gate.Points[Gate.Points.Count - 1].Y;
                return ClampToView(Gate.Points);
            }

            private IList<Point> GetBottomRightDisplayShape()
            {
                var x = Gate.Points[0].X;

                var y = Gate.Points[2].Y;
                return ClampToView(Gate.Points);
            }
        }

        /// <summary>
        /// Fits a label in a staggered polygon clipped to the 1024 square: four points is taken as
        /// a rectangle, six as an L-like hexagon split into candidate rectangles.
        /// </summary>
        public class StaggeredPolygonGateHelper
        {
            private IList<Point> ClampToView(IList<Point> pts)
            {
                var displayBound = new Rect(new Point(0, 0), new Size(1024, 1024));
                var rectGeometry0 = new RectangleGeometry(displayBound);
                // Throws if the list is empty; an empty intersection gives an empty list.
                var polygonPoints = pts.ToList();

                // Only the first segment of the first figure of the intersection is kept, and only
                // if it is a polyline; any other result gives an empty list, which
                // GetStaggeredLabelBound treats as neither shape.
                PolyLineSegment pligonSegment = new PolyLineSegment(polygonPoints, true);
                var segs = new List<PathSegment>();
                segs.Add(pligonSegment);
                var polygonGeometry = new PathGeometry();
                polygonGeometry.Figures.Add(new PathFigure(polygonPoints[0], segs, true));
                var intersectGeo = Geometry.Combine(rectGeometry0, polygonGeometry, GeometryCombineMode.Intersect, null);
                List<Point> newPts = new List<Point>();
                if (intersectGeo.IsEmpty())
                {
                    return newPts;
                }

                if (intersectGeo.Figures[0].Segments[0] is PolyLineSegment polyLineSegment)
                    return new List<Point>(polyLineSegment.Points);

                return newPts;
            }
            /// <summary>
            /// The clipped points that every shape test reads; they are taken once in the
            /// constructor.
            /// </summary>
            private List<Point> PolygonLogicalPoints { get; set; }
            private PolygonPlotGate m_PlotGate{ get; set; }

            private Rect previouslabelRectangle = Rect.Empty;
            public StaggeredPolygonGateHelper(PolygonPlotGate gate)
            {
                m_PlotGate = gate;
                IList<Point> pts = ClampToView(m_PlotGate.Points);
                PolygonLogicalPoints = pts.ToList();
            }

            public Rect GetStaggeredLabelBound(Rect labelRectangle, Point trackingOrigin, Point trackingPosition, Rect previousRect)
            {
                // Branches on the number of clipped points: 4 gives their bounding box, 6 runs the
                // L-shape search, and any other count gives Rect.Empty. The tracking values only
                // reach the six-point path.
                Rect newLabelRectangle = new Rect();

                if (PolygonIsRectangle())
                {
                    newLabelRectangle = GetPolygonRect();
                }
                else if (PolygonIsHexagon())
                {
                    var fourRectangles = GetFourRectangleByPoints();
                    List<Rect> rectOutsidePolygon = RemoveRedundancyRectangle(fourRectangles);
                    newLabelRectangle = GetHexagonLabelBounds(labelRectangle, rectOutsidePolygon, trackingOrigin, trackingPosition, previousRect);
                }
                else
                {
                    newLabelRectangle = Rect.Empty;
                }
                return newLabelRectangle;
            }

            private bool PolygonIsRectangle()
            {
                return PolygonLogicalPoints.Count == 4;
            }
            private bool PolygonIsHexagon()
            {
                return PolygonLogicalPoints.Count == 6;
            }

            private Rect GetPolygonRect()
            {
                // Bounding box of PolygonLogicalPoints; it reads entry 0, which the count checks
                // in GetStaggeredLabelBound ensure exists.
                double intermediate0X, intermediate0Y, intermediate1X, intermediate1Y;
                intermediate0X = PolygonLogicalPoints[0].X;
                intermediate0Y = PolygonLogicalPoints[0].Y;
                intermediate1X = intermediate0X;
                intermediate1Y = intermediate0Y;
                for (int i = 1; i < PolygonLogicalPoints.Count; i++)
                {
                    Point point = PolygonLogicalPoints[i];
                    if (intermediate0X > point.X)
                    {
                        intermediate0X = point.X;
                    }
                    if (intermediate0Y > point.Y)
                    {
                        intermediate0Y = point.Y;
                    }
                    if (intermediate1X < point.X)
                    {
                        intermediate1X = point.X;
                    }
                    if (intermediate1Y < point.Y)
                    {
                        intermediate1Y = point.Y;
                    }
                }
                return new Rect(intermediate0X, intermediate0Y, intermediate1X - intermediate0X, intermediate1Y - intermediate0Y);
            }

            private Rect GetClosedRect(List<Rect> rects, Rect labelRectangle)
            {
                // Needs at least three rects and compares squared center distances. Example: label
                // center (100, 100) and rect centers (110, 100), (100, 130) and (300, 300) give
                // 100, 900 and 80000, so rects[0] is returned.
                Point centerPoint = new Point(labelRectangle.Left + labelRectangle.Width / 2, labelRectangle.Top + labelRectangle.Height / 2);
                Point centerPointRect0 = new Point(rects[0].Left + rects[0].Width / 2, rects[0].Top + rects[0].Height / 2);
                Point centerPointRect1 = new Point(rects[1].Left + rects[1].Width / 2, rects[1].Top + rects[1].Height / 2);
                Point centerPointRect2 = new Point(rects[2].Left + rects[2].Width / 2, rects[2].Top + rects[2].Height / 2);

                // Squared distances are cut to int; ties go to the earlier rectangle.
                var truncDistanceOne = (int)(Math.Pow((centerPointRect0.X - centerPoint.X), 2) + (Math.Pow((centerPointRect0.Y - centerPoint.Y), 2)));
                var truncDistanceTwo = (int)(Math.Pow((centerPointRect1.X - centerPoint.X), 2) + (Math.Pow((centerPointRect1.Y - centerPoint.Y), 2)));
                var truncDistanceThree = (int)(Math.Pow((centerPointRect2.X - centerPoint.X), 2) + (Math.Pow((centerPointRect2.Y - centerPoint.Y), 2)));
                var trucdMinDistance = Math.Min(Math.Min(truncDistanceOne, truncDistanceTwo), truncDistanceThree);
                if (trucdMinDistance == truncDistanceOne)
                {
                    return rects[0];
                }
                else if (trucdMinDistance == truncDistanceTwo)
                {
                    return rects[1];
                }

                return rects[2];
            }

            private List<Rect> GetFourRectangleByPoints()
            {
                var fourRectangle = new List<Rect>();

                // Example: for the points (0, 0), (1024, 0), (1024, 1024), (400, 1024), (400,
                // 600), (0, 600), Xs is 0, 400, 1024 and Ys is 0, 600, 1024, so the inner corner
                // is (400, 600).
                var Xs = PolygonLogicalPoints.OrderBy(i => i.X).Select(p => p.X).Distinct().ToArray();
                var Ys = PolygonLogicalPoints.OrderBy(i => i.Y).Select(p => p.Y).Distinct().ToArray();

                // The second distinct x and y mark the inner corner of the hexagon; at least two
                // distinct values per axis are needed.
                var minPoint = new Point(Xs[1], Ys[1]);

                var maxRect = GetPolygonRect();

                // Each rectangle spans from one corner of the bounding box to the inner corner,
                // and Rect orders the two points itself. In the example above, rect2 spans x 0 to
                // 400 and y 600 to 1024, the notch the six points leave out.
                var rect0 = new Rect(maxRect.TopLeft, minPoint);
                var rect1 = new Rect(maxRect.TopRight, minPoint);

                var rect2 = new Rect(maxRect.BottomLeft, minPoint);
                var rect3 = new Rect(maxRect.BottomRight, minPoint);

                fourRectangle.Add(rect0);
                fourRectangle.Add(rect1);
                fourRectangle.Add(rect2);
                fourRectangle.Add(rect3);

                return fourRectangle;
            }
            private List<Rect> RemoveRedundancyRectangle(List<Rect> fourRectangles)
            {
                // Changes the list it is given and returns that same list.
                var segments = new List<PathSegment>();
                {
                    segments.Add(new PolyLineSegment(PolygonLogicalPoints, true));
                }
                var polygonGeometry = new PathGeometry();
                polygonGeometry.Figures.Add(new PathFigure(PolygonLogicalPoints[0], segments, true));
                // Only the first rectangle, scanning from the end, that misses the polygon is
                // removed; three rectangles are expected to remain.
                for (int i = fourRectangles.Count - 1; i >= 0; i--)
                {
                    Rect rectOneBound = fourRectangles[i];
                    RectangleGeometry rect0 = new RectangleGeometry(rectOneBound);
                    var res = Geometry.Combine(rect0, polygonGeometry, GeometryCombineMode.Intersect, null);
                    if (res.IsEmpty())
                    {
                        fourRectangles.Remove(rectOneBound);
                        break;
                    }
                }
                return fourRectangles;
            }
            public static bool IsZero(double value)
            {
                // Local zero tolerance for comparing intersection sizes.
                return Math.Abs(value) < 2.220446049250313e-08;
            }
            private Rect GetHexagonLabelBounds(Rect labelRectangle, List<Rect> rects, Point trackingOrigin, Point trackingPosition, Rect labelRect)
            {
                // Counts the candidate rectangles that overlap the label by more than a zero-size
                // sliver. The tracking branches run only when trackingOrigin is not (0, 0), so a
                // drag that starts exactly at the origin is handled as no drag.
                Rect labelRectangleBound = Rect.Empty;
                List<Rect> rectsInPolygon = new List<Rect>();
                Rect intersectRect = Rect.Empty;
                foreach (Rect rect in rects)
                {
                    intersectRect = Rect.Intersect(labelRectangle, rect);
                    if (!intersectRect.IsEmpty && !IsZero(intersectRect.Size.Width) && !IsZero(intersectRect.Size.Height))
                    {
                        rectsInPolygon.Add(rect);
                    }
                }

                // Touching one rectangle uses it; during tracking a label that is not fully inside
                // falls back to the previous rect, without tracking data so the recursion stops
                // after one level.
                if (rectsInPolygon.Count == 1)
                {
                    if(!trackingOrigin.Equals(default(Point)))
                    {
                        var rectsInIndex0 = rectsInPolygon[0];
                        if (!rectsInIndex0.Contains(labelRectangle))
                        {
                            var recortwo = labelRect;
                            labelRectangleBound = GetHexagonLabelBounds(recortwo, rects, default(Point), default(Point), default(Rect));
                        }
                        else
                        {
                            labelRectangleBound = rectsInPolygon[0];
                        }
                    }
                    else
                    {
                        labelRectangleBound = rectsInPolygon[0];
                    }
                }
                else if (rectsInPolygon.Count == 2)
                {
                    // Touching two rectangles gives their union, the smallest box that holds both.
                    labelRectangleBound = Rect.Union(rectsInPolygon[0], rectsInPolygon[1]);
                }
                else if (rectsInPolygon.Count == 0)
                {
                    if(trackingOrigin.Equals(default(Point)))
                    {
                        // Touching none picks the rectangle whose center is nearest the label
                        // center.
                        return GetClosedRect(rects, labelRectangle);
                    }
                    else
                    {
                        var recortwo = labelRect;
                        labelRectangleBound = GetHexagonLabelBounds(recortwo, rects, default(Point), default(Point), default(Rect));
                    }
                }
                else if (rectsInPolygon.Count == 3)
                {
                    if (trackingOrigin.Equals(default(Point)))
                    {
                        // Touching all three gives the full bounding box of the clipped polygon.
                        return GetPolygonRect();
                    }
                    else
                    {
                        var recortwo = labelRect;
                        labelRectangleBound = GetHexagonLabelBounds(recortwo, rects, default(Point), default(Point), default(Rect));
                    }
                }

                // Any other count, such as four when no rectangle was removed, leaves Rect.Empty.
                return labelRectangleBound;
            }
        }
    }
}
