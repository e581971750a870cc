namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// How a plot colours its events. Smooth must stay first and Density last. UserDefined, the
    /// density overlay's name for the density bands it sets, is Density.
    /// </summary>
    public enum ComputeEngineColorAlgorithmType
    {
        Smooth,
        Color,
        White,
        Density,

        UserDefined = Density,
    }
}
