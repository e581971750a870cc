namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How the alarm boundaries of a Levey-Jennings plot are set.
    /// </summary>
    public enum LJPlotAlarmType
    {
        Mean,
        SD,
        TargetMean,
        CalMean,
        CustomOffset,
        MeanOffset,
        MeanPercentage,
        LJFixedAbsolute,
        LJFixedRelativePct,
        LJFixedSigma,
        LJFreeRangeAbsolute,
    }
}
