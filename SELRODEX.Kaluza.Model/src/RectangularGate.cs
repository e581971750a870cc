using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// Represents an rectangular gate.
	/// </summary>
	public sealed class RectangularGate : Gate, IEquatable<RectangularGate>
	{
		/// <summary>
		/// Two axes and two opposite corner points make up the rectangle; X0/Y0 read Points[0] and
		/// X1/Y1 read Points[1].
		/// </summary>
		internal RectangularGate(GateList owner, DataSetRef ds, string name) : base(owner, ds, name)
		{
			Axes.Add();
			Axes.Add();

			Points.Add(PointM.Default);
			Points.Add(PointM.Default);
		}

		/// <summary>
		/// Returns the first QuadrantGateConstraint among the constraints, or null when there is
		/// none.
		/// </summary>
		public QuadrantGateConstraint QuadrantGateConstraint =>
		Constraints.OfType<QuadrantGateConstraint>().FirstOrDefault();

		/// <summary>
		/// Gets or sets the X coordinate of the rectangle first point.
		/// </summary>
		public double X0
		{
			get => Points[0].X;
			// Each coordinate setter builds a new point from the other coordinate of the same
			// corner, so setting X0 leaves Y0 unchanged.
			set => Points[0] = new PointM(value, Points[0].Y);
		}

		/// <summary>
		/// Gets or sets the X coordinate of the rectangle second point.
		/// </summary>
		public double X1
		{
			get => Points[1].X;
			set => Points[1] = new PointM(value, Points[1].Y);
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
        /// Gets or sets the Y coordinate of the rectangle first point.
        /// </summary>
        public double Y0
		{
			get => Points[0].Y;
			set => Points[0] = new PointM(Points[0].X, value);
		}

		/// <summary>
		/// Gets or sets the Y coordinate of the rectangle second point.
		/// </summary>
		public double Y1
		{
			get => Points[1].Y;
			set => Points[1] = new PointM(Points[1].X, value);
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

        /// <summary>
        /// Copies the contents of this <see cref="RectangularGate"/> to another <see cref="Gate"/>.
        /// </summary>
        public override void CopyTo(Gate other, bool copyAxisMeasurements)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));
			// The target must be a RectangularGate so both point and axis layouts match; other
			// gate types throw rather than receive a mismatched copy.
			if (!(other is RectangularGate g))
				throw new ArgumentException("other is not rectangular gate");

			base.CopyTo(g, copyAxisMeasurements);
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		public override bool Equals(Gate other)
		{
			return Equals(other as RectangularGate);
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <seealso cref="IEquatable{RectangularGate}.Equals(RectangularGate)" />
		public bool Equals(RectangularGate other) =>
			base.Equals(other);

		/// <summary>
		/// Determines whether the specified <see cref="object" />, is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj) => Equals(obj as RectangularGate);

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
		/// </returns>
		public override int GetHashCode() => base.GetHashCode();

		/// <summary>
		/// Normalizes this rectangular gate: ensures X0 &lt; X1, Y0 &lt; Y1.
		/// </summary>
		public void Normalize()
		{
			// X and Y are ordered independently, so only the coordinates are swapped, not the
			// corner points. For example, corners (5, 1) and (2, 4) become (2, 1) and (5, 4).
			if (X0 > X1)
			{
				double tmp = X0;
				X0 = X1;
				X1 = tmp;
			}

			// Equal Y values are left unchanged, so a zero-height rectangle stays degenerate.
			if (Y0 > Y1)
			{
				double tmp = Y0;
				Y0 = Y1;
				Y1 = tmp;
			}
		}

		/// <summary>Accepts a <see cref="IGateVisitor" />.</summary>
		/// <param name="visitor">The visitor.</param>
		public override void Accept(IGateVisitor visitor) => visitor.Visit(this);
    }
}
