/*
 * Static helpers that choose a cursor for a handle type, hit-test handles, and draw square, pivot
 * and scale handles. The overloads that take a gate read the handle size, Scale, Stroke and
 * HandleFill from the gate's layer. They then forward to the DrawingContext overloads, so a handle
 * is hit-tested and drawn with the same size. Pens and transforms are frozen before use.
 */
using System;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Provides helper functions for working with gates.
    /// </summary>
    public static class GateVisual
    {
        /// <summary>
        /// Any handle type not listed below throws NotSupportedException, so a new handle type
        /// needs a case here.
        /// </summary>
        public static string GetHandleCursor(PlotElementHandle handle)
        {
            if (null == handle)
            {
                throw new ArgumentNullException("handle");
            }

            switch (handle.HandleType)
            {
                case PlotElementHandleType.Center:
                case PlotElementHandleType.Vertex:
                case PlotElementHandleType.Edge:
                case PlotElementHandleType.Intersection:
                case PlotElementHandleType.Bar:
                case PlotElementHandleType.ScaleVertex:
                case PlotElementHandleType.ScaleEdge:
                    return PlotConstants.MoveCursor;

                case PlotElementHandleType.Label:
                    return PlotConstants.HandCursor;

                case PlotElementHandleType.Pivot:
                    return PlotConstants.RotateCursor;

                default:
                    throw new NotSupportedException();
            }
        }

        public static bool HitTestHandle(PlotGate gate, Point center, Point displayPoint)
        {
            if (null == gate)
            {
                throw new ArgumentNullException("gate");
            }

            // Handle size on screen is the layer's handle size times its Scale. For example,
            // HandleWidth 6 at Scale 2 gives a 12-wide square. ClickSlop widens the hit area
            // beyond that square.
            GateLayer layer = gate.Layer;
            double scale = layer.Scale;

            return HitTestHandle(center, layer.HandleWidth * scale, layer.HandleHeight * scale, displayPoint, layer.ClickSlop);
        }

        public static bool HitTestHandle(Point center, double width, double height, Point displayPoint, double slop)
        {
            // Tests against the same rectangle that GetHandleShape gives for drawing, so a handle
            // is hit exactly where it is drawn, plus the slop.
            return PlotUtilities.IsPointInRectangle(displayPoint, GetHandleShape(center, width, height), slop);
        }

        public static void DrawHandle(PlotGate gate, DrawingContext dc, Point center)
        {
            // Draws the handle unrotated, at an angle of zero.
            DrawHandle(gate, dc, 0, center);
        }

        public static void DrawHandle(PlotGate gate, DrawingContext dc, double angle, Point center)
        {
            if (null == gate)
            {
                throw new ArgumentNullException("gate");
            }

            GateLayer layer = gate.Layer;
            double scale = layer.Scale;

            DrawHandle(dc, layer.Stroke, angle, center, layer.HandleWidth * scale, layer.HandleHeight * scale);
        }

        public static void DrawHandle(DrawingContext dc, Brush stroke, Point center, double width, double height)
        {
            DrawHandle(dc, stroke, 0, center, width, height);
        }

        public static void DrawHandle(DrawingContext dc, Brush stroke, double angle, Point center, double width, double height)
        {
            if (null == dc)
            {
                throw new ArgumentNullException("dc");
            }

            // The rotation is about the handle centre, so the square turns in place. The
            // try/finally pops the transform even if drawing throws, so later drawing is not left
            // rotated.
            dc.PushTransform(FreezeTransform(new RotateTransform(angle, center.X, center.Y)));
            try
            {
                Rect rect = GetHandleShape(center, width, height);
                // The stroke brush is used as the fill and the pen is null. The result is a solid
                // square with no outline, and DrawRectangle applies no half-pen offset.
                DrawRectangle(dc, stroke, null, rect);
            }
            finally
            {
                dc.Pop();
            }
        }

        public static void DrawPivotHandle(PlotGate gate, DrawingContext dc, Point center, Point pivot)
        {
            if (null == gate)
            {
                throw new ArgumentNullException("gate");
            }

            GateLayer layer = gate.Layer;
            double scale = layer.Scale;

            DrawPivotHandle(dc, layer.HandleFill, layer.Stroke, center, pivot, layer.HandleWidth * scale, layer.HandleHeight * scale);
        }

        public static void DrawPivotHandle(DrawingContext dc, Brush fill, Brush stroke, Point center, Point pivot, double width, double height)
        {
            if (null == dc)
            {
                throw new ArgumentNullException("dc");
            }

            Pen pen = GetPen(stroke, PlotConstants.DefaultStrokeThickness, DashStyles.Dash);
            // A dashed line joins the handle centre to the pivot. A solid-outlined ellipse is then
            // drawn on top at the pivot.
            dc.DrawLine(pen, center, pivot);

            pen = GetPen(stroke, PlotConstants.DefaultStrokeThickness);
            // Radii are half the handle width and height, so the circle spans the same box as a
            // square handle.
            dc.DrawEllipse(fill, pen, pivot, 0.5 * width, 0.5 * height);
        }

        public static void DrawScaleHandle(PlotGate gate, DrawingContext dc, Point center, double angle)
        {
            if (null == gate)
            {
                throw new ArgumentNullException("gate");
            }

            GateLayer layer = gate.Layer;
            double scale = layer.Scale;

            DrawScaleHandle(dc, layer.HandleFill, layer.Stroke, center, layer.HandleWidth * scale, layer.HandleHeight * scale, angle);
        }

        public static void DrawScaleHandle(DrawingContext dc, Brush fill, Brush stroke, Point center, double width, double height, double angle)
        {
            if (null == dc)
            {
                throw new ArgumentNullException("dc");
            }

            Pen pen = GetPen(stroke, PlotConstants.DefaultStrokeThickness);

            // Rotated about the centre like DrawHandle, but this handle gets both a fill and an
            // outline pen.
            dc.PushTransform(FreezeTransform(new RotateTransform(angle, center.X, center.Y)));
            DrawRectangle(dc, fill, pen, GetHandleShape(center, width, height));
            dc.Pop();
        }

        public static Rect GetHandleShape(Point center, double width, double height)
        {
            // Centres the box on the point. For example, centre (10,10), width 6, height 4 gives
            // Rect(7,8,6,4).
            double left = center.X - 0.5 * width;
            double top = center.Y - 0.5 * height;

            return new Rect(left, top, width, height);
        }

        public static void DrawRectangle(DrawingContext dc, Brush brush, Pen pen, Rect rect)
        {
            if (null == dc)
            {
                throw new ArgumentNullException("dc");
            }

            // Offset the rectangle to zero the pen width if the pen is greater than 0;
            // otherwise, the line edge will not be accurately centered over the logical
            // point.
            if (null != pen)
            {
                // For example, a pen 1 thick moves Rect(7,8,6,4) to (7.5,8.5). Without a pen the
                // rectangle is drawn unshifted.
                double offset = 0.5 * pen.Thickness;
                rect.Offset(offset, offset);
            }

            dc.DrawRectangle(brush, pen, rect);
        }

        public static void DrawLine(DrawingContext dc, Pen pen, Point point1, Point point2)
        {
            if (null == dc)
            {
                throw new ArgumentNullException("dc");
            }

            // A null pen draws nothing rather than throwing.
            if (null == pen)
            {
                return;
            }

            // Offset the points to zero the pen width if the pen is greater than 0; otherwise, the
            // line edge will not be accurately centered over the logical point.
            double offset = 0.5 * pen.Thickness;
            // Only the axis across the line is shifted. A horizontal line from (0,5) to (10,5)
            // with a 1-thick pen is drawn at y = 5.5, and a vertical line shifts in x. A diagonal
            // line shifts on both axes.
            double x = (DoubleUtilities.IsZero(point2.Y - point1.Y)) ? 0 : offset;
            double y = (DoubleUtilities.IsZero(point2.X - point1.X)) ? 0 : offset;

            point1.Offset(x, y);
            point2.Offset(x, y);

            dc.DrawLine(pen, point1, point2);
        }

        public static Pen GetPen(Brush stroke, double thickness)
        {
            return GetPen(stroke, thickness, DashStyles.Solid);
        }

        public static Pen GetPen(Brush stroke, double thickness, DashStyle dashStyle)
        {
            Pen pen = new Pen(stroke, thickness)
            {
                DashStyle = dashStyle
            };

            // Freezing makes the pen immutable so renders can share it. Freeze is called only when
            // CanFreeze is true, because Freeze throws otherwise; in that case a still-mutable pen
            // is returned.
            if (pen.CanFreeze)
            {
                pen.Freeze();
            }

            return pen;
        }

        public static Transform FreezeTransform(Transform transform)
        {
            // Freezes the transform in place and returns the same instance, so the call can be
            // used inline.
            if (transform.CanFreeze)
            {
                transform.Freeze();
            }

            return transform;
        }
    }
}
