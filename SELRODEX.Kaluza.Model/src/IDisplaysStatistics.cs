namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A sheet item that can show the statistics of its populations.
    /// </summary>
    public interface IDisplaysStatistics
    {
        bool ShowStatistics { get; set; }
        bool ShowTheAllItem { get; set; }
        PopulationStatistics Statistics { get; }
    }
}
