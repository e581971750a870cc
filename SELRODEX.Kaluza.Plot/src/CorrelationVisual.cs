using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// Draws the series of a correlation plot, one slot per analysis on the X axis, and finds the
	/// analysis and series under a point. The bar visual puts the series side by side in each
	/// slot; the line visual joins the values of a series from slot to slot.
	/// </summary>
	internal abstract class CorrelationVisual
	{
		/// <summary>
		/// The part of a slot that the bars of an analysis fill.
		/// </summary>
		private const double SlotFill = 0.8;

		protected CorrelationVisual(CorrelationPlot plot)
		{
			if (plot == null)
			{
				throw new ArgumentNullException("plot");
			}
			Plot = plot;
		}

		protected CorrelationPlot Plot { get; private set; }

		/// <summary>
		/// Makes the visual for the chart type of the plot: lines for a line chart, else bars.
		/// </summary>
		public static CorrelationVisual CreateVisual(CorrelationPlot plot)
		{
			if (plot == null)
			{
				throw new ArgumentNullException("plot");
			}
			if (plot.ChartType == ChartType.Line)
			{
				return new LineVisual(plot);
			}
			return new BarVisual(plot);
		}

		/// <summary>
		/// Gives each analysis a whole slot, centred on its value of the X axis (-0.5 to n - 0.5
		/// for n analyses), and lines the grid axis up with the slot edges, so that the grid draws
		/// its vertical lines from it between two analyses.
		/// </summary>
		public void UpdateGrid()
		{
			var gridAxis = Plot.GridAxis;
			var xAxis = Plot.XAxis;
			if (gridAxis == null || xAxis == null)
			{
				return;
			}
			xAxis.Line.WorldMin = -0.5;
			xAxis.Line.WorldMax = xAxis.Line.DiscreteValues.Count - 0.5;
			gridAxis.Line.WorldMin = xAxis.Line.WorldMin + 0.5;
			gridAxis.Line.WorldMax = xAxis.Line.WorldMax + 0.5;
			gridAxis.Line.LargeTickStep = 1.0;
			if (Plot.GridLayer != null)
			{
				Plot.GridLayer.GridXAxis = PlotGridXAxis.Top;
			}
		}

		public void Draw(DrawingContext dc)
		{
			if (Plot.XAxis == null || Plot.YAxis == null)
			{
				return;
			}
			for (int seriesIndex = 0; seriesIndex < Plot.CorrelationSeries.Count; seriesIndex++)
			{
				var data = CorrelationSeriesData.GetNormalizedData(Plot, seriesIndex).Data;
				DrawSeries(dc, seriesIndex, data);
			}
		}

		/// <summary>
		/// Gets the analysis whose slot holds the X of the point, or -1.
		/// </summary>
		public int FindClosestAnalysis(Point position)
		{
			if (Plot.XAxis == null)
			{
				return -1;
			}
			int analysisIndex = (int)Math.Round(Plot.XAxis.DisplayToWorld(position.X));
			if (analysisIndex < 0 || analysisIndex >= Plot.CorrelationAnalyses.Count)
			{
				return -1;
			}
			return analysisIndex;
		}

		/// <summary>
		/// Gets the series drawn under the point within the slot of the analysis, or -1.
		/// </summary>
		public abstract int FindClosestSeries(Point position, int analysisIndex);

		protected abstract void DrawSeries(DrawingContext dc, int seriesIndex, IList<object> data);

		/// <summary>
		/// The display width of one analysis slot.
		/// </summary>
		protected double SlotWidth
		{
			get { return Math.Abs(Plot.XAxis.WorldToDisplay(1.0) - Plot.XAxis.WorldToDisplay(0.0)); }
		}

		protected double SlotCenter(int analysisIndex)
		{
			return Plot.XAxis.WorldToDisplay(analysisIndex);
		}

		protected double ValueToDisplay(double value)
		{
			return Plot.YAxis.WorldToDisplay(value);
		}

		protected static double? GetValue(IList<object> data, int analysisIndex)
		{
			if (data == null || analysisIndex < 0 || analysisIndex >= data.Count || data[analysisIndex] == null)
			{
				return null;
			}
			double value = Convert.ToDouble(data[analysisIndex], System.Globalization.CultureInfo.InvariantCulture);
			return double.IsNaN(value) || double.IsInfinity(value) ? (double?)null : value;
		}

		private sealed class BarVisual : CorrelationVisual
		{
			public BarVisual(CorrelationPlot plot) : base(plot) { }

			private double BarWidth
			{
				get
				{
					int count = Math.Max(1, Plot.CorrelationSeries.Count);
					return SlotWidth * SlotFill / count;
				}
			}

			private double BarLeft(int analysisIndex, int seriesIndex)
			{
				return SlotCenter(analysisIndex) - (SlotWidth * SlotFill / 2.0) + (seriesIndex * BarWidth);
			}

			protected override void DrawSeries(DrawingContext dc, int seriesIndex, IList<object> data)
			{
				var series = Plot.CorrelationSeries[seriesIndex];
				double zero = ValueToDisplay(0.0);
				for (int analysisIndex = 0; analysisIndex < Plot.CorrelationAnalyses.Count; analysisIndex++)
				{
					double? value = GetValue(data, analysisIndex);
					if (value == null)
					{
						continue;
					}
					double top = ValueToDisplay(value.Value);
					var bar = new Rect(new Point(BarLeft(analysisIndex, seriesIndex), Math.Min(top, zero)), new Size(BarWidth, Math.Abs(zero - top)));
					dc.DrawRectangle(series.Stroke, Plot.OutlinePen, bar);
				}
			}

			public override int FindClosestSeries(Point position, int analysisIndex)
			{
				if (analysisIndex < 0 || BarWidth <= 0.0)
				{
					return -1;
				}
				int seriesIndex = (int)Math.Floor((position.X - BarLeft(analysisIndex, 0)) / BarWidth);
				return seriesIndex >= 0 && seriesIndex < Plot.CorrelationSeries.Count ? seriesIndex : -1;
			}
		}

		private sealed class LineVisual : CorrelationVisual
		{
			public LineVisual(CorrelationPlot plot) : base(plot) { }

			protected override void DrawSeries(DrawingContext dc, int seriesIndex, IList<object> data)
			{
				var series = Plot.CorrelationSeries[seriesIndex];
				double radius = PlotConstants.CorrelationDataPointRadius * Plot.Scale;
				var pen = new Pen(series.Stroke, (series.Highlight ? 2.0 : 1.0) * PlotConstants.DefaultStrokeThickness * Plot.Scale);
				Point? last = null;
				for (int analysisIndex = 0; analysisIndex < Plot.CorrelationAnalyses.Count; analysisIndex++)
				{
					double? value = GetValue(data, analysisIndex);
					if (value == null)
					{
						// A missing value breaks the line.
						last = null;
						continue;
					}
					var point = new Point(SlotCenter(analysisIndex), ValueToDisplay(value.Value));
					if (last != null)
					{
						dc.DrawLine(pen, last.Value, point);
					}
					dc.DrawEllipse(series.Stroke, null, point, radius, radius);
					last = point;
				}
			}

			/// <summary>
			/// The series whose point in the slot is nearest the point, within the click slop.
			/// </summary>
			public override int FindClosestSeries(Point position, int analysisIndex)
			{
				if (analysisIndex < 0)
				{
					return -1;
				}
				int result = -1;
				double best = PlotConstants.CorrelationDataPointRadius * Plot.Scale + Plot.ClickSlop;
				for (int seriesIndex = 0; seriesIndex < Plot.CorrelationSeries.Count; seriesIndex++)
				{
					double? value = GetValue(CorrelationSeriesData.GetNormalizedData(Plot, seriesIndex).Data, analysisIndex);
					if (value == null)
					{
						continue;
					}
					var point = new Point(SlotCenter(analysisIndex), ValueToDisplay(value.Value));
					double distance = (point - position).Length;
					if (distance <= best)
					{
						best = distance;
						result = seriesIndex;
					}
				}
				return result;
			}
		}
	}
}
