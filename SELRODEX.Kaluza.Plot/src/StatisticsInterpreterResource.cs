/*
 * Supplies a formula with a statistic value of type T computed by the compute engine. The
 * constructor validates its inputs, registers itself as a data host and listens for plot
 * visibility changes. It then creates a statistics object on the dataset's analysis, stores that
 * object's id, binds the object to the gate and display axis, and passes it to the caller. Results
 * come in through OnComputeEngineGetDataCompleted, are converted against the axis parameter, and
 * are then read through the value reader by Value. Dispose removes the subscription, deletes the
 * engine statistics and unregisters the host.
 */
using System;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
    internal sealed class StatisticsInterpreterResource<T> : InterpreterResource<T>, IComputeEngineDataHost
    {
        private readonly IFormula _Formula;
        private readonly Func<IComputeEngineStatisticsValues, T> _ValueReader;
        private readonly PlotErrorContainer _ErrorContainer;
        /// <summary>
        /// This id and _StatisticsId are the only link to the engine object; Statistics looks it up
        /// from them on each access, and DeleteComputeEngineDefinitions sets both to null.
        /// </summary>
        private int? _AnalysisId;
        private int? _StatisticsId;
        /// <summary>
        /// Starts as the empty statistics values, so Value can be read before the first result
        /// arrives.
        /// </summary>
        private IComputeEngineStatisticsValues _Values;
        private AxisParameter Parameter;
        private ScaleModeType Mode;
        
        private DataSetRef _DatasetObject;

        public StatisticsInterpreterResource(IFormula formula, DataSetRef dataSetRef, Gate gate,
                                             AxisParameter displayAxisParameter,
                                             Action<IComputeEngineStatistics> setComputeStatistic,
                                             Func<IComputeEngineStatisticsValues, T> valueReader)
        {
            if (formula == null)
                throw new ArgumentNullException("formula");
            // The dataset is required because the analysis id is taken from DataSet.EngineID.
            if (dataSetRef == null || dataSetRef.DataSet == null)
                throw new ArgumentNullException("dataSetRef");

            _DatasetObject = dataSetRef;
            _Formula = formula;
            _ValueReader = valueReader;
            _AnalysisId = dataSetRef.DataSet.EngineID;
            _ErrorContainer = new PlotErrorContainer();

            _Values = ComputeEngineConstants.EmptyStatisticsValues;

            // GetGateId checks the analysis id and the gate before anything is registered, so an
            // unknown analysis or an invalid gate leaves no handler or engine object behind.
            int gateId = GetGateId(_AnalysisId, gate);

            // Registration and the VisibleChanged subscription happen before the statistics
            // request is created.
            ComputeEngineDataManager.Add(this);
            _Formula.Plot.VisibleChanged += PlotVisibleChanged;

            // A null result is reported as the formula error.
            IComputeEngineStatistics statistics = ComputedPlot.CreateStatistics(_AnalysisId);
            if (statistics == null)
                throw new KaluzaException(PlotMessages.PlotInternalFormulaError);
            _StatisticsId = statistics.Id;
            ComputeEngineDataManager.Add(statistics, this);

            // gateId is the Ungated constant when no gate was given, so the statistics then cover
            // all events.
            statistics.SetBaseGate(gateId);
            if (displayAxisParameter != null)
                displayAxisParameter.UpdateAxis(statistics);
            Parameter = displayAxisParameter;
            Mode = dataSetRef.Protocol.CurrentMode;
            // The caller receives the statistics only after the base gate and axis are set.
            setComputeStatistic(statistics);

        }

        protected override void Dispose(bool disposing)
        {
            // A call from a finalizer has nothing to undo.
            if (!disposing)
                return;
            _Formula.Plot.VisibleChanged -= PlotVisibleChanged;
            DeleteComputeEngineDefinitions();
            ComputeEngineDataManager.Remove(this);
        }

        internal IComputeEngineStatistics Statistics
        {
            get { return ComputedPlot.GetStatistics(_AnalysisId, _StatisticsId); }
        }

        public bool HasErrors
        {
            get { return _ErrorContainer.HasErrors; }
        }

        public System.Collections.Generic.IEnumerable<KaluzaException> PlotErrors
        {
            get { return _ErrorContainer.Errors; }
        }

        public override T Value
        {
            get
            {
                // This happens only after a completed request delivered null values.
                if (_Values == null)
                    throw new KaluzaException(PlotMessages.PlotInternalFormulaError);

                return _ValueReader(_Values);
            }
        }

        private static int GetGateId(int? analysisId, Gate gate)
        {
            // The analysis is checked before the gate, so an invalid analysis fails even when gate
            // is null.
            if (!ComputedPlot.IsAnalysis(analysisId))
                throw new KaluzaException(PlotMessages.PlotInternalFormulaError);

            if (gate == null)
                return ComputeEngineConstants.Ungated;

            ModelMessage msg = gate.IsValid;
            if (msg != null)
                throw new KaluzaException(msg);

            if (!ComputedPlot.IsValidGateId(analysisId, gate.EngineID))
                throw new KaluzaException(PlotMessages.PlotInternalFormulaError);

            return gate.EngineID.Value;
        }

        /// <summary>
        /// Re-raises the plot's event with this resource as the sender.
        /// </summary>
        private void PlotVisibleChanged(object sender, System.EventArgs e)
        {
            if (VisibleChanged != null)
                VisibleChanged(this, e);
        }

        #region IComputeEngineHost

        public bool IsComputeEngineVisible
        {
            get { return _Formula.Plot.IsComputeEngineVisible; }
        }

        public bool IsUserInterfaceVisible
        {
            get { return _Formula.Plot.IsUserInterfaceVisible; }
        }

        public bool IsExport
        {
            get { return _Formula.Plot.IsExport; }
        }

        public void ClearErrors()
        {
            _ErrorContainer.Clear(_Formula.Plot);
        }

        public void InvalidateData()
        {
            // Measures are invalidated before OnChanged is called, so handlers of the change see
            // stale measures already discarded.
            _Formula.Plot.InvalidateAllMeasures();
            _Formula.Plot.OnChanged();
        }

        public bool UpdateComputeEngineDefinitions()
        {
            //Nothing to do
            return true;
        }

        public void DeleteComputeEngineDefinitions()
        {
            // The object is looked up before the ids are cleared, because the lookup needs them.
            IComputeEngineStatistics statistics = Statistics;
            _AnalysisId = null;
            _StatisticsId = null;

            if (statistics == null)
                return;

            ComputeEngineDataManager.Remove(statistics);
            // The analysis id comes from the statistics object because _AnalysisId was already
            // cleared.
            ComputedPlot.DeleteStatistics(statistics.Protocol.Analysis.Id, statistics.Id);
            
        }

        public void OnComputeEngineGetDataCompleted(ComputeEngineGetDataCompletedEventArgs e)
        {
            // The values are converted before they are stored, so Value never reads raw engine
            // values; a null result is stored as null.
            if (e.Values != null)
            {
                var converter = new StatisticsValueConverter(e.Values, Parameter);
                converter.ConvertValues();
                _Values = converter;
            }
            else 
            	_Values = e.Values;
            // The formula is reset after every result, including a null one.
            _Formula.Reset();
        }

        public void OnComputeEngineUnhandledError(Exception ex)
        {
            // Errors are tied to the owning plot when they are added to the container.
            _ErrorContainer.Add(_Formula.Plot, ex);
        }

        public event System.EventHandler VisibleChanged;

        public bool IsWaittingAsynResult
        {
            get { return false; }
        }

        #endregion

    }
}
