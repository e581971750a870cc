namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A sheet item that displays information in rows.
    /// </summary>
    public interface IInformationDisplay
    {
        ColorPattern EvenColor { get; set; }
        ColorPattern OddColor { get; set; }
        bool ShowBorders { get; set; }
        bool ShowConfigLinks { get; set; }
    }
}
