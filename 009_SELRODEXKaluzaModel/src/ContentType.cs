namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// What a worklist entry holds.
    /// </summary>
    public enum ContentType
    {
        Unknown,
        Protocol,
        DataSet,
        Analysis,
        Compensation,
        Control,
        Mixed,
        None,
        NotYetAcquired,
        QCCube,
        Result,
        Sample,
    }
}
