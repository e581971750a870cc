namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How the alarm boundaries of a Levey-Jennings plot are set.
    /// </summary>
    public enum LJPlotAlarmType
    {
        Mean,
        TargetMean,
        CalMean,
        CustomOffset,
        MeanOffset,
        MeanPercentage,
        // The names the LJ data page and the boundary calculation give the alarms a new QC plot
        // and the analysis file keep: SD lines (sigma), a percentage of the mean, an offset from
        // it and a free range.
        SD = Mean,
        LJFixedSigma = Mean,
        LJFixedRelativePct = MeanPercentage,
        LJFixedAbsolute = MeanOffset,
        LJFreeRangeAbsolute = CustomOffset,
    }
}
