namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How the bins of a histogram's Y axis are counted.
    /// </summary>
    public enum BinScale
    {
        Count,
        Percent,
        PercentMax,
        UniformBinnning,
    }
}
