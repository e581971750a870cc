/*
 * Handle for an EllipsePlotGate that supplies drag limits by handle type: the label uses the base
 * limits, and center, vertex and edge handles ask the gate. Any other type, the pivot included, is
 * unbounded.
 */
using System;
using System.Windows;

namespace SELRODEX.Kaluza.Plot
{
	public class EllipsePlotGateHandle : PlotGateHandle
	{
		public EllipsePlotGateHandle(EllipsePlotGate gate, PlotElementHandleType handleType) : base(gate, handleType){}
		public EllipsePlotGateHandle(EllipsePlotGate gate, PlotElementHandleType handleType, int index) : base(gate, handleType, index)
		{
			if (handleType == PlotElementHandleType.Intersection) throw new ArgumentException("EllipsePlotGateHandle doesn't support the Intersection handle type", "handleType");
			// Indexes above 3 are rejected, since the gate has four corners and four edges.
			if (index > 3) throw new ArgumentOutOfRangeException("index");
		}
		public new EllipsePlotGate Element {
			get {
				return (EllipsePlotGate)base.Element;
			}
		}
		protected override Rect GetMoveLimits(Point trackingOrigin, Point trackingPosition, Rect handleRectangle)
		{
			switch (HandleType)
			{
				case PlotElementHandleType.Label: return base.GetMoveLimits(trackingOrigin, trackingPosition, handleRectangle);
				case PlotElementHandleType.Center: return Element.CenterMoveLimits;
				case PlotElementHandleType.Vertex: return Element.GetVertexMoveLimits(Index);
				case PlotElementHandleType.Edge: return Element.GetEdgeMoveLimits(Index);
				// An infinite rectangle leaves the drag unrestricted.
				default: return new Rect(double.NegativeInfinity, double.NegativeInfinity, double.PositiveInfinity, double.PositiveInfinity);
			}
		}
	}
}
