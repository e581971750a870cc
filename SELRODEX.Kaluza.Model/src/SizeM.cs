using System;
using System.Text;

namespace SELRODEX.Kaluza.Model {
    /// <summary>
    /// Specifies the size of a <see cref="SheetItem"/>.
    /// </summary>
    [Serializable()]
    public struct SizeM
        : IEquatable<SizeM> {

        #region Public Properties

        /// <summary>
        /// Gets or sets the height of a <see cref="SheetItem"/>.
        /// </summary>
        /// <value>
        /// The height of a <see cref="SheetItem"/>.
        /// </value>
        public double Height {
            // A negative height is rejected here and in the constructor, so a value built with
            // either is never below zero; NaN passes both checks, because every comparison with
            // NaN is false.
            get { return _Height; }
            set {
                if (value < 0.0)
                    throw new ArgumentOutOfRangeException("value");
                _Height = value;
            }
        }

        /// <summary>
        /// Gets or sets the width of a <see cref="SheetItem"/>.
        /// </summary>
        /// <value>
        /// The width of a <see cref="SheetItem"/>.
        /// </value>
        public double Width {
            // Holds to the same non-negative rule as Height. The setter only changes this copy,
            // because SizeM is a value type and a property getter returns a copy.
            get { return _Width; }
            set {
                if (value < 0.0)
                    throw new ArgumentOutOfRangeException("value");
                _Width = value;
            }
        }

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public override bool Equals(object obj) {
            // A boxed PointM or any other type returns false. Only a boxed SizeM is unboxed and
            // compared field by field.
            return obj is SizeM && Equals((SizeM)obj);
        }

        /// <inheritdoc/>
        public bool Equals(SizeM other) {
            // double.Equals treats NaN as equal to NaN and treats 0.0 and -0.0 as equal. The ==
            // operator below therefore behaves the same way, unlike a raw double comparison.
            return _Height.Equals(other._Height) && _Width.Equals(other._Width);
        }

        /// <inheritdoc/>
        public override int GetHashCode() {
            // XOR of the two hashes is symmetric, so (3, 5) and (5, 3) hash alike. Equal sizes
            // still always hash alike, which keeps it consistent with Equals.
            return _Height.GetHashCode() ^ _Width.GetHashCode();
        }

        /// <summary>
        /// Returns a value indicating whether <paramref name="left"/> is not
        /// equal to <paramref name="right"/>.
        /// </summary>
        public static bool operator !=(SizeM left, SizeM right) {
            return !(left == right);
        }

        /// <summary>
        /// Returns a value indicating whether <paramref name="left"/> is equal
        /// to <paramref name="right"/>.
        /// </summary>
        public static bool operator ==(SizeM left, SizeM right) {
            return left.Equals(right);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SizeM"/> structure with
        /// the specified width and height.
        /// </summary>
        /// <param name="width">
        /// The specified width.
        /// </param>
        /// <param name="height">
        /// The specified height.
        /// </param>
        public SizeM(double width, double height)
            : this() {
            // Width is checked before height, so when both are negative the exception names
            // "width".
            if (width < 0.0)
                throw new ArgumentOutOfRangeException("width");
            if (height < 0.0)
                throw new ArgumentOutOfRangeException("height");
            // Fields are assigned only after both checks pass, so a rejected call never produces a
            // half-built value.
            _Height = height;
            _Width = width;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SizeM"/> structure as a
        /// copy of the specified <paramref name="other"/>.
        /// </summary>
        /// <param name="other">
        /// The other <see cref="SizeM"/> to copy.
        /// </param>
        public SizeM(SizeM other)
            : this() {
            // No range check is needed, because the source already held to the non-negative rule.
            _Height = other._Height;
            _Width = other._Width;
        }

        /// <inheritdoc/>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            // The output is "width, height", for example "120, 40". The numbers are appended with
            // the current culture, so the decimal separator can vary.
            sb.Append(_Width);
            sb.Append(", ");
            sb.Append(_Height);
            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// The height of a <see cref="SheetItem"/>.
        /// </summary>
        double _Height;

        /// <summary>
        /// The width of a <see cref="SheetItem"/>.
        /// </summary>
        double _Width;
    }
}
