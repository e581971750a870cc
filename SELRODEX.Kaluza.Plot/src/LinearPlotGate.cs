/*
 * Models a linear gate by two horizontal positions, X0 and X1, and a height Y. Segment chooses
 * whether the whole gate is in use (None) or only a vertical edge: Left uses X1 and Right uses X0.
 * Setting a position ignores changes that DoubleUtilities treats as close, and any other change
 * raises OnChanged. Handle drags feed MoveHandle, which shifts those positions. Drawing, hit
 * testing and handle rectangles are delegated to LinearGateVisual with the current positions.
 */
namespace SELRODEX.Kaluza.Plot {
	using System;
	using System.Linq;

	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	using SELRODEX.Kaluza.Core;

	/// <summary>
	/// Provides a linear plot gate that can be stacked on top of
	/// <see cref="PlotGate"/> elements for a linear or logarithmic plot.
	/// </summary>
	public class LinearPlotGate : VerticalGate {
		/// <summary>
		/// X0 and X1 are not kept in order. Code that needs the left end uses Math.Min or Math.Max.
		/// </summary>
		private double _X0;
		private double _X1;
		private double _Y;

		#region internal LinearPlotGate(GateLayer layer)
		internal LinearPlotGate(GateLayer layer)
			: base(layer) {
		}
		#endregion

		#region public double X0
		/// <summary>
		/// Gets or sets the left gate point.
		/// </summary>
		/// <value>The left gate point.</value>
		public double X0 {
			get {
				return _X0;
			}
			set {
				// Near-equal values are ignored, so tiny drags raise no change notification.
				if (DoubleUtilities.AreClose(_X0, value)) {
					return;
        }   


				_X0 = value;

				OnChanged();
			}
		}
		#endregion

		#region public double X1
		/// <summary>
		/// Gets or sets the right gate point.
		/// </summary>
		/// <value>The right gate point.</value>
		public double X1 {
			get {
				return _X1;
			}
			set {
				if (DoubleUtilities.AreClose(_X1, value)) {
					return;
        }
				_X1 = value;

				OnChanged();
			}
		}
		#endregion

		#region public double Y
		/// <summary>
		/// Gets or sets the height of the gate.
		/// </summary>
		/// <value>The height of the gate.</value>
		public double Y {
			get {
				return _Y;
			}
			set {
				if (DoubleUtilities.AreClose(_Y, value)) {
					return;
        }

				_Y = value;

				OnChanged();
			}
		}
		#endregion

		#region protected override Point LabelOrigin
		protected override Point LabelOrigin {
			get {
				// With no segment, the label sits at the left end at height Y. With the Left
				// segment, the label's right edge lines up with X1: for X1 = 100 and a label width
				// of 30 it starts at 70, and for a width of 120 it is clamped up to
				// MinimumLogicalValue. Both vertical segments put the label at the top,
				// MaximumLogicalValue.
				switch (Segment) {
					case VerticalSegment.None:
						return new Point(Math.Min(X0, X1), Y);
					case VerticalSegment.Left:
						double gateWidth = LabelSizeInLogicle.Width;
						double minX = X1 - gateWidth;
						double labelX = Math.Max(Constants.MinimumLogicalValue, minX);

						return new Point(labelX, Constants.MaximumLogicalValue);
					case VerticalSegment.Right:
						return new Point(X0, Constants.MaximumLogicalValue);
          // Any other segment value throws rather than returning a point.
          default:
            throw new KaluzaException("should not be here!");
				}
			}
		}
		#endregion

		#region public override Rect GetLabelBounds()
		public override Rect GetLabelBounds() {
			switch (this.Segment) {
				case VerticalSegment.Left:
					// X1 is clamped into [0, MaximumLogicalValue], so X1 = -5 gives a zero-width
					// strip at the left edge.
					double maxX = Math.Max(Math.Min(X1, Constants.MaximumLogicalValue), 0d);

					return new Rect(new Point(0d, 0d),
						new Point(maxX, Constants.MaximumLogicalValue));
				case VerticalSegment.Right:
					// The label may move from X0, clamped the same way, across to the right edge.
					double minX = Math.Max(Math.Min(X0, Constants.MaximumLogicalValue), 0d);

					return new Rect(new Point(minX, 0d),
						new Point(Constants.MaximumLogicalValue, Constants.MaximumLogicalValue));
				case VerticalSegment.None:
					return base.GetLabelBounds();
				default:
					throw new InvalidOperationException();
			}
		}
		#endregion

		#region protected override bool IsGateGraphInLogicalRigion()
		/// <summary>
		/// For a whole gate, the test is true if either end lies inside [0, MaximumLogicalValue] or
		/// the gate spans all of it; for example, x0 = -10 and x1 = Max + 10 pass the second test.
		/// </summary>
		protected override bool IsGateGraphInLogicalRigion() {
			double x0 = Math.Min(this.X0, this.X1);
			double x1 = Math.Max(this.X0, this.X1);

			if (this.Segment == VerticalSegment.None) {
				if ((x0 >= 0d && x0 <= Constants.MaximumLogicalValue) || (x1 >= 0d && x1 <= Constants.MaximumLogicalValue)) {
					return true;
				}

				if (x0 < 0d && x1 > Constants.MaximumLogicalValue) {
					return true;
				}
			}
			else {
				// For a vertical segment, the bounds are the literal 0 and 1023, with 0 excluded
				// here. So x0 = 0 is caught only by the spanning test below, when x1 > 1023.
				if ((x0 > 0d && x0 <= 1023d) || (x1 > 0d && x1 <= 1023d)) {
					return true;
				}

				if (x0 <= 0d && x1 > 1023d) {
					return true;
				}
			}

			return false;
		}
		#endregion

