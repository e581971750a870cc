/*
 * Represents one bar of a tree plot as a plot element. It stores the bar's index and rectangle,
 * and it supports only hit-testing and creating a Bar handle. Drawing, indexed handles and moving
 * throw NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot
{
    public class TreeBarElement: PlotElement
    {
        private readonly int _Index;
        private readonly Rect _Bar;

        internal TreeBarElement(TreePlot layer, int index, Rect bar)
            : base(layer)
        {
            _Index = index;
            _Bar = bar;
        }

        public new TreePlot Layer => (TreePlot) base.Layer;

        public int Index => _Index;

        public Rect Bar => _Bar;

        internal override void Draw(DrawingContext dc)
        {
            throw new NotSupportedException();
        }

        public override PlotElementHandle HitTest(Point displayPoint)
        {
            // The click point is tested against the bar rectangle, widened by the layer's
            // ClickSlop.
            if (PlotUtilities.IsPointInRectangle(displayPoint, Bar, Layer.ClickSlop))
            {
                return CreateHandle(PlotElementHandleType.Bar);
            }

            // A miss returns the shared Empty handle, not null, so callers can check IsEmpty.
            return PlotElementHandle.Empty;
        }

        public override PlotElementHandle CreateHandle(PlotElementHandleType handleType)
        {
            if (PlotElementHandleType.Bar != handleType)
                throw new ArgumentException("The Bar handle type is required for a tree plot bar handle!");

            return new TreeBarHandle(this);
        }

        public override PlotElementHandle CreateHandle(PlotElementHandleType handleType, int index)
        {
            throw new NotSupportedException();
        }

        public override void MoveHandle(PlotElementHandle handle, Vector moveAmount)
        {
            throw new NotSupportedException();
        }

        public override Rect GetHandleRectangle(PlotElementHandle handle)
        {
            // Every handle of this element uses the whole bar as its rectangle.
            return Bar;
        }

        public override string GetHandleCursor(PlotElementHandle handle)
        {
            // Returns no cursor, unlike the gate handles, which always map to one.
            return null;
        }
    }
}
