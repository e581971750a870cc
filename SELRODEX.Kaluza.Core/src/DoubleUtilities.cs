using System;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Compares doubles with a tolerance of a few units in the last place, so that values that
    /// differ only by rounding count as equal.
    /// </summary>
    public static class DoubleUtilities
    {
        private const double Epsilon = 2.2204460492503131e-016;

        public static bool AreClose(this double a, double b)
        {
            return AreClose(a, b, (Math.Abs(a) + Math.Abs(b) + 10.0) * Epsilon);
        }

        /// <summary>
        /// Whether the two values differ by less than the tolerance.
        /// </summary>
        public static bool AreClose(this double a, double b, double tolerance)
        {
            return a == b || Math.Abs(a - b) < tolerance;
        }

        public static bool IsZero(this double value)
        {
            return Math.Abs(value) < 10.0 * Epsilon;
        }

        public static bool IsNaN(this double value)
        {
            return double.IsNaN(value);
        }

        public static bool GreaterThan(this double a, double b)
        {
            return a > b && !AreClose(a, b);
        }

        public static bool GreaterThanOrClose(this double a, double b)
        {
            return a > b || AreClose(a, b);
        }

        public static bool LessThan(this double a, double b)
        {
            return a < b && !AreClose(a, b);
        }

        public static bool LessThanOrClose(this double a, double b)
        {
            return a < b || AreClose(a, b);
        }

        public static bool IsBetweenZeroAndOne(this double value)
        {
            return GreaterThanOrClose(value, 0.0) && LessThanOrClose(value, 1.0);
        }
    }
}
