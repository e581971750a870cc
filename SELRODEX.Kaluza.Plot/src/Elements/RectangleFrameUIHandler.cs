/*
 * Treats a PlotLine's two points as opposite corners of an axis-aligned rectangle frame, drawn as
 * an unfilled outline. Its handle set comes from RectangleGateVisual, with even handle indices
 * treated as corners and odd ones as edges; dragging a corner moves one X and one Y coordinate, an
 * edge moves only one coordinate and the center moves all four. Clicks inside the frame but away
 * from its border produce a transparent center hit.
 */
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;


namespace SELRODEX.Kaluza.Plot.Elements
{
    internal class RectangleFrameUIHandler : ILineShapeUIHandler
    {
        protected PlotLine _PlotLine;

        public RectangleFrameUIHandler(PlotLine plotLine) {
            _PlotLine = plotLine;
        }
        public Point[] GetHandles()
        {
            // Handles are computed from the display corners and are what PlotLine draws as handle
            // squares.
            Point[] vertices = _PlotLine.GetCorners();
            return RectangleGateVisual.GetHandles(vertices);
        }
        public PlotElementHandle HitTest(Point displayPoint)
        {
            Point[] vertices = _PlotLine.GetCorners();
            Point[] handles = RectangleGateVisual.GetHandles(vertices);
            // Corner handles are checked before edge handles, so where they overlap the corner
            // wins; handle indices are converted to vertex and edge numbers by
            // RectangleGateVisual.
            for (int i = 0; i < handles.Length; i += 2)
            {
                if (_PlotLine.HitTestHandle(displayPoint, handles[i]))
                    return _PlotLine.CreateHandle(PlotElementHandleType.Vertex, RectangleGateVisual.HandleIndexToVertexIndex(i));
            }
            for (int i = 1; i < handles.Length; i += 2)
            {
                if (_PlotLine.HitTestHandle(displayPoint, handles[i]))
                    return _PlotLine.CreateHandle(PlotElementHandleType.Edge, RectangleGateVisual.HandleIndexToEdgeIndex(i));
            }
            // A Rect built from two points normalizes itself, so hit testing works whichever
            // corner is larger.
            Rect rect = new Rect(vertices[0], vertices[1]);
            if (PlotUtilities.IsPointInRectangle(displayPoint, rect, _PlotLine.Layer.ClickSlop))
            {
                PlotElementHandle hit = _PlotLine.CreateHandle(PlotElementHandleType.Center);
                // The rectangle is shrunk by ClickSlop on each side and a point inside the
                // shrunken area is marked transparent; for a frame spanning 0 to 100 with a slop
                // of 3, a click at (50, 50) is transparent while (1, 50), near the border, is not.
                rect.Inflate(-_PlotLine.Layer.ClickSlop, -_PlotLine.Layer.ClickSlop);
                hit.IsTransparent = PlotUtilities.IsPointInRectangle(displayPoint, rect, 0.0);
                return hit;
            }
            return PlotElementHandle.Empty;
        }
        public Rect GetHandleRectangle(PlotElementHandle handle)
        {
            if (handle == null)
                throw new System.ArgumentNullException("handle");

            switch (handle.HandleType)
            {
                case PlotElementHandleType.Vertex:
                    return RectangleGateVisual.GetVertexHandleRectangle(handle.Index, _PlotLine.X0, _PlotLine.Y0, _PlotLine.X1, _PlotLine.Y1);
                case PlotElementHandleType.Edge:
                    return RectangleGateVisual.GetEdgeHandleRectangle(handle.Index, _PlotLine.X0, _PlotLine.Y0, _PlotLine.X1, _PlotLine.Y1);
                case PlotElementHandleType.Center:
                    return RectangleGateVisual.GetCenterHandleRectangle(_PlotLine.X0, _PlotLine.Y0, _PlotLine.X1, _PlotLine.Y1);
                default:
                    return new Rect();
            }
        }
        public string GetHandleCursor(PlotElementHandle handle)
        {
            return RectangleGateVisual.GetHandleCursor(handle, _PlotLine.X0, _PlotLine.Y0, _PlotLine.X1, _PlotLine.Y1);
        }

        private void MoveVertexHandle(int vertex, Vector amount)
        {
            // Vertices go around the frame as (X0,Y0), (X0,Y1), (X1,Y1), (X1,Y0); each case moves
            // one X and one Y so the opposite corner stays fixed.
            switch (vertex)
            {
                case 0:
                    _PlotLine.X0 += amount.X;
                    _PlotLine.Y0 += amount.Y;
                    break;
                case 1:
                    _PlotLine.X0 += amount.X;
                    _PlotLine.Y1 += amount.Y;
                    break;
                case 2:
                    _PlotLine.X1 += amount.X;
                    _PlotLine.Y1 += amount.Y;
                    break;
                case 3:
                    _PlotLine.X1 += amount.X;
                    _PlotLine.Y0 += amount.Y;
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
        private void MoveEdgeHandle(int edge, Vector amount)
        {
            // Edges map to X0, Y1, X1 and Y0 in turn; only that edge's coordinate changes and the
            // other component of the drag is dropped.
            switch (edge)
            {
                case 0:
                    _PlotLine.X0 += amount.X;
                    break;
                case 1:
                    _PlotLine.Y1 += amount.Y;
                    break;
                case 2:
                    _PlotLine.X1 += amount.X;
                    break;
                case 3:
                    _PlotLine.Y0 += amount.Y;
                    break;
                default:
                    throw new System.NotSupportedException();
            }
        }
        public void MoveHandle(PlotElementHandle handle, Vector moveAmount)
        {
            // A zero drag returns before any coordinate is touched.
            if (DoubleUtilities.IsZero(moveAmount.X) && DoubleUtilities.IsZero(moveAmount.Y))
                return;

            switch (handle.HandleType)
            {
                case PlotElementHandleType.Vertex:
                    MoveVertexHandle(handle.Index, moveAmount);
                    break;
                case PlotElementHandleType.Edge:
                    MoveEdgeHandle(handle.Index, moveAmount);
                    break;
                case PlotElementHandleType.Center:
                    MoveCenterHandle(moveAmount);
                    break;
            }
        }
        public void Draw(DrawingContext dc)
        {
            Pen pen = new Pen(_PlotLine.Fill, _PlotLine.StrokeThickness);
            pen.DashStyle = _PlotLine.LineStyle;

            Point[] corners = _PlotLine.GetCorners();
            // No fill brush is given, so only the outline is stroked, with the Fill brush as the
            // pen colour.
            dc.DrawRectangle(null, pen, new Rect(corners[0], corners[1]));
        }        
    }
}
