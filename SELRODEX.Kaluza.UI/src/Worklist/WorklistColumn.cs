namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// The columns of the worklist.
    /// </summary>
    public enum WorklistColumn
    {
        Index,
        DataSet,
        Protocol,
        IsModified,
    }
}
