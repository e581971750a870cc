namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// The ribbon tab that a selection brings forward.
    /// </summary>
    public enum RibbonTabType
    {
        None,
        Plots,
        Plot,
        Gates,
        Edit,
        Report,
        QCReport,
    }
}
