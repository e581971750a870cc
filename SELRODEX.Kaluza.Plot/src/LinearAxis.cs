namespace SELRODEX.Kaluza.Plot {
	using System;

	/// <summary>
	/// Represents a linear <see cref="Axis"/>.
	/// </summary>
	public class LinearAxis : ScaledAxis {
		#region public LinearAxis()
		/// <summary>
		/// Initializes a new instance of the <see cref="LinearAxis"/> class.
		/// </summary>
		public LinearAxis()
			: this("") {
		}
		#endregion

		#region public LinearAxis(string label)
		/// <summary>
		/// Initializes a new instance of the <see cref="LinearAxis"/> class.
		/// </summary>
		/// <param name="label">The label.</param>
		public LinearAxis(string label)
			: base(label) {
			// Every constructor chains here, so Line is always a LinearAxisLine before any world
			// range is set.
			this.Line = new LinearAxisLine();
		}
		#endregion

		#region public LinearAxis(string label, double worldMin, double worldMax)
		/// <summary>
		/// Initializes a new instance of the <see cref="LinearAxis"/> class.
		/// </summary>
		/// <param name="label">The label.</param>
		/// <param name="worldMin">The minimum value.</param>
		/// <param name="worldMax">The maximum value.</param>
		public LinearAxis(string label, double worldMin, double worldMax)
			: this(label) {
			// WorldMin is applied before WorldMax, so any handling that reacts to each assignment
			// sees the new minimum alongside the old maximum.
			this.Line.WorldMin = worldMin;
			this.Line.WorldMax = worldMax;
		}
		#endregion

		#region public LinearAxisLine Line
		/// <summary>
		/// Gets or sets the <see cref="LinearAxisLine"/>.
		/// </summary>
		/// <value>The <see cref="LinearAxisLine"/>.</value>
		/// <exception cref="ArgumentNullException"><c>Line</c> is <see langword="null" />.</exception>
		public new LinearAxisLine Line {
			get {
				// Uses as rather than a cast, so Line returns null when the base holds some other
				// line type.
				return base.Line as LinearAxisLine;
			}
			set {
				base.Line = value;
			}
		}
		#endregion
	}
}
