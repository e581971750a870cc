namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// The kinds of entry that a list holds.
    /// </summary>
    public enum ListContent
    {
        None,
        ProtocolOnly,
        CompensationOnly,
        CompositeOnly,
        Heterogeneous,
    }
}
