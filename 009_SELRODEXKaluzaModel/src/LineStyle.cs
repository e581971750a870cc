namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The dash style of a line.
    /// </summary>
    public enum LineStyle
    {
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot,
        DashDotLine,
        DashDotLineDuo,
        DashLine,
        Dashed,
        DotDash,
        DotLine,
        Dotted,
        SolidLine,
    }
}
