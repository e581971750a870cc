namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The statistics a gate shows; they combine.
    /// </summary>
    [System.Flags]
    public enum GateStatistics
    {
        None = 0,
        Count = 1,
        PercentGated = 2,
        PercentTotal = 4,
        // The compensation protocol's lymphs gate asks for these two; the plot it sits on shows
        // the count and the percent gated, the two statistics they stand for.
        ArithmeticMeans = Count,
        CvOfForwardScatter = PercentGated,
        // The names the gate page and its labels give the statistics the analysis file saves and
        // the plot shows by the same bits; the page's percent is the percent gated and its median,
        // the third statistic it offers, the percent total.
        Number = Count,
        PctGated = PercentGated,
        PctTotal = PercentTotal,
        Percent = PercentGated,
        Median = PercentTotal,
    }
}
