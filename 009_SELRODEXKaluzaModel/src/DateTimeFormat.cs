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
        DateTime,
        ExcelDateTime,
        Milliseconds,
        Number,
        Seconds,
        TimeOnly,
    }
}
