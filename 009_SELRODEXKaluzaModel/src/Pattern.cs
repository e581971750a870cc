namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The fill pattern of a colour.
    /// </summary>
    public enum Pattern
    {
        Solid,
        Hatch,
        Crosshatch,
        Dot,
        Circled,
        Hatched,
        None,
        PlaceHolder,
        SOLID,
        SolidColor,
        XHatched,
    }
}
