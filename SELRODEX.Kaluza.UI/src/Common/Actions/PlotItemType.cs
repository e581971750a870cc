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
        VerticalGate,
        RectangularGate,
        EllipticalGate,
        PolygonGate,
        FreehandGate,
        QuadGate,
        HingedQuadGate,
        StaggeredQuadGate,
        AutoGate,
        G1PeakSelect,
        G2PeakSelect,
        // The names the plug-in's gate service gives the gates the add-plot-item action creates (its
        // vertical linear gate is the linear gate it draws between two x at one height).
        EllipseGate = EllipticalGate,
        RectangleGate = RectangularGate,
        Freehand = FreehandGate,
        HingedGate = HingedQuadGate,
        StaggeredGate = StaggeredQuadGate,
        VerticalLinearGate = LinearGate,
    }
}
