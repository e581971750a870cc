/*
 * Binds one gated statistic of one correlation series to the compute engine. The parameter's
 * position in its series' Parameters list picks the matching entry of the plot's
 * CorrelationAnalyses. UpdateComputeEngineDefinitions validates the gate and axis parameter, then
 * creates or reuses a statistics definition for that analysis. It sets each compute flag according
 * to whether it matches the plot's chosen statistic. The engine later hands results to
 * OnComputeEngineGetDataCompleted, which converts them for the axis parameter, and Value reads the
 * requested figure back; the constructor registers with ComputeEngineDataManager and the plot's
 * VisibleChanged event, and Dispose undoes both and deletes the definition.
 */
namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using SELRODEX.Kaluza.Compute;
    using SELRODEX.Kaluza.Core;

    public sealed class CorrelationSeriesParameter : PlotItem, IComputeEngineDataHost, IDisposable
    {
        private readonly CorrelationSeries _Series;
        private Nullable<Int32> _GateId;
        private String _GateName;
        private readonly AxisParameter _AxisParameter;
        /// <summary>
        /// _AnalysisId and _StatisticsId together locate the engine's statistics definition through
        /// ComputedPlot.GetStatistics. Both are cleared when the definition is deleted.
        /// </summary>
        private Nullable<Int32> _AnalysisId;
        private Nullable<Int32> _StatisticsId;
        /// <summary>
        /// Last result delivered by the engine. It starts as the empty value set and becomes null
        /// after DeleteComputeEngineDefinitions.
        /// </summary>
        private IComputeEngineStatisticsValues _Values;
        private readonly PlotErrorContainer _ErrorContainer;
        
        /// <summary>
        /// Both the manager registration and the VisibleChanged subscription made here are undone
        /// only by Dispose.
        /// </summary>
        internal CorrelationSeriesParameter(CorrelationSeries series)
        {
            if (series == null)
            {
                throw new ArgumentNullException("series");
            }

            this._Series = series;
            this._ErrorContainer = new PlotErrorContainer();
            this._Values = ComputeEngineConstants.EmptyStatisticsValues;
            this._AxisParameter = new AxisParameter();
            this._AxisParameter.Changed += this.AxisParameterChanged;
            ComputeEngineDataManager.Add(this);
            this._Series.Plot.VisibleChanged += PlotVisibleChanged;
        }

        ~CorrelationSeriesParameter()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// On the finalizer path nothing is done, since unhooking events and deleting engine
        /// definitions would touch other managed objects that may already be finalized.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (!disposing)
            {
                return;
            }

            this._AxisParameter.Changed -= this.AxisParameterChanged;
            this.DeleteComputeEngineDefinitions();
            this._Series.Plot.VisibleChanged -= PlotVisibleChanged;
            ComputeEngineDataManager.Remove(this);
        }

        public Int32? GateId
        {
            get
            {
                return this._GateId;
            }
            set
            {
                // Equal values, including null against null, raise no change notification.
                if (this._GateId == value)
                {
                    return;
                }

                this._GateId = value;
                this.OnChanged();
            }
        }

        public String GateName
        {
            get
            {
                return this._GateName;
            }
            set
            {
                if (this._GateName == value)
                {
                    return;
                }

                this._GateName = value;
                this.OnChanged();
            }
        }

        public AxisParameter AxisParameter
        {
            get
            {
                return this._AxisParameter;
            }
        }

        /// <summary>
        /// Returns the first statistic whose compute flag is set on the delivered values, tested in
        /// this fixed order. If no flag is set or no values are held, the result is NaN.
        /// </summary>
        internal Object Value
        {
            get
            {
                if (this._Values != null)
                {
                    if (this._Values.ComputeCount)
                    {
                        return this._Values.Count;
                    }

                    if (this._Values.ComputeCv)
                    {
                        return this._Values.Cv;
                    }

                    if (this._Values.ComputeHpcv)
                    {
                        return this._Values.Hpcv;
                    }

                    if (this._Values.ComputeMax)
                    {
                        return this._Values.Max;
                    }

                    if (this._Values.ComputeArithmeticMean)
                    {
                        return this._Values.ArithmeticMean;
                    }

                    if (this._Values.ComputeMedian)
                    {
                        return this._Values.Median;
                    }

                    if (this._Values.ComputeMedianBin)
                    {
                        return this._Values.MedianBin;
                    }

                    if (this._Values.ComputeMin)
                    {
                        return this._Values.Min;
                    }

                    if (this._Values.ComputeMode)
                    {
                        return this._Values.Mode;
                    }

                    if (this._Values.ComputePctGated)
                    {
                        return this._Values.PctGated;
                    }

                    if (this._Values.ComputePctTotal)
                    {
                        return this._Values.PctTotal;
                    }

                    if (this._Values.ComputeStdDev)
                    {
                        return this._Values.StdDev;
                    }

                    if (this._Values.ComputeGeometricMean)
                    {
                        return this._Values.GeometricMean;
                    }
                }

                return Double.NaN;
            }
        }

        /// <summary>
        /// Looked up anew on each read from the two stored ids.
        /// </summary>
        private IComputeEngineStatistics Statistics
        {
            get
            {
                return ComputedPlot.GetStatistics(this._AnalysisId, this._StatisticsId);
            }
        }

        public Boolean HasErrors
        {
            get
            {
                return this._ErrorContainer.HasErrors;
            }
        }

        public IEnumerable<KaluzaException> Errors
        {
            get
            {
                return this._ErrorContainer.Errors;
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when both checks pass, and callers test for null. The
        /// gate is always checked, while the axis parameter is checked only for parameter
        /// statistics. Both messages name the analysis by its axis label.
        /// </summary>
        internal IEnumerable<KaluzaMessage> IsValid(CorrelationAnalysis analysis, Model.CorrelationStatistic correlationStatistic)
        {
            var errors = default(List<KaluzaMessage>);
            if (!ComputedPlot.IsValidGateId(analysis.AnalysisId, this._GateId))
            {
                errors = new List<KaluzaMessage>
                {
                    PlotMessages.GetInvalidInputGateError(analysis.AxisLabel, this.GateName)
                };
            }

            if (correlationStatistic.IsParameterStatistic() && !this._AxisParameter.IsValid(analysis.AnalysisId))
            {
                if (errors == null)
                {
                    errors = new List<KaluzaMessage>();
                }

                errors.Add(PlotMessages.GetInvalidParameterError(analysis.AxisLabel, this._AxisParameter.Label));
            }

            return errors;
        }
        
        private IComputeEngineStatistics CreateComputeEngineStatistics(Nullable<Int32> analysisId)
        {
            var result = this.Statistics;
            // An existing definition is reused only if it still resolves and belongs to the same
            // analysis; otherwise it is replaced.
            if (result != null && this._AnalysisId == analysisId)
            {
                return result;
            }

            // Deleting first clears both ids. If creation below returns null, the object is left
            // with the new analysis id and no statistics id.
            this.DeleteComputeEngineDefinitions();
            this._AnalysisId = analysisId;
            result = ComputedPlot.CreateStatistics(this._AnalysisId);
            if (result == null)
            {
                return null;
            }

            this._StatisticsId = result.Id;
            // Registering ties the new definition to this host in the data manager, and
            // DeleteComputeEngineDefinitions removes it again.
            ComputeEngineDataManager.Add(result, this);
            return result;
        }
        
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Any change of the axis parameter is passed on as a change of this item, with the same
        /// event arguments.
        /// </summary>
        private void AxisParameterChanged(Object sender, EventArgs e)
        {
            this.OnChanged(e);
        }

        public event EventHandler VisibleChanged;

        /// <summary>
        /// Re-raises the plot's visibility change with this parameter as sender.
        /// </summary>
        private void PlotVisibleChanged(Object sender, EventArgs e)
        {
            if (this.VisibleChanged != null)
            {
                this.VisibleChanged(this, e);
            }
        }

        public Boolean IsComputeEngineVisible
        {
            get 
            {
                return this._Series.Plot.IsComputeEngineVisible; 
            }
        }

        public Boolean IsUserInterfaceVisible
        {
            get
            {
                return this._Series.Plot.IsUserInterfaceVisible;
            }
        }

        public Boolean IsExport
        {
            get
            {
                return this._Series.Plot.IsExport;
            }
        }

        public void ClearErrors()
        {
            this._ErrorContainer.Clear(this._Series.Plot);
        }

        /// <summary>
        /// Marks the whole plot for redraw and raises its change notification, because one
        /// parameter's new data affects the plot it belongs to.
        /// </summary>
        public void InvalidateData()
        {
            this._Series.Plot.Invalidate();
            this._Series.Plot.OnChanged();
        }

        /// <summary>
        /// Always false, so results are never reported as pending.
        /// </summary>
        public Boolean IsWaittingAsynResult
        {
            get 
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false without touching the engine in three cases: this parameter is no longer in
        /// its series, validation reports any message, or no definition can be created.
        /// </summary>
        public Boolean UpdateComputeEngineDefinitions()
        {
            // The parameter's index in the series is taken as the index of its analysis, so the
            // Parameters list must line up with CorrelationAnalyses.
            var index = this._Series.Parameters.IndexOf(this);
            if (index < 0)
            {
                return false;
            }

            var analysis = this._Series.Plot.CorrelationAnalyses[index];
            var statistic = this._Series.Plot.CorrelationStatistic;
            if (this.IsValid(analysis, statistic) != null)
            {
                return false;
            }

            var statistics = this.CreateComputeEngineStatistics(analysis.AnalysisId);
            if (statistics == null)
            {
                return false;
            }

            // GateId.Value throws when no gate is set. This line is reached only after IsValid
            // returned null.
            statistics.SetBaseGate(this._GateId.Value);

            // Population statistics skip the axis update, and every other statistic takes its axis
            // from the axis parameter.
            if (!statistic.IsPopulationStatistic())
            {
                this._AxisParameter.UpdateAxis(statistics);
            }

            // Each flag is set according to whether it matches the plot's statistic. As a result,
            // at most one is true and flags left from an earlier statistic are switched off.
            statistics.ComputeCount = statistic == Kaluza.Model.CorrelationStatistic.Count;
            statistics.ComputePctTotal = statistic == Kaluza.Model.CorrelationStatistic.PercentTotal;
            statistics.ComputePctGated = statistic == Kaluza.Model.CorrelationStatistic.PercentGated;
            statistics.ComputeMax = statistic == Kaluza.Model.CorrelationStatistic.Maximum;
            statistics.ComputeArithmeticMean = statistic == Kaluza.Model.CorrelationStatistic.ArithmeticMean;
            statistics.ComputeMode = statistic == Kaluza.Model.CorrelationStatistic.Mode;
            statistics.ComputeMin = statistic == Kaluza.Model.CorrelationStatistic.Minimum;
            statistics.ComputeMedian = statistic == Kaluza.Model.CorrelationStatistic.Median;
            statistics.ComputeMedianBin = statistic == Kaluza.Model.CorrelationStatistic.MedianBin;
            statistics.ComputeStdDev = statistic == Kaluza.Model.CorrelationStatistic.StdDev;
            statistics.ComputeCv = statistic == Kaluza.Model.CorrelationStatistic.CV;
            statistics.ComputeHpcv = statistic == Kaluza.Model.CorrelationStatistic.HPCV;
            statistics.ComputeGeometricMean = statistic == Kaluza.Model.CorrelationStatistic.GeometricMean;
            return true;
        }

        /// <summary>
        /// Statistics is read before the ids are cleared because the lookup depends on them.
        /// Afterwards Value returns NaN, since _Values is null. With no existing definition, only
        /// the local state is reset.
        /// </summary>
        public void DeleteComputeEngineDefinitions()
        {
            var statistics = this.Statistics;

            this._AnalysisId = null;
            this._StatisticsId = null;
            this._Values = null;
            if (statistics == null)
            {
                return;
            }

            ComputeEngineDataManager.Remove(statistics);
            // The definition is deleted under the analysis taken from the definition itself, since
            // _AnalysisId is already cleared.
            ComputedPlot.DeleteStatistics(statistics.Protocol.Analysis.Id, statistics.Id);
        }
        
        /// <summary>
        /// Non-null results are wrapped in a StatisticsValueConverter and converted for the axis
        /// parameter before being stored. A null result is stored as is, which makes Value return
        /// NaN.
        /// </summary>
        public void OnComputeEngineGetDataCompleted(ComputeEngineGetDataCompletedEventArgs e)
        {
            if (e.Values != null)
            {
                var converter = new StatisticsValueConverter(e.Values, this._AxisParameter);
                converter.ConvertValues();
                this._Values = converter;
            }
            else
            {
                this._Values = e.Values;
            }
        }

        /// <summary>
        /// Engine errors are kept in the error container against the plot. They surface through
        /// HasErrors and Errors and are dropped by ClearErrors.
        /// </summary>
        public void OnComputeEngineUnhandledError(Exception ex)
        {
            this._ErrorContainer.Add(this._Series.Plot, ex);
        }
    }
}
