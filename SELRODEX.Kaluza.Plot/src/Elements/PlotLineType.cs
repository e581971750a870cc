/*
 * Three kinds of drawn line element: a plain line, an arrow line or a rectangle frame.
 */
namespace SELRODEX.Kaluza.Plot.Elements
{
    public enum PlotLineType
    {
        BasicLine,
        ArrowLine,
        RectangleFrame,
    }
}
