namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Where the values of a parameter come from. There are six, as the analysis file writes and
    /// reads them (U, T, R, F, S, C) and as the localized names list them.
    /// </summary>
    public enum SourceType
    {
        Unknown,
        Time,
        Ratio,
        Fluorescence,
        Scatter,
        Customized
    }
}
