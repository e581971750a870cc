namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// State of the acquisition stop condition of a protocol.
    /// </summary>
    public enum ComputeEngineStopConditionStatus
    {
        Disabled,
        Running,
        Reached,
    }
}
