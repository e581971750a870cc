namespace SELRODEX.Kaluza.Core.Protocol
{
    /// <summary>
    /// Kind of a plot in an old protocol file. The protocol loader reads the kinds under its own plot names.
    /// </summary>
    public enum PlotType
    {
        Unknown,
        Density,
        Histogram,
        Scatter,
        Report,
        Dot,
        ContourPlot = Density,
        ColorDot = Scatter,
        Text = Report
    }
}
