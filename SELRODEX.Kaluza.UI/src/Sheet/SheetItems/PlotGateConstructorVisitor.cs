/*
 * Maps each model gate type to a new, empty plot gate created on the given plot's gate layer;
 * callers read the outcome from Result after a gate accepts the visitor. Radar and plain variants
 * of the same shape get the same kind of plot gate.
 */
namespace SELRODEX.Kaluza.UI.Sheet.SheetItems {
  using Plot;
  using Kaluza.Model;

  internal class PlotGateConstructorVisitor : IGateVisitor {
    public PlotGateConstructorVisitor(PlotControl plotDisplay) {
      PlotDisplay = plotDisplay;
    }

    public PlotGate Result { get; private set; }

    public PlotControl PlotDisplay { get; private set; }

    #region IGateVisitor Members

    /// <summary>
    /// Boolean gates create nothing, so Result keeps whatever it held before.
    /// </summary>
    public void Visit(BooleanGate gate) {
    }

    public void Visit(EllipticalGate gate) {
      Result = PlotDisplay.PlotSurface.GateLayer.CreateEllipseGate();
    }

    public void Visit(LinearGate gate) {
      Result = PlotDisplay.PlotSurface.GateLayer.CreateLinearGate();
    }

    public void Visit(PolygonalGate gate) {
      Result = PlotDisplay.PlotSurface.GateLayer.CreatePolygonGate();
    }

    public void Visit(RadarEllipticalGate gate) {
      Result = PlotDisplay.PlotSurface.GateLayer.CreateEllipseGate();
    }

    public void Visit(RadarPolygonalGate gate) {
      // The cast throws if the layer returns a different gate type, and radar polygons are made
      // non-rotatable.
      var poly = (PolygonPlotGate) (Result = PlotDisplay.PlotSurface.GateLayer.CreatePolygonGate());
      poly.CanBeRotated = false;
    }

    public void Visit(RadarRectangularGate gate) {
      Result = PlotDisplay.PlotSurface.GateLayer.CreateRectangleGate();
    }

    public void Visit(RectangularGate gate) {
      Result = PlotDisplay.PlotSurface.GateLayer.CreateRectangleGate();
    }

    #endregion
  }
}
