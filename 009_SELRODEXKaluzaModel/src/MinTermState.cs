namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The state of a min term.
    /// </summary>
    public enum MinTermState
    {
        Nothing,
        Everything,
        Partial,
        Invalid,
        Complete,
        Incomplete,
        Sparse,
        Unused,
    }
}
