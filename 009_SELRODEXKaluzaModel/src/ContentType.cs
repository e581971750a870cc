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
        // The name the QC list's drag code gives the data set content where the worklist's names
        // DataSet.
        Sample = DataSet,
    }
}
