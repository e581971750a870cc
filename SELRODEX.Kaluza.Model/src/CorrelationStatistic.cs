namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The statistic compared across the data sets of a comparison plot.
    /// </summary>
    public enum CorrelationStatistic
    {
        Count,
        PercentGated,
        PercentTotal,
        ArithmeticMean,
        GeometricMean,
        Median,
        MedianBin,
        Mode,
        StdDev,
        CV,
        HPCV,
        Minimum,
        Maximum,
        AbsCnt,
        AbsDiff,
        AbsDiff2,
        Correlation,
        Frequency,
        GatedEvents,
        LinearFit,
        MSE,
        PctGptGated,
        Peak_Position,
        Pearson,
        PearsonR2,
        Percentage,
        QuartileThirdQ3,
        RME,
        RSD,
        RSDR2,
        RelativePercent,
        Spearman,
        SpearmanR2,
        Tanimoto,
        Tanimoto2,
        // Other names of one statistic share its value.
        AbsoluteCount = AbsCnt,
        PercentGpg = PctGptGated,
        PctPrtGated = PctGptGated,
    }
}
