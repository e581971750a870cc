namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The transformation of an axis from data values to logical units: Linear takes the
    /// coefficients {a, b}, Log {1 / min, bins per decade, decades} and Logicle {width, decades,
    /// range, min, max}. The second names are those some callers use.
    /// </summary>
    public enum ComputeEngineTransformationType
    {
        Linear,
        Log,
        Logicle,

        LinearScale = Linear,
        Logarithmic = Log,
    }
}
