namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Why an acquisition stopped.
    /// </summary>
    public enum StopReason
    {
        Error,
        TimeStopCondition,
        EventStopCondition,
        ManualStop,
        ManualNextSample,
        MaxEventCount
    }
}
