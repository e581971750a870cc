/*
 * Draws a line element as a straight segment ending in a filled triangular arrowhead at its second
 * point (X1, Y1). The arrowhead is computed in logical coordinates, converted to display
 * coordinates and filled with the line's Fill brush, while handle behaviour is inherited
 * unchanged.
 */
using System;
using System.Windows;
using System.Windows.Media;


namespace SELRODEX.Kaluza.Plot.Elements
{
    internal class ArrowLineUIHandler : BasicLineUIHandler
    {
        public ArrowLineUIHandler(PlotLine plotLine) : base(plotLine) { }

        private static void DrawPolyline(DrawingContext dc, Brush brush, Pen pen, Point[] points) {
            if (points.Length <= 0)
                return;

            // The first point starts a filled, closed figure, so the last point joins back to the
            // first and three points form a solid triangle.
            StreamGeometry g = new StreamGeometry();
            using (StreamGeometryContext gc = g.Open()) {
                gc.BeginFigure(points[0], isFilled: true, isClosed: true /* filled triangle */);
                for (int index = 1; index < points.Length; index++) {
                    gc.LineTo(points[index], isStroked: true, isSmoothJoin: true);
                }
            }
            if (g.CanFreeze)
                g.Freeze();
            dc.DrawGeometry(brush, pen, g);
        }

        private void DrawTriangle(DrawingContext dc, Brush brush, Pen pen)
        {
            double s = _PlotLine.Layer.Scale;
            double size = _PlotLine.Layer.HandleHeight * s;
            // The arrowhead size h is the handle height in display units, converted to a logical
            // rectangle whose height is used.
            Rect triangleSize = _PlotLine.Layer.DisplayToLogical(new Rect(new Size(size, size)));
            // Angle of the direction from the tip (X1, Y1) back along the line toward (X0, Y0).
            double r = Math.Atan2(_PlotLine.Y0 - _PlotLine.Y1, _PlotLine.X0 - _PlotLine.X1);
            double sin_r = Math.Sin(r);
            double cos_r = Math.Cos(r);

            double halfTriangleSize = triangleSize.Height;
            double triangleSizeHeight = triangleSize.Height * 2.0;
            Point pointLogical = new Point(_PlotLine.X1, _PlotLine.Y1);
            // The two base corners lie 2h back along the line and h to either side; for a line
            // from (0,0) to (10,0) with h = 1, r = π gives tip (10,0), top (8,-1), bottom (8,1).
            Point topLogical = new Point(
                _PlotLine.X1 + (triangleSizeHeight * cos_r - halfTriangleSize * sin_r),
                _PlotLine.Y1 + (triangleSizeHeight * sin_r + halfTriangleSize * cos_r));
            Point bottomLogical = new Point(
                _PlotLine.X1 + (triangleSizeHeight * cos_r + halfTriangleSize * sin_r),
                _PlotLine.Y1 - (halfTriangleSize * cos_r - triangleSizeHeight * sin_r));
            Point point = _PlotLine.Layer.LogicalToDisplay(pointLogical,isRigid:true);
            Point top = _PlotLine.Layer.LogicalToDisplay(topLogical,isRigid:true);
            Point bottom = _PlotLine.Layer.LogicalToDisplay(bottomLogical, isRigid: true);
            Point[] polyLineC = new Point[]{point,top,bottom};
            DrawPolyline(dc, brush, pen, polyLineC);
        }

        public override void Draw(DrawingContext dc)
        {
            Pen pen = new Pen(_PlotLine.Fill, _PlotLine.StrokeThickness);
            pen.DashStyle = _PlotLine.LineStyle;

            Point[] corners = _PlotLine.GetCorners();
            dc.DrawLine(pen, corners[0], corners[1]);
            DrawTriangle(dc, _PlotLine.Fill, pen);
        }
    }
}
