namespace SELRODEX.Kaluza.UI.Common.Utilities
{
    /// <summary>
    /// Whether a QC index changed.
    /// </summary>
    public enum IndexChange
    {
        NONE,
        NotChanged,
        Changed,
    }
}
