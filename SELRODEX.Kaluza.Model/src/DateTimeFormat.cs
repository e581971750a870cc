namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How a date and time is shown on a sheet.
    /// </summary>
    public enum DateTimeFormat
    {
        ShortDate,
        LongDate,
        ShortDateTime,
        LongDateTime,
        Time,
        // The name the sheet item's text gives the time that the label and the analysis file call Time.
        TimeOnly = Time,
    }
}
