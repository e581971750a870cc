using System;
using System.Diagnostics.CodeAnalysis;

namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// Represents an elliptical 2D gate.
	/// </summary>
	public sealed class EllipticalGate : Gate, IEquatable<EllipticalGate>
	{
		/// <summary>
		/// The constructor fixes the slot layout every accessor indexes into: two axes, two
		/// coefficients and one point. Adding or removing an entry here shifts or breaks the
		/// indexes used by A, B, X, Y and the axis properties.
		/// </summary>
		internal EllipticalGate(GateList owner, DataSetRef ds, string name) : base(owner, ds, name)
		{
			Axes.Add();
			Axes.Add();

			Coefficients.Add(0);
			Coefficients.Add(0);

			// A single point holds the ellipse position; X and Y both read and write Points[0].
			Points.Add(PointM.Default);
		}

		/// <summary>
		/// Gets or sets the A coefficient of the ellipsis area.
		/// </summary>
		public double A
		{
			get => Coefficients[0];
			set => Coefficients[0] = value;
		}

		/// <summary>
		/// Gets or sets the B coefficient of the ellipsis area.
		/// </summary>
		public double B
		{
			get => Coefficients[1];
			set => Coefficients[1] = value;
		}

		/// <summary>
		/// Gets or sets the X coordinate of the ellipsis position.
		/// </summary>
		public double X
		{
			get => Points[0].X;
			// PointM is replaced whole rather than mutated, so setting X keeps the current Y by
			// reading it back from the same point.
			set => Points[0] = new PointM(value, Points[0].Y);
		}

		public Measurement XMeasurement
		{
			get => Axes[0].Measurement;
			set => Axes[0].Measurement = value;
		}

		public Core.Scale XScale
		{
            get => Axes[0].Scale;
            set => Axes[0].Scale = value;
        }

        /// <summary>
        /// This scale is a plain auto-property, not stored on an axis, so base copying and equality
        /// over Axes, Points and Coefficients may not carry it.
        /// </summary>
        public Core.Scale XScaleShapeBasedOn { get; set; }

        /// <summary>
        /// Gets or sets the Y coordinate of the ellipsis position.
        /// </summary>
        public double Y
		{
			get => Points[0].Y;
			set => Points[0] = new PointM(Points[0].X, value);
		}

		public Measurement YMeasurement
		{
			get => Axes[1].Measurement;
			set => Axes[1].Measurement = value;
		}

        public Core.Scale YScale
        {
            get => Axes[1].Scale;
            set => Axes[1].Scale = value;
        }

        public Core.Scale YScaleShapeBasedOn { get; set; }

        /// <summary>
        /// Copies the contents of this <see cref="EllipticalGate"/> to another <see cref="Gate"/>.
        /// </summary>
        public override void CopyTo(Gate other, bool copyAxisMeasurements)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));
			// Copying requires the target to be an EllipticalGate so the axis, coefficient and
			// point layouts match; any other gate type throws instead of copying partially.
			if (!(other is EllipticalGate g))
				throw new ArgumentException("gate is not ellipticalGate");

			base.CopyTo(g, copyAxisMeasurements);
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		public override bool Equals(Gate other)
		{
			// Comparison goes through the typed overload, so a gate of another type becomes null
			// there and the base comparison decides the result.
			return Equals(other as EllipticalGate);
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <seealso cref="IEquatable{EllipticalGate}.Equals(EllipticalGate)" />
		public bool Equals(EllipticalGate other) =>
			base.Equals(other);

		/// <summary>
		/// Determines whether the specified <see cref="object" />, is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj) => Equals(obj as EllipticalGate);

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
		/// </returns>
		public override int GetHashCode() => base.GetHashCode();

		/// <summary>Accepts a <see cref="IGateVisitor" />.</summary>
		/// <param name="visitor">The visitor.</param>
		public override void Accept(IGateVisitor visitor) => visitor.Visit(this);

    }
}
