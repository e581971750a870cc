namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How the series of a comparison plot are normalized.
    /// </summary>
    public enum CorrelationNormalizationMethod
    {
        None,
        ReferenceDataSet,
        ReferenceSeries,
    }
}
