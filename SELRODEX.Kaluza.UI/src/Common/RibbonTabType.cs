namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// The ribbon tab that a selection brings forward.
    /// </summary>
    public enum RibbonTabType
    {
        None,
        Plots,
        Gates,
        Edit,
        Report,
        QCReport,
        // The name the plug-in's plot service gives the plots tab the sheet manager selects.
        Plot = Plots,
    }
}
