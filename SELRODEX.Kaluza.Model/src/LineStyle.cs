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
        // The names the line, overlay and plot views give the five styles the analysis file saves by
        // number, as the dash styles they draw show.
        SolidLine = Solid,
        DashLine = Dash,
        Dashed = Dash,
        DotLine = Dot,
        Dotted = Dot,
        DashDotLine = DashDot,
        DotDash = DashDot,
        DashDotLineDuo = DashDotDot,
    }
}
