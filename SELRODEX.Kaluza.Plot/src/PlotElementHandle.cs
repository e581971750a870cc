using System;
using System.Windows;
using System.Windows.Input;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Represents an interactive element of a plot.
    /// </summary>
    /// <remarks>
    /// Interactive plot elements are bound to manipulate plot elements directly. Normally
    /// that combined with either <see cref="Select"/> or <see cref="Track"/> but can also
    /// be acted upon directly through the keyboard by setting the focus and then processing
    /// arrow keys accordingly.
    /// </remarks>
    public class PlotElementHandle
    {
        #region Special handles

        /// <summary>
        /// A single shared instance is returned by Empty, so it can be compared by reference.
        /// </summary>
        private static readonly PlotElementHandle _Empty = new EmptyPlotGateHandle();

        #endregion Special handles

        #region Construction

        protected PlotElementHandle()
        {
        }

        protected PlotElementHandle(PlotElement element, PlotElementHandleType handleType)
        {
            if (null == element)
                throw new ArgumentNullException("element");

            // These handle types need an index, so they must use the indexed constructor.
            if (PlotElementHandleType.Vertex == handleType || PlotElementHandleType.Edge == handleType
                || PlotElementHandleType.Intersection == handleType)
                throw new ArgumentException("An index is required for Vertex, Edge or Intersection handles!");

            Element = element;
            HandleType = handleType;
            // -1 marks a handle without an index.
            Index = -1;

            // Center and Bar handles are transparent because they stand for the whole element
            // rather than a single grip.
            IsTransparent = PlotElementHandleType.Center == HandleType || PlotElementHandleType.Bar == handleType;
        }

        protected PlotElementHandle(PlotElement element, PlotElementHandleType handleType, int index)
        {
            if (null == element)
                throw new ArgumentNullException("element");

            // The index constructor accepts only the five indexed handle types; Center, Label, Bar
            // and any other type throw.
            if (PlotElementHandleType.Vertex != handleType && PlotElementHandleType.Edge != handleType &&
                PlotElementHandleType.Intersection != handleType && PlotElementHandleType.ScaleVertex != handleType &&
                PlotElementHandleType.ScaleEdge != handleType)
                throw new ArgumentException("An index is not supported for Center, Label or Bar handles!");

            if (index < 0)
                throw new ArgumentOutOfRangeException("index");

            Element = element;
            HandleType = handleType;
            Index = index;
            IsTransparent = false;
        }

        #endregion Construction

        #region Properties, readonly

        public PlotElement Element { get; protected set; }
        public PlotElementHandleType HandleType { get; protected set; }
        public int Index { get; protected set; }
        public bool IsTransparent { get; set; }

        public static PlotElementHandle Empty => _Empty;

        #endregion Properties, readonly

        #region Methods, public

        /// <summary>
        /// Calculates the move amount for the handle rectangle.
        /// </summary>
        /// <param name="displayOffset">The display offset.</param>
        /// <returns>The move amount.</returns>
        /// <remarks>
        /// The CalculateMoveAmount functions are used to constrain the movement of a
        /// drag operation by specifiying two points in display coordinates.
        /// 
        /// For example, given the tracking origin (which was the original point the mouse device
        /// was captured when the user initiated the operation), the movement of the mouse device
        /// to the tracking position (which is displayOffset), and the corresponding local handle
        /// rectangle; the CalculateMoveAmount function will interpret the parameters as follows:
        /// 
        /// 1) The tracking origin is used to convert from screen to client coordinates.
        /// 2) The tracking position
        /// </remarks>
        public Vector CalculateMoveAmount(Vector displayOffset)
        {
            // Calculate the center of the handle rectangle as the origin.
            Rect handleRectangle = HandleRectangle;
            // The origin is the middle of the handle rectangle: Left 10, Right 20, Top 4, Bottom 8
            // gives (15, 6).
            Point trackingOrigin = new Point(0.5 * (handleRectangle.Left + handleRectangle.Right),
            0.5 * (handleRectangle.Top + handleRectangle.Bottom));

            // Convert the display offset into logical coordinates through
            // the current element layer, add it to the trackring origin,
            // and forwards to the CalculateMoveAmount implementation.
            Point trackingPosition = trackingOrigin + DisplayToLogical(displayOffset);
            // The overload with three arguments is used, so polygon handles do not get their
            // special limits on this path.
            return CalculateMoveAmount(trackingOrigin, trackingPosition, handleRectangle);
        }

        /// <summary>
        /// Calculates the move amount for the handle rectangle.
        /// </summary>
        /// <param name="trackingOrigin">The tracking origin expressed in logical coordinates.</param>
        /// <param name="trackingPosition">The tracking position expressed in logical coordinates.</param>
        /// <param name="handleRectangle">The handle rectangle to move expressed in logical coordinates.</param>
        /// <returns>The move amount expressed in logical coordinates.</returns>
        public Vector CalculateMoveAmount(Point trackingOrigin, Point trackingPosition, Rect handleRectangle, Rect previousHandleRectangle)
        {
            PlotLayer layer = Element.Layer;
            if (null == layer)
                return new Vector(0, 0);

            // Delta is the offset from the tracking position to the tracking origin
            Vector delta = trackingPosition - trackingOrigin;

            // Assert that the new handle rectangle is normalized: eqns. W >= 0 && H >= 0.
            Rect srcHandleRectangle = GateLayer.Normalize(Rect.Offset(handleRectangle, delta));

            // Query the layer to ascertain the movement limits for the handle.
            Rect dstHandleRectangle;

            PolygonPlotGateHandle polyHandle = this as PolygonPlotGateHandle;
            // Polygon handles use their own limits, which also take the previous handle rectangle
            // into account.
            if (null != polyHandle)
            {
                dstHandleRectangle = polyHandle.GetPolygonMoveLimits(trackingOrigin, trackingPosition, handleRectangle, previousHandleRectangle);
            }
            else
            {
                dstHandleRectangle = GetMoveLimits(trackingOrigin, trackingPosition, handleRectangle);
            }

            // Calcualte the valid handle rectangle: start off with a zero move amount.
            Vector actualMoveAmount = new Vector(0, 0);

            // Check right limit
            if (srcHandleRectangle.Right > dstHandleRectangle.Right)
            {
                actualMoveAmount.X = dstHandleRectangle.Right - srcHandleRectangle.Right;
            }

            // Check left limit
            if (srcHandleRectangle.Left + actualMoveAmount.X < dstHandleRectangle.Left)
            {
                actualMoveAmount.X = dstHandleRectangle.Left - srcHandleRectangle.Left;
            }

            // Check bottom limit
            if (srcHandleRectangle.Bottom > dstHandleRectangle.Bottom)
            {
                actualMoveAmount.Y = dstHandleRectangle.Bottom - srcHandleRectangle.Bottom;
            }

            // Check top limit
            if (srcHandleRectangle.Top + actualMoveAmount.Y < dstHandleRectangle.Top)
            {
                actualMoveAmount.Y = dstHandleRectangle.Top - srcHandleRectangle.Top;
            }

            // Correct the actual move amount so that it is an absolute value
            // as opposed to an value that is relative to the original handle
            // rectangle.
            Rect handleOffset = HandleRectangle;
            // This is measured against the current HandleRectangle, not the handleRectangle
            // argument. For a rectangle at x 90, width 20, moved by +5 inside limits 0..100, the
            // right edge 115 is clamped by -15, giving x 80, so the result is -10.
            Vector normalizedMoveOffset = (srcHandleRectangle.TopLeft + actualMoveAmount) - handleOffset.TopLeft;
            return normalizedMoveOffset;
        }

        /// <summary>
        /// Calculates the move amount for the handle rectangle.
        /// </summary>
        /// <param name="trackingOrigin">The tracking origin expressed in logical coordinates.</param>
        /// <param name="trackingPosition">The tracking position expressed in logical coordinates.</param>
        /// <param name="handleRectangle">The handle rectangle to move expressed in logical coordinates.</param>
        /// <returns>The move amount expressed in logical coordinates.</returns>
        public Vector CalculateMoveAmount(Point trackingOrigin, Point trackingPosition, Rect handleRectangle)
        {
            PlotLayer layer = Element.Layer;
            // Without a layer there are no limits to apply, so nothing moves.
            if (null == layer)
                return new Vector(0, 0);

            // Delta is the offset from the tracking position to the tracking origin
            Vector delta = trackingPosition - trackingOrigin;

            // Assert that the new handle rectangle is normalized: eqns. W >= 0 && H >= 0.
            Rect srcHandleRectangle = GateLayer.Normalize(Rect.Offset(handleRectangle, delta));

            // Query the layer to ascertain the movement limits for the handle.
            Rect dstHandleRectangle = GetMoveLimits(trackingOrigin, trackingPosition, handleRectangle);

            // Calcualte the valid handle rectangle: start off with a zero move amount.
            Vector actualMoveAmount = new Vector(0, 0);

            // Check right limit
            if (srcHandleRectangle.Right > dstHandleRectangle.Right)
            {
                actualMoveAmount.X = dstHandleRectangle.Right - srcHandleRectangle.Right;
            }

            // Check left limit
            if (srcHandleRectangle.Left + actualMoveAmount.X < dstHandleRectangle.Left)
            {
                actualMoveAmount.X = dstHandleRectangle.Left - srcHandleRectangle.Left;
            }

            // Check bottom limit
            if (srcHandleRectangle.Bottom > dstHandleRectangle.Bottom)
            {
                actualMoveAmount.Y = dstHandleRectangle.Bottom - srcHandleRectangle.Bottom;
            }

            // Check top limit
            if (srcHandleRectangle.Top + actualMoveAmount.Y < dstHandleRectangle.Top)
            {
                actualMoveAmount.Y = dstHandleRectangle.Top - srcHandleRectangle.Top;
            }

            // Correct the actual move amount so that it is an absolute value
            // as opposed to an value that is relative to the original handle
            // rectangle.
            Rect handleOffset = HandleRectangle;
            Vector normalizedMoveOffset = (srcHandleRectangle.TopLeft + actualMoveAmount) - handleOffset.TopLeft;
            return normalizedMoveOffset;
        }

        #endregion Methods, public

        #region Properties, virtual

        /// <summary>
        /// Gets a value indicating whether the handle is empty.
        /// </summary>
        public virtual bool IsEmpty => false;

        /// <summary>
        /// Gets the cursor to use while mouse is hovering over the handle.
        /// </summary>
        public virtual string Cursor => Element.GetHandleCursor(this);

        /// <summary>
        /// Gets the tool tip for the handle content.
        /// </summary>
        public virtual string ToolTipContent => string.Empty;

        /// <summary>
        /// Gets the bounding rectangle of the handle in logical coordinates.
        /// </summary>
        public virtual Rect HandleRectangle => Element.GetHandleRectangle(this);

        #endregion Properties, virtual

        #region Methods, virtual

        /// <summary>
        /// Gets the movement limits for the specified handle.
        /// </summary>
        /// <param name="trackingOrigin">The tracking origin expressed in logical coordinates.</param>
        /// <param name="trackingPosition">The tracking position expressed in logical coordinates.</param>
        /// <param name="handleRectangle">The handle rectangle to move expressed in logical coordinates.</param>
        /// <returns>
        /// The region in logical coordinates allowed for a handle to move within.
        /// Left, Right, Top and Bottom define the limit of the movement.
        /// </returns>
        protected virtual Rect GetMoveLimits(Point trackingOrigin, Point trackingPosition, Rect handleRectangle)
        {
            // The default limits are the layer's measured size, which is in display units, with
            // the origin at zero.
            PlotLayer containingElementLayer = Element.Layer;
            if (null != containingElementLayer)
                return new Rect(0, 0, containingElementLayer.MeasuredSize.Width,
                    containingElementLayer.MeasuredSize.Height);

            // Rect.Empty as a limit has infinite, negative bounds, which makes the clamping above
            // produce unusable values; callers should not rely on it.
            return Rect.Empty;
        }

        /// <summary>
        /// Directs the <see cref="PlotElementHandle"/> to begin tracking.
        /// </summary>
        /// <param name="displayPoint">The point to track expressed in display coordinates.</param>
        /// <param name="timestamp">The timestamp associated with the event.</param>
        public virtual void Track(Point displayPoint, int timestamp)
        {
            Element.Layer.TrackElementHandle(this, displayPoint, timestamp);
        }

        /// <summary>
        /// Moves the handle within its containing element by the specified amount.
        /// </summary>
        /// <param name="moveAmount">The amount to move the element in logical coordinates.</param>
        public virtual void Move(Vector moveAmount)
        {
            Element.MoveHandle(this, moveAmount);
        }

        #endregion Methods, virtual

        #region Unit conversion

        /// <summary>
        /// The base class treats logical and display coordinates as the same; subclasses that live
        /// on a scaled layer override these.
        /// </summary>
        public virtual Point LogicalToDisplay(Point point)
        {
            return point;
        }

        public virtual Vector LogicalToDisplay(Vector vector)
        {
            return vector;
        }

        public virtual Rect LogicalToDisplay(Rect rect)
        {
            return rect;
        }

        public virtual Point DisplayToLogical(Point point)
        {
            return point;
        }

        public virtual Vector DisplayToLogical(Vector vector)
        {
            return vector;
        }

        public virtual Rect DisplayToLogical(Rect rect)
        {
            return rect;
        }

        #endregion Unit conversion
    }
}
