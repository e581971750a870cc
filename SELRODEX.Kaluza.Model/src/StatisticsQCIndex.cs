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
        FivePl,
        FourPl,
        GeometricCv,
        Mad,
        MedianAbsDev,
        Robust,
        RobustCv,
        RobustSd,
        // The names the LJ plot's menu, labels and statistics give the twelve statistics the
        // analysis file saves.
        Number = Count,
        PctGated = PercentGated,
        PctTotal = PercentTotal,
        Mean = ArithmeticMean,
        GeoMean = GeometricMean,
        Geometric = GeometricMean,
        Stdev = StdDev,
        Cv = CV,
        HalfCV = HPCV,
        Hpcv = HPCV,
        Min = Minimum,
        Max = Maximum,
    }
}
