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
    }
}
