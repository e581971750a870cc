namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    /// <summary>
    /// How a batch run goes through its inputs.
    /// </summary>
    public enum BatchProcessType
    {
        Next,
        All,
        Live,
        LoadFirstCompInput,
    }
}
