namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The algorithm used to compute a compensation matrix.
    /// </summary>
    public enum CompensationAlgorithm
    {
        None,
        PositiveOnly,
        PositiveNegative,
        PositiveWithAutofluorescence,
        // The names the compensation protocol action gives the algorithms the analysis file saves:
        // the new peak alignment builds positive and negative gates, the other two the positive
        // gate alone.
        NewPeakAlign = PositiveNegative,
        PeakAlign = PositiveOnly,
        LogMedian = PositiveWithAutofluorescence,
    }
}
