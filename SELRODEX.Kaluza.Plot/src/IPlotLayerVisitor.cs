/*
 * Visitor over the plot layer types, with one Visit overload for each concrete layer, so callers
 * can act on each layer kind without type checks. Adding a layer type means adding an overload
 * here and in every class that implements this interface.
 */
namespace SELRODEX.Kaluza.Plot
{
	public interface IPlotLayerVisitor
	{
		void Visit(BackgroundLayer layer);

		void Visit(GateLayer layer);

		void Visit(Grid layer);

		void Visit(InformationPlot layer);

        void Visit(InformationExPlot layer);

        void Visit(LegendPlot layer);

		void Visit(TreePlot layer);

		void Visit(OverlayPlot layer);

		void Visit(CorrelationPlot layer);

		void Visit(Histogram layer);

		void Visit(RadarPlot layer);

		void Visit(DensityPlot layer);

		void Visit(ScatterPlot layer);

		void Visit(LeveyJenningsPlot layer);

		void Visit(GraphLayer layer);

        void Visit(CellCycle layer);

        void Visit(PlotIndicatorLayer layer);
    }
}
