namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// The part of a worklist entry that a command works on.
    /// </summary>
    public enum WorklistUnit
    {
        None,
        Analysis,
        DataSet,
        Protocol,
        Compensation,
        Composite,
        Parameters,
    }
}
