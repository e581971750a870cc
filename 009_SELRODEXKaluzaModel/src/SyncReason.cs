namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Why a worklist entry is synchronized.
    /// </summary>
    public enum SyncReason
    {
        None,
        Undefined,
        ProtocolChanged,
        DataSetChanged,
        WorklistEntryChanged,
        DisableUpdates,
        Other,
        Protocol,
    }
}
