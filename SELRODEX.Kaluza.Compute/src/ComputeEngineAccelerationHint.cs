namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// Which hardware the compute engine should try when it is opened.
    /// </summary>
    public enum ComputeEngineAccelerationHint
    {
        Auto,
        Host,
        CudaThenHost,
    }
}
