namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Scale of a parameter axis.
    /// </summary>
    public enum Scale
    {
        // The first four keep the order of the plug-in's StatisticsScale, which is cast to this.
        Linear,
        Logarithmic,
        Unknown,
        Logicle,
        Hyperlog,
        // The name many callers give Logarithmic; too many to point each at it.
        Log = Logarithmic
    }
}
