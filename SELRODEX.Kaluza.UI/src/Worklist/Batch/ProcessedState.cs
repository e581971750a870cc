namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    /// <summary>
    /// How far a batch input has been processed.
    /// </summary>
    public enum ProcessedState
    {
        NotProcessed,
        Processing,
        Processed,
    }
}
