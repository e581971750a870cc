namespace SELRODEX.Kaluza.Plot {
	using System;

	using System.Windows;

	/// <summary>
	/// Represents a <see cref="PlotGateHandle"/> for <see cref="LinearPlotGate"/> elements.
	/// </summary>
	public class LinearPlotGateHandle : PlotGateHandle {
		#region public LinearPlotGateHandle(LinearPlotGate gate, PlotElementHandleType handleType)
		/// <summary>
		/// Initializes a new instance of the <see cref="LinearPlotGateHandle"/> class.
		/// </summary>
		/// <param name="gate">The parent element.</param>
		/// <param name="handleType">The handle type.</param>
		public LinearPlotGateHandle(LinearPlotGate gate, PlotElementHandleType handleType)
			: base(gate, handleType) {
		}
		#endregion

		#region public LinearPlotGateHandle(LinearPlotGate gate, PlotElementHandleType handleType, int index)
		/// <summary>
		/// Initializes a new instance of the <see cref="LinearPlotGateHandle"/> class.
		/// </summary>
		/// <param name="gate">The parent element.</param>
		/// <param name="handleType">The handle type.</param>
		/// <param name="index">The vertex index for the handle.</param>
		/// <exception cref="ArgumentException"><c>handleType</c> is 
		/// <see cref="PlotElementHandleType.Edge"/> or <see cref="PlotElementHandleType.Intersection"/>.</exception>
		public LinearPlotGateHandle(LinearPlotGate gate, PlotElementHandleType handleType, int index)
			: base(gate, handleType, index) {
			// A gate has only two end vertices and a centre, so Edge and Intersection handles have
			// no meaning here.
			if (handleType == PlotElementHandleType.Edge || handleType == PlotElementHandleType.Intersection) {
				throw new ArgumentException("LinearPlotGateHandle doesn't support the Edge or Intersection handle type", "handleType");
			}

			// Only indexes 0 and 1 name a vertex; negative values pass this check and fail later
			// in MoveVertexHandle.
			if (index > 1) {
				throw new ArgumentOutOfRangeException("index");
			}
		}
		#endregion

		#region public LinearPlotGate Element
		/// <summary>
		/// Gets the parent element.
		/// </summary>
		/// <value>The parent <see cref="LinearPlotGate"/>.</value>
		public new LinearPlotGate Element {
			get {
				return (LinearPlotGate) base.Element;
			}
		}
		#endregion

		#region protected override Rect GetMoveLimits(Point trackingOrigin, Point trackingPosition, Rect handleRectangle)
		protected override Rect GetMoveLimits(Point trackingOrigin, Point trackingPosition, Rect handleRectangle) {
			PlotElementHandleType handleType = HandleType;

			switch (handleType) {
				// A label handle is kept within the segment-specific label bounds rather than the
				// general limits.
				case PlotElementHandleType.Label:
					return Element.GetLabelBounds();
			}

			return base.GetMoveLimits(trackingOrigin, trackingPosition, handleRectangle);
		}
		#endregion
	}
}
