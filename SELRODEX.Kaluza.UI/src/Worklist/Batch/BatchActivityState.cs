namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    /// <summary>
    /// The state of the batch activity.
    /// </summary>
    public enum BatchActivityState
    {
        Default,
        Unconfigured,
        Processing,
        Complete,
    }
}
