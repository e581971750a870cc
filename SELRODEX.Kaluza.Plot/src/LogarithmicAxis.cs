namespace SELRODEX.Kaluza.Plot {
	using System;
	
	/// <summary>
	/// Represents a logarithmic <see cref="Axis"/>.
	/// </summary>
	public class LogarithmicAxis : ScaledAxis {
		#region public LogarithmicAxis()
		/// <summary>
		/// Initializes a new instance of the <see cref="LogarithmicAxis"/> class.
		/// </summary>
		public LogarithmicAxis()
			: this("") {
		}
		#endregion

		#region public LogarithmicAxis(string label)
		/// <summary>
		/// Initializes a new instance of the <see cref="LogarithmicAxis"/> class.
		/// </summary>
		/// <param name="label">The label.</param>
		public LogarithmicAxis(string label)
			: base(label) {
			// Every constructor chains here, so Line is always a LogarithmicAxisLine before a
			// range is set.
			this.Line = new LogarithmicAxisLine();
		}
		#endregion

		#region public LogarithmicAxis(string label, double worldMin, double worldMax)
		/// <summary>
		/// Initializes a new instance of the <see cref="LogarithmicAxis"/> class.
		/// </summary>
		/// <param name="label">The label.</param>
		/// <param name="worldMin">The minimum value.</param>
		/// <param name="worldMax">The maximum value.</param>
		public LogarithmicAxis(string label, double worldMin, double worldMax)
			: this(label) {
			// WorldMin is applied before WorldMax, so handling that reacts to each assignment sees
			// the new minimum alongside the old maximum.
			this.Line.WorldMin = worldMin;
			this.Line.WorldMax = worldMax;
		}
		#endregion

		#region public LogarithmicAxisLine Line
		/// <summary>
		/// Gets or sets the <see cref="LogarithmicAxisLine"/>.
		/// </summary>
		/// <value>The <see cref="LogarithmicAxisLine"/>.</value>
		/// <exception cref="ArgumentNullException"><c>Line</c> is <see langword="null" />.</exception>
		public new LogarithmicAxisLine Line {
			get {
				// Returns null if the base holds another line type instead of throwing.
				return base.Line as LogarithmicAxisLine;
			}
			set {
				base.Line = value;
			}
		}
		#endregion
	}
}
