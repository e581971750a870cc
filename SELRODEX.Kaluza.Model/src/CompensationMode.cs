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
        // The names the views give the modes the analysis file saves: the compensation toggle sets
        // Compensated and Uncompensated, the report page's toggle reads Apply, and the compensation
        // sliders (the sliders button read as AutoCompensate and as Slider) show while it is on.
        Uncompensated = None,
        Compensated = Autocompensation,
        Apply = Autocompensation,
        AutoCompensate = Autocompensation,
        Slider = Autocompensation,
        Visual = Autocompensation,
        Spillover = Autocompensation,
        Advanced = Autocompensation,
    }
}
