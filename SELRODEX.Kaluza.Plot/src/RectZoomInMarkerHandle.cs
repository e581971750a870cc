using System;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// PlotGateHandle for RectZoomInMarkers.
	/// </summary>
	public class RectZoomInMarkerHandle : PlotGateHandle
	{
		#region Construction and Destruction

		/// <summary>
		/// Initiates a new PlotGateHandle instance.
		/// </summary>
		/// <param name="gate">The PlotGate for this handle.</param>
		/// <param name="handleType">The type of handle this is. May not be Edge or Intersection.</param>
		public RectZoomInMarkerHandle( PlotRectZoomInMarker gate, PlotElementHandleType handleType ) : base( gate, handleType )
		{
		}

		/// <summary>
		/// Initiates a new PlotGateHandle instance.
		/// </summary>
		/// <param name="gate">The PlotGate for this handle.</param>
		/// <param name="handleType">The type of handle this is. May not be Edge or Intersection.</param>
		/// <param name="index">The index of the vertex this handle describes.</param>
		public RectZoomInMarkerHandle( PlotRectZoomInMarker gate, PlotElementHandleType handleType, int index ) : base( gate, handleType, index )
		{
			// The type is checked only in this indexed constructor; the constructor without an
			// index accepts any type.
			if ( handleType == PlotElementHandleType.Edge || handleType == PlotElementHandleType.Intersection )
			{
				throw new ArgumentException("RectZoomInMarkerHandle doesn't support the Edge or Intersection handle type", "handleType");
			}
			// A rectangle has vertices 0 to 3, matching the RectangleGateVisual vertex order.
			// Negative values are not rejected.
			if ( index > 3 )
			{
				throw new ArgumentOutOfRangeException( "index" );
			}
		}

		#endregion

		/// <summary>
		/// The gate for this handle.
		/// </summary>
		public PlotRectZoomInMarker Element
		{
			get
			{
				return (PlotRectZoomInMarker)base.Element;
			}
		}
	}
}
