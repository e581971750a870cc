namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// The tools of a sheet.
    /// </summary>
    public enum SheetTool
    {
        /// <summary>
        /// Selection comes first, so it is the value of default(SheetTool).
        /// </summary>
        Selection,
        PanTool,
        ZoomIn,
        ZoomOut,
        PointZoomInMarker,
        Annotation,
        ArrowLine,
        BasicLine,
        RectangleFrame,
        Marker,
        Linear,
        Vertical,
        Rectangle,
        Ellipse,
        Polygon,
        Freehand,
        Quadrant,
        Hinged,
        AutoGate,
        CellCycleG1Peak,
        CellCycleG2Peak,
    }
}
