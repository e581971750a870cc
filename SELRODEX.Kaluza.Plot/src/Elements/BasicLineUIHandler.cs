/*
 * Handles a plain two-point line for a PlotLine: the two ends are the editing handles, dragging an
 * end moves that endpoint, dragging elsewhere in the line's area moves both, and drawing is a
 * single stroked segment. It reads and writes only the PlotLine's coordinates and style, so change
 * notification comes from the PlotLine setters. Draw is virtual so a derived handler can add to
 * the plain line.
 */
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot.Elements
{
    internal class BasicLineUIHandler : ILineShapeUIHandler
    {
        protected PlotLine _PlotLine;

        public BasicLineUIHandler(PlotLine plotLine)
        {
            _PlotLine = plotLine;
        }

        #region ILineShapeUIHandler Members
        
        public Point[] GetHandles()
        {
            return _PlotLine.GetCorners();
        }

        /// <summary>
        /// Endpoint handles are tested first, in index order, so a click near an end grabs the
        /// vertex rather than the center.
        /// </summary>
        public PlotElementHandle HitTest(Point displayPoint)
        {
            Point[] handles = _PlotLine.GetCorners();
            for (int i = 0; i < handles.Length; ++i)
            {
                if (_PlotLine.HitTestHandle(displayPoint, handles[i]))
                    return _PlotLine.CreateHandle(PlotElementHandleType.Vertex, i);
            }

            // The center hit area is the axis-aligned rectangle spanned by the two display
            // endpoints with ClickSlop tolerance; for a diagonal line this covers the whole
            // bounding box, not just the stroke.
            if (PlotUtilities.IsPointInRectangle(displayPoint, new Rect(handles[0], handles[1]), _PlotLine.Layer.ClickSlop))
            {
                return _PlotLine.CreateHandle(PlotElementHandleType.Center);
            }
            return PlotElementHandle.Empty;
        }

        private static Rect GetVertexHandleRectangle(int vertex, double x0, double x1, double y0, double y1)
        {
            switch (vertex)
            {
                case 0:
                    // Vertex handle rectangles have zero size and sit on the endpoint in logical
                    // coordinates.
                    return new Rect(x0, y0, 0.0, 0.0);
                case 1:
                    return new Rect(x1, y1, 0.0, 0.0);
                default:
                    throw new System.NotSupportedException();
            }
        }

        public Rect GetHandleRectangle(PlotElementHandle handle)
        {
            if (handle == null)
                throw new System.ArgumentNullException("handle");

            switch (handle.HandleType)
            {
                case PlotElementHandleType.Vertex:
                    return GetVertexHandleRectangle(handle.Index, _PlotLine.X0, _PlotLine.X1, _PlotLine.Y0, _PlotLine.Y1);
                case PlotElementHandleType.Center:
                    // RectangleGateVisual takes its arguments as x0, y0, x1, y1, unlike the
                    // x-then-y order of the local helper.
                    return RectangleGateVisual.GetCenterHandleRectangle(_PlotLine.X0, _PlotLine.Y0, _PlotLine.X1, _PlotLine.Y1);
                default:
                    // Unknown handle types give a zero-size rectangle at the origin.
                    return new Rect();
            }
        }

        public string GetHandleCursor(PlotElementHandle handle)
        {
            return LinearGateVisual.GetHandleCursor(handle);
        }

        private void MoveVertexHandle(int vertex, Vector amount)
        {
            switch (vertex)
            {
                case 0:
                    _PlotLine.X0 += amount.X;
                    _PlotLine.Y0 += amount.Y;
                    break;
                case 1:
                    _PlotLine.X1 += amount.X;
                    _PlotLine.Y1 += amount.Y;
                    break;
                default:
                    throw new System.NotSupportedException();
            }
        }

        private void MoveCenterHandle(Vector amount)
        {
            _PlotLine.X0 += amount.X;
            _PlotLine.X1 += amount.X;
            _PlotLine.Y0 += amount.Y;
            _PlotLine.Y1 += amount.Y;
        }

        public void MoveHandle(PlotElementHandle handle, Vector moveAmount)
        {
            // A zero drag returns before any coordinate is touched.
            if (DoubleUtilities.IsZero(moveAmount.X) && DoubleUtilities.IsZero(moveAmount.Y))
                return;

            switch (handle.HandleType)
            {
                // Handle types other than vertex and center fall through without moving anything.
                case PlotElementHandleType.Vertex:
                    MoveVertexHandle(handle.Index, moveAmount);
                    break;
                case PlotElementHandleType.Center:
                    MoveCenterHandle(moveAmount);
                    break;
            }
        }

        #endregion

        public virtual void Draw(DrawingContext dc)
        {
            // The Fill brush strokes the line; there is no separate stroke colour.
            Pen pen = new Pen(_PlotLine.Fill, _PlotLine.StrokeThickness);
            pen.DashStyle = _PlotLine.LineStyle;

            Point[] corners = _PlotLine.GetCorners();
            dc.DrawLine(pen, corners[0], corners[1]);
        }
    }
}
