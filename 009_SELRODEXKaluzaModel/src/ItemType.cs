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
        KEYWORD,
        KeyWord,
        OTHER,
        PLOT,
        STATISTICS,
        Statistics,
    }
}
