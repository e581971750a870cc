namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// How the axes of a protocol are scaled.
    /// </summary>
    public enum ScaleModeType
    {
        None,
        Legacy,
        Astrios,
        FullRange
    }
}
