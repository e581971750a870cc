namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A statistic of one parameter.
    /// </summary>
    public enum ParameterStatistic
    {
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
    }
}
