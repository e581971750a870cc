/*
 * Holds a polygon gate's vertices in logical coordinates, plus a rotated scale frame around them,
 * and forwards interaction and drawing to the strategy in InteractionStrategy, which has to be
 * assigned before those calls. Vertices are stored with the rotation already applied; Angle, the
 * center X/Y and the half extents _A/_B describe a rectangle that becomes axis-aligned once the
 * points are turned back by Angle about the center. Scale-handle and pivot geometry comes from
 * un-rotating the points, taking their bounds, padding them in display units and rotating the
 * result back. In the four quadrant modes, stored vertices are shown with some coordinates pinned
 * to the layer's edges. Changes to the point list and to X, Y, Angle, Incomplete,
 * ShowVertexHandles and ShowScaleHandles raise the gate's change notification.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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
        /// Vertices in logical coordinates, stored already rotated by Angle about the center; the
        /// list's Changed event is forwarded by PointsChanged.
        /// </summary>
        private readonly PlotParameterCollection<Point> _Points;
        private bool _Incomplete;
        private bool _ShowVertexHandles;
        private bool _ShowScaleHandles;
        /// <summary>
        /// Rotation center; both stay null until first assigned through X/Y or written by
        /// ResetRotatedCenter, which IsCenterPointInitialized reports.
        /// </summary>
        private double? _X;
        private double? _Y;
        /// <summary>
        /// Half width and half height of the padded scale rectangle. GetScaleRectHandles and
        /// ResetRotatedCenter refresh them, and PivotHandle and GetScaleVertexCursor read them.
        /// </summary>
        private double _A;
        private double _B;
        /// <summary>
        /// Angle in degrees; pivot drags keep it in [0, 360). _LastAngle holds the angle before the
        /// latest pivot move, so DeltaRotationTransform can turn points by only the change.
        /// </summary>
        private double _Angle;
        private double _LastAngle;
        private bool _IsShowRotationBand;
        private bool _IsAutoGate;

        /// <summary>
        /// Subscribes to the point list so that vertex edits propagate. The center stays unset and
        /// no strategy is attached here.
        /// </summary>
        internal PolygonPlotGate(GateLayer layer)
            : base(layer)
        {
            _Points = new PlotParameterCollection<Point>();
            _Points.Changed += PointsChanged;
            _ShowVertexHandles = true;
            _ShowScaleHandles = true;
            _A = 0.0;
            _Angle = 0.0;
            _LastAngle = 0.0;
            _IsShowRotationBand = true;
            IsRotating = false;
            CanBeRotated = true;
            _IsAutoGate = false;
        }

        /// <summary>
        /// The point-list handler is unhooked only on explicit disposal, after the base class has
        /// run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposing)
                return;
            _Points.Changed -= PointsChanged;
        }

        /// <summary>
        /// Setting raises OnChanged only when the value differs, and the first assignment always
        /// notifies because null never equals a number. While unset the getter reports 0, so use
        /// IsCenterPointInitialized to tell an unset center from one at 0.
        /// </summary>
        public double X
        {
            set
            {
                if (_X == value)
                    return;
                _X = value;
                OnChanged();
            }

            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Property is indexed.")]
            get
            {
                if (_X != null) return (double)_X;
                return 0;
            }
        }
        /// <summary>
        /// Same contract as X: reads 0 while unset and notifies only on a real change.
        /// </summary>
        public double Y
        {
            set
            {
                if (_Y == value)
                    return;
                _Y = value;
                OnChanged();
            }

            get
            {
                if (_Y != null) return (double)_Y;
                return 0;
            }
        }
        public Point Center
        {
            get
            {
                return new Point(X, Y);
            }
        }
        /// <summary>
        /// Setting raises OnChanged when the value changes. The rotation transforms below read it
        /// fresh each time, so the new angle takes effect at the next transform request.
        /// </summary>
        public double Angle
        {
            get
            {
                return _Angle;
            }
            set
            {
                if (_Angle == value)
                    return;
                _Angle = value;
                OnChanged();
            }
        }
        /// <summary>
        /// Controls pivot drags and the rotation band; every change to ShowVertexHandles overwrites
        /// it.
        /// </summary>
        public bool CanBeRotated { get; set; }

        /// <summary>
        /// Set by pivot drags. While it is true, the normal strategy's Draw skips
        /// ResetRotatedCenter, so the center stays fixed during a rotation.
        /// </summary>
        public bool IsRotating { get; set; }
        /// <summary>
        /// Reads false whenever CanBeRotated is false, whatever was stored. Setting it raises no
        /// change notification.
        /// </summary>
        public bool IsShowRotationBand
        {
            get
            {
                return (CanBeRotated && _IsShowRotationBand);
            }
            set
            {
                if (_IsShowRotationBand == value)
                { return; }
                _IsShowRotationBand = value;
            }
        }
        public bool IsCenterPointInitialized
        {
            get
            {
                return _X != null && _Y != null;
            }
        }
        /// <summary>
        /// Maps the un-rotated frame to stored positions: a rotation by -Angle about the current
        /// Center, frozen. A new object is built on every read, so reads after X, Y or Angle change
        /// give the updated transform.
        /// </summary>
        public Transform FullRotationTransform
        {
            get
            {
                return GateVisual.FreezeTransform(new RotateTransform(-Angle, Center.X, Center.Y));
            }

        }
        public bool IsAutoGate
        {
            get
            {
                return _IsAutoGate;
            }
            set
            {
                _IsAutoGate = value;
            }
        }
        /// <summary>
        /// Inverse of FullRotationTransform (+Angle about Center). It brings stored points and drag
        /// vectors back into the axis-aligned frame.
        /// </summary>
        private Transform ReverseFullRotationTransform
        {
            get
            {
                return GateVisual.FreezeTransform(new RotateTransform(Angle, Center.X, Center.Y));
            }
        }
        /// <summary>
        /// Rotates by the step from _LastAngle to Angle, so applied to already rotated points it
        /// adds only the latest change. Example: _LastAngle 30 and Angle 45 give a -15 degree
        /// rotation, the same sign FullRotationTransform uses for a 15 degree increase.
        /// </summary>
        private Transform DeltaRotationTransform
        {
            get
            {
                return GateVisual.FreezeTransform(new RotateTransform(_LastAngle - Angle, Center.X, Center.Y));
            }
        }
        /// <summary>
        /// Pivot position in the un-rotated frame: straight along +Y from the center, past the
        /// frame's half height, plus a fixed display offset converted to logical units. Callers
        /// apply FullRotationTransform to get the stored position.
        /// </summary>
        private Point PivotHandle
        {
            get
            {
                double size = Layer.MeasuredSize.Height;
                double measuredWidth = 0;
                // A measured height of 1 or less (within tolerance) would make the ratio below
                // divide by zero or go negative, so the offset is dropped instead.
                if ((size - 1.0).LessThanOrClose(0.0))
                {
                    size = 0;
                }
                else
                {
                    // Logical units per display pixel. Example: LogicalHeight 201 and measured
                    // height 101 give a ratio of 2, so the offset constant becomes twice as many
                    // logical units.
                    measuredWidth = (Layer.LogicalHeight - 1) / (Layer.MeasuredSize.Height - 1);

                    size = PlotConstants.PivotHandleOffset * measuredWidth;
                }

                // Math.Abs keeps the handle on the +Y side whatever the sign of _B.
                return new Point(X, Y + Math.Abs(_B) + size);
            }
        }
        /// <summary>
        /// A zero-size rectangle at the rotated pivot: the handle is a point, not an area.
        /// </summary>
        private Rect PivotHandleRectangle
        {
            get
            {
                var handle = FullRotationTransform.Transform(PivotHandle);
                return new Rect(handle, handle);
            }
        }
        /// <summary>
        /// Only positive angles are applied; 0 returns the point unchanged. bClockwise true maps
        /// from the un-rotated frame to stored positions, and false goes the other way.
        /// </summary>
        private Point RotatePointWithAngle(Point point, bool bClockwise)
        {
            if (Angle > 0)
            {
                return bClockwise ? FullRotationTransform.Transform(point) : ReverseFullRotationTransform.Transform(point);
            }
            return point;
        }
        /// <summary>
        /// Same choice for rectangles. TransformBounds returns the axis-aligned box around the
        /// rotated rectangle, which can be larger than the input.
        /// </summary>
        private Rect RotateRectWithAngle(Rect rect, bool bClockwise)
        {
            if (Angle > 0)
            {
                return bClockwise ? FullRotationTransform.TransformBounds(rect) : ReverseFullRotationTransform.TransformBounds(rect);
            }
            return rect;
        }
        /// <summary>
        /// Axis-aligned bounds of the points after un-rotating each one about Center. An empty list
        /// yields a zero-size rect at (0, 0). Example: at Angle 0, the points (2,5), (8,1) and
        /// (4,9) give the rect from (2,1) to (8,9).
        /// </summary>
        public Rect GetBoudingRectWithoutRotated(IList<Point> points)
        {
            Point leftTop = new Point(0.0, 0.0);
            Point rightBottom = leftTop;
            if (points.Count > 0)
            {
                leftTop = RotatePointWithAngle(points[0], false);
                rightBottom = leftTop;

                for (int i = 1; i < points.Count; i++)
                {
                    Point pTemp = RotatePointWithAngle(points[i], false);
                    if (leftTop.X > pTemp.X)
                        leftTop.X = pTemp.X;
                    if (leftTop.Y > pTemp.Y)
                        leftTop.Y = pTemp.Y;
                    if (rightBottom.X < pTemp.X)
                        rightBottom.X = pTemp.X;
                    if (rightBottom.Y < pTemp.Y)
                        rightBottom.Y = pTemp.Y;
                }
            }
            return new Rect(leftTop, rightBottom);
        }

        /// <summary>
        /// The same min/max scan without un-rotating, so it bounds the stored, rotated points.
        /// CenterHandleRectangle and GetMoveLimits use it.
        /// </summary>
        private Rect GetMoveLimitBoudingRect(IList<Point> points)
        {
            Point leftTop = new Point(0.0, 0.0);
            Point rightBottom = leftTop;
            if (points.Count > 0)
            {
                leftTop = points[0];
                rightBottom = leftTop;

                for (int i = 1; i < points.Count; i++)
                {
                    Point pTemp = points[i];
                    if (leftTop.X > pTemp.X)
                        leftTop.X = pTemp.X;
                    if (leftTop.Y > pTemp.Y)
                        leftTop.Y = pTemp.Y;
                    if (rightBottom.X < pTemp.X)
                        rightBottom.X = pTemp.X;
                    if (rightBottom.Y < pTemp.Y)
                        rightBottom.Y = pTemp.Y;
                }
            }
            return new Rect(leftTop, rightBottom);
        }

        /// <summary>
        /// Returns the eight frame handles in display coordinates: they are built in the un-rotated
        /// frame, rotated to stored positions, then converted. Calling it refreshes _A and _B as a
        /// side effect.
        /// </summary>
        public Point[] GetScaleHandleDisplayPoints()
        {
            var handles = GetScaleRectHandles(Points.ToArray());
            for (int i = 0; i < handles.Length; ++i)
            {
                handles[i] = Layer.LogicalToDisplay(FullRotationTransform.Transform(handles[i]), true);
            }

            return handles;
        }
        public String GetScaleEdgeCursor(PlotElementHandle handle)
        {
            return RectangleGateVisual.EdgeCursor(handle.Index, Angle);
        }
        /// <summary>
        /// Passes the frame as X±_A and Y±_B, so the cursor reflects the half extents from the
        /// latest GetScaleRectHandles or ResetRotatedCenter call.
        /// </summary>
        public String GetScaleVertexCursor(PolygonPlotGateHandle handle)
        {
            return RectangleGateVisual.VertexCursor(handle.Index, X - _A, Y - _B, X + _A, Y + _B, Angle);
        }

        public override bool Highlight
        {
            set => base.Highlight = value;
            get
            {
                return base.Highlight;
            }
        }

        public IList<Point> Points => _Points;

        public bool ShowVertexHandles
        {
            get
            {
                return _ShowVertexHandles;
            }
            set
            {
                if (_ShowVertexHandles == value)
                    return;
                _ShowVertexHandles = value;
                // Turning vertex handles off also disables rotation, which in turn hides the
                // rotation band through IsShowRotationBand.
                CanBeRotated = _ShowVertexHandles;
                OnChanged();
            }
        }

        public bool ShowScaleHandles
        {
            get
            {
                return _ShowScaleHandles;
            }
            set
            {
                if (_ShowScaleHandles == value)
                    return;
                _ShowScaleHandles = value;
                OnChanged();
            }
        }
        public bool Incomplete
        {
            get
            {
                return _Incomplete;
            }

            set
            {
                if (_Incomplete == value)
                    return;
                _Incomplete = value;
                OnChanged();
            }
        }
        /// <summary>
        /// Bounds of the stored points without un-rotation; used as the center handle's rectangle.
        /// </summary>
        private Rect CenterHandleRectangle
        {
            get
            {
                return GetMoveLimitBoudingRect(_Points);
            }
        }

        private Rect EdgeHandleRectangle
        {
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Property is indexed.")]
            get
            {
                var rect = _Points[QuadrantHandleIndex];
                return new Rect(rect.X, rect.Y, 0, 0);
            }
        }
        public bool IsSelectionHandle(int index)
        {
            return InteractionStrategy.IsSelectionHandle(index);
        }

        public bool IsQuadrantEdge(int index)
        {
            return InteractionStrategy.IsQuadrantEdge(index);
        }
        private static double Slope(Point p1, Point p0)
        {
            var dx = p1.X - p0.X;
            var dy = p1.Y - p0.Y;

            if (DoubleUtilities.IsZero(dy))
                return 0;
            if (DoubleUtilities.IsZero(dx))
                return dy > 0 ? double.PositiveInfinity : double.NegativeInfinity;
            return dy / dx;
        }

        internal Rect GetVertexMoveLimits(int index)
        {
            return InteractionStrategy.GetVertexMoveLimits(index);
        }
        
        /// <summary>
        /// Index of the vertex the label anchors to: the first vertex with no quadrant, the last
        /// one in quadrant modes. Unknown quadrant values throw.
        /// </summary>
        public int LabelOriginIndex
        {
            get
            {
                switch (Quadrant)
                {
                    case Quadrant.None:
                        return 0;
                    case Quadrant.TopLeft:
                    case Quadrant.TopRight:
                    case Quadrant.BottomLeft:
                    case Quadrant.BottomRight:
                        return Points.Count - 1;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Yields every vertex index in order for all supported quadrants. Because this is an
        /// iterator, the NotSupportedException for other values is raised only when enumeration
        /// starts, not when the property is read.
        /// </summary>
        internal IEnumerable<int> SelectionHandles
        {
            get
            {
                switch (Quadrant)
                {
                    case Quadrant.None:
                    case Quadrant.TopLeft:
                    case Quadrant.TopRight:
                    case Quadrant.BottomLeft:
                    case Quadrant.BottomRight:
                        var n = Points.Count;
                        for (var i = 0; i < n; ++i)
                            yield return i;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        public override int QuadrantHandleIndex
        {
            get
            {
                return InteractionStrategy.QuadrantHandleIndex;
            }
        }
        
        /// <summary>
        /// With no quadrant, the normal strategy anchors the label at the rotation center and other
        /// strategies anchor it at the LabelOriginIndex vertex. In quadrant modes, the hinged
        /// strategy computes the point, the staggered one clamps the last vertex into the layer,
        /// and any other strategy gets (0, 0). An empty point list yields (0, 0) instead of
        /// indexing.
        /// </summary>
        protected override Point LabelOrigin
        {
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Property is indexed.")]
            get
            {
                switch (Quadrant)
                {
                    case Quadrant.None:
                        {
                            if (InteractionStrategy is PolygonGateStrategyNormal)
                                return Center;
                            return (Points.Count <= 0) ? new Point() : Points[LabelOriginIndex];
                        }

                    case Quadrant.TopLeft:
                    case Quadrant.TopRight:
                    case Quadrant.BottomLeft:
                    case Quadrant.BottomRight:
                        {
                            Point point = new Point();

                            if(InteractionStrategy is PolygonGateStrategyHinged)
                            {
                                var strategy = InteractionStrategy as PolygonGateStrategyHinged;
                                point = strategy.CalculateLabelOriginPoint();
                            }
                            else if(InteractionStrategy is PolygonGateStrategyStaggered)
                            {
                                Point vertexPoint = Points.Count <= 0 ? new Point() : Points[LabelOriginIndex];
                                point = GetLabelPointBound(vertexPoint);
                            }

                            return point;
                        }
                    default:                        
                        return (Points.Count <= 0) ? new Point() : Points[LabelOriginIndex];
                }
            }
        }

        /// <summary>
        /// Clamps each coordinate into [0, LogicalWidth - 1]; both axes use LogicalWidth as their
        /// limit. Example: width 500 and point (-5, 620) give (0, 499). A NaN coordinate fails
        /// every comparison and becomes 0.
        /// </summary>
        private Point GetLabelPointBound(Point point)
        {
            var maxValue = Layer.LogicalWidth;

            double pointX = 0;
            if (point.X >= 0 && point.X < maxValue)
            {
                pointX = point.X;
            }
            if (point.X < 0)
                pointX = 0;
            else if (point.X >= maxValue)
                pointX = maxValue - 1;

            double pointY = 0;
            if (point.Y >= 0 && point.Y < maxValue)
            {
                pointY = point.Y;
            }

            if (point.Y < 0)
                pointY = 0;
            else if (point.Y >= maxValue)
                pointY = maxValue - 1;

            return new Point(pointX, pointY);
        }

        /// <summary>
        /// Decides whether the polygon reaches the fixed square from (0, 0) to (1024, 1024). No
        /// points gives false. With up to three points, any point inside settles true; the normal
        /// strategy also accepts any vertex inside. Otherwise the rounded polygon is intersected
        /// with the square, and the result counts only if its first figure starts with a polyline
        /// segment holding at least one point.
        /// </summary>
        protected override Boolean IsGateGraphInLogicalRigion()
        {
            var displayBound = new Rect(new Point(0, 0), new Size(1024, 1024));
            if (Points.Count == 0)
            {
                return false;
            }
            if (Points.Count <= 3)
            {
                foreach (Point point in Points)
                {
                    if (displayBound.Contains(point))
                        return true;
                }
            }

            var displayBoundGeometry = new RectangleGeometry(displayBound);
            var points = new List<Point>();
            foreach (var point in Points)
            {
                if (displayBound.Contains(point) && InteractionStrategy is PolygonGateStrategyNormal)
                {
                    return true;
                }
                // Rounding to one decimal happens after the early-return check, so only the
                // geometry test sees rounded coordinates.
                points.Add(new Point(Math.Round(point.X, 1), Math.Round(point.Y, 1)));
            }

            var segments = new List<PathSegment>();
            {
                segments.Add(new PolyLineSegment(points, true));
            }
            var polygonGeometry = new PathGeometry();
            // points[0] exists here because the empty case has already returned.
            polygonGeometry.Figures.Add(new PathFigure(points[0], segments, true));
            List<Point> intersectPoints = null;
            var intersection = Geometry.Combine(displayBoundGeometry, polygonGeometry, GeometryCombineMode.Intersect,null);
            if (!intersection.IsEmpty())
            {
                // A first segment that is not a polyline is treated as no overlap.
                if(!( intersection.Figures[0].Segments[0] is PolyLineSegment polylineSegment))
                    return false;
                intersectPoints = new List<Point>(polylineSegment.Points);
            }

            if (intersectPoints == null || intersectPoints.Count < 1)
                return false;
            return true;
        }
        public override Rect GetLabelBounds() => InteractionStrategy.GetLabelBounds();

        /// <summary>
        /// The same intersection done in display space, with the fixed square and each vertex
        /// converted by LogicalToDisplay. It needs at least one vertex for the figure's start
        /// point, and the returned geometry can be empty.
        /// </summary>
        public PathGeometry GetIntersectPathGeometry()
        {
            var displayBound = new Rect(new Point(0, 0), new Size(1024, 1024));

            var intersectionBound = Layer.LogicalToDisplay(displayBound);
            var intersectionBoundGeometry = new RectangleGeometry(intersectionBound);

            IList<Point> points = new List<Point>();
            foreach (var point in Points)
            {
                points.Add(Layer.LogicalToDisplay(point));
            }
            var segments = new List<PathSegment>();
            {
                segments.Add(new PolyLineSegment(points, true));
            }
            var polygonGeometry = new PathGeometry();
            polygonGeometry.Figures.Add(new PathFigure(points[0], segments, true));
            var labelRectGeometry = Geometry.Combine(intersectionBoundGeometry, polygonGeometry, GeometryCombineMode.Intersect, null);
            return labelRectGeometry;
        }

        /// <summary>
        /// Bounds of the polygon clipped to the fixed square, in logical units, with no rounding or
        /// conversion. Points[0] requires a non-empty list.
        /// </summary>
        public Rect GetPolygonBound()
        {
            var displayBound = new Rect(new Point(0, 0), new Size(1024, 1024));
            var displayBoundGeometry = new RectangleGeometry(displayBound);
            var segments = new List<PathSegment>();
            {
                segments.Add(new PolyLineSegment(Points, true));
            }
            var polygonGeometry = new PathGeometry();
            polygonGeometry.Figures.Add(new PathFigure(Points[0], segments, true));
            var intersectGeo = Geometry.Combine(displayBoundGeometry, polygonGeometry, GeometryCombineMode.Intersect, null);

            return intersectGeo.Bounds;
        }
        public override Rect GetLabelBounds(Rect labelRectangle) => InteractionStrategy.GetLabelBounds(labelRectangle);

        public override PlotElementHandle HitTest(Point displayPoint) => InteractionStrategy.HitTest(displayPoint);

        public override PlotElementHandle CreateHandle(PlotElementHandleType handleType)
        {
            return new PolygonPlotGateHandle(this, handleType);
        }

        public override PlotElementHandle CreateHandle(PlotElementHandleType handleType, int index)
        {
            return new PolygonPlotGateHandle(this, handleType, index);
        }

        /// <summary>
        /// Base handling runs first even for a zero move, and only non-zero moves reach the
        /// strategy. A handle of another type arrives there as null through the as-cast.
        /// </summary>
        public override void MoveHandle(PlotElementHandle handle, Vector moveAmount)
        {
            base.MoveHandle(handle, moveAmount);
            if (DoubleUtilities.IsZero(moveAmount.X) && DoubleUtilities.IsZero(moveAmount.Y))
                return;

            InteractionStrategy.MoveHandle(handle as PolygonPlotGateHandle, moveAmount);
        }
        
        public override Rect GetHandleRectangle(PlotElementHandle handle)
        {
            return GetHandleRectangle(handle as PolygonPlotGateHandle);
        }

        /// <summary>
        /// With no quadrant, or in a quadrant mode with no points, the base boundary is used. Only
        /// populated quadrant shapes ask the strategy, so the normal strategy's throwing getter is
        /// not reached from here while its quadrant is None.
        /// </summary>
        internal override Geometry LabelDisplayClippingBoundary
        {
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Property is indexed.")]
            get
            {
                switch (Quadrant)
                {
                    case Quadrant.None:
                        return base.LabelDisplayClippingBoundary;
                    case Quadrant.TopLeft:
                    case Quadrant.TopRight:
                    case Quadrant.BottomLeft:
                    case Quadrant.BottomRight:
                        return Points.Count == 0 ? base.LabelDisplayClippingBoundary : InteractionStrategy.LabelDisplayClippingBoundary;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        internal override void Draw(DrawingContext dc)
        {
            InteractionStrategy.Draw(dc);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Property is indexed.")]
        private Point[] GetShape()
        {
            var n = _Points.Count;
            var points = new Point[n];
            for (var i = 0; i < n; i++)
                points[i] = Layer.LogicalToDisplay(GetVertex(i), true);
            return points;
        }

        /// <summary>
        /// Returns the stored vertex when there is no quadrant. In quadrant modes, some coordinates
        /// are replaced by layer edges, anchoring the shape to a plot corner. Stored values are
        /// never changed.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Property is indexed.")]
        internal Point GetVertex(int index)
        {
            switch (Quadrant)
            {
                case Quadrant.None:
                    return _Points[index];
                case Quadrant.TopLeft:
                    return GetTopLeftQuadrantPolygonVertex(index);
                case Quadrant.TopRight:
                    return GetTopRightQuadrantPolygonVertex(index);
                case Quadrant.BottomLeft:
                    return GetBottomLeftQuadrantPolygonVertex(index);
                case Quadrant.BottomRight:
                    return GetBottomRightQuadrantPolygonVertex(index);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Vertex 0 is pinned to X = 0, vertex 2 to Y = LogicalHeight, and vertex 3 to the corner
        /// (0, LogicalHeight); vertex 1 stays free. Any other index throws.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Property is indexed.")]
        internal Point GetTopLeftQuadrantPolygonVertex(int index)
        {
            var point = _Points[index];
            switch (index)
            {
                case 0:
                    point.X = 0;
                    break;
                case 2:
                    point.Y = Layer.LogicalHeight;
                    break;
                case 3:
                    point.X = 0;
                    point.Y = Layer.LogicalHeight;
                    break;
                case 1:
                    break;
                default:
                    throw new InvalidOperationException();
            }
            return point;
        }

        /// <summary>
        /// Vertex 0 stays free, vertex 1 is pinned to X = LogicalWidth, vertex 2 to the corner
        /// (LogicalWidth, LogicalHeight), and vertex 3 to Y = LogicalHeight. Other indices throw.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Property is indexed.")]
        internal Point GetTopRightQuadrantPolygonVertex(int index)
        {
            var point = _Points[index];
            switch (index)
            {
                case 1:
                    point.X = Layer.LogicalWidth;
                    break;
                case 2:
                    point.X = Layer.LogicalWidth;
                    point.Y = Layer.LogicalHeight;
                    break;
                case 3:
                    point.Y = Layer.LogicalHeight;
                    break;
                case 0:
                    break;
                default:
                    throw new InvalidOperationException();
            }
            return point;
        }

        /// <summary>
        /// Vertex 0 is pinned to the corner (0, 0), vertex 1 to Y = 0, and vertex 3 to X = 0;
        /// vertex 2 stays free. Other indices throw.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Property is indexed.")]
        internal Point GetBottomLeftQuadrantPolygonVertex(int index)
        {
            var point = _Points[index];
            switch (index)
            {
                case 0:
                    point.X = 0;
                    point.Y = 0;
                    break;
                case 1:
                    point.Y = 0;
                    break;
                case 3:
                    point.X = 0;
                    break;
                case 2:
                    break;
                default:
                    throw new InvalidOperationException();
            }
            return point;
        }

        /// <summary>
        /// Vertex 0 is pinned to Y = 0, vertex 1 to the corner (LogicalWidth, 0), and vertex 2 to X
        /// = LogicalWidth; vertex 3 stays free. Other indices throw.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Property is indexed.")]
        internal Point GetBottomRightQuadrantPolygonVertex(int index)
        {
            var point = _Points[index];
            switch (index)
            {
                case 0:
                    point.Y = 0;
                    break;
                case 1:
                    point.X = Layer.LogicalWidth;
                    point.Y = 0;
                    break;
                case 2:
                    point.X = Layer.LogicalWidth;
                    break;
                case 3:
                    break;
                default:
                    throw new InvalidOperationException();
            }
            return point;
        }

        /// <summary>
        /// Strokes the points as one unfilled figure, closed back to the first point when isClosed
        /// is set. An empty array draws nothing, and the geometry is frozen before drawing when
        /// possible.
        /// </summary>
        private static void DrawPolyline(DrawingContext dc,
                                        Pen          pen,
                                        Point[]      points,
                                        bool         isClosed)
        {
            if (points.Length <= 0)
                return;

            var stream = new StreamGeometry();
            using (var context = stream.Open())
            {
                context.BeginFigure(points[0], false, isClosed);
                for (int i = 1; i < points.Length; i++)
                    context.LineTo(points[i], true, true);
            }
            if (stream.CanFreeze)
                stream.Freeze();
            dc.DrawGeometry(null, pen, stream);
        }
        /// <summary>
        /// Bounds of the un-rotated points, padded on every side by ScaleHandleMargin times
        /// Layer.Scale in display units, then converted back to logical units. An empty list skips
        /// the padding and converts a zero rect at the display origin.
        /// </summary>
        private Rect GetScaleHandleRect(IList<Point> points)
        {
            var left = 0.0;
            var top = 0.0;
            var right = 0.0;
            var bottom = 0.0;

            if (points.Count > 0)
            {
                var bound = GetBoudingRectWithoutRotated(points);
                var displayBound = Layer.LogicalToDisplay(bound);
                var handleMargin = PlotConstants.ScaleHandleMargin * Layer.Scale;
                left = displayBound.TopLeft.X - handleMargin;
                top = displayBound.TopLeft.Y - handleMargin;
                right = displayBound.BottomRight.X + handleMargin;
                bottom = displayBound.BottomRight.Y + handleMargin;
            }

            return Layer.DisplayToLogical(new Rect(left, top, right - left, bottom - top));
        }

        /// <summary>
        /// Recomputes the frame from the current points: half extents from the padded rect, and a
        /// new center from that rect's midpoint rotated to stored positions. The un-rotation and
        /// the rotation both pivot on the center held before the call, and the points themselves
        /// are not modified. _X/_Y are written directly, so no change notification fires even
        /// though the normal strategy calls this while drawing.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Method causes observable state change.")]
        public void ResetRotatedCenter()
        {
            var rect = GetScaleHandleRect(_Points);
            _A = rect.Width / 2.0;
            _B = rect.Height / 2.0;

            // Example: a padded rect from (0,0) to (20,10) gives _A 10, _B 5 and, at Angle 0, the
            // center (10, 5).
            var rotatedCenter = RotatePointWithAngle(new Point((rect.TopLeft.X + rect.BottomRight.X) * 0.5, (rect.TopLeft.Y + rect.BottomRight.Y) * 0.5), true);
            _X = rotatedCenter.X;
            _Y = rotatedCenter.Y;
        }

        /// <summary>
        /// Builds eight handles around the padded frame of _Points in un-rotated logical
        /// coordinates, in order: (left, top), mid-left, (left, bottom), mid-bottom, (right,
        /// bottom), mid-right, (right, top), mid-top. Even indices are corners and odd indices are
        /// edge midpoints, which HitTestPolygon relies on. It also refreshes _A and _B.
        /// </summary>
        private Point[] GetScaleRectHandles(IList<Point> shape)
        {
            var rect = GetScaleHandleRect(_Points);
            _A = rect.Width / 2.0;
            _B = rect.Height / 2.0;

            var left = rect.TopLeft.X;
            var top = rect.TopLeft.Y;
            var right = rect.BottomRight.X;
            var bottom = rect.BottomRight.Y;
            return new[]
            {
                new Point(left,  top),
                new Point(left,  0.5 * (bottom + top)),
                new Point(left,  bottom),
                new Point(0.5 * (left + right), bottom),
                new Point(right, bottom),
                new Point(right, 0.5 * (bottom + top)),
                new Point(right, top),
                new Point(0.5 * (left + right), top),
            };
        }

        /// <summary>
        /// Maps each handle type to a zero-size rectangle at its current logical position. Vertex
        /// and edge rectangles come from the strategy, scale handles from the un-rotated bounds
        /// rotated back, and other types from the base class. A null handle throws.
        /// </summary>
        private Rect GetHandleRectangle(PolygonPlotGateHandle handle)
        {
            if (handle == null)
                throw new ArgumentNullException(nameof(handle));
            switch (handle.HandleType)
            {
                case PlotElementHandleType.Vertex:
                case PlotElementHandleType.Intersection:
                    return InteractionStrategy.GetVertexHandleRectangle(handle.Index);
                case PlotElementHandleType.ScaleVertex:
                    return GetScaleVertexHandleRectangle(handle);
                case PlotElementHandleType.Edge:
                    return InteractionStrategy.EdgeHandleRectangle;
                case PlotElementHandleType.ScaleEdge:
                    return GetScaleEdgeHandleRectangle(handle, false);
                case PlotElementHandleType.Center:
                    return CenterHandleRectangle;
                case PlotElementHandleType.Pivot:
                    return PivotHandleRectangle;
                default:
                    return base.GetHandleRectangle(handle);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Property is indexed.")]
        private Rect GetVertexHandleRectangle(int vertex)
        {
            var point = _Points[vertex];
            return new Rect(point.X, point.Y, 0, 0);
        }

        /// <summary>
        /// Corner order is 0 (left, top), 1 (left, bottom), 2 (right, bottom), 3 (right, top). The
        /// index goes through GetScaleVertexIndex first, so a drag that flipped the frame reports
        /// the corner the handle now occupies, rotated to stored positions.
        /// </summary>
        private Rect GetScaleVertexHandleRectangle(PolygonPlotGateHandle handle)
        {
            var rect = GetBoudingRectWithoutRotated(_Points);
            Point point;
            switch (GetScaleVertexIndex(handle))
            {
                case 0:
                    point = new Point(rect.Left, rect.Top);
                    break;
                case 1:
                    point = new Point(rect.Left, rect.Bottom);
                    break;
                case 2:
                    point = new Point(rect.Right, rect.Bottom);
                    break;
                case 3:
                    point = new Point(rect.Right, rect.Top);
                    break;
                default:
                    throw new NotSupportedException();
            }
            point = RotatePointWithAngle(point, true);
            return new Rect(point, point);
        }

        private Rect GetOrigScaleVertexHandleRectangle(PolygonPlotGateHandle handle)
        {
            var rect = GetBoudingRectWithoutRotated(handle.OriginalPoints);
            Point point;
            switch (handle.Index)
            {
                case 0:
                    point = new Point(rect.Left, rect.Top);
                    break;
                case 1:
                    point = new Point(rect.Left, rect.Bottom);
                    break;
                case 2:
                    point = new Point(rect.Right, rect.Bottom);
                    break;
                case 3:
                    point = new Point(rect.Right, rect.Top);
                    break;
                default:
                    throw new NotSupportedException();
            }
            return new Rect(point, point);
        }

        /// <summary>
        /// When the cumulative drag pushes a corner past the opposite side, the frame has flipped
        /// and the handle now sits on the mirrored corner. Example: corner 0 with original width 20
        /// dragged by X = 25 gives 20 - 25 &lt; 0, so it becomes corner 3, or corner 2 if the
        /// height was crossed as well. Each corner adds or subtracts the drag according to the
        /// direction it must move to cross.
        /// </summary>
        private static int GetScaleVertexIndex(PolygonPlotGateHandle handle)
        {
            var index = handle.Index;
            switch (index)
            {
                case 0:
                    if (handle.OriginalBounds.Width - handle.CumulativeAmount.X < 0)
                    {
                        index = handle.OriginalBounds.Height - handle.CumulativeAmount.Y < 0 ? 2 : 3;
                    }
                    else if (handle.OriginalBounds.Height - handle.CumulativeAmount.Y < 0)
                    {
                        index = 1;
                    }
                    break;
                case 1:
                    if (handle.OriginalBounds.Width - handle.CumulativeAmount.X < 0)
                    {
                        index = handle.OriginalBounds.Height + handle.CumulativeAmount.Y < 0 ? 3 : 2;
                    }
                    else if (handle.OriginalBounds.Height + handle.CumulativeAmount.Y < 0)
                    {
                        index = 0;
                    }
                    break;
                case 2:
                    if (handle.OriginalBounds.Width + handle.CumulativeAmount.X < 0)
                    {
                        index = handle.OriginalBounds.Height + handle.CumulativeAmount.Y < 0 ? 0 : 1;
                    }
                    else if (handle.OriginalBounds.Height + handle.CumulativeAmount.Y < 0)
                    {
                        index = 3;
                    }
                    break;
                case 3:
                    if (handle.OriginalBounds.Width + handle.CumulativeAmount.X < 0)
                    {
                        index = handle.OriginalBounds.Height - handle.CumulativeAmount.Y < 0 ? 1 : 0;
                    }
                    else if (handle.OriginalBounds.Height - handle.CumulativeAmount.Y < 0)
                    {
                        index = 2;
                    }
                    break;
                default:
                    throw new NotSupportedException();
            }
            return index;
        }

        /// <summary>
        /// Edge order is 0 left, 1 bottom, 2 right, 3 top, each at its midpoint. Unless isOrignal
        /// is set, an edge dragged past its opposite edge swaps (0 with 2, 1 with 3) and uses the
        /// current un-rotated bounds; with isOrignal it uses OriginalBounds unchanged. Example: the
        /// bottom edge with height 10 and cumulative Y of -12 gives 10 - 12 &lt; 0, so the top edge
        /// is reported. The point is rotated back before returning.
        /// </summary>
        private Rect GetScaleEdgeHandleRectangle(PolygonPlotGateHandle handle, bool isOrignal)
        {
            var index = handle.Index;
            var rect = handle.OriginalBounds;
            if (!isOrignal)
            {
                switch (index)
                {
                    case 0:
                            if (rect.Width - handle.CumulativeAmount.X < 0)
                                index = 2;
                        break;
                    case 1:
                        if (rect.Height + handle.CumulativeAmount.Y < 0)
                            index = 3;
                        break;
                    case 2:
                        if (rect.Width + handle.CumulativeAmount.X < 0)
                            index = 0;
                        break;
                    case 3:
                        if (rect.Height - handle.CumulativeAmount.Y < 0)
                            index = 1;
                        break;
                }
            }

            var bound = isOrignal ? handle.OriginalBounds : GetBoudingRectWithoutRotated(_Points);
            Point point;
            switch (index)
            {
                case 0:
                    point = new Point(bound.Left,  0.5 * (bound.Top + bound.Bottom));
                    break;
                case 1:
                    point = new Point(0.5 * (bound.Left + bound.Right), bound.Bottom);
                    break;
                case 2:
                    point = new Point(bound.Right, 0.5 * (bound.Top + bound.Bottom));
                    break;
                case 3:
                    point = new Point(0.5 * (bound.Left + bound.Right), bound.Top);
                    break;
                default:
                    throw new NotSupportedException();
            }
            point = RotatePointWithAngle(point, true);
            return new Rect(point, point);
        }

        private Rect GetOrginalScaleEdgeHandleRect(PolygonPlotGateHandle handle)
        {
            var bound = handle.OriginalBounds;
            Point point;
            switch (handle.Index)
            {
                case 0:
                    point = new Point(bound.Left, 0.5 * (bound.Top + bound.Bottom));
                    break;
                case 1:
                    point = new Point(0.5 * (bound.Left + bound.Right), bound.Bottom);
                    break;
                case 2:
                    point = new Point(bound.Right, 0.5 * (bound.Top + bound.Bottom));
                    break;
                case 3:
                    point = new Point(0.5 * (bound.Left + bound.Right), bound.Top);
                    break;
                default:
                    throw new NotSupportedException();
            }
            return new Rect(point, point);
        }

        /// <summary>
        /// Re-raises point-list changes as the gate's change event, passing the same arguments.
        /// </summary>
        private void PointsChanged(object sender, EventArgs e)
        {
            OnChanged(e);
        }
    }
}
