using System;

namespace SELRODEX.Kaluza.Core.Protocol
{
    /// <summary>
    /// A value type representing a double precision point in two-dimensional space.
    /// </summary>
    public struct Point
    {
        /// <summary>
        /// Gets or sets the X coordinate.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the Y coordinate.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Indicates whether the specified <see cref="object"/> is the same as the current <see cref="Point"/>.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to test.</param>
        /// <returns><c>true</c> if both objects are the same; <c>false</c> otherwise.</returns>
        public override bool Equals(object obj)
        {
            // A boxed Point is unboxed and compared by value; null or any other type gives false.
            return (obj is Point) && Equals((Point)obj);
        }

        /// <summary>
        /// Indicates whether the specified <see cref="Point"/> is the same as the current <see cref="Point"/>.
        /// </summary>
        /// <param name="other">The <see cref="Point"/> to test.</param>
        /// <returns><c>true</c> if both objects are the same; <c>false</c> otherwise.</returns>
        public bool Equals(Point other)
        {
            // object.Equals on doubles uses Double.Equals, so two NaN coordinates compare equal,
            // which keeps == consistent with GetHashCode.
            return object.Equals(X, other.X) && object.Equals(Y, other.Y);
        }

        /// <summary>
        /// Returns the hash code for the <see cref="Point"/>. This type overrides <see cref="object.GetHashCode"/>.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // XOR is symmetric, so (1, 2) and (2, 1) share a hash code; equality still tells them
            // apart.
            return (X.GetHashCode() ^ Y.GetHashCode());
        }

        /// <summary>
        /// Returns whether the specified <see cref="Point"/> instances are different.
        /// </summary>
        /// <param name="left">The first <see cref="Point"/> to compare.</param>
        /// <param name="right">The second <see cref="Point"/> to compare.</param>
        /// <returns><c>true</c> if <paramref name="left"/> and <paramref name="right"/> are different; <c>false</c> otherwise.</returns>
        public static bool operator !=(Point left, Point right)
        {
            // Defined through == so both operators always agree.
            return !(left == right);
        }

        /// <summary>
        /// Returns whether the specified <see cref="Point"/> instances are equal.
        /// </summary>
        /// <param name="left">The first <see cref="Point"/> to compare.</param>
        /// <param name="right">The second <see cref="Point"/> to compare.</param>
        /// <returns><c>true</c> if <paramref name="left"/> and <paramref name="right"/> are equal; <c>false</c> otherwise.</returns>
        public static bool operator ==(Point left, Point right)
        {
            return left.Equals(right);
        }
    }
}
