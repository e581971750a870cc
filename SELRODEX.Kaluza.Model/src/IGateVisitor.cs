namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Visits each kind of <see cref="Gate"/>; every gate calls the overload for its own type from Accept.
    /// </summary>
    public interface IGateVisitor
    {
        void Visit(BooleanGate gate);
        void Visit(EllipticalGate gate);
        void Visit(LinearGate gate);
        void Visit(PolygonalGate gate);
        void Visit(RadarEllipticalGate gate);
        void Visit(RadarPolygonalGate gate);
        void Visit(RadarRectangularGate gate);
        void Visit(RectangularGate gate);
    }
}
