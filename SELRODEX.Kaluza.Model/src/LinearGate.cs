/*
 * Models a one-axis interval gate whose two points give the ends X0 and X1 at a shared height Y.
 * Each property setter replaces a whole PointM rather than editing it in place. CopyTo and the
 * equality overloads check that the other gate is a LinearGate and then defer to Gate. Normalize
 * orders the ends, and axis swapping is refused.
 */
using System;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
	public sealed class LinearGate : Gate, IEquatable<LinearGate>, ILinearCoordinates
	{
		internal LinearGate(GateList owner, DataSetRef ds, string name) : base(owner, ds, name)
		{
			// Only one axis is added, so XMeasurement and XScale both work on Axes[0].
			Axes.Add();

			Points.Add(PointM.Default);
			Points.Add(PointM.Default);
		}

		/// <summary>
		/// Returns the first vertical constraint in Constraints, or null when there is none.
		/// </summary>
		public VerticalGateConstraint VerticalConstraint => Constraints.OfType<VerticalGateConstraint>().FirstOrDefault();

		public double X0
		{
			get => Points[0].X;
			set => Points[0] = new PointM(value, Points[0].Y);
		}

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

        public double Y
        {
            get => Points[0].Y;
            // Writes both points so the two ends keep the same height; the getter reads only the
            // first point.
            set
            {
                Points[0] = new PointM(Points[0].X, value);
                Points[1] = new PointM(Points[1].X, value);
            }
        }

        public override void CopyTo(Gate other, bool copyAxisMeasurements)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            if (!(other is LinearGate g))
                throw new ArgumentException("gate is not linear gate");

            base.CopyTo(g, copyAxisMeasurements);
        }

		public override bool Equals(Gate other)
		{
			return Equals(other as LinearGate);
		}

		public bool Equals(LinearGate other) =>
			base.Equals(other);

		public override bool Equals(object obj) => Equals(obj as LinearGate);

		public override int GetHashCode() => base.GetHashCode();

		/// <summary>
		/// Swaps the ends so that X0 &lt;= X1; for example, X0=5 and X1=2 become X0=2 and X1=5.
		/// Equal ends are left as they are.
		/// </summary>
		public void Normalize()
		{
			if (X0 > X1)
			{
				double tmp = X0;
				X0 = X1;
				X1 = tmp;
			}
		}

		internal override void SwapAxes(bool points)
		{
			// With a single axis there is nothing to swap, so every call throws.
			throw new InvalidOperationException("Cannot swap axes on a linear gate.");
		}

		public override void Accept(IGateVisitor visitor) => visitor.Visit(this);
    }
}
