namespace SELRODEX.Kaluza.UI.Common.Actions
{
    /// <summary>
    /// The kinds of item that can be added to a sheet.
    /// </summary>
    public enum SheetItemType
    {
        Density,
        Dot,
        Histogram,
        Radar,
        Text,
        DateTime,
        Signature,
        QcSignature,
        PageNumber,
        Contour,
        Tree,
        OverlayHistogram,
        OverlayDot,
        OverlayDensity,
        Image,
        Information,
        InformationEx,
        Statistics,
        Comparison,
        CytoSettings,
        CellCycle,
        LeveyJenning,
    }
}
