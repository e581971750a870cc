/*
 * Represents a movable horizontal peak marker on a plot: a segment from X0 to X1 at a single
 * height Y, held as logical coordinates. Hit testing, handle rectangles, cursors and drawing are
 * all handed to LinearGateVisual with those three values, while the marker itself only turns
 * handle drags into coordinate changes. Drags change the coordinates through the properties, so
 * each change goes through OnChanged. Nothing is drawn until IsVisible is set to true, since the
 * flag starts false.
 */
using System;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
    public class CellCyclePeakMarker : PlotGate
    {
        private double _X0;
        private double _X1;
        /// <summary>
        /// The single height shared by both ends; vertex and center drags both shift it.
        /// </summary>
        private double _Y;
        private bool _bIsVisible;

        public CellCyclePeakMarker(PlotLayer layer)
            : base(layer)
        { }

        public double X0
        {
            get { return _X0; }
            set { _X0 = value; OnChanged(); }
        }

        public double X1
        {
            get { return _X1; }
            set { _X1 = value; OnChanged(); }
        }

        public double Y
        {
            get { return _Y; }
            set
            {
                // A value within DoubleUtilities tolerance of the current Y is ignored and raises
                // no change notification; X0 and X1 notify on every assignment.
                if (DoubleUtilities.AreClose(_Y, value))
                    return;

                _Y = value;
                OnChanged();
            }
        }

        public bool IsVisible
        {
            get { return _bIsVisible; }
            set
            {
                _bIsVisible = value;
            }
        }

        /// <summary>
        /// Vertex 0 moves the X0 end and vertex 1 the X1 end horizontally; either one also moves
        /// the whole marker vertically because the ends share Y. Any other index throws.
        /// </summary>
        void MoveVertexHandle(int vertex, Vector amount)
        {
            switch (vertex)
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
            Y += amount.Y;
        }

        void MoveCenterHandle(Vector amount)
        {
            X0 += amount.X;
            X1 += amount.X;
            Y += amount.Y;
        }

        /// <summary>
        /// Reports the marker as inside the logical region whatever its coordinates.
        /// </summary>
        protected override bool IsGateGraphInLogicalRigion()
        {
            return true;
        }

        protected override Point LabelOrigin
        {
            get
            {
                // The label sits at the left end, whichever of X0 and X1 is smaller; with X0 = 5
                // and X1 = 2 it is placed at (2, Y).
                return new Point(Math.Min(X0, X1), Y);
            }
        }

        public override PlotElementHandle HitTest(Point displayPoint)
        {
            return LinearGateVisual.HitTest(this, X0, X1, Y, displayPoint);
        }

        public override PlotElementHandle CreateHandle(PlotElementHandleType handleType)
        {
            return new CellCyclePeakMarkerHandle(this, handleType);
        }

        public override PlotElementHandle CreateHandle(PlotElementHandleType handleType, int index)
        {
            return new CellCyclePeakMarkerHandle(this, handleType, index);
        }

        public override void MoveHandle(PlotElementHandle handle, Vector moveAmount)
        {
            // The base class sees every move, including zero ones, before the zero check ends the
            // call.
            base.MoveHandle(handle, moveAmount);
            if (DoubleUtilities.IsZero(moveAmount.X) && DoubleUtilities.IsZero(moveAmount.Y))
                return;

            switch (handle.HandleType)
            {
                case PlotElementHandleType.Vertex:
                    MoveVertexHandle(handle.Index, moveAmount);
                    break;
                case PlotElementHandleType.Center:
                    MoveCenterHandle(moveAmount);
                    break;
                default:
                    break;
            }
        }

        public override Rect GetHandleRectangle(PlotElementHandle handle)
        {
            if (handle == null)
                throw new ArgumentNullException("handle");

            switch (handle.HandleType)
            {
                case PlotElementHandleType.Vertex:
                    return LinearGateVisual.GetVertexHandleRectangle(handle.Index, X0, X1, Y);
                case PlotElementHandleType.Center:
                    return LinearGateVisual.GetCenterHandleRectangle(X0, X1, Y);
                default:
                    return base.GetHandleRectangle(handle);
            }
        }

        public override string GetHandleCursor(PlotElementHandle handle)
        {
            return LinearGateVisual.GetHandleCursor(handle);
        }

        internal override PlotGateLabel DisplayLabel
        {
            get
            {
                PlotGateLabel label = base.DisplayLabel;

                // Only the name part is cleared; Value and Suffix remain, so Content can still
                // show the number.
                if (!ShowName)
                    label.Label = String.Empty;

                return label;
            }
        }

        internal override void Draw(DrawingContext dc)
        {
            if (this.IsVisible)
            {
                LinearGateVisual.Draw(this, dc, X0, X1, Y);
            }
        }
    }
}
