using System;
using System.Linq;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// Base of the visitors that fill a statistics host from a plot layer. Every visit does
	/// nothing here; a visitor overrides the layer types it handles.
	/// </summary>
	public abstract class BaseStatisticsVisitor : IPlotLayerVisitor
	{
		protected BaseStatisticsVisitor(IStatisticsHost host)
		{
			if (host == null) {
				throw new ArgumentNullException("host");
			}
			Host = host;
		}

		protected IStatisticsHost Host { get; private set; }

		/// <summary>
		/// True when the host shows at least one statistics column.
		/// </summary>
		protected bool AreStatisticsColumnsVisible
		{
			get { return Host.Columns.Any(column => column.IsStatisticsColumn && column.IsVisible(Host)); }
		}

		/// <summary>
		/// Drops the values of every row, and with them the statistics the rows defined in the
		/// compute engine.
		/// </summary>
		protected void DeleteComputeEngineStatistics()
		{
			foreach (StatisticsRow row in Host.Rows)
			{
				row.ClearValues();
			}
		}

		#region Implement PlotVisitor interface.

		public virtual void Visit(BackgroundLayer layer) { }

		public virtual void Visit(GateLayer layer) { }

		public virtual void Visit(Grid layer) { }

		public virtual void Visit(InformationPlot layer) { }

		public virtual void Visit(InformationExPlot layer) { }

		public virtual void Visit(LegendPlot layer) { }

		public virtual void Visit(TreePlot layer) { }

		public virtual void Visit(OverlayPlot layer) { }

		public virtual void Visit(CorrelationPlot layer) { }

		public virtual void Visit(Histogram layer) { }

		public virtual void Visit(RadarPlot layer) { }

		public virtual void Visit(DensityPlot layer) { }

		public virtual void Visit(ScatterPlot layer) { }

		public virtual void Visit(LeveyJenningsPlot layer) { }

		public virtual void Visit(GraphLayer layer) { }

		public virtual void Visit(CellCycle layer) { }

		public virtual void Visit(PlotIndicatorLayer layer) { }

		#endregion Implement PlotVisitor interface.
	}
}
