/*
 * Internal contract for editing a line shape through its handles. It lists the handle points, maps
 * a display point to the handle under it, and gives each handle's rectangle and cursor name. It
 * also moves a handle by a vector and draws the shape into a DrawingContext.
 */
using System.Windows;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot.Elements
{
    internal interface ILineShapeUIHandler
    {
        Point[] GetHandles();
        PlotElementHandle HitTest(Point displayPoint);
        Rect GetHandleRectangle(PlotElementHandle handle);
        string GetHandleCursor(PlotElementHandle handle);
        void MoveHandle(PlotElementHandle handle, Vector moveAmount);
        void Draw(DrawingContext dc);
    }
}
