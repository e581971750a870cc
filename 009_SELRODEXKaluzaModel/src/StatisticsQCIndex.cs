namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The statistic followed by a Levey-Jennings plot.
    /// </summary>
    public enum StatisticsQCIndex
    {
        Count,
        PercentGated,
        PercentTotal,
        ArithmeticMean,
        GeometricMean,
        Median,
        Mode,
        StdDev,
        CV,
        HPCV,
        Minimum,
        Maximum,
        Cv,
        FivePl,
        FourPl,
        GeoMean,
        Geometric,
        GeometricCv,
        HalfCV,
        Hpcv,
        Mad,
        Max,
        Mean,
        MedianAbsDev,
        Min,
        Number,
        PctGated,
        PctTotal,
        Robust,
        RobustCv,
        RobustSd,
        Stdev,
    }
}
