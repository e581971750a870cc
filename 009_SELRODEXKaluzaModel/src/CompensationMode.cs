namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How the compensation of an analysis was obtained.
    /// </summary>
    public enum CompensationMode
    {
        None,
        Autocompensation,
        QuickCompensation,
        Advanced,
        Apply,
        AutoCompensate,
        Compensated,
        Slider,
        Spillover,
        Uncompensated,
        Visual,
    }
}
