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
        ArithmeticMeans = 8,
        CvOfForwardScatter = 16,
        Median = 32,
        Number = 64,
        PctGated = 128,
        PctTotal = 256,
        Percent = 512,
    }
}
