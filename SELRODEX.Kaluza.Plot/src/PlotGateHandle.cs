using System;
using System.Windows;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Represents an interactive element of a plot gate.
    /// </summary>
    /// <remarks>
    /// Interactive plot elements are bound to manipulate plot elements directly. Normally
    /// that combined with either <see cref="Select"/> or <see cref="Track"/> but can also
    /// be acted upon directly through the keyboard by setting the focus and then processing
    /// arrow keys accordingly.
    /// </remarks>
    public class PlotGateHandle : PlotElementHandle
    {
        #region Construction

        protected PlotGateHandle()
        {
        }

        protected PlotGateHandle(PlotGate gate, PlotElementHandleType handleType)
            : base(gate, handleType)
        {
        }

        protected PlotGateHandle(PlotGate gate, PlotElementHandleType handleType, int index)
            : base(gate, handleType, index)
        {
        }

        #endregion Construction

        #region Properties, readonly

        public new PlotGate Element => (PlotGate) base.Element;

        /// <summary>
        /// The shared Empty instance must be a PlotGateHandle, otherwise this cast throws.
        /// </summary>
        public new static PlotGateHandle Empty => (PlotGateHandle) PlotElementHandle.Empty;

        #endregion Properties, readonly

        #region Properties, virtual

        /// <summary>
        /// Gets a value indicating whether the handle can be used to append another
        /// segment to the gate to which it belongs.
        /// </summary>
        public virtual bool CanAppend => false;

        #endregion Properties, virtual

        #region Methods, virtual

        /// <summary>
        /// Appends another segment to the specified gate.
        /// </summary>
        public virtual void Append()
        {
            // Callers should check CanAppend first; the base implementation always throws.
            throw new InvalidOperationException();
        }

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
        protected override Rect GetMoveLimits(Point trackingOrigin, Point trackingPosition, Rect handleRectangle)
        {
            // Gates are limited to the layer's logical extent, in logical units, rather than its
            // measured display size.
            return new Rect(0, 0, Element.Layer.LogicalWidth, Element.Layer.LogicalHeight);
        }

        public override Point LogicalToDisplay(Point point)
        {
            // The layer converts the coordinates, so a handle always follows its gate's current
            // zoom and offset.
            return Element.Layer.LogicalToDisplay(point);
        }

        public override Vector LogicalToDisplay(Vector vector)
        {
            return Element.Layer.LogicalToDisplay(vector);
        }

        public override Rect LogicalToDisplay(Rect rect)
        {
            return Element.Layer.LogicalToDisplay(rect);
        }

        public override Point DisplayToLogical(Point point)
        {
            return Element.Layer.DisplayToLogical(point);
        }

        public override Vector DisplayToLogical(Vector vector)
        {
            return Element.Layer.DisplayToLogical(vector);
        }

        public override Rect DisplayToLogical(Rect rect)
        {
            return Element.Layer.DisplayToLogical(rect);
        }

        #endregion Methods, virtual
    }
}
