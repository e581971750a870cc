namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The kind of a LIS export item.
    /// </summary>
    public enum ItemType
    {
        PlotItem,
        StatisticItem,
        KeyWordItem,
        Information,
        // The names the LIS export window and its presenter give the kinds the data source adds
        // and the analysis file saves; the window's other items are the information items.
        PLOT = PlotItem,
        STATISTICS = StatisticItem,
        Statistics = StatisticItem,
        KEYWORD = KeyWordItem,
        KeyWord = KeyWordItem,
        OTHER = Information,
    }
}
