namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The flow rate setting of the cytometer.
    /// </summary>
    public enum FlowRate
    {
        Low,
        Medium,
        High,
    }
}
