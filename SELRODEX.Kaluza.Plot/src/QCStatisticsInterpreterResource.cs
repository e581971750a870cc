/*
 * Builds one compute-engine statistics object for a data set, optionally limited to a gate, and
 * serves a typed value read from its latest results through a caller-supplied reader. The
 * constructor checks its inputs, registers itself as a data host, creates the statistics and hands
 * it to the caller. It then registers the statistics against this host, sets its base gate and
 * axis, and waits on the analysis engine. Completed results arrive in
 * OnComputeEngineGetDataCompleted, which rescales them to the display axis before Value reads
 * them. Dispose deletes the statistics and unregisters the host.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Model;
using System.Windows;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
    internal sealed class QCStatisticsInterpreterResource<T> : InterpreterResource<T>, IComputeEngineDataHost
    {
        /// <summary>
        /// Called on every Value read to pick the wanted figure out of the current values.
        /// </summary>
        private readonly Func<IComputeEngineStatisticsValues, T> _ValueReader;
        private readonly PlotErrorContainer _ErrorContainer;
        private int? _AnalysisId;
        private int? _StatisticsId;
        /// <summary>
        /// Starts as the shared empty values so Value works before any result arrives. It is set to
        /// null when a result carries no values, after which Value throws until the next result.
        /// </summary>
        private IComputeEngineStatisticsValues _Values;

        /// <summary>
        /// Display axis used to rescale results; may be null.
        /// </summary>
        private AxisParameter Parameter;

        private DataSetRef _DatasetObject;

        public QCStatisticsInterpreterResource(DataSetRef dataSetRef, Gate gate, AxisParameter displayAxisParameter, Action<IComputeEngineStatistics> setComputeStatistic, Func<IComputeEngineStatisticsValues, T> valueReader)
        {
            // The engine id is read from DataSet, so a reference without one is rejected just like
            // a null reference.
            if ( (dataSetRef == null) || (dataSetRef.DataSet == null) )
            {
                throw new ArgumentNullException("dataSetRef");
            }

            _DatasetObject = dataSetRef;


            _ValueReader = valueReader;
            _AnalysisId = dataSetRef.DataSet.EngineID;
            _ErrorContainer = new PlotErrorContainer();
            _Values = ComputeEngineConstants.EmptyStatisticsValues;

            // GetGateId checks the analysis id and the gate before anything is registered, so an
            // unknown analysis or an invalid gate leaves no registration or statistics behind.
            int gateId = GetGateId(_AnalysisId, gate);

            ComputeEngineDataManager.Add(this);

            Parameter = displayAxisParameter;
            IComputeEngineStatistics statistics = ComputedPlot.CreateStatistics(_AnalysisId);
            if (statistics == null)
            {
                throw new KaluzaException(PlotMessages.PlotInternalFormulaError);
            }
            _StatisticsId = statistics.Id;
            // The caller receives the statistics before its base gate and axis are set.
            setComputeStatistic(statistics);
            ComputeEngineDataManager.Add(statistics, this);
            statistics.SetBaseGate(gateId);

            if ( displayAxisParameter != null )
            {
                displayAxisParameter.UpdateAxis(statistics);
            }
            // Blocks until the analysis engine's wait returns; indexing by EngineID.Value relies
            // on GetGateId having already accepted this analysis id.
            KaluzaComputeEngine.Current.Analyses[_DatasetObject.DataSet.EngineID.Value].Engine.Wait();
        }

        /// <summary>
        /// Deletes the engine statistics before unregistering the host; a call with disposing false
        /// does nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ( !disposing )
            {
                return;
            }
            DeleteComputeEngineDefinitions();
            ComputeEngineDataManager.Remove(this);
        }

        /// <summary>
        /// Looked up by id on each read rather than held, so it follows the ids cleared in
        /// DeleteComputeEngineDefinitions.
        /// </summary>
        internal IComputeEngineStatistics Statistics
        {
            get
            {
                return ComputedPlot.GetStatistics(_AnalysisId, _StatisticsId);
            }
        }

        public bool HasErrors
        {
            get
            {
                return _ErrorContainer.HasErrors;
            }
        }

        public IEnumerable<KaluzaException> PlotErrors
        {
            get
            {
                return _ErrorContainer.Errors;
            }
        }

        public override T Value
        {
            get
            {
                if ( _Values == null )
                {
                    throw new KaluzaException(PlotMessages.PlotInternalFormulaError);
                }
                return _ValueReader(_Values);
            }
        }

        /// <summary>
        /// Checks run in order: the analysis must exist, a null gate means ungated, a gate
        /// reporting a validation message throws that message, and the gate's engine id must belong
        /// to the analysis.
        /// </summary>
        private static int GetGateId(int? analysisId, Gate gate)
        {
            if (!ComputedPlot.IsAnalysis(analysisId))
            {
                throw new KaluzaException(PlotMessages.PlotInternalFormulaError);
            }
            if (gate == null)
            {
                return ComputeEngineConstants.Ungated;
            }
            ModelMessage isValid = gate.IsValid;
            if (isValid != null)
            {
                throw new KaluzaException(isValid);
            }
            if (!ComputedPlot.IsValidGateId(analysisId, gate.EngineID))
            {
                throw new KaluzaException(PlotMessages.PlotInternalFormulaError);
            }
            return gate.EngineID.Value;
        }

        /// <summary>
        /// Re-raises VisibleChanged with this resource as sender.
        /// </summary>
        private void PlotVisibleChanged(object sender, EventArgs e)
        {
            if ( VisibleChanged != null )
                VisibleChanged(this, e);
        }

        #region IComputeEngineDataHost Members

        /// <summary>
        /// The host reports itself visible to engine, interface and export alike.
        /// </summary>
        public bool IsComputeEngineVisible { get { return true; } }

        public bool IsUserInterfaceVisible { get { return true; } }

        public bool IsExport { get { return true; } }

        public void ClearErrors()
        {
        }

        public void InvalidateData()
        {
        }

        public bool UpdateComputeEngineDefinitions()
        {
            return true;
        }

        /// <summary>
        /// Statistics is read before the ids are cleared because the getter looks it up by them.
        /// Deletion then takes the analysis id from the statistics' own protocol.
        /// </summary>
        public void DeleteComputeEngineDefinitions()
        {
            IComputeEngineStatistics statistics = Statistics;
            _AnalysisId = null;
            _StatisticsId = null;
            if ( statistics == null )
            {
                return;
            }
            ComputeEngineDataManager.Remove(statistics);
            ComputedPlot.DeleteStatistics(statistics.Protocol.Analysis.Id, statistics.Id);
        }

        /// <summary>
        /// Non-null results are copied into a converter and rescaled to Parameter before being
        /// stored; Value then reads the converted copy.
        /// </summary>
        public void OnComputeEngineGetDataCompleted(ComputeEngineGetDataCompletedEventArgs e)
        {
            if (e.Values != null)
            {
                StatisticsValueConverter statisticsConvertObject = new StatisticsValueConverter(e.Values, Parameter);                
                statisticsConvertObject.ConvertValues();                
                _Values = statisticsConvertObject;
            }
            else
            {
                _Values = e.Values;
            }
        }

        /// <summary>
        /// True only for a Linear scale on a protocol whose CYT string matches a fixed instrument
        /// name, ignoring case. Any exception while reading these, such as a null Parameter or a
        /// Scale without a value, yields false.
        /// </summary>
        bool CheckIsAstriosDevice()
        {
            bool result = false;
            try
            {
                result = (Parameter.Scale.Value == Scale.Linear)
                    && _DatasetObject.Protocol.CYT.ToLower().Equals("MoFlo Astrios".ToLower());
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Engine errors reported here are discarded.
        /// </summary>
        public void OnComputeEngineUnhandledError(Exception ex)
        {
        }

        #endregion

        #region IComputeEngineDataHost Members

        public event EventHandler VisibleChanged;

        #endregion

        #region IDataHost Members

        public bool IsWaittingAsynResult
        {
            get { return true; }
        }

        #endregion
    }
}
