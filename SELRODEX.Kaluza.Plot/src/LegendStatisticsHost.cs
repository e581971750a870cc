/*
 * Adapts a LegendPlot to the statistics-host and plot-error-host contracts, so statistics rows and
 * columns can be measured and drawn with the legend's own settings. Nearly every member forwards
 * straight to the wrapped plot. The per-axis X and Y statistic flags and the fractional group
 * separator are fixed to false. Errors are gathered on demand from the plot's rows rather than
 * stored here. The constructor subscribes to the plot's VisibleChanged and re-raises it as this
 * object's own event, and only an explicit Dispose removes that subscription.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot
{
    internal class LegendStatisticsHost : IStatisticsHost, IPlotErrorHost, IDisposable
    {
        #region required constructs and standard 'Dispose' pattern
        /// <summary>
        /// Held for the host's whole lifetime; every forwarding member reads it, and it is also the
        /// publisher of the event subscribed below.
        /// </summary>
        private readonly LegendPlot Plot;

        public LegendStatisticsHost(LegendPlot plot)
        {
            Plot = plot;

            // This subscription makes the plot hold a reference to this host until Dispose(true)
            // detaches it.
            Plot.VisibleChanged += PlotVisibleChanged;
        }

        /// <summary>
        /// The finalizer passes false, which skips the unsubscription, following the standard
        /// pattern of not touching other managed objects during finalization.
        /// </summary>
        ~LegendStatisticsHost()
        {
            this.Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit Dispose path gets past this check to the unsubscription; a
            // finalizer call returns here.
            if (disposing == false)
            {
                return;
            }
            Plot.VisibleChanged -= PlotVisibleChanged;
        }
        #endregion

        #region IStatisticsHost Members

        /// <summary>
        /// True as soon as any row reports errors; Any stops at the first such row, and an empty
        /// Rows list gives false.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return Rows.Any((row) => (row.HasErrors));
            }
        }

        public IEnumerable<KaluzaException> Errors
        {
            get
            {
                // The container is created lazily, only once a row with errors is found, so the
                // error-free case allocates nothing.
                PlotErrorContainer container = null;
                foreach (StatisticsRow row in Rows)
                {
                    if (row.HasErrors)
                    {
                        if (container == null)
                        {
                            container = new PlotErrorContainer();
                        }
                        // Each erroneous row's whole error collection is appended, in row order.
                        container.Add(row.Errors);
                    }
                }
                // With no erroneous rows, or no rows at all, PlotErrorContainer.Empty is returned
                // instead of a new collection.
                return (container == null) ? PlotErrorContainer.Empty : container.Errors;
            }
        }

        /// <summary>
        /// Relays the plot's visibility change with this host as sender and passes the original
        /// event args through; nothing is raised when no handler is attached.
        /// </summary>
        private void PlotVisibleChanged(object sender, EventArgs e)
        {
            if (VisibleChanged != null)
            {
                VisibleChanged(this, e);
            }
        }

        /// <summary>
        /// Unsubscribes from the plot, then suppresses finalization because nothing is left for the
        /// finalizer to do.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reads the setting from the plot on each call, so it follows later changes to the plot.
        /// </summary>
        public AbsoluteCountSetting GetACSetting()
        {
            return this.Plot.ACSetting;
        }

        public IList<StatisticsColumn> Columns
		{
			get{return Plot.Columns;}
		}

		public IList<StatisticsRow> Rows
		{
			get{return Plot.Rows;}
		}

		/// <summary>
		/// Fixed to false for this host, unlike the whole-number separator, which follows the plot.
		/// </summary>
		public bool UseFractionalNumberGroupSeparator
		{
			get{return false;}
		}

		public bool UseWholeNumberGroupSeparator
		{
			get{return Plot.UseWholeNumberGroupSeparator;}
		}

		public int FractionalNumberDecimalDigits
		{
			get{return Plot.FractionalNumberDecimalDigits;}
		}

        public int PercentValueDecimalDigits
		{
            get { return Plot.PercentValueDecimalDigits; }
		}

		public bool ShowCount
		{
			get{return Plot.ShowCount;}
		}

		public bool ShowPctTotal
		{
			get{return Plot.ShowPctTotal;}
		}

		public bool ShowPctGated
		{
            get { return Plot.ShowPctGated; }
		}

		public bool ShowGptPctGated
		{
			get{return Plot.ShowGptPctGated;}
		}

		/// <summary>
		/// This and each of the following X and Y statistic flags are fixed to false; per-parameter
		/// choices are answered separately by GetParameterStatisticsVisibility.
		/// </summary>
		public bool ShowXMedian
		{
			get{return false;}
		}

		public bool ShowXMedianBin
		{
			get{return false;}
		}

        public bool ShowXArithmeticMean
		{
			get{return false;}
		}

		public bool ShowXMode
		{
			get{return false;}
		}

		public bool ShowXCv
		{
			get{return false;}
		}

		public bool ShowXHpcv
		{
			get{return false;}
		}

		public bool ShowXStdDev
		{
			get{return false;}
		}

		public bool ShowXMin
		{
			get{return false;}
		}

		public bool ShowXMax
		{
			get{return false;}
		}

		public bool ShowXGeometricMean
		{
			get{return false;}
		}

		public bool ShowYMedian
		{
			get{return false;}
		}

		public bool ShowYMedianBin
		{
			get{return false;}
		}

        public bool ShowYArithmeticMean
		{
			get{return false;}
		}

		public bool ShowYMode
		{
			get{return false;}
		}

		public bool ShowYCv
		{
			get{return false;}
		}

		public bool ShowYHpcv
		{
			get{return false;}
		}

		public bool ShowYStdDev
		{
			get{return false;}
		}

		public bool ShowYMin
		{
			get{return false;}
		}

		public bool ShowYMax
		{
			get{return false;}
		}

		public bool ShowYGeometricMean
		{
			get{return false;}
		}

        public bool ShowLogic
        {
            get { return Plot.ShowLogic; }
        }

        public bool HideEmptyRows
        {
            get { return Plot.HideEmptyRows; }
        }

		/// <summary>
		/// Delegates to the plot's InvalidateAllMeasures; this host keeps no measure state of its
		/// own.
		/// </summary>
		public void Invalidate()
		{
			Plot.InvalidateAllMeasures();
		}

		public bool IsComputeEngineVisible
		{
			get{return Plot.IsComputeEngineVisible;}
		}

		public bool IsUserInterfaceVisible
		{
			get{return Plot.IsUserInterfaceVisible;}
		}

		public bool IsExport
		{
			get{return Plot.IsExport;}
		}

		/// <summary>
		/// Change, reset and error notifications, here and in the two error methods below, are
		/// forwarded unchanged to the plot.
		/// </summary>
		public void OnChanged()
		{
			Plot.OnChanged();
		}
		
		/// <summary>
		/// Raised only by the relay from the plot's own VisibleChanged.
		/// </summary>
		public event EventHandler VisibleChanged;

		/// <summary>
		/// Both get and set go to the plot, so this flag is shared with every other user of that
		/// plot.
		/// </summary>
		public bool NeedsUpdate
		{
			get{return Plot.NeedsUpdate;}
			set{Plot.NeedsUpdate = value;}
		}

		public void OnResetPlotError()
		{
			Plot.OnResetPlotError();
		}

		public void OnPlotError()
		{
			Plot.OnPlotError();
		}
		#endregion

		#region measure work host Members

		public Typeface DataTypeface
		{
			get{return Plot.DataTypeface;}
		}
		
		public Typeface HeaderTypeface
		{
			get{return Plot.HeaderTypeface;}
		}

		public double FontSize
		{
			get{return Plot.FontSize;}
		}

		/// <summary>
		/// RenderScale maps to the plot's Scale property.
		/// </summary>
		public double RenderScale
		{
			get{return Plot.Scale;}
		}

		public Brush Foreground
		{
			get{return Plot.Foreground;}
		}

		public Brush ErrorHighlight
		{
			get{return Plot.ErrorHighlight;}
		}

		public ToolTipMonitor ToolTipMonitor
		{
			get{return Plot.ToolTipMonitor;}
		}

        public bool ShowAbsCnt
        { get { return Plot.ShowAbsCnt; } }

        /// <summary>
        /// Read from the plot on every access, so GetParameterStatisticsVisibility always sees the
        /// plot's current wrapper.
        /// </summary>
        public ParameterStatisticsWrapper ParameterStatistics
        { get { return Plot.ParameterStatisticsWrapper; } }

        /// <summary>
        /// Looks up the statistics for one parameter and scale and returns the matching Show flag;
        /// when no statistics exist for that pair, or the statistic has no case below, the answer
        /// is false.
        /// </summary>
        public Boolean GetParameterStatisticsVisibility(Int32 paramIndex, Scale scale, CorrelationStatistic statisticsType)
        {
            Boolean ret = false;
            ScaleStatistics stat = ParameterStatistics.GetParameterStatistics(paramIndex, scale);
            if (stat != null)
            {
                switch (statisticsType)
                {
                    case CorrelationStatistic.ArithmeticMean:
                        ret = stat.ShowArithmeticMean;
                        break;
                    case CorrelationStatistic.CV:
                        ret = stat.ShowCV;
                        break;
                    case CorrelationStatistic.GeometricMean:
                        ret = stat.ShowGeometricMean;
                        break;
                    case CorrelationStatistic.HPCV:
                        ret = stat.ShowHPCV;
                        break;
                    case CorrelationStatistic.Maximum:
                        ret = stat.ShowMaximum;
                        break;
                    // The third quartile has no flag of its own and follows the median's flag; for
                    // example, asking for QuartileThirdQ3 while ShowMedian is true returns true.
                    case CorrelationStatistic.QuartileThirdQ3:
                    case CorrelationStatistic.Median:
                        ret = stat.ShowMedian;
                        break;
                    case CorrelationStatistic.Minimum:
                        ret = stat.ShowMinimum;
                        break;
                    case CorrelationStatistic.Mode:
                        ret = stat.ShowMode;
                        break;
                    case CorrelationStatistic.StdDev:
                        ret = stat.ShowStdDev;
                        break;
                }
            }
            return ret;
        }

        #endregion
    }
}
