using System;
using System.Windows;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Contains static drawing methods for RectangleGate.
    /// </summary>
    public static class RectangleGateVisual
    {
        #region Public


        public static string GetHandleCursor(PlotElementHandle handle, double x0, double y0, double x1, double y1)
        {
            // Angle 0 means the rectangle is not rotated.
            return GetHandleCursor(handle, x0, y0, x1, y1, 0);
        }
        public static string GetHandleCursor(PlotElementHandle handle, double x0, double y0, double x1, double y1, double angle)
        {
            if (handle == null)
            {
                throw new ArgumentNullException("handle");
            }

            switch (handle.HandleType)
            {
                case PlotElementHandleType.Vertex:
                    return VertexCursor(handle.Index, x0, y0, x1, y1, angle);
                case PlotElementHandleType.Edge:
                    return EdgeCursor(handle.Index, angle);
                default:
                    return GateVisual.GetHandleCursor(handle);
            }
        }
        public static string VertexCursor(int vertex, double x0, double y0, double x1, double y1)
        {
            return VertexCursor(vertex, x0, y0, x1, y1, 0);
        }
        public static string VertexCursor(int vertex, double x0, double y0, double x1, double y1, double angle)
        {
            switch (vertex)
            {
                case 0:
                case 2:
                    // The XOR is true when exactly one axis is reversed, which mirrors the
                    // diagonal; e.g. x0 <= x1 and y0 > y1 give vertex 0 a 45 degree cursor instead
                    // of 135.
                    angle += (x0 <= x1) ^ (y0 <= y1) ? 45 : 135;
                    break;
                case 1:
                case 3:
                    angle += (x0 <= x1) ^ (y0 <= y1) ? 135 : 45;
                    break;
                default:
                    throw new NotSupportedException();
            }

            return CursorShapeFromRotationAngle(angle);
        }

        public static string EdgeCursor(int edge)
        {
            return EdgeCursor(edge, 0);
        }

        public static string EdgeCursor(int edge, double angle)
        {
            switch (edge)
            {
                case 1:
                case 3:
                    // Edges 1 and 3 are perpendicular to edges 0 and 2, so they add 90 degrees
                    // before sharing the same cursor lookup.
                    angle += 90;
                    goto case 0;
                case 0:
                case 2:
                    return CursorShapeFromRotationAngle(angle);
                default:
                    throw new NotSupportedException();
            }
        }

        private static string CursorShapeFromRotationAngle(double angle)
        {
            // Folds any angle, including negative ones, into the range 0 to 180; e.g. -30 becomes
            // 150 and 200 becomes 20.
            double mod180 = Math.Floor(angle / 180);
            angle -= mod180 * 180;

            // The range is split into 45 degree sectors centred on 0, 45, 90 and 135; anything
            // from 157.5 upward wraps back to east-west.
            if (angle < 22.5)
            {
                return PlotConstants.SizeEwCursor;
            }
            if (angle < 67.5)
            {
                return PlotConstants.SizeNwseCursor;
            }
            if (angle < 112.5)
            {
                return PlotConstants.SizeNsCursor;
            }
            if (angle < 157.5)
            {
                return PlotConstants.SizeNeswCursor;
            }
            return PlotConstants.SizeEwCursor;
        }

        /// <summary>
        /// Hit tests a set of handles.
        /// </summary>
        /// <param name="gate">The gate with the handles.</param>
        /// <param name="handles">The handles.</param>
        /// <param name="displayPoint">The point to hit test.</param>
        /// <returns>A handle describing what <paramref name="displayPoint"/> hit.</returns>
        public static PlotElementHandle HitTestHandles( PlotGate gate, Point[] handles, Point displayPoint )
        {
            if ( gate == null )
            {
                throw new ArgumentNullException( "gate" );
            }
            if ( handles == null )
            {
                throw new ArgumentNullException( "handles" );
            }

            // Even indexes in the GetHandles layout are corners and are tested before the odd
            // indexes, which are edge midpoints, so corners win where the two overlap.
            for ( int i = 0; i < handles.Length; i += 2 )
            {
                if ( GateVisual.HitTestHandle( gate, handles[i], displayPoint ) )
                {
                    return gate.CreateHandle( PlotElementHandleType.Vertex, HandleIndexToVertexIndex(i) );
                }
            }

            for ( int i = 1; i < handles.Length; i += 2 )
            {
                if ( GateVisual.HitTestHandle( gate, handles[i], displayPoint ) )
                {
                    return gate.CreateHandle( PlotElementHandleType.Edge, HandleIndexToEdgeIndex(i) );
                }
            }

            return PlotGateHandle.Empty;
        }

        /// <summary>
        /// Returns the logical coordinates for the rectangle's corners.
        /// </summary>
        /// <param name="corners">The two corners of the rectangle.</param>
        /// <returns></returns>
        public static Point[] GetHandles( Point[] corners )
        {
            if ( corners == null )
            {
                throw new ArgumentNullException( "corners" );
            }
            if ( corners.Length != 2 )
            {
                throw new ArithmeticException( "Expected corners to have 2 points for a rectangle!" );
            }

            // Eight points, going round from corners[0]: a corner, then the midpoint of the next
            // edge, alternating. An even index i is vertex i/2 and an odd index i is edge i/2.
            return new[] {
                               // Vertex handles
                               corners[0], new Point( corners[0].X, 0.5 * ( corners[0].Y + corners[1].Y ) ),
                               new Point( corners[0].X, corners[1].Y ), new Point( 0.5 * ( corners[0].X + corners[1].X ), corners[1].Y ),
                               corners[1], new Point( corners[1].X, 0.5 * ( corners[0].Y + corners[1].Y ) ),
                               new Point( corners[1].X, corners[0].Y ), new Point( 0.5 * ( corners[0].X + corners[1].X ), corners[0].Y ),
                         };
        }

        /// <summary>
        /// Calculates the vertex index for a hit handle.
        /// </summary>
        /// <param name="handleIndex">The index of the hit handle.</param>
        /// <returns>The vertex index.</returns>
        public static int HandleIndexToVertexIndex( int handleIndex )
        {
            // Integer division works for both parities; e.g. handle 5 gives 2, the midpoint after
            // corner 4.
            return handleIndex / 2;
        }
        public static int HandleIndexToVertexIndex(int handleIndex, double angle)
        {
            int vertex = handleIndex / 2;
            // Whole quarter turns shift the index round the rectangle; e.g. handle 2 at angle 200
            // gives 1 + 2 = 3. Angles of zero or below are not adjusted.
            if (angle > 0)
            {
                int delta = (int) (angle / 90);
                vertex += delta;
                vertex %= 4;
            }
            return vertex;
        }

        /// <summary>
        /// Calculates the edge index for a hit handle.
        /// </summary>
        /// <param name="handleIndex">The index of the hit handle.</param>
        /// <returns>The edge index.</returns>
        public static int HandleIndexToEdgeIndex( int handleIndex )
        {
            return handleIndex / 2;
        }
        public static int HandleIndexToEdgeIndex(int handleIndex, double angle)
        {
            int vertex = handleIndex / 2;
            if (angle > 0)
            {
                int delta = (int)(angle / 90);
                vertex += delta;
                vertex %= 4;
            }
            return vertex;
        }


        /// <summary>
        /// Gets the rectangle that encloses a vertex handle.
        /// </summary>
        /// <param name="vertex">The index of the vertex; must be between 0 and 3.</param>
        /// <param name="x0">The logical X coordinate of the first vertex.</param>
        /// <param name="y0">The logical Y coordinate of the first vertex.</param>
        /// <param name="x1">The logical X coordinate of the second vertex.</param>
        /// <param name="y1">The logical Y coordinate of the second vertex.</param>
        /// <returns>The rectangle around the vertex handle in logical coordinates.</returns>
        public static Rect GetVertexHandleRectangle( int vertex, double x0, double y0, double x1, double y1 )
        {
            switch ( vertex )
            {
                case 0:
                    return new Rect( x0, y0, 0, 0 );
                case 1:
                    // Vertices go x0y0, x0y1, x1y1, x1y0, which is the same order as the corners
                    // in GetHandles.
                    return new Rect( x0, y1, 0, 0 );
                case 2:
                    return new Rect( x1, y1, 0, 0 );
                case 3:
                    return new Rect( x1, y0, 0, 0 );
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the rectangle that encloses a edge handle.
        /// </summary>
        /// <param name="edge">The index of the edge; must be between 0 and 3.</param>
        /// <param name="x0">The logical X coordinate of the first vertex.</param>
        /// <param name="y0">The logical Y coordinate of the first vertex.</param>
        /// <param name="x1">The logical X coordinate of the second vertex.</param>
        /// <param name="y1">The logical Y coordinate of the second vertex.</param>
        /// <returns>The rectangle around the edge handle in logical coordinates.</returns>
        public static Rect GetEdgeHandleRectangle( int edge, double x0, double y0, double x1, double y1 )
        {
            switch ( edge )
            {
                case 0:
                    // Edge i is the midpoint that follows vertex i, for example edge 0 lies
                    // between vertex 0 and vertex 1.
                    return new Rect( x0, 0.5 * ( y0 + y1 ), 0, 0 );
                case 1:
                    return new Rect( 0.5 * ( x0 + x1 ), y1, 0, 0 );
                case 2:
                    return new Rect( x1, 0.5 * ( y0 + y1 ), 0, 0 );
                case 3:
                    return new Rect( 0.5 * ( x0 + x1 ), y0, 0, 0 );
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the rectangle that encloses a center handle.
        /// </summary>
        /// <param name="x0">The logical X coordinate of the first vertex.</param>
        /// <param name="y0">The logical Y coordinate of the first vertex.</param>
        /// <param name="x1">The logical X coordinate of the second vertex.</param>
        /// <param name="y1">The logical Y coordinate of the second vertex.</param>
        /// <returns>The rectangle around the center handle in logical coordinates.</returns>
        public static Rect GetCenterHandleRectangle( double x0, double y0, double x1, double y1 )
        {
            return new Rect( Math.Min( x0, x1 ), Math.Min( y0, y1 ), Math.Abs( x1 - x0 ), Math.Abs( y1 - y0 ) );
        }
        #endregion
    }

}
