using System;
using System.Text;
using System.Windows;

namespace SELRODEX.Kaluza.Model {

    /// <summary>
    /// Represents an (<see cref="X"/>, <see cref="Y"/>) coordinate pair of a
    /// <see cref="SheetItem"/>.
    /// </summary>
    [Serializable()]
    public struct PointM
        : IEquatable<PointM> {

        #region Public Properties

        /// <summary>
        /// Gets the default <see cref="PointM"/>.
        /// </summary>
        /// <value>
        /// The <see cref="PointM"/> at (0, 0).
        /// </value>
        public static PointM Default {
            // This is the all-zero point that a default struct value also gives.
            get { return _Default; }
        }

        /// <summary>
        /// Gets the x-coordinate of a <see cref="SheetItem"/>.
        /// </summary>
        /// <value>
        /// The x-coordinate of a <see cref="SheetItem"/>.
        /// </value>
        public double X {
            get { return _X; }
        }

        /// <summary>
        /// Gets the y-coordinate of a <see cref="SheetItem"/>.
        /// </summary>
        /// <value>
        /// The y-coordinate of a <see cref="SheetItem"/>.
        /// </value>
        public double Y {
            get { return _Y; }
        }

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public override bool Equals(object obj) {
            // A boxed SizeM or any other type returns false.
            return obj is PointM && Equals((PointM)obj);
        }

        /// <inheritdoc/>
        public bool Equals(PointM other) {
            // double.Equals treats NaN as equal to NaN and 0.0 as equal to -0.0, so == and Equals
            // agree with each other.
            return _X.Equals(other._X) && _Y.Equals(other._Y);
        }

        /// <inheritdoc/>
        public override int GetHashCode() {
            // XOR is symmetric, so (2, 7) and (7, 2) share a hash. Equal points still always hash
            // alike.
            return _X.GetHashCode() ^ _Y.GetHashCode();
        }

        /// <summary>
        /// Returns a value indicating whether <paramref name="left"/> is not
        /// equal to <paramref name="right"/>.
        /// </summary>
        public static bool operator !=(PointM left, PointM right) {
            return !(left == right);
        }

        /// <summary>
        /// Returns a value indicating whether <paramref name="left"/> is equal
        /// to <paramref name="right"/>.
        /// </summary>
        public static bool operator ==(PointM left, PointM right) {
            return left.Equals(right);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointM"/> structure with
        /// the specified coordinates.
        /// </summary>
        /// <param name="x">
        /// The specified x-coordinate.
        /// </param>
        /// <param name="y">
        /// The specified y-coordinate.
        /// </param>
        public PointM(double x, double y)
            : this() {
            // Coordinates are not checked, unlike SizeM, so negative values are allowed.
            _X = x; _Y = y;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointM"/> structure as
        /// a copy of the specified <paramref name="other"/>.
        /// </summary>
        /// <param name="other">
        /// the specified <see cref="PointM"/> to copy.
        /// </param>
        public PointM(PointM other)
            : this() {
            _X = other._X; _Y = other._Y;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointM"/> structure as
        /// a copy of the specified <paramref name="pt"/>.
        /// </summary>
        public PointM(Point pt) {
            // This copies a WPF Point's coordinates without change; no unit conversion takes
            // place.
            _X = pt.X;
            _Y = pt.Y;
        }

        /// <inheritdoc/>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            // The output is "x, y", for example "10, 25", formatted with the current culture.
            sb.Append(_X);
            sb.Append(", ");
            sb.Append(_Y);
            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// The default <see cref="PointM"/>.
        /// </summary>
        static readonly PointM _Default = new PointM();

        /// <summary>
        /// The x-coordinate of a <see cref="SheetItem"/>.
        /// </summary>
        double _X;

        /// <summary>
        /// The y-coordinate of a <see cref="SheetItem"/>.
        /// </summary>
        double _Y;
    }
}
