namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu
{
    /// <summary>
    /// What the radial menu was opened on.
    /// </summary>
    [System.Flags]
    public enum SelectionType
    {
        None = 0,
        Sheet = 1 << 0,
        PlotSheet = 1 << 1,
        // An empty report sheet: the selection state names it Sheet.
        ReportSheet = Sheet,
        // An empty plot sheet: the selection state names it NonGateItem.
        NonGateItem = PlotSheet,
        Histogram = 1 << 2,
        Scatter = 1 << 3,
        Overlay = 1 << 4,
        Overlay_Dot = 1 << 5,
        Overlay_Density = 1 << 6,
        Radar = 1 << 7,
        Tree = 1 << 8,
        Comparison = 1 << 9,
        CellCycle = 1 << 10,
        LeveyJennings = 1 << 11,
        Statistics = 1 << 12,
        Information = 1 << 13,
        InformationEx = 1 << 14,
        CytoSettings = 1 << 15,
        Text = 1 << 16,
        Date = 1 << 17,
        PageNumber = 1 << 18,
        Image = 1 << 19,
        Annotation = 1 << 20,
        Line = 1 << 21,
        Marker = 1 << 22,
        Linear = 1 << 23,
        Vertical = 1 << 24,
        Rectangle = 1 << 25,
        Ellipse = 1 << 26,
        Polygon = 1 << 27,
        Quadrant = 1 << 28,
        Hinged = 1 << 29,
        Staggered = 1 << 30,
    }
}
