namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Where the values of a parameter come from. There are six, as the analysis file writes and
    /// reads them (U, T, R, F, S, C) and as the localized names list them; the files name some of
    /// them in other words, which stand here for the same value.
    /// </summary>
    public enum SourceType
    {
        Unknown,
        Time,
        Ratio,
        Fluorescence,
        Scatter,
        Customized,
        Undefined = Unknown,
        Side = Scatter,
        Forward = Scatter,
        User = Unknown,
        Raw = Fluorescence,
        Parameter = Time,
        Derived = Ratio,
        Biological = Fluorescence,
        Virtual = Unknown,
        Unspecified = Unknown,
        Transformed = Customized,
        Temporal = Time,
        Tank = Time,
        Statistics = Customized,
        Standard = Customized,
        Scattering = Scatter,
        Reverse = Unknown,
        Residual = Customized,
        Reference = Ratio,
        Pseudocolor = Customized,
        Pmt = Fluorescence,
        Measured = Ratio,
        Fluorochrome = Fluorescence,
        Fixup = Customized,
        Filtered = Fluorescence,
        DetectorOriginal = Scatter,
        Custom = Customized,
        Computed = Fluorescence,
        Compensated = Fluorescence,
        Channel = Fluorescence,
        TIME = Time,
        Statistic = Customized,
        Sorter = Time,
        Signal = Time,
        LinearParameter = Time,
        Image = Customized,
        ID = Customized,
        Hybrid = Scatter,
        Fluorescent = Fluorescence,
        Cytometer = Fluorescence,
        Counts = Customized
    }
}
