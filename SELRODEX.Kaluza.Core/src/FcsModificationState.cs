namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Whether the TEXT segment of an FCS file was modified after acquisition.
    /// </summary>
    public enum FcsModificationState
    {
        Unknown,
        Unmodified,
        Modified
    }
}