		#region public override PlotElementHandle HitTest(Point displayPoint)
		public override PlotElementHandle HitTest(Point displayPoint) {
			switch (Segment) {
				case VerticalSegment.None:
					// A Left segment is hit-tested only on its vertical line at X1, and a Right
					// segment only on its line at X0.
					return LinearGateVisual.HitTest(this, X0, X1, Y, displayPoint);
				case VerticalSegment.Left:
					return LinearGateVisual.HitTestForVertical(this, X1, displayPoint);
				case VerticalSegment.Right:
					return LinearGateVisual.HitTestForVertical(this, X0, displayPoint);
				default:
					throw new NotSupportedException();
			}
		}
		#endregion

		#region public override PlotElementHandle CreateHandle(PlotElementHandleType handleType)
		public override PlotElementHandle CreateHandle(PlotElementHandleType handleType) {
			return new LinearPlotGateHandle(this, handleType);
		}
		#endregion

		#region public override PlotElementHandle CreateHandle(PlotElementHandleType handleType, int index)
		public override PlotElementHandle CreateHandle(PlotElementHandleType handleType, int index) {
			return new LinearPlotGateHandle(this, handleType, index);
		}
		#endregion

		#region public override void MoveHandle(PlotElementHandle handle, Vector moveAmount)
		/// <summary>
		/// The base handler runs first, even for a zero move. Only Vertex and Center handles change
		/// positions here, and other handle types rely on the base alone.
		/// </summary>
		public override void MoveHandle(PlotElementHandle handle, Vector moveAmount) {
			base.MoveHandle(handle, moveAmount);
			if (DoubleUtilities.IsZero(moveAmount.X) && DoubleUtilities.IsZero(moveAmount.Y)) {
				return;
			}

			switch (handle.HandleType) {
				case PlotElementHandleType.Vertex:
					MoveVertexHandle(handle.Index, moveAmount);
					break;
				case PlotElementHandleType.Center:
					MoveCenterHandle(moveAmount);
					break;
			}
		}
		#endregion

		#region public override Rect GetHandleRectangle(PlotElementHandle handle)
		public override Rect GetHandleRectangle(PlotElementHandle handle) {
			if (handle == null) {
				throw new ArgumentNullException("handle");
			}

			// Only Vertex and Center rectangles come from the gate geometry. Any other handle
			// falls back to the base.
			switch (handle.HandleType) {
				case PlotElementHandleType.Vertex:
					return LinearGateVisual.GetVertexHandleRectangle(handle.Index, this.X0, this.X1, this.Y);
				case PlotElementHandleType.Center:
					return LinearGateVisual.GetCenterHandleRectangle(X0, X1, Y);
				default:
					return base.GetHandleRectangle(handle);
			}
		}
		#endregion

		#region public override string GetHandleCursor(PlotElementHandle handle)
		public override string GetHandleCursor(PlotElementHandle handle) {
			return LinearGateVisual.GetHandleCursor(handle);
		}
		#endregion

		#region internal override void Draw(DrawingContext dc)
		internal override void Draw(DrawingContext dc) {
			switch (Segment) {
				case VerticalSegment.None:
					// An auto gate is drawn dashed with the rollover highlight brush, at twice the
					// layer's stroke thickness.
					if (IsAutoGate) {
						Pen autoGatePen = new Pen(PlotBrushes.DefaultRolloverHighlight, Layer.StrokeThickness * 2) {
							DashStyle = DashStyles.Dash
						};
						LinearGateVisual.Draw(this, dc, autoGatePen, X0, X1, Y);
					}
					else {
						LinearGateVisual.Draw(this, dc, X0, X1, Y);
					}
					break;
				case VerticalSegment.Left:
					LinearGateVisual.DrawVertical(this, VerticalSegment.Left, dc, X1, Y);
					break;
				case VerticalSegment.Right:
					LinearGateVisual.DrawVertical(this, VerticalSegment.Right, dc, X0, Y);
					break;
				// Unlike LabelOrigin, an unknown segment draws nothing instead of throwing.
				default:
					return;
			}
		}
		#endregion

		#region private void MoveVertexHandle(int vertex, Vector amount)
		/// <summary>
		/// Vertex 0 moves X0 and vertex 1 moves X1, and both also move Y; for example, vertex 1
		/// with (5, -2) adds 5 to X1 and subtracts 2 from Y. Any other index throws before Y
		/// changes.
		/// </summary>
		private void MoveVertexHandle(int vertex, Vector amount) {
			switch (vertex) {
				case 0:
					X0 += amount.X;
					break;
				case 1:
					X1 += amount.X;
					break;
				default:
					throw new NotSupportedException();
			}

			Y += amount.Y;
		}
		#endregion

		#region private void MoveCenterHandle(Vector amount)
		/// <summary>
		/// Moves the whole gate. Each setter raises its own OnChanged, so one drag can produce up
		/// to three notifications.
		/// </summary>
		private void MoveCenterHandle(Vector amount) {
			X0 += amount.X;
			X1 += amount.X;
			Y += amount.Y;
		}
		#endregion
	}
}
