/*
 * Identifies one series of a correlation plot by pairing a selection of exactly one sheet item
 * with a series index. GetComparisonPlotSeries resolves the plot in an analysis model and checks
 * the index against the plot's current series. Protocol lookup and equality are handed to the
 * wrapped plot selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Selections
{
	[Serializable]
	public class ComparisonPlotSeriesSelection: ISelection, IProtocolSelection
	{
		public int SeriesIndex { get; private set; }

		private SheetItemSelection PlotSelection;

		public ComparisonPlotSeriesSelection(SheetItemSelection plotSelection, Int32 seriesIndex)
		{
			if(plotSelection == null)
				throw new ArgumentNullException("plotSelection");

			// A selection of zero or several items is rejected, because a series belongs to a
			// single plot.
			if(plotSelection.Count != 1)
				throw new ArgumentException("A series can only exist on a single plot. Invalid plot selection.");

			this.PlotSelection = plotSelection;
			this.SeriesIndex = seriesIndex;
		}

		public CorrelationSeries GetComparisonPlotSeries(IModel model)
		{
			AnalysisModel analysisModel = model as AnalysisModel;
			
			if(analysisModel == null)
				throw new ArgumentException("Expected an analysis model");

			// Single throws unless the resolved items contain exactly one CorrelationSheetItem.
			CorrelationSheetItem sheetItem = this.PlotSelection.GetSheetItems(analysisModel).OfType<CorrelationSheetItem>().Single();

			// The index is checked at resolution time, so one that has gone out of range after
			// series were removed throws here.
			if(SeriesIndex < 0 || SeriesIndex >= sheetItem.CorrelationSeries.Count)
				throw new InvalidOperationException("SeriesIndex not defined.");

			return sheetItem.CorrelationSeries[SeriesIndex];
		}

		public IEnumerable<Protocol> GetAssociatedProtocols(IModel model)
		{
			return PlotSelection.GetAssociatedProtocols(model);
		}

		/// <summary>
		/// There is no presenter: reading gives null and setting throws.
		/// </summary>
		public IPresenter Presenter { get { return null; } set { throw new NotSupportedException(); } }
		public void Highlight() {}

		public object Hint { get { return null; } }

		public bool IsSameSelection(ISelection otherSelection)
		{
			// An exact type match is required, so instances of derived types never compare equal
			// to this one.
			if(otherSelection == null || otherSelection.GetType() != typeof(ComparisonPlotSeriesSelection))
				return false;

			ComparisonPlotSeriesSelection other = (ComparisonPlotSeriesSelection)otherSelection;

			return this.PlotSelection.IsSameSelection(other.PlotSelection) && this.SeriesIndex == other.SeriesIndex;
		}

	}
}
