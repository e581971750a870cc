namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Why a worklist entry is synchronized.
    /// </summary>
    public enum SyncReason
    {
        None,
        ProtocolChanged,
        DataSetChanged,
        WorklistEntryChanged,
        DisableUpdates,
        // The names the callers give: no session is Undefined to the protocol, the UI's protocol
        // copies change the protocol and its other batch updates change the worklist entry.
        Undefined = None,
        Protocol = ProtocolChanged,
        Other = WorklistEntryChanged,
    }
}
