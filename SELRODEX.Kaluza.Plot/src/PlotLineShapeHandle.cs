using System.Windows;
using SELRODEX.Kaluza.Plot.Elements;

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
    public class PlotLineShapeHandle : PlotElementHandle
    {
        #region Construction

        public PlotLineShapeHandle(PlotLine plotLine, PlotElementHandleType handleType)
            : base(plotLine, handleType)
        {
        }

        public PlotLineShapeHandle(PlotLine plotLine, PlotElementHandleType handleType, int index)
            : base(plotLine, handleType, index)
        {
        }

        #endregion Construction

        #region Properties, readonly

        public new PlotLine Element => (PlotLine) base.Element;

        #endregion Properties, readonly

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
        protected override Rect GetMoveLimits(Point trackingOrigin, Point trackingPosition, Rect handleRectangle)
        {
            // Lines are limited to the logical extent of their layer, the same as gates.
            return new Rect(0, 0, Element.Layer.LogicalWidth, Element.Layer.LogicalHeight);
        }

        public override Point LogicalToDisplay(Point point)
        {
            // The conversions go through the line's layer, so logical and display units follow
            // that layer's mapping.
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
