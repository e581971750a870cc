namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Mode in which the application runs, as the installer stores it.
    /// </summary>
    public enum KaluzaModes
    {
        Unknown,
        Analysis,
        Clinical
    }
}
