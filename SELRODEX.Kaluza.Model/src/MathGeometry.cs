using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A simple helper to accumulate a generated hash code.
    /// </summary>
    internal class HashCodeAccumulator
    {
        #region members
        private int _HashCode;
        #endregion
        #region constants

        /// <summary>
        /// Starting value before any item is mixed in; each step computes hash = hash * multiplier
        /// + itemHash, with int overflow wrapping unless checked arithmetic is on.
        /// </summary>
        private const int Default_Base = 251;

        private const int Default_Multiplier = 31;

        #endregion

        #region properties

        public int Result
        {
            get { return _HashCode; }
        }

        private int Multiplier;

        #endregion

        #region construction
        public HashCodeAccumulator()
            : this(Default_Base, Default_Multiplier)
        {
        }

        public HashCodeAccumulator(int hashBase, int hashMultiplier)
        {
            _HashCode = hashBase;
            Multiplier = hashMultiplier;
        }

        #endregion

        #region operations

        /// <summary>
        /// Uses only the default base and multiplier; a null item throws. For example, items
        /// hashing to 1 and 2 give (251 * 31 + 1) * 31 + 2 = 241244.
        /// </summary>
        public static int Combine(params object[] items)
        {
            int hash = Default_Base;
            for (int i = 0; i < items.Length; ++i)
            {
                hash = (hash * Default_Multiplier) + items[i].GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Walks the array from its lower bound, so arrays with non-zero bounds work; a null
        /// element throws, unlike the single-item overload.
        /// </summary>
        public HashCodeAccumulator CombineHashCode<T>(T[] items)
        {
            for (int i = items.GetLowerBound(0); i <= items.GetUpperBound(0); ++i)
            {
                _HashCode = _HashCode * Multiplier + items[i].GetHashCode();
            }
            return this;
        }

        /// <summary>
        /// Row by row, then by column, so the result depends on element order and not just on which
        /// values are present.
        /// </summary>
        public HashCodeAccumulator CombineHashCode<T>(T[,] items)
        {
            for (int i = items.GetLowerBound(0); i <= items.GetUpperBound(0); ++i)
            {
                for (int j = items.GetLowerBound(1); j <= items.GetUpperBound(1); ++j)
                {
                    _HashCode = _HashCode * Multiplier + items[i, j].GetHashCode();
                }
            }
            return this;
        }

        public HashCodeAccumulator CombineHashCode<T>(T item)
        {
            // A null item still advances the hash by one multiply step, so null in different
            // positions gives different results.
            if (item != null)
                _HashCode = _HashCode * Multiplier + item.GetHashCode();
            else
                _HashCode = _HashCode * Multiplier;
            return this;
        }

        public HashCodeAccumulator CombineHashCode<T>(T item, IEqualityComparer<T> comparer)
        {
            _HashCode = _HashCode * Multiplier + comparer.GetHashCode(item);
            return this;
        }

        public HashCodeAccumulator CombineHashCode<T>(IEnumerable<T> items, Func<T, int> hashCode)
        {
            foreach (T item in items)
            {
                _HashCode = _HashCode * Multiplier + hashCode(item);
            }
            return this;
        }

        /// <summary>
        /// Returns the accumulated value, so two accumulators that took the same inputs give equal
        /// hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return _HashCode;
        }

        #endregion
    }

    /// <summary>
    /// Represent a line with direction
    /// </summary>
    public class StraightLine
    {
        #region properties

        /// <summary>
        /// Gets or sets the point.
        /// </summary>
        /// <value> The point.</value>
        public PointM Point { get; set; }

        ///<summary>
        /// Gets or sets the slope.
        ///</summary>
        public double Slope { get; set; }

        public const double EPSILON_LINE = 0.00001;
        #endregion

        #region fields
        /// <summary>
        /// Only the two-point constructor can clear this flag; the point-and-slope constructor
        /// always leaves it true.
        /// </summary>
        private readonly bool _isValide = true;
        #endregion

        #region operations
        /// <summary>
        /// Initializes a new instance of the <see cref="StraightLine"/> class.
        /// </summary>
        /// <param name="pt">a point.</param>
        /// <param name="slope">The slope.</param>
        public StraightLine(PointM pt, double slope)
        {
            Point = pt;
            Slope = slope;
        }

        public bool IsValide
        {
            get
            {
                return _isValide;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="StraightLine"/> class.
        /// </summary>
        /// <param name="pt1">first point.</param>
        /// <param name="pt2">second point.</param>
        public StraightLine(PointM pt1, PointM pt2)
        {
            // Coincident points define no line; the flag is cleared but the slope below is still
            // computed.
            if (DoubleUtilities.AreClose(pt1.X, pt2.X, EPSILON_LINE) && (DoubleUtilities.AreClose(pt1.Y, pt2.Y, EPSILON_LINE)))
            {
                _isValide = false;
            }
            Point = pt1;
            if (DoubleUtilities.AreClose(pt2.Y, pt1.Y, EPSILON_LINE))
            {
                // 0 divided by the X difference gives +0 or -0, or NaN when the points coincide;
                // the result always has a zero magnitude.
                Slope = 0 / (pt2.X - pt1.X);
                return;
            }

            if (DoubleUtilities.AreClose(pt2.X, pt1.X, EPSILON_LINE))
            {
                // A nonzero numerator divided by 0.0 gives positive or negative infinity, which
                // marks a vertical line for the other methods.
                Slope = (pt2.Y - pt1.Y) / 0.0;
                return;
            }

            Slope = (pt2.Y - pt1.Y) / (pt2.X - pt1.X);
        }

        /// <summary>
        /// Returns the intersection point of current line with the other line.
        /// </summary>
        /// <param name="other">the other line.</param>
        /// <returns>Null means no intersection point.</returns>
        public PointM? Intersection(StraightLine other)
        {
            PointM? pt = FindIntersection(other);
            if (pt != null)
            {
                // FindIntersection works on the full lines, so the point must also lie within both
                // shapes' bounds through their IsInline overrides, such as a Ray or LineSegment.
                if (!(IsInline(pt.Value) && other.IsInline(pt.Value)))
                {
                    pt = null;
                }
            }
            return pt;
        }

        /// <summary>
        /// Returns the intersection point of projection lines of current with the other line.
        /// </summary>
        /// <param name="other">the other line.</param>
        /// <returns>Null means no intersection point.</returns>
        private PointM? FindIntersection(StraightLine other)
        {
            // Parallel lines, including two vertical lines, give no single point.
            if (DoubleUtilities.AreClose(Slope, other.Slope))
            {
                return null;
            }

            // The vertical and horizontal cases are handled first so the general formula below
            // never divides by an infinite or zero slope difference.
            if (double.IsInfinity(Slope))
            {
                double? d = other.FindY(Point.X);
                if (d != null)
                {
                    return new PointM(Point.X, d.Value);
                }
                else
                {
                    return null;
                }

            }
            if (DoubleUtilities.AreClose(Slope, 0))
            {
                double? d = other.FindX(Point.Y);
                if (d != null)
                {
                    return new PointM(d.Value, Point.Y);
                }
                else
                {
                    return null;
                }
            }
            if (double.IsInfinity(other.Slope))
            {
                double? d = FindY(other.Point.X);
                if (d != null)
                {
                    return new PointM(other.Point.X, d.Value);
                }
                else
                {
                    return null;
                }

            }
            if (DoubleUtilities.AreClose(other.Slope, 0))
            {
                double? d = FindX(other.Point.Y);
                if (d != null)
                {
                    return new PointM(d.Value, other.Point.Y);
                }
                else
                {
                    return null;
                }
            }

            // Solving Slope*(x - Point.X) + Point.Y = other.Slope*(x - other.Point.X) +
            // other.Point.Y; for example, y = x and y = -x + 2 meet at x = 2 / 2 = 1.
            double else_p2X = (other.Point.Y - Point.Y - other.Point.X * other.Slope + Point.X * Slope);

            double x = else_p2X / (Slope - other.Slope);
            double? y = FindY(x);

            // FindY cannot return null here because the slope is neither infinite nor zero at this
            // point.
            return new PointM(x, y.Value);
        }

        /// <summary>
        /// Determines whether the specified p is inline.
        /// </summary>
        /// <param name="pt">The point.</param>
        /// <returns>
        /// 	<c>true</c> if the specified p is inline; otherwise, <c>false</c>.
        /// </returns>
        virtual public bool IsInline(PointM pt)
        {
            // A vertical line has no single Y for a given X, so the point is tested on X alone.
            if (double.IsInfinity(Slope))
            {
                return DoubleUtilities.AreClose(pt.X, Point.X, EPSILON_LINE);
            }
            double? d = FindY(pt.X);
            if (d != null)
            {
                return DoubleUtilities.AreClose(pt.Y, d.Value, EPSILON_LINE);
            }
            // FindY only returns null for an infinite slope, which is handled above, so the code
            // below does not run in practice.
            if (DoubleUtilities.AreClose(Slope, 0))
            {
                return DoubleUtilities.AreClose(pt.Y, Point.Y, EPSILON_LINE);
            }
            double? d2 = FindX(pt.Y);
            if (d2 != null)
            {
                return DoubleUtilities.AreClose(pt.X, d2.Value, EPSILON_LINE);
            }

            return false;
        }

        /// <summary>
        /// Finds the x point of line by specified y value.
        /// </summary>
        /// <param name="y">value y.</param>
        /// <returns>x value.</returns>
        virtual public double? FindX(double y)
        {
            // A vertical line returns its X for any y.
            if (double.IsInfinity(Slope))
            {
                return Point.X;
            }
            // A horizontal line has no single X for a given y.
            if (DoubleUtilities.AreClose(Slope, 0))
            {
                return null;
            }
            return ((y - Point.Y) / Slope + Point.X);
        }

        /// <summary>
        /// Finds the y point of line by specified x value.
        /// </summary>
        /// <param name="x">value x</param>
        /// <returns>y value.</returns>
        virtual public double? FindY(double x)
        {
            if (double.IsInfinity(Slope))
            {
                return null;
            }
            if (DoubleUtilities.AreClose(Slope, 0))
            {
                return Point.Y;
            }
            return (Slope * (x - Point.X) + Point.Y);
        }
        #endregion
    }

    /// <summary>
    /// Ray class.
    /// </summary>
    public class Ray : StraightLine
    {
        #region Properties
        /// <summary>
        /// Gets or sets the end point.
        /// </summary>
        /// <value>The end point.</value>
        public PointM EndPoint { get { return Point; } set { Point = value; } }

        /// <summary>
        /// Gets the pass point.
        /// </summary>
        /// <value>The pass point.</value>
        public PointM PassPoint { get; private set; }
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Ray"/> class.
        /// </summary>
        /// <param name="end">The EndPoint.</param>
        /// <param name="pass">The PassPoint.</param>
        public Ray(PointM end, PointM pass) : base(end, pass) { PassPoint = pass; }
        #endregion
        #region PublicMethods

        /// <summary>
        /// Determines whether the specified p is inline.
        /// </summary>
        /// <param name="pt">The point.</param>
        /// <returns>
        /// 	<c>true</c> if the specified p is inline; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsInline(PointM pt)
        {
            if (base.IsInline(pt))
            {
                // The point must lie on the same side of the end point as the pass point on both
                // axes, or on either of those two points.
                return IsSameSide(EndPoint.X, PassPoint.X, pt.X) && IsSameSide(EndPoint.Y, PassPoint.Y, pt.Y);
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region Private Method

        private static bool IsSameSide(double end, double through, double test)
        {
            if (DoubleUtilities.AreClose(end, test, EPSILON_LINE) || DoubleUtilities.AreClose(through, test, EPSILON_LINE))
            {
                return true;
            }
            // When the end and pass values match on an axis, only a point at that value passes;
            // the earlier check already returned true for it.
            if (DoubleUtilities.AreClose(end, through, EPSILON_LINE))
            {
                return false;
            }
            else if (end < through)
            {
                return end < test;
            }
            else
            {
                return end > test;
            }
        }
        #endregion
    }

    /// <summary>
    /// Line segment.
    /// </summary>
    public class LineSegment : StraightLine
    {
        #region porperties
        /// <summary>
        /// Gets or sets the point A.
        /// </summary>
        public PointM PointA { get { return Point; } set { Point = value; } }

        /// <summary>
        /// Gets the point B.
        /// </summary>
        public PointM PointB { get; private set; }
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LineSegment"/> class.
        /// </summary>
        /// <param name="a">Point A.</param>
        /// <param name="b">Point B.</param>
        public LineSegment(PointM a, PointM b) : base(a, b) { PointB = b; }
        #endregion

        #region PublicMethods

        /// <summary>
        /// Determines whether the specified p is inline.
        /// </summary>
        /// <param name="pt">The point.</param>
        /// <returns>
        /// 	<c>true</c> if the specified p is inline; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsInline(PointM pt)
        {
            if (base.IsInline(pt))
            {
                // Checked on each axis separately, which together with the line test keeps the
                // point between A and B.
                return IsInRange(PointA.X, PointB.X, pt.X) && IsInRange(PointA.Y, PointB.Y, pt.Y);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Determine whether the number provided is between other 2 distinct numbers.
        /// </summary>
        /// <param name="end1">end number.</param>
        /// <param name="end2">end number.</param>
        /// <param name="test">The number to test. </param>
        /// <returns>Is it between these numbers.</returns>
        public static bool IsInRange(double end1, double end2, double test)
        {
            // Either endpoint within EPSILON_LINE counts as in range, so this overload is closed
            // at both ends.
            if (DoubleUtilities.AreClose(end1, test, EPSILON_LINE) || DoubleUtilities.AreClose(end2, test, EPSILON_LINE))
            {
                return true;
            }

            // When end1 equals end2 but test differs from both, this returns false, so a
            // zero-length range holds only its endpoint.
            if (end1 > test)
            {
                return test > end2;
            }
            else
            {
                return test < end2;
            }
        }

        /// <summary>
        /// Determine whether the number provided is between other 2 distinct numbers.
        /// </summary>
        /// <param name="end1">end number.</param>
        /// <param name="end2">end number.</param>
        /// <param name="test">The number to test. </param>
        /// <param name="closed">if set to <c>true</c> [closed].</param>
        /// <returns>Is it between these numbers.</returns>
        public static bool IsInRange(double end1, double end2, double test, bool closed)
        {
            // Tested before the general check so that a point at either end uses the given
            // closedness instead of always counting as inside.
            if (DoubleUtilities.AreClose(end1, test, EPSILON_LINE))
            {
                return closed;
            }

            if (DoubleUtilities.AreClose(end2, test, EPSILON_LINE))
            {
                return closed;
            }

            return IsInRange(end1, end2, test);
        }

        /// <summary>
        /// Determine whether the number provided is between other 2 distinct numbers.
        /// </summary>
        /// <param name="end1">end number.</param>
        /// <param name="end2">end number.</param>
        /// <param name="test">The number to test. </param>
        /// <param name="closed1">if set to <c>true</c> [closed1].</param>
        /// <param name="closed2">if set to <c>true</c> [closed2].</param>
        /// <returns>Is it between these numbers. </returns>
        public static bool IsInRange(double end1, double end2, double test, bool closed1, bool closed2)
        {
            // When both ends are within epsilon of test, closed1 wins because it is checked first.
            if (DoubleUtilities.AreClose(end1, test, EPSILON_LINE))
            {
                return closed1;
            }

            if (DoubleUtilities.AreClose(end2, test, EPSILON_LINE))
            {
                return closed2;
            }

            return IsInRange(end1, end2, test);
        }
        #endregion
    }
}
