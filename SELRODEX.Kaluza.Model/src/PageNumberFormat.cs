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
        // The name the sheet item's text gives the page number alone (the current-page text).
        CurrentPageOf = CurrentPageOnly,
    }
}
