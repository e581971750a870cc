using System;
using System.Windows;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot {
	/// <summary>
	/// Contains static drawing methods for LinearGate.
	/// </summary>
	public static class LinearGateVisual {
        /// <summary>
        /// Vertex handles of a linear gate only move along X, so they get the east-west resize
        /// cursor; every other handle type falls back to the shared gate cursor logic.
        /// </summary>
        public static string GetHandleCursor(PlotElementHandle handle)
        {
            if (handle == null)
            {
                throw new ArgumentNullException("handle");
            }

            switch (handle.HandleType)
            {
                case PlotElementHandleType.Vertex:
                    return PlotConstants.SizeEwCursor;
                default:
                    return GateVisual.GetHandleCursor(handle);
            }
        }

        /// <summary>
        /// Gets the rectangle that encloses a vertex handle.
        /// </summary>
        /// <param name="vertex">The index of the vertex; must be zero or one.</param>
        /// <param name="x0">The logical X coordinate of the first vertex.</param>
        /// <param name="x1">The logical X coordinate of the second vertex.</param>
        /// <param name="y">The logical Y coordinate of the gate's corners.</param>
        /// <returns>The rectangle around the vertex handle in logical coordinates.</returns>
        public static Rect GetVertexHandleRectangle( int vertex, double x0, double x1, double y )
        {
            // Only two vertices exist; any other index throws, matching the index range that
            // MarkerGateHandle accepts.
            switch ( vertex )
            {
                case 0:
                    // A zero-size rectangle at the vertex, in logical coordinates; the visible
                    // handle size is applied in display space elsewhere.
                    return new Rect( x0, y, 0, 0 );
                case 1:
                    return new Rect( x1, y, 0, 0 );
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the rectangle that encloses a center handle.
        /// </summary>
        /// <param name="x0">The logical X coordinate of the first vertex.</param>
        /// <param name="x1">The logical X coordinate of the second vertex.</param>
        /// <param name="y">The logical Y coordinate of the gate's corners.</param>
        /// <returns>The rectangle around the center handle in logical coordinates.</returns>
        public static Rect GetCenterHandleRectangle( double x0, double x1, double y )
        {
            // Min and Abs keep the width non-negative when the vertices are reversed, e.g. x0 = 5,
            // x1 = 2 gives a rectangle at X 2 with width 3.
            return new Rect( Math.Min( x0, x1 ), y, Math.Abs( x1 - x0 ), 0 );
        }

        #region Hit testing

        /// <summary>
        /// Hit tests a linear gate.
        /// </summary>
        /// <param name="gate">The linear gate.</param>
        /// <param name="x0">The logical X of the first vertex.</param>
        /// <param name="x1">The logical X of the second vertex.</param>
        /// <param name="y">The logical Y of the gate's corners.</param>
        /// <param name="displayPoint">The point to hit test against, in display coordinates.</param>
        /// <returns>The handle at <paramref name="displayPoint"/>.  If the point is not over
        /// the gate, an empty handle is returned.</returns>
        public static PlotElementHandle HitTest( PlotGate gate, double x0, double x1, double y, Point displayPoint )
        {
            if ( gate == null )
            {
                throw new ArgumentNullException( "gate" );
            }

            // Draw the gate in two rows, each with three Points.  The first Point of each row corresponds to a
            // handle.
            Point[] points = GetShape( gate, x0, x1, y );

            // Hit test the vertex handles
            for ( int vertex = 0; vertex <= 1; ++vertex )
            {
                // Maps vertex 0 to points 2 and 3 (the bar at p0) and vertex 1 to points 4 and 5
                // (the bar at p1), so grabbing anywhere on an end bar resizes that end.
                int resizeHandle = ( vertex + 1 ) * 2;

                // The vertex handles are tested before the centre rectangle, so a point near an
                // end resolves to a resize rather than a move.
                if ( GateVisual.HitTestHandle( gate, points[vertex], displayPoint ) ||
                     PlotUtilities.IsPointInRectangle( displayPoint,
                                                       new Rect( points[resizeHandle], points[resizeHandle + 1] ),
                                                       gate.Layer.ClickSlop ) )
                {
                    return gate.CreateHandle( PlotElementHandleType.Vertex, vertex );
                }
            }

            // If not in one of the vertex handles, check the rectangle formed by the points.
            Rect r = new Rect( points[0], points[1] );
            if ( PlotUtilities.IsPointInRectangle( displayPoint, r, gate.Layer.ClickSlop ) )
            {
                PlotElementHandle handle = gate.CreateHandle( PlotElementHandleType.Center );
                // A centre handle hit on the line counts as opaque, so the hit is not passed on to
                // elements underneath.
                handle.IsTransparent = false;

                return handle;
            }

            // If not hit the label rectangle, return an empty handle instance.
            return gate.HitTestLabel( displayPoint ) ? gate.CreateHandle( PlotElementHandleType.Label ) : PlotGateHandle.Empty;
        }

        /// <summary>
        /// Hit tests a vertical segment of a linear gate.
        /// </summary>
        /// <param name="gate">The linear gate.</param>
        /// <param name="x">The logical X of the vertical segment.</param>
        /// <param name="displayPoint">The point to hit test against, in display coordinates.</param>
        /// <returns>The handle at <paramref name="displayPoint"/>.  If the point is not over
        /// the gate, an empty handle is returned.</returns>
        public static PlotElementHandle HitTestForVertical(LinearPlotGate gate, double x, Point displayPoint)
        {
            // Get the two end points of the vertical segment in display coordinates.
            Point[] points = GetVerticalShape(gate, gate.Segment, x);
            // The points are copied into locals once instead of indexing the array repeatedly.
            Point point1 = points[1];     // performance
            Point point0 = points[0];
            // Left segments map to vertex index 1 and right segments to 0, which is the reverse of
            // their left-to-right order.
            int handleIndex = GetVerticalIndex(gate.Segment);
            // Hit test the vertex handle
            if (PlotUtilities.IsPointInRectangle(displayPoint,
                                                   new Rect(point1, point0),
                                                   gate.Layer.ClickSlop))
            {
                PlotElementHandle verticalHandle = gate.CreateHandle(PlotElementHandleType.Vertex,
                    handleIndex);
                return verticalHandle;
            }

            // Hit test the label
            // Hit label rectangle, return.
            return gate.HitTestLabel( displayPoint ) ? gate.CreateHandle( PlotElementHandleType.Label ) : PlotGateHandle.Empty;
        }

        #region Coordinates conversion functions

        /// <summary>
        /// Gets the vertex index for the given vertical segment.
        /// </summary>
        /// <param name="segment">The vertical segment.</param>
        /// <returns>1 for the left segment, otherwise 0.</returns>
        public static int GetVerticalIndex(VerticalSegment segment)
        {
            // Left gives 1 and every other value, including Right, gives 0.
            return segment == VerticalSegment.Left ? 1 : 0;
        }
        #endregion
        #endregion

        #region Drawing

        /// <summary>
        /// Draws a linear gate.
        /// </summary>
        /// <param name="gate">The linear gate.</param>
        /// <param name="dc">The DrawingContext to draw into.</param>
        /// <param name="x0">The logical X of the first vertex.</param>
        /// <param name="x1">The logical X of the second vertex.</param>
        /// <param name="y">The logical Y of the gate's corners.</param>
        public static void Draw( PlotGate gate, DrawingContext dc, double x0, double x1, double y )
        {
            if ( gate == null )
            {
                throw new ArgumentNullException( "gate" );
            }
            if ( dc == null )
            {
                throw new ArgumentNullException( "dc" );
            }

            // Draw the gate in two rows, each with three Points.  The first Point of each row corresponds to a
            // handle.
            Point[] points = GetShape( gate, x0, x1, y );

            // Draw the label.
            gate.DrawLabel( dc );

            // Draw the two rows of lines.
            Pen pen = gate.Layer.Pen;
            // Three lines: the horizontal span, then the end bar at p0 and the end bar at p1.
            GateVisual.DrawLine( dc, pen, points[0], points[1] );
            GateVisual.DrawLine( dc, pen, points[2], points[3] );
            GateVisual.DrawLine( dc, pen, points[4], points[5] );

            // Draw the corners if needed.
            if ( !gate.Highlight && !gate.Rollover )
            {
                return;
            }
            GateVisual.DrawHandle( gate, dc, points[0] );
            GateVisual.DrawHandle( gate, dc, points[1] );
        }

        /// <summary>
        /// Draws a vertical segment of a linear gate.
        /// </summary>
        /// <param name="gate">The linear gate.</param>
        /// <param name="segment">The vertical segment to draw.</param>
        /// <param name="dc">The DrawingContext to draw into.</param>
        /// <param name="x">The logical X of the vertical segment.</param>
        /// <param name="y">The logical Y of the gate.</param>
        public static void DrawVertical(PlotGate gate, VerticalSegment segment, DrawingContext dc, double x, double y)
        {
            if (gate == null)
            {
                throw new ArgumentNullException("gate");
            }
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            // Get the two end points of the vertical segment in display coordinates.
            Point[] points = GetVerticalShape(gate, segment, x);

            // Draw the label.
            gate.DrawLabel(dc);

            // Draw the line.
            Pen pen = gate.Layer.Pen;
            GateVisual.DrawLine(dc, pen, points[0], points[1]);

            // Draw the corners if needed.
            if (!gate.Highlight && !gate.Rollover)
            {
                return;
            }

            // The handle sits at the midline end of the segment: points[1] for Left and points[0]
            // for Right, both at the gate's midline Y.
            switch(segment)
            {
                case VerticalSegment.Left:
                    GateVisual.DrawHandle(gate, dc, points[1]);
                    break;
                case VerticalSegment.Right:
                    GateVisual.DrawHandle(gate, dc, points[0]);
                    break;
                default:
                    // An unknown segment already throws in GetVerticalShape, so this branch is not
                    // reached after a successful call.
                    return;
            }
        }

        private static Point[] GetVerticalShape(PlotGate gate, VerticalSegment segment, double x)
        {
            // The segment splits at half the default logical height; the y parameter of
            // DrawVertical is not used for this.
            double y = PlotConstants.DefaultGatingSpaceLogicalHeight/2;
            GateLayer layer = gate.Layer;

            Point pt0, pt1;
            switch (segment)
            {
                case VerticalSegment.Left:
                    // Left runs from the minimum logical value up to the midline, and Right runs
                    // from the midline up to the maximum.
                    pt0 = layer.LogicalToDisplay(new Point(x, Kaluza.Core.Constants.MinimumLogicalValue), true);
                    pt1 = layer.LogicalToDisplay(new Point(x, y), true);
                    break;
                case VerticalSegment.Right:
                    pt0 = layer.LogicalToDisplay(new Point(x, y), true);
                    pt1 = layer.LogicalToDisplay(new Point(x, Kaluza.Core.Constants.MaximumLogicalValue), true);
                    break;
                default:
                    throw new NotSupportedException();
            }
            return new[] { pt0, pt1 };
        }

        #endregion
        #region Private

        /// <summary>
        /// Gets an array of points for a linear gate, in display coordinates.
        /// </summary>
        /// <param name="gate">The linear gate.</param>
        /// <param name="x0">The logical X of the first vertex.</param>
        /// <param name="x1">The logical X of the second vertex.</param>
        /// <param name="y">The logical Y of the gate's corners.</param>
        /// <returns>The array of points.</returns>
        private static Point[] GetShape( PlotGate gate, double x0, double x1, double y )
        {
            GateLayer layer = gate.Layer;

            Point p0 = layer.LogicalToDisplay( new Point( x0, y ), true );
            Point p1 = layer.LogicalToDisplay( new Point( x1, y ), true );
            double y0, y1;

            // While tracking, the end bars span the full measured height of the layer instead of
            // the short handle height.
            if ( gate.IsTracking )
            {
                y0 = 0;
                y1 = layer.MeasuredSize.Height;
            }
            else
            {
                // The bar half-height is the handle height scaled to the layer; e.g. HandleHeight
                // 4 at Scale 1.5 gives bars from p0.Y - 6 to p0.Y + 6.
                double controlHeight = layer.HandleHeight * layer.Scale;
                
                // Round the value to the integer.
                y0 = Math.Round( p0.Y - controlHeight );
                y1 = Math.Round( p0.Y + controlHeight );
            }

            // Layout: [0] p0, [1] p1, [2..3] bar at p0, [4..5] bar at p1, [6] the vertex with the
            // smaller logical X. Hit testing and drawing index into this order.
            return new[] {
                                p0, p1, new Point( p0.X, y0 ), new Point( p0.X, y1 ), new Point( p1.X, y0 ), new Point( p1.X, y1 ),
                                x0 <= x1 ? p0 : p1     // First point of the gate regarding the resize direction.
                         };
        }

        #endregion
        #region IRectangleGate Implementation

        /// <summary>
        /// Draws a linear gate into the specified DrawingContext.
        /// </summary>
        /// <param name="gate">The linear gate.</param>
        /// <param name="dc">The DrawingContext to draw into.</param>
        /// <param name="pen">The pen with which to draw the gate.</param>
        /// <param name="x0">The logical X of the first vertex.</param>
        /// <param name="x1">The logical X of the second vertex.</param>
        /// <param name="y">The logical Y of the gate's corners.</param>
        public static void Draw( PlotGate gate, DrawingContext dc, Pen pen, double x0, double x1, double y )
        {
            // This overload matches Draw above, except that the caller supplies the pen instead of
            // the layer pen.
            if ( gate == null )
            {
                throw new ArgumentNullException( "gate" );
            }
            if ( dc == null )
            {
                throw new ArgumentNullException( "dc" );
            }

            // Draw the gate in two rows, each with three Points.  The first Point of each row corresponds to a
            // handle.
            Point[] points = GetShape( gate, x0, x1, y );

            // Draw the label.
            gate.DrawLabel( dc );

            // Draw the two rows of lines.
            GateVisual.DrawLine( dc, pen, points[0], points[1] );
            GateVisual.DrawLine( dc, pen, points[2], points[3] );
            GateVisual.DrawLine( dc, pen, points[4], points[5] );

            // Draw the corners if needed.
            if ( gate.Highlight || gate.Rollover )
            {
                GateVisual.DrawHandle( gate, dc, points[0] );
                GateVisual.DrawHandle( gate, dc, points[1] );
            }
        }

        #endregion
    }
}
