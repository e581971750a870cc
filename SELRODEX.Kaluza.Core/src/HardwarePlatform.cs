namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Cytometer platform that generated a file or protocol.
    /// </summary>
    public enum HardwarePlatform
    {
        Unknown,
        XL,
        FC500,
        Gallios,
        Summit,
        CRSPrototype
    }
}
