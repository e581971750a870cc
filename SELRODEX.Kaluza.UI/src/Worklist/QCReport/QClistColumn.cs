namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    /// <summary>
    /// The columns of the QC report list.
    /// </summary>
    public enum QClistColumn
    {
        Index,
        DataSet,
        Date,
        IsLocked,
        Flag,
    }
}
