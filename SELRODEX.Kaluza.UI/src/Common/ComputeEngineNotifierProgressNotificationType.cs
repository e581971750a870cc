namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// The stage that a compute engine progress notice reports.
    /// </summary>
    public enum ComputeEngineNotifierProgressNotificationType
    {
        Starting,
        Progress,
        Finished,
    }
}
