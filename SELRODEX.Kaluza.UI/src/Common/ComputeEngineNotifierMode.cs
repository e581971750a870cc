namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// What the compute engine notifier serves; acquisition uses the full measurement range.
    /// </summary>
    public enum ComputeEngineNotifierMode
    {
        Analysis,
        Acquisition,
    }
}
