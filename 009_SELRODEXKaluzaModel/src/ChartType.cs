namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The chart of a comparison plot.
    /// </summary>
    public enum ChartType
    {
        Bar,
        Line,
        BarChart,
        Histogram,
        QuickHistogram,
    }
}
