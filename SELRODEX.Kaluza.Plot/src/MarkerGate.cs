using System;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Creates a 3-line marker with endpoints at the two horizontal ends, a vertical midpoint,
    /// and horizontal crossbars in the middle.  In 2d-contour-plots, it might be placed
    /// one level under the cursor instead of directly at the cursor.
    /// 
    /// All logical locations are Doubles.
    /// </summary>
    public class MarkerGate : PlotGate
    {
        private double _X0;
        private double _X1;
        private double _Y;
        private bool _IsShowMarker;

        /// <summary>
        /// The MarkerGate constructor is internal, so a MarkerGate can be instantiated
        /// only within this assembly.
        /// </summary>
        internal MarkerGate( PlotLayer layer )
            : base( layer )
        {
            // The marker is shown by default; when it is hidden, HitTest returns an empty handle
            // and Draw paints nothing.
            _IsShowMarker = true;
        }

        #region Public properties

        public double X0
        {
            get
            {
                return _X0;
            }
            set
            {
                // Quit if value of the property has not actually changed.
                if ( DoubleUtilities.AreClose( _X0, value ) )
                {
                    return;
                }

                _X0 = value;
                OnChanged();   // Notifies the observer's the value has changed.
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
                // Quit if value of the property has not actually changed.
                if ( DoubleUtilities.AreClose( _X1, value ) )
                {
                    return;
                }

                _X1 = value;
                OnChanged();   // Notifies the observer's the value has changed.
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
                // Quit if value of the property has not actually changed.
                if ( DoubleUtilities.AreClose( _Y, value ) )
                {
                    return;
                }

                _Y = value;
                OnChanged();   // Notifies the observer's the value has changed.
            }
        }

        /// <summary>
        /// Changing this does not call OnChanged, so the display is not told to redraw when
        /// visibility changes.
        /// </summary>
        public bool IsShowMarker
        {
            get { return _IsShowMarker; }
            set { _IsShowMarker = value; }
        }

        #endregion


        #region IGate Members

        /// <summary>
        /// Gets a point where gate's label should be drawn, in logical coordinates.
        /// </summary>
        protected override Point LabelOrigin
        {
            get
            {
                // The label is anchored at the left end, whichever vertex that is.
                return new Point( Math.Min( X0, X1 ), Y );
            }
        }

        /// <summary>
        /// Hit tests the gate.
        /// </summary>
        /// <param name="displayPoint">The hit point in display coordinates.</param>
        /// <returns>A PlotElementHandle describing the component that the point hit.
        /// If the point is not over the gate, PlotElementHandle.Empty is returned.</returns>
        public override PlotElementHandle HitTest( Point displayPoint )
        {
            // A hidden marker never hits, so it cannot be dragged or selected.
            return _IsShowMarker ? LinearGateVisual.HitTest( this, X0, X1, Y, displayPoint ) : PlotElementHandle.Empty;
        }

        /// <summary>
        /// Creates a vertex, edge, intersection, or center handle for this gate.
        /// </summary>
        /// <param name="handleType">The type of handle to create.  This must be
        /// Vertex, Edge, Intersection, or Center.</param>
        /// <returns>The new handle.</returns>
        public override PlotElementHandle CreateHandle( PlotElementHandleType handleType )
        {
            // MarkerGateHandle checks the type and index only in its indexed constructor, so this
            // overload accepts any handle type.
            return new MarkerGateHandle( this, handleType );
        }

        /// <summary>
        /// Creates a vertex, edge, or intersection handle for this gate.
        /// </summary>
        /// <param name="handleType">The type of handle to create.  This must be
        /// Vertex, Edge, or Intersection.</param>
        /// <param name="index">The index of the vertex, edge, or intersection.</param>
        /// <returns>The new handle.</returns>
        public override PlotElementHandle CreateHandle( PlotElementHandleType handleType, int index )
        {
            return new MarkerGateHandle( this, handleType, index );
        }

        /// <summary>
        /// Moves part of the gate.
        /// </summary>
        /// <param name="handle">The handle to move. Must not be empty.</param>
        /// <param name="moveAmount">The amount to move.</param>
        public override void MoveHandle( PlotElementHandle handle, System.Windows.Vector moveAmount )
        {
            // The base class runs first, even for a zero move.
            base.MoveHandle( handle, moveAmount );

            // Quit if the resize amount is zero.
            if ( DoubleUtilities.IsZero( moveAmount.X ) && DoubleUtilities.IsZero( moveAmount.Y ) )
            {
                return;
            }

            // Label and other handle types change no coordinates here.
            switch ( handle.HandleType )
            {
                case PlotElementHandleType.Vertex:
                    MoveVertexHandle( handle.Index, moveAmount );
                    break;
                case PlotElementHandleType.Center:
                    MoveCenterHandle( moveAmount );
                    break;
            }
        }

        /// <summary>
        /// Gets the rectangle for a handle, in logical coordinates.
        /// </summary>
        /// <param name="handle">The handle in question.  This may not be an empty handle.</param>
        /// <returns>The handle's logical rectangle.</returns>
        public override Rect GetHandleRectangle( PlotElementHandle handle )
        {
            if ( handle == null )
            {
                throw new ArgumentNullException( "handle" );
            }

            switch ( handle.HandleType )
            {
                case PlotElementHandleType.Vertex:
                    return LinearGateVisual.GetVertexHandleRectangle( handle.Index, X0, X1, Y );
                case PlotElementHandleType.Center:
                    return LinearGateVisual.GetCenterHandleRectangle( X0, X1, Y );
                default:
                    // Any handle that is neither a vertex nor the centre, including the label, is
                    // handled by the base class.
                    return base.GetHandleRectangle( handle );   // This handles the label
            }
        }

        public override string GetHandleCursor(PlotElementHandle handle)
        {
            return LinearGateVisual.GetHandleCursor(handle);
        }

        #endregion

        /// <summary>
        /// Gets the gate's label.  This may be the label, the name, or an empty label.
        /// </summary>
        internal override PlotGateLabel DisplayLabel
        {
            get
            {
                PlotGateLabel displayed = base.DisplayLabel;
                // When names are hidden, the label text is cleared on the label object returned by
                // the base class.
                if ( !ShowName )
                {
                    displayed.Label = string.Empty;
                }

                return displayed;
            }
        }

        /// <summary>
        /// Draws the gate if the marker is shown.
        /// </summary>
        /// <param name="dc">The DrawingContext into which to draw.</param>
        internal override void Draw( DrawingContext dc )
        {
            if ( _IsShowMarker )
                LinearGateVisual.Draw(this, dc, X0, X1, Y);
        }
        #region Private

        /// <summary>
        /// Moves a vertex, the X of which must be logical coordinates.
        /// </summary>
        /// <param name="vertex">The index of the vertex to move.</param>
        /// <param name="amount">The amount to move, in logical coordinates.</param>
        private void MoveVertexHandle( int vertex, Vector amount )
        {
            // Each vertex moves on its own, so X0 can pass X1; the drawing code allows for
            // reversed ends.
            switch ( vertex )
            {
                case 0:
                    X0 += amount.X;
                    break;
                case 1:
                    X1 += amount.X;
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Y is shared by both vertices, so a vertex drag moves the whole marker up or down.
            Y += amount.Y;
        }

        /// <summary>
        /// Moves the center of the gate, the X of which must be logical coordinates.
        /// </summary>
        /// <param name="amount">The amount to move, in logical coordinates.</param>
        private void MoveCenterHandle( Vector amount )
        {
            X0 += amount.X;
            X1 += amount.X;
            Y += amount.Y;
        }

        /// <summary>
        /// Normally, when a gate graph is out side the Region, it's considered to be not belongs to the region.
        /// but MarkerGate acts a little differently. if a positioned MarkerGate's gate graph is out side the region
        /// we still consider it to be in the region, becuase if not, the corresponding flo won't be listes in the
        /// FCSListControl. Returning a true by constantly, making it contributes to the region symmary lists always.
        /// </summary>
        /// <returns></returns>
        protected override bool IsGateGraphInLogicalRigion()
        {
            return true;
        }

        #endregion
    }
}
