/*
 * A zoom marker drawn as an axis-aligned rectangle. It is stored as the logical corners (X0, Y0)
 * and (X1, Y1) and drawn only while IsVisible is true. It reuses RectangleGateVisual for hit
 * testing, handle placement and cursors, passing it the two opposite corners converted to display
 * coordinates. Dragging a vertex moves the two edges that meet at that corner, and dragging the
 * center shifts all four edges. Every coordinate setter ignores near-equal values and calls
 * OnChanged otherwise, so a drag that moves both axes raises it once per coordinate changed.
 */
using System;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
	public class PlotRectZoomInMarker : PlotZoomInMarker
	{
		private double _X0;
		private double _X1;
		private double _Y0;
		private double _Y1;

		public double X0
		{
			get
			{
				return _X0;
			}
			set
			{
				// AreClose suppresses updates smaller than its tolerance, so tiny drags neither
				// change the value nor raise OnChanged.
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

		public double Y0
		{
			get
			{
				return _Y0;
			}
			set
			{
				if( _Y0.AreClose( value ) )
				{
					return;
				}

				_Y0 = value;

				OnChanged( );
			}
		}

		public double Y1
		{
			get
			{
				return _Y1;
			}
			set
			{
				if( _Y1.AreClose( value ) )
				{
					return;
				}

				_Y1 = value;

				OnChanged( );
			}
		}
		public PlotRectZoomInMarker( PlotLayer layer )
			: base( layer )
		{

		}		

		#region Gate Handling

		public override PlotElementHandle HitTest(
			Point displayPoint )
		{
			Point[] handles = GetHandles( );

			return RectangleGateVisual.HitTestHandles( this, handles, displayPoint );			
		}

		public override PlotElementHandle CreateHandle(
			PlotElementHandleType handleType )
		{
			return new RectZoomInMarkerHandle(
				this,
				handleType );
		}

		public override PlotElementHandle CreateHandle(
			PlotElementHandleType handleType,
			int index )
		{
			return new RectZoomInMarkerHandle(
				this,
				handleType,
				index );
		}

		public override void MoveHandle(
			PlotElementHandle handle,
			Vector moveAmount )
		{		

			// A zero move returns early, before any setter runs.
			if( moveAmount.X.IsZero( ) &&
				moveAmount.Y.IsZero( ) )
			{
				return;
			}

			switch( handle.HandleType )
			{
				// Intersection handles are moved the same way as vertex handles, using the
				// handle's index.
				case PlotElementHandleType.Vertex:
				case PlotElementHandleType.Intersection:
					MoveVertexHandle( handle.Index, moveAmount );                    
					break;

				case PlotElementHandleType.Center:
					MoveCenterHandle( moveAmount );
					break;
			}
		}

		public override Rect GetHandleRectangle( PlotElementHandle handle )
		{
			if( handle == null )
			{
				throw new ArgumentNullException( "handle" );
			}

			switch( handle.HandleType )
			{
				case PlotElementHandleType.Vertex:
					return RectangleGateVisual.GetVertexHandleRectangle(
						handle.Index, X0, Y0, X1, Y1 );

				case PlotElementHandleType.Center:
					return RectangleGateVisual.GetCenterHandleRectangle( X0, Y0, X1, Y1 );

				default:
					// Handle types other than vertex and center fall back to the base rectangle;
					// intersection handles are included in that fallback.
					return base.GetHandleRectangle( handle );
			}
		}

		public override string GetHandleCursor( PlotElementHandle handle )
		{
			return RectangleGateVisual.GetHandleCursor( handle, X0, Y0, X1, Y1 );
		}

		#endregion

		#region Gate Drawing

		internal override void Draw( DrawingContext dc )
		{
			if( IsVisible == true )
			{
				double scale = Layer.Scale;
				double hw = Layer.HandleWidth * scale;
				double hh = Layer.HandleHeight * scale;

				Point[] handles = GetHandles( );
				Pen pen = Layer.Pen;

				// The corners go round the rectangle in vertex-index order: 0 = (X0,Y0), 1 =
				// (X0,Y1), 2 = (X1,Y1), 3 = (X1,Y0). The four lines close the outline back at p0.
				Point p0 = Layer.LogicalToDisplay( new Point( X0, Y0 ), true );
				Point p1 = Layer.LogicalToDisplay( new Point( X0, Y1 ), true );
				Point p2 = Layer.LogicalToDisplay( new Point( X1, Y1 ), true );
				Point p3 = Layer.LogicalToDisplay( new Point( X1, Y0 ), true );

				GateVisual.DrawLine( dc, pen, p0, p1 );
				GateVisual.DrawLine( dc, pen, p1, p2 );
				GateVisual.DrawLine( dc, pen, p2, p3 );
				GateVisual.DrawLine( dc, pen, p3, p0 );

				foreach( Point handle in handles )
				{
					GateVisual.DrawHandle( dc, Layer.Stroke, handle, hw, hh );
				}
			}			
		}

		private void MoveVertexHandle( int vertex, Vector amount )
		{
			// Each index moves the x and y edges meeting at its corner. For example, index 1 is
			// (X0,Y1), so a drag of (5,−2) gives X0+5 and Y1−2, while X1 and Y0 stay put.
			switch( vertex )
			{
				case 0:
					X0 += amount.X;
                    Y0 += amount.Y;
					break;

				case 1:
					X0 += amount.X;
					Y1 += amount.Y;
					break;

				case 2:
					X1 += amount.X;
					Y1 += amount.Y;
					break;

				case 3:
					X1 += amount.X;				
					Y0 += amount.Y;
					break;

				default:
					throw new NotSupportedException( );
			}			
		}

		private void MoveCenterHandle( Vector amount )
		{
			X0 += amount.X;
			X1 += amount.X;
			Y0 += amount.Y;
			Y1 += amount.Y;
		}
		
		private Point[] GetHandles( )
		{
			Point[] corners = GetCorners( );
		
			return RectangleGateVisual.GetHandles( corners );
		}

		/// <summary>
		/// Only the two opposite corners, (X0,Y0) and (X1,Y1), are passed on; RectangleGateVisual
		/// derives the handle points from them.
		/// </summary>
		private Point[] GetCorners( )
		{
			Point p0 = Layer.LogicalToDisplay( 
				new Point( X0, Y0 ), true );

			Point p2 = Layer.LogicalToDisplay(
				new Point( X1, Y1 ), true );
			
			return new Point[] { p0, p2 };
		}
		#endregion
	}
}
