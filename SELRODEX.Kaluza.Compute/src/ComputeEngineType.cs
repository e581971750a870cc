namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The kind of hardware the compute engine runs on.
    /// </summary>
    public enum ComputeEngineType
    {
        CPU,
        Gpu,
    }
}
