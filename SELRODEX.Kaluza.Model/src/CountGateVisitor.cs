using System.Diagnostics.CodeAnalysis;

namespace SELRODEX.Kaluza.Model
{
	/// <summary>
    /// Counts the number of each type of gate.
    /// </summary>
    public class CountGateVisitor : IGateVisitor
	{
		private int _BooleanGateCount;
		private int _EllipticalGateCount;
		private int _LinearGateCount;
		private int _PolygonalGateCount;
		private int _RadarEllipticalGateCount;
		private int _RadarPolygonalGateCount;
		private int _RadarRectangularGateCount;
		private int _RectangularGateCount;

		/// <summary>
		/// Gets the total number of <see cref="BooleanGate"/>s that have been visited.
		/// </summary>
		public int BooleanGateCount
		{
			get { return _BooleanGateCount; }
		}

		/// <summary>
		/// Gets the total number of <see cref="EllipticalGate"/>s that have been visited.
		/// </summary>
		public int EllipticalGateCount
		{
			get { return _EllipticalGateCount; }
		}

		/// <summary>
		/// Gets the total number of <see cref="LinearGate"/>s that have been visited.
		/// </summary>
		public int LinearGateCount
		{
			get { return _LinearGateCount; }
		}

		/// <summary>
		/// Gets the total number of <see cref="PolygonalGate"/>s that have been visited.
		/// </summary>
		public int PolygonalGateCount
		{
			get { return _PolygonalGateCount; }
		}

		/// <summary>
        /// Gets the total number of <see cref="RadarEllipticalGate"/>s that have been visited.
        /// </summary>
		public int RadarEllipticalGateCount
		{
			get { return _RadarEllipticalGateCount; }
		}

		/// <summary>
        /// Gets the total number of <see cref="RadarPolygonalGate"/>s that have been visited.
        /// </summary>
		public int RadarPolygonalGateCount
		{
			get { return _RadarPolygonalGateCount; }
		}

		/// <summary>
        /// Gets the total number of <see cref="RadarRectangularGate"/>s that have been visited.
        /// </summary>
		public int RadarRectangularGateCount
		{
			get { return _RadarRectangularGateCount; }
		}

		/// <summary>
		/// Gets the total number of <see cref="RectangularGate"/>s that have been visited.
		/// </summary>
		public int RectangularGateCount
		{
			get { return _RectangularGateCount; }
		}

		/// <summary>
		/// Gets the total number of gates that have been visited.
		/// </summary>
		public int TotalCount
		{
			get
			{
				// Sum of every per-type counter; a gate type without a counter here would not be
				// counted.
				return
					_BooleanGateCount
					+ _EllipticalGateCount
					+ _LinearGateCount
					+ _PolygonalGateCount
					+ _RadarEllipticalGateCount
					+ _RadarPolygonalGateCount
					+ _RadarRectangularGateCount
					+ _RectangularGateCount;
			}
		}

		/// <summary>
		/// Adds the given <see cref="BooleanGate"/> to the count.
		/// </summary>
		/// <param name="gate">The gate to add to the count.</param>
		public void Visit(BooleanGate gate)
		{
			_BooleanGateCount++;
		}

		/// <summary>
		/// Adds the given <see cref="EllipticalGate"/> to the count.
		/// </summary>
		/// <param name="gate">The gate to add to the count.</param>
		public void Visit(EllipticalGate gate)
		{
			_EllipticalGateCount++;
		}

		/// <summary>
		/// Adds the given <see cref="LinearGate"/> to the count.
		/// </summary>
		/// <param name="gate">The gate to add to the count.</param>
		public void Visit(LinearGate gate)
		{
			_LinearGateCount++;
		}

		/// <summary>
		/// Adds the given <see cref="PolygonalGate"/> to the count.
		/// </summary>
		/// <param name="gate">The gate to add to the count.</param>
		public void Visit(PolygonalGate gate)
		{
			_PolygonalGateCount++;
		}

		/// <summary>
        /// Adds the given <see cref="RadarEllipticalGate"/> to the count.
        /// </summary>
        /// <param name="gate">The gate to add to the count.</param>
		public void Visit(RadarEllipticalGate gate)
		{
			_RadarEllipticalGateCount++;
		}

		/// <summary>
        /// Adds the given <see cref="RadarPolygonalGate"/> to the count.
        /// </summary>
        /// <param name="gate">The gate to add to the count.</param>
        public void Visit(RadarPolygonalGate gate)
		{
			_RadarPolygonalGateCount++;
		}

		/// <summary>
        /// Adds the given <see cref="RadarRectangularGate"/> to the count.
        /// </summary>
        /// <param name="gate">The gate to add to the count.</param>
        public void Visit(RadarRectangularGate gate)
		{
			_RadarRectangularGateCount++;
		}

		/// <summary>
        /// Adds the given <see cref="RectangularGate"/> to the count.
        /// </summary>
        /// <param name="gate">The gate to add to the count.</param>
        public void Visit(RectangularGate gate)
        {
            _RectangularGateCount++;
        }
	}
}
