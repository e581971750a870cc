/*
 * Builds the polygons and boundary points of a hinged gate from a HingedGateConstraint, working in
 * logical coordinates. Each of the four quadrant methods converts the constraint's center and two
 * of its intersection points to logical space and casts rays from the center toward them. It then
 * meets each ray with an edge of the full axis range, or uses a point on that edge level with the
 * center, and closes the shape with the matching axis corner. The Calc*Intersection methods
 * instead clip a caller's ray against the constraint's own MinX..MaxX, MinY..MaxY box, whose
 * bounds are converted through the axes of the UpperLeft gate.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    public class HingedGateHelper
    {
        /// <summary>
        /// Read by every method for its center, intersection points, bounds and UpperLeft gate; set
        /// once in the constructor.
        /// </summary>
        private readonly HingedGateConstraint _constraint;

        public HingedGateHelper(HingedGateConstraint constraint)
        {
            _constraint = constraint;
        }

        /// <summary>
        /// Returns the upper-left quadrant as four logical points: left edge point, center, top
        /// edge point, then the (xMin, yMax) corner. Example: axes spanning 0..100 with center (40,
        /// 60), an invalid left ray and an upper ray meeting the top at (45, 100) give (0, 60),
        /// (40, 60), (45, 100), (0, 100).
        /// </summary>
        public IList<PointM> GetTopLeftLogicalPoints(Measurement xm, Scale xs, Measurement ym, Scale ys)
        {
            IList<PointM> pointList = new List<PointM>(4);

            // These limits cover the whole axis for the given measurement and scale, not the
            // constraint's MinX..MaxX box that the Calc*Intersection methods use.
            double xMin = Measurement.AxisLogicalMin(xm, xs);
            double xMax = Measurement.AxisLogicalMax(xm, xs);
            double yMin = Measurement.AxisLogicalMin(ym, ys);
            double yMax = Measurement.AxisLogicalMax(ym, ys);

            PointM lIntersect = _constraint.LeftIntersection;
            PointM uIntersect = _constraint.UpperIntersection;
            PointM center = _constraint.Center;
            // The constraint stores world values; the rays and edges below are all built from
            // these logical values, so every point is in one coordinate system.
            lIntersect = Measurement.WorldToLogical(xm, xs, ym, ys, lIntersect);
            uIntersect = Measurement.WorldToLogical(xm, xs, ym, ys, uIntersect);
            center = Measurement.WorldToLogical(xm, xs, ym, ys, center);

            // Both rays start at the center, so the polygon always has the center as one vertex.
            Ray leftRay = new Ray(center, lIntersect);
            Ray upperRay = new Ray(center, uIntersect);

            // lines is the left edge x = xMin; line2 is the top edge y = yMax.
            var lines = new StraightLine(new PointM(xMin, yMin), new PointM(xMin, yMax));
            var line2 = new StraightLine(new PointM(xMin, yMax), new PointM(xMax, yMax));

            PointM? xPoint = null;
            // When the ray is not valid or misses the edge, the point falls back to the left edge
            // at the center's height.
            if (leftRay.IsValide)
            {
                xPoint = HingedGateConstraint.CalcHorizontalLineIntersection(leftRay, lines, yMin, yMax);
                if (xPoint == null)
                {
                    xPoint = new PointM(xMin, center.Y);
                }
            }
            else
            {
                xPoint = new PointM(xMin, center.Y);
            }

            PointM? yPoint = null;
            if (upperRay.IsValide)
            {
                yPoint = HingedGateConstraint.CalcVerticalLineIntersection(upperRay, line2, xMin, xMax);
                if (yPoint == null)
                {
                    yPoint = new PointM(center.X, yMax);
                }
            }
            else
            {
                yPoint = new PointM(center.X, yMax);
            }

            // Points are added in order around the polygon, so callers can draw or test it as a
            // closed shape.
            if (xPoint != null)
            {
                pointList.Add((PointM)xPoint);
            }

            pointList.Add(center);
            if (yPoint != null)
            {
                pointList.Add((PointM)yPoint);
            }

            pointList.Add(new PointM(xMin, yMax));
            if (pointList.Count != 4)
            {
                throw new KaluzaException(ModelMessages.HingedGateCalculateError());
            }

            return pointList;
        }

        /// <summary>
        /// Mirror of the upper-left case using the right intersection: center, right edge point,
        /// the (xMax, yMax) corner, then top edge point.
        /// </summary>
        public IList<PointM> GetTopRightLogicalPoints(Measurement xm, Scale xs, Measurement ym, Scale ys)
        {
            IList<PointM> pointList = new List<PointM>(4);

            double xMin = Measurement.AxisLogicalMin(xm, xs);
            double xMax = Measurement.AxisLogicalMax(xm, xs);
            double yMin = Measurement.AxisLogicalMin(ym, ys);
            double yMax = Measurement.AxisLogicalMax(ym, ys);

            PointM rIntersect = _constraint.RightIntersection;
            PointM uIntersect = _constraint.UpperIntersection;
            PointM center = _constraint.Center;

            rIntersect = Measurement.WorldToLogical(xm, xs, ym, ys, rIntersect);
            uIntersect = Measurement.WorldToLogical(xm, xs, ym, ys, uIntersect);
            center = Measurement.WorldToLogical(xm, xs, ym, ys, center);

            Ray rightRay = new Ray(center, rIntersect);
            Ray upperRay = new Ray(center, uIntersect);

            // lines is the right edge x = xMax; line2 is the top edge y = yMax.
            var lines = new StraightLine(new PointM(xMax, yMin), new PointM(xMax, yMax));
            var line2 = new StraightLine(new PointM(xMin, yMax), new PointM(xMax, yMax));

            PointM? xPoint = null;
            // The fallback puts the point on the right edge at the center's height.
            if (rightRay.IsValide)
            {
                xPoint = HingedGateConstraint.CalcHorizontalLineIntersection(rightRay, lines, yMin, yMax);
                if (xPoint == null)
                {
                    xPoint = new PointM(xMax, center.Y);
                }
            }
            else
            {
                xPoint = new PointM(xMax, center.Y);
            }

            PointM? yPoint = null;
            if (upperRay.IsValide)
            {
                yPoint = HingedGateConstraint.CalcVerticalLineIntersection(upperRay, line2, xMin, xMax);
                if (yPoint == null)
                {
                    yPoint = new PointM(center.X, yMax);
                }
            }
            else
            {
                yPoint = new PointM(center.X, yMax);
            }

            // The center comes first here, unlike in the upper-left list, but the four points
            // still follow the outline in order.
            pointList.Add(center);
            if (xPoint != null)
            {
                pointList.Add((PointM)xPoint);
            }

            pointList.Add(new PointM(xMax, yMax));
            if (yPoint != null)
            {
                pointList.Add((PointM)yPoint);
            }

            if (pointList.Count != 4)
            {
                throw new KaluzaException(ModelMessages.HingedGateCalculateError());
            }

            return pointList;
        }

        /// <summary>
        /// Lower-left quadrant from the left and lower intersections: the (xMin, yMin) corner,
        /// bottom edge point, center, then left edge point.
        /// </summary>
        public IList<PointM> GetlowerLeftLogicalPoints(Measurement xm, Scale xs, Measurement ym, Scale ys)
        {
            IList<PointM> pointList = new List<PointM>(4);

            double xMin = Measurement.AxisLogicalMin(xm, xs);
            double xMax = Measurement.AxisLogicalMax(xm, xs);
            double yMin = Measurement.AxisLogicalMin(ym, ys);
            double yMax = Measurement.AxisLogicalMax(ym, ys);

            PointM lIntersect = _constraint.LeftIntersection;
            PointM dowmIntersect = _constraint.LowerIntersection;
            PointM center = _constraint.Center;

            lIntersect = Measurement.WorldToLogical(xm, xs, ym, ys, lIntersect);
            dowmIntersect = Measurement.WorldToLogical(xm, xs, ym, ys, dowmIntersect);
            center = Measurement.WorldToLogical(xm, xs, ym, ys, center);

            Ray leftRay = new Ray(center, lIntersect);
            Ray downRay = new Ray(center, dowmIntersect);

            // lines is the left edge x = xMin; line2 is the bottom edge y = yMin.
            var lines = new StraightLine(new PointM(xMin, yMin), new PointM(xMin, yMax));
            var line2 = new StraightLine(new PointM(xMin, yMin), new PointM(xMax, yMin));

            PointM? xPoint = null;
            if (leftRay.IsValide)
            {
                xPoint = HingedGateConstraint.CalcHorizontalLineIntersection(leftRay, lines, yMin, yMax);
                if (xPoint == null)
                {
                    xPoint = new PointM(xMin, center.Y);
                }
            }
            else
            {
                xPoint = new PointM(xMin, center.Y);
            }

            // The fallback puts the point on the bottom edge directly below the center.
            PointM? yPoint = null;
            if (downRay.IsValide)
            {
                yPoint = HingedGateConstraint.CalcVerticalLineIntersection(downRay, line2, xMin, xMax);
                if (yPoint == null)
                {
                    yPoint = new PointM(center.X, yMin);
                }
            }
            else
            {
                yPoint = new PointM(center.X, yMin);
            }

            // The list starts at the corner and goes along the bottom edge, to the center, then to
            // the left edge.
            pointList.Add(new PointM(xMin, yMin));
            if (yPoint != null)
            {
                pointList.Add((PointM)yPoint);
            }

            pointList.Add(center);
            if (xPoint != null)
            {
                pointList.Add((PointM)xPoint);
            }

            if (pointList.Count != 4)
            {
                throw new KaluzaException(ModelMessages.HingedGateCalculateError());
            }

            return pointList;
        }

        /// <summary>
        /// Lower-right quadrant from the right and lower intersections: bottom edge point, the
        /// (xMax, yMin) corner, right edge point, then center.
        /// </summary>
        public IList<PointM> GetlowerRightLogicalPoints(Measurement xm, Scale xs, Measurement ym, Scale ys)
        {
            IList<PointM> pointList = new List<PointM>(4);

            double xMin = Measurement.AxisLogicalMin(xm, xs);
            double xMax = Measurement.AxisLogicalMax(xm, xs);
            double yMin = Measurement.AxisLogicalMin(ym, ys);
            double yMax = Measurement.AxisLogicalMax(ym, ys);

            PointM rIntersect = _constraint.RightIntersection;
            PointM downIntersect = _constraint.LowerIntersection;
            PointM center = _constraint.Center;

            rIntersect = Measurement.WorldToLogical(xm, xs, ym, ys, rIntersect);
            downIntersect = Measurement.WorldToLogical(xm, xs, ym, ys, downIntersect);
            center = Measurement.WorldToLogical(xm, xs, ym, ys, center);

            Ray rightRay = new Ray(center, rIntersect);
            Ray downRay = new Ray(center, downIntersect);

            // lines is the right edge x = xMax; line2 is the bottom edge y = yMin.
            var lines = new StraightLine(new PointM(xMax, yMin), new PointM(xMax, yMax));
            var line2 = new StraightLine(new PointM(xMin, yMin), new PointM(xMax, yMin));

            PointM? xPoint = null;
            if (rightRay.IsValide)
            {
                xPoint = HingedGateConstraint.CalcHorizontalLineIntersection(rightRay, lines, yMin, yMax);
                if (xPoint == null)
                {
                    xPoint = new PointM(xMax, center.Y);
                }
            }
            else
            {
                xPoint = new PointM(xMax, center.Y);
            }

            PointM? yPoint = null;
            if (downRay.IsValide)
            {
                yPoint = HingedGateConstraint.CalcVerticalLineIntersection(downRay, line2, xMin, xMax);
                if (yPoint == null)
                {
                    yPoint = new PointM(center.X, yMin);
                }
            }
            else
            {
                yPoint = new PointM(center.X, yMin);
            }

            // The bottom point comes first and the center last, so the outline runs along the
            // bottom edge to the corner and then up the right edge.
            if (yPoint != null)
            {
                pointList.Add((PointM)yPoint);
            }

            pointList.Add(new PointM(xMax, yMin));
            if (xPoint != null)
            {
                pointList.Add((PointM)xPoint);
            }

            pointList.Add(center);
            if (pointList.Count != 4)
            {
                throw new KaluzaException(ModelMessages.HingedGateCalculateError());
            }

            return pointList;
        }

        /// <summary>
        /// Both axes come from the UpperLeft gate: index 0 is taken as X and index 1 as Y. The
        /// Calc*Intersection methods use them to convert the constraint's world bounds.
        /// </summary>
        public GateAxis AxisX
        {
            get
            {
                return _constraint.UpperLeft.Axes[0];
            }
        }

        public GateAxis AxisY
        {
            get
            {
                return _constraint.UpperLeft.Axes[1];
            }
        }

        /// <summary>
        /// Clamps a center into the constraint's own MinX..MaxX, MinY..MaxY box.
        /// </summary>
        public PointM ConstraintCenter(PointM center)
        {
            return ConstraintCenter(center, _constraint.MinX, _constraint.MaxX, _constraint.MinY, _constraint.MaxY);
        }

        /// <summary>
        /// Clamps each coordinate separately. Example: center (5, -2) with x in 0..10 and y in 0..4
        /// gives (5, 0), and (12, 3) gives (10, 3). If a min exceeds its max, the result is that
        /// max.
        /// </summary>
        public static PointM ConstraintCenter(PointM center, double minX, double maxX, double minY, double maxY)
        {
            center = new PointM(Math.Min(maxX, Math.Max(minX, center.X)), Math.Min(maxY, Math.Max(minY, center.Y)));
            return center;
        }

        /// <summary>
        /// Finds where a left-pointing ray leaves the constraint's box. It tries the left edge
        /// first, then the bottom edge, then the top edge, and returns the first hit.
        /// </summary>
        public PointM CalcLeftIntersection(Ray leftRay)
        {
            // These bounds come from the constraint, converted through the UpperLeft gate's axes,
            // not from the full axis range that the quadrant methods use.
            double xMin = AxisX.WorldToLogical(_constraint.MinX);
            double xMax = AxisX.WorldToLogical(_constraint.MaxX);
            double yMin = AxisY.WorldToLogical(_constraint.MinY);
            double yMax = AxisY.WorldToLogical(_constraint.MaxY);

            var leftLine = new LineSegment(new PointM(xMin, yMin), new PointM(xMin, yMax));
            var bottomLine = new LineSegment(new PointM(xMin, yMin), new PointM(xMax, yMin));
            var topLine = new LineSegment(new PointM(xMin, yMax), new PointM(xMax, yMax));
            // The left edge is tried first, so a ray that passes exactly through a left corner is
            // reported on the left edge.
            PointM? pointM = HingedGateConstraint.CalcHorizontalLineIntersection(leftRay, leftLine, yMin, yMax);
            if (pointM != null)
            {
                return (PointM)pointM;
            }

            pointM = HingedGateConstraint.CalcVerticalLineIntersection(leftRay, bottomLine, xMin, xMax);
            if (pointM != null)
            {
                return (PointM)pointM;
            }

            pointM = HingedGateConstraint.CalcVerticalLineIntersection(leftRay, topLine, xMin, xMax);
            if (pointM != null)
            {
                return (PointM)pointM;
            }

            // Raised when the ray meets none of the three edges tried, for example when it points
            // away from all of them.
            throw new KaluzaException(ModelMessages.HingedGateCalculateError());
        }

        /// <summary>
        /// Same as CalcLeftIntersection for a right-pointing ray: it tries the right edge first,
        /// then the bottom edge, then the top edge.
        /// </summary>
        public PointM CalcRightIntersection(Ray rightRay)
        {
            double xMin = AxisX.WorldToLogical(_constraint.MinX);
            double xMax = AxisX.WorldToLogical(_constraint.MaxX);
            double yMin = AxisY.WorldToLogical(_constraint.MinY);
            double yMax = AxisY.WorldToLogical(_constraint.MaxY);

            var rightLine = new LineSegment(new PointM(xMax, yMin), new PointM(xMax, yMax));
            var bottomLine = new LineSegment(new PointM(xMin, yMin), new PointM(xMax, yMin));
            var topLine = new LineSegment(new PointM(xMin, yMax), new PointM(xMax, yMax));
            // The right edge takes priority, so a ray through a right corner is reported on it.
            PointM? pointM = HingedGateConstraint.CalcHorizontalLineIntersection(rightRay, rightLine, yMin, yMax);
            if (pointM != null)
            {
                return (PointM)pointM;
            }

            pointM = HingedGateConstraint.CalcVerticalLineIntersection(rightRay, bottomLine, xMin, xMax);
            if (pointM != null)
            {
                return (PointM)pointM;
            }

            pointM = HingedGateConstraint.CalcVerticalLineIntersection(rightRay, topLine, xMin, xMax);
            if (pointM != null)
            {
                return (PointM)pointM;
            }

            throw new KaluzaException(ModelMessages.HingedGateCalculateError());
        }

        /// <summary>
        /// Finds where a downward ray leaves the box. It tries the bottom edge first, then the
        /// right and left edges for steep sideways rays.
        /// </summary>
        public PointM CalcLowerIntersection(Ray lowerRay)
        {
            double xMin = AxisX.WorldToLogical(_constraint.MinX);
            double xMax = AxisX.WorldToLogical(_constraint.MaxX);
            double yMin = AxisY.WorldToLogical(_constraint.MinY);
            double yMax = AxisY.WorldToLogical(_constraint.MaxY);

            var leftLine = new LineSegment(new PointM(xMin, yMin), new PointM(xMin, yMax));
            var rightLine = new LineSegment(new PointM(xMax, yMin), new PointM(xMax, yMax));
            var bottomLine = new LineSegment(new PointM(xMin, yMin), new PointM(xMax, yMin));
            // The bottom edge is tested with the x span xMin..xMax, and the side edges below with
            // the y span yMin..yMax.
            PointM? pointM = HingedGateConstraint.CalcVerticalLineIntersection(lowerRay, bottomLine, xMin, xMax);
            if (pointM != null)
            {
                return (PointM)pointM;
            }

            pointM = HingedGateConstraint.CalcHorizontalLineIntersection(lowerRay, rightLine, yMin, yMax);
            if (pointM != null)
            {
                return (PointM)pointM;
            }

            pointM = HingedGateConstraint.CalcHorizontalLineIntersection(lowerRay, leftLine, yMin, yMax);
            if (pointM != null)
            {
                return (PointM)pointM;
            }

            throw new KaluzaException(ModelMessages.HingedGateCalculateError());
        }

        /// <summary>
        /// Finds where an upward ray leaves the box. It tries the top edge first, then the right
        /// edge, then the left edge. It throws if none of them is hit.
        /// </summary>
        public PointM CalcUpperIntersection(Ray upperRay)
        {
            double xMin = AxisX.WorldToLogical(_constraint.MinX);
            double xMax = AxisX.WorldToLogical(_constraint.MaxX);
            double yMin = AxisY.WorldToLogical(_constraint.MinY);
            double yMax = AxisY.WorldToLogical(_constraint.MaxY);

            var leftLine = new LineSegment(new PointM(xMin, yMin), new PointM(xMin, yMax));
            var rightLine = new LineSegment(new PointM(xMax, yMin), new PointM(xMax, yMax));
            var topLine = new LineSegment(new PointM(xMin, yMax), new PointM(xMax, yMax));
            // A ray through a top corner is reported on the top edge because that edge is tested
            // first.
            PointM? pointM = HingedGateConstraint.CalcVerticalLineIntersection(upperRay, topLine, xMin, xMax);
            if (pointM != null)
            {
                return (PointM)pointM;
            }

            pointM = HingedGateConstraint.CalcHorizontalLineIntersection(upperRay, rightLine, yMin, yMax);
            if (pointM != null)
            {
                return (PointM)pointM;
            }

            pointM = HingedGateConstraint.CalcHorizontalLineIntersection(upperRay, leftLine, yMin, yMax);
            if (pointM != null)
            {
                return (PointM)pointM;
            }

            throw new KaluzaException(ModelMessages.HingedGateCalculateError());
        }
    }
}
