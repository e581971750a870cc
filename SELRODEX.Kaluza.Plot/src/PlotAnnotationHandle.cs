/*
 * Drag handle for a PlotAnnotation. It limits moves to the full logical extent of the annotation's
 * gate layer and delegates every logical/display conversion to that layer. The annotation's
 * MoveHandle decides which coordinates a move changes, using the handle type and index stored
 * here.
 */
namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Windows;

    public class PlotAnnotationHandle : PlotElementHandle
    {
        public PlotAnnotationHandle(PlotAnnotation annotation, PlotElementHandleType handleType)
            : base(annotation, handleType)
        {
        }

        /// <summary>
        /// Only indexes above 3 are rejected here, matching the four vertices and four edges
        /// numbered 0 to 3.
        /// </summary>
        public PlotAnnotationHandle(PlotAnnotation annotation, PlotElementHandleType handleType, int index)
            : base(annotation, handleType, index)
        {
            if (index > 3)
            {
                throw new ArgumentOutOfRangeException("index");
            }
        }

        #region Public Properties

        public PlotAnnotation Element
        {
            get { return (PlotAnnotation)base.Element; }
        }

        #endregion

        /// <summary>
        /// Ignores the tracking points and handle rectangle. The limit is the layer's whole logical
        /// area from the origin; for example, a layer 1024 wide and 512 high gives a limit of (0,
        /// 0, 1024, 512).
        /// </summary>
        protected override Rect GetMoveLimits(Point trackingOrigin, Point trackingPosition, Rect handleRectangle)
        {
            return new Rect(0, 0, Element.Layer.LogicalWidth, Element.Layer.LogicalHeight);
        }

        /// <summary>
        /// All six conversions use the layer of the annotation this handle belongs to.
        /// </summary>
        public override Point LogicalToDisplay(Point point)
        {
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
    }
}
