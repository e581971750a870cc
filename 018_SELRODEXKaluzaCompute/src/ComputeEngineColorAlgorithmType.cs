namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// How a plot colours its events. Smooth must stay first and Density last.
    /// </summary>
    public enum ComputeEngineColorAlgorithmType
    {
        Smooth,
        Color,
        White,
        UserDefined,
        Density,
    }
}
