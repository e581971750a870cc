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
        // The names the palette and the option pages give the patterns the analysis file saves: the
        // circled, hatched and cross-hatched brushes, and the plain colours they set.
        Circled = Dot,
        Hatched = Hatch,
        XHatched = Crosshatch,
        SOLID = Solid,
        SolidColor = Solid,
        PlaceHolder = Solid,
        None = Solid,
    }
}
