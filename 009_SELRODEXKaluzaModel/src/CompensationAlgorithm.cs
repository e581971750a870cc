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
        LogMedian,
        PeakAlign,
        NewPeakAlign,
    }
}
