namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The chart of a comparison plot.
    /// </summary>
    public enum ChartType
    {
        Bar,
        Line,
        // The names the display page and a new comparison plot give the bars that the plot draws
        // for every chart but Line.
        BarChart = Bar,
        Histogram = Bar,
        QuickHistogram = Bar,
    }
}
