/*
 * A horizontal zoom marker: a segment from X0 to X1 at height Y, drawn through LinearGateVisual
 * only while IsVisible is true. Hit testing, handle rectangles, cursors and drawing are all
 * delegated to LinearGateVisual with these three coordinates. Dragging an end handle moves that
 * end horizontally and the whole segment vertically, and dragging the center shifts both ends.
 * Coordinate setters skip near-equal values and call OnChanged otherwise.
 */
using System;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
	public class PlotZoomInMarker : PlotGate
	{
		private double _X0;
		private double _X1;
		private double _Y;
		private bool _bIsVisible;

		internal PlotZoomInMarker( PlotLayer layer )
			: base( layer )
		{
		}

		public double X0
		{
			get
			{
				return _X0;
			}
			set
			{
				if( _X0.AreClose( value ) )
				{
					return;
				}

				_X0 = value;

				OnChanged( );
			}
		}

		public double X1
		{
			get
			{
				return _X1;
			}
			set
			{
				if( _X1.AreClose( value ) )
				{
					return;
				}

				_X1 = value;

				OnChanged( );
			}
		}

		public double Y
		{
			get
			{
				return _Y;
			}
			set
			{
				if( _Y.AreClose( value ) )
				{
					return;
				}

				_Y = value;

				OnChanged( );
			}
		}
		public bool IsVisible
		{
			get
			{
				return _bIsVisible;
			}
			// Unlike the coordinate setters, this one does not call OnChanged.
			set
			{
				_bIsVisible = value;
			}
		}
		protected override Point LabelOrigin
		{
			get
			{
				// The label anchors at the left end of the segment, whichever of X0 and X1 is
				// smaller, at the segment's height.
				return new Point(
					Math.Min( X0, X1 ),
					Y );
			}
		}

		#region Gate Handling

		public override PlotElementHandle HitTest(
			Point displayPoint )
		{
			return LinearGateVisual.HitTest(
				this,
				X0,
				X1,
				Y,
				displayPoint );
		}

		public override PlotElementHandle CreateHandle(
			PlotElementHandleType handleType )
		{
			return new ZoomInMarkerHandle(
				this,
				handleType );
		}

		public override PlotElementHandle CreateHandle(
			PlotElementHandleType handleType,
			int index )
		{
			return new ZoomInMarkerHandle(
				this,
				handleType,
				index );
		}

		public override void MoveHandle(
			PlotElementHandle handle,
			Vector moveAmount )
		{
			// The base class gets the move before the zero-move check, so it runs even for a zero
			// vector.
			base.MoveHandle( handle, moveAmount );

			if( moveAmount.X.IsZero( ) &&
				moveAmount.Y.IsZero( ) )
			{
				return;
			}

			switch( handle.HandleType )
			{
				case PlotElementHandleType.Vertex:
					MoveVertexHandle( handle.Index, moveAmount );
					break;

				case PlotElementHandleType.Center:
					MoveCenterHandle( moveAmount );
					break;
			}
		}

		public override Rect GetHandleRectangle(
			PlotElementHandle handle )
		{
			if( handle == null )
			{
				throw new ArgumentNullException(
					"handle" );
			}

			switch( handle.HandleType )
			{
				case PlotElementHandleType.Vertex:
					return LinearGateVisual.GetVertexHandleRectangle(
						handle.Index,
						X0,
						X1,
						Y );

				case PlotElementHandleType.Center:
					return LinearGateVisual.GetCenterHandleRectangle(
						X0,
						X1,
						Y );

				default:
					return base.GetHandleRectangle( handle );
			}
		}

		public override string GetHandleCursor(
			PlotElementHandle handle )
		{
			return LinearGateVisual.GetHandleCursor(
				handle );
		}

		#endregion

		#region Gate Drawing

		internal override PlotGateLabel DisplayLabel
		{
			get
			{
				PlotGateLabel label = base.DisplayLabel;

				// When the name is hidden, the label text is blanked rather than the label
				// omitted.
				if( !ShowName )
				{
					label.Label = string.Empty;
				}

				return label;
			}
		}

		internal override void Draw(
			DrawingContext dc )
		{
			if( IsVisible == true )
			{
				 LinearGateVisual.Draw(
				this,
				dc,
				X0,
				X1,
				Y );
			}
		   
		}

		private void MoveVertexHandle(
			int vertex,
			Vector amount )
		{
			// Index 0 is the X0 end and index 1 the X1 end. Any other index throws. The segment
			// stays horizontal, so every vertex drag also shifts the shared Y.
			switch( vertex )
			{
				case 0:
					X0 += amount.X;
					break;

				case 1:
					X1 += amount.X;
					break;

				default:
					throw new NotSupportedException( );
			}

			Y += amount.Y;
		}

		private void MoveCenterHandle( Vector amount )
		{
			X0 += amount.X;
			X1 += amount.X;
			Y += amount.Y;
		}

		#endregion

		protected override bool IsGateGraphInLogicalRigion( )
		{
			// The marker is always reported as inside the logical region.
			return true;
		}
	}
}
