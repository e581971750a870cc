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
        NotYetAcquired,
        QCCube,
        // The names the worklist's drag data tests for entries that hold a data set: Result is a
        // data set alone, None an analysis, which holds both a data set and a protocol.
        Result = DataSet,
        None = Analysis,
        // The name the QC list's drag code gives the data set content where the worklist's names
        // DataSet.
        Sample = DataSet,
    }
}
