namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// The statistics columns of the parameter statistics grid, by column index (the selection and parameter columns come first).
    /// </summary>
    public enum StatisticsGridColumnType
    {
        Mean = 2,
        Median,
        GMMed,
        Mode,
        CV,
        HPCV,
        Max,
        Min,
        StdDev,
    }
}
