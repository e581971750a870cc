namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The format of a page number.
    /// </summary>
    public enum PageNumberFormat
    {
        Short,
        Long,
        CurrentPageOnly,
        AbsoluteEntryPosition,
        AbsoluteWorklistPosition,
        CurrentPageOf,
        RelativeEntryPosition,
    }
}
