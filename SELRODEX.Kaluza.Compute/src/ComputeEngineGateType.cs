namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The kinds of gate the compute engine evaluates. The second names are those some callers
    /// use for the same gate.
    /// </summary>
    public enum ComputeEngineGateType
    {
        LinearGate,
        RectangleGate,
        EllipticalGate,
        PolygonGate,
        BooleanGate,
        RadarRectangleGate,
        RadarEllipticalGate,
        RadarPolygonGate,

        Linear = LinearGate,
        Range = LinearGate,
        Rectangular = RectangleGate,
        Elliptical = EllipticalGate,
        Polygonal = PolygonGate,
        Ternary = BooleanGate,
        RadarRectangular = RadarRectangleGate,
        RadarElliptical = RadarEllipticalGate,
        RadarPolygonal = RadarPolygonGate,
    }
}
