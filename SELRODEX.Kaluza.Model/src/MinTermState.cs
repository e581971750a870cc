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
        // The names the compute notifier gives the states the terms take: all gates unused accepts
        // everything, a complete exclusion nothing, sparse terms are partial, and the incomplete
        // terms of a new gate invalid.
        Unused = Everything,
        Complete = Nothing,
        Sparse = Partial,
        Incomplete = Invalid,
    }
}
