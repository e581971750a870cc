namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How the events of a plot are coloured.
    /// </summary>
    public enum ColorMode
    {
        Solid,
        Event,
        Density,
        Banded,
        Color,
        ColorPatterns,
        Colors,
        ContinuousByDensity,
        General,
        IntensityMapColor,
        NewColor,
        NonColors,
        OldColor,
        Population,
        RankDensity,
    }
}
