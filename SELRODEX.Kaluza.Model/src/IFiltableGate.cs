namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A gate or marker whose population can be filtered in or out of the statistics pane.
    /// </summary>
    public interface IFiltableGate
    {
        string Name { get; }
        bool IsShownInStatsPane { get; set; }
        bool IsShownInStatsPaneForUIBinding { get; set; }
    }
}
