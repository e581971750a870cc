using System;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// PlotGateHandle for ZoomInMarkers.
	/// </summary>
	public class ZoomInMarkerHandle : PlotGateHandle
	{
		#region Construction and Destruction

		/// <summary>
		/// Initiates a new PlotGateHandle instance.
		/// </summary>
		/// <param name="gate">The PlotGate for this handle.</param>
		/// <param name="handleType">The type of handle this is. May not be Edge or Intersection.</param>
		public ZoomInMarkerHandle( PlotZoomInMarker gate, PlotElementHandleType handleType ) : base( gate, handleType )
		{
		}

		/// <summary>
		/// Initiates a new PlotGateHandle instance.
		/// </summary>
		/// <param name="gate">The PlotGate for this handle.</param>
		/// <param name="handleType">The type of handle this is. May not be Edge or Intersection.</param>
		/// <param name="index">The index of the vertex this handle describes.</param>
		public ZoomInMarkerHandle( PlotZoomInMarker gate, PlotElementHandleType handleType, int index ) : base( gate, handleType, index )
		{
			// The type is checked only in this indexed constructor; the constructor without an
			// index accepts any type.
			if ( handleType == PlotElementHandleType.Edge || handleType == PlotElementHandleType.Intersection )
			{
				throw new ArgumentException("ZoomInMarkerHandle doesn't support the Edge or Intersection handle type", "handleType");
			}
			// Only two vertex indexes, 0 and 1, are valid. Negative values are not rejected here.
			if ( index > 1 )
			{
				throw new ArgumentOutOfRangeException( "index" );
			}
		}

		#endregion

		/// <summary>
		/// The gate for this handle.
		/// </summary>
		public PlotZoomInMarker Element
		{
			get
			{
				return (PlotZoomInMarker)base.Element;
			}
		}
	}
}
