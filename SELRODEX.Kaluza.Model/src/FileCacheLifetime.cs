namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How long a cached file is kept.
    /// </summary>
    public enum FileCacheLifetime
    {
        Object,
        Application,
        Forever,
    }
}
