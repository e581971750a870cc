namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu
{
    /// <summary>
    /// What the radial menu was opened on.
    /// </summary>
    public enum SelectionType
    {
        None,
        Sheet,
        PlotSheet,
        ReportSheet,
        NonGateItem,
        Histogram,
        Scatter,
        Overlay,
        Overlay_Dot,
        Overlay_Density,
        Radar,
        Tree,
        Comparison,
        CellCycle,
        LeveyJennings,
        Statistics,
        Information,
        InformationEx,
        CytoSettings,
        Text,
        Date,
        PageNumber,
        Image,
        Annotation,
        Line,
        Marker,
        Linear,
        Vertical,
        Rectangle,
        Ellipse,
        Polygon,
        Quadrant,
        Hinged,
        Staggered,
    }
}
