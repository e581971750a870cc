namespace SELRODEX.Kaluza.UI.Common.Actions
{
    /// <summary>
    /// The kinds of item drawn on a plot.
    /// </summary>
    public enum PlotItemType
    {
        ZoomInPlot,
        ZoomOutPlot,
        Annotation,
        ArrowLine,
        BasicLine,
        RectangleFrame,
        OverlayMarker,
        LinearGate,
        VerticalLinearGate,
        VerticalGate,
        RectangularGate,
        RectangleGate,
        EllipticalGate,
        EllipseGate,
        PolygonGate,
        FreehandGate,
        Freehand,
        QuadGate,
        HingedQuadGate,
        HingedGate,
        StaggeredQuadGate,
        StaggeredGate,
        AutoGate,
        G1PeakSelect,
        G2PeakSelect,
    }
}
