namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Which measurement of the pulse a parameter holds. There are six, as the analysis file writes
    /// and reads them (U, A, H, W, T, C) and as the localized names list them.
    /// </summary>
    public enum SignalMeasurement
    {
        Unknown,
        Area,
        Height,
        Width,
        Time,
        Customized
    }
}
