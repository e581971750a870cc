using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Computes the spillover matrix of a compensation entry from its single-stain controls: each
    /// compensated detector is a positive whose control child gives one column of the matrix. The
    /// statistics are requested on the compute engine, the algorithm of the subclass turns them
    /// into spillover values, and a changed matrix is applied to the entry through the presenter.
    /// Errors found while setting up go to the presenter at locus -1, errors of the calculation at
    /// locus -2.
    /// </summary>
    internal abstract class CompensationCalculation : IDisposable
    {
        /// <summary>
        /// The range that the statistics axes are scaled to, whatever the range of the measurement.
        /// </summary>
        private const double StatisticsDisplayRange = 1024.0;

        private double[,] _SetupSpillover;

        private bool _Disposed;

        #region CompensationStatistics

        /// <summary>
        /// One statistics object on the compute engine, known by its id, and the values it returned.
        /// </summary>
        internal class CompensationStatistics
        {
            public CompensationStatistics(int detectorIndex)
            {
                DetectorIndex = detectorIndex;
            }

            /// <summary>
            /// Gets the index of the detector whose measurement the statistics read.
            /// </summary>
            public int DetectorIndex { get; private set; }

            /// <summary>
            /// Gets or sets the id of the statistics on the engine; null when none is set up.
            /// </summary>
            public int? Id { get; set; }

            /// <summary>
            /// Gets or sets the values returned; null until they arrive.
            /// </summary>
            public IComputeEngineStatisticsValues Values { get; set; }

            /// <summary>
            /// Gets or sets the range of the measurement read, the unit of the engine's mean: a
            /// share of it, such as the autofluorescence, is in the mean's unit.
            /// </summary>
            public double DisplayRange { get; set; }
        }

        #endregion

        #region Object Construction

        protected CompensationCalculation(CompensationPresenter presenter)
        {
            Presenter = presenter;
            ParentEntry = presenter.SelectedEntry;
            Detectors = new List<string>();
        }

        /// <summary>
        /// Creates the calculation that the algorithm of the entry names; the positives-only
        /// calculation serves every algorithm without one of its own.
        /// </summary>
        public static CompensationCalculation ConstructCalculatorFor(CompensationAlgorithm algorithm, CompensationPresenter presenter)
        {
            switch (algorithm)
            {
                case CompensationAlgorithm.PositiveNegative:
                    return new PositiveNegativeCalculation(presenter);
                case CompensationAlgorithm.PositiveWithAutofluorescence:
                    return new PositivesOnlyWithAutofluorescenceCalculation(presenter);
                default:
                    return new PositivesOnlyCalculation(presenter);
            }
        }

        #endregion

        #region Properties

        protected CompensationPresenter Presenter { get; private set; }

        /// <summary>
        /// Gets the compensation entry whose children are the controls.
        /// </summary>
        protected WorklistEntry ParentEntry { get; private set; }

        /// <summary>
        /// Gets the compensated detectors, in the order of the matrix rows and columns.
        /// </summary>
        protected IList<string> Detectors { get; private set; }

        #endregion

        #region Calculation

        /// <summary>
        /// Sets the statistics up for the controls of the entry, waits for their values, and
        /// applies the spillover they give.
        /// </summary>
        public void PrepareCalculation()
        {
            Presenter.ClearErrorMessages(-1);
            Detectors = ParentEntry.Protocol.Compensation.CompensatedDetectorNames.ToList();

            _SetupSpillover = SetupSpillover(FindControls());
            RefreshSpilloverData();
            // The requests run on the engine thread; waiting lets their completion handlers store
            // the values before the matrix is calculated.
            KaluzaComputeEngine.Current.Wait();
            CalculateSpillover();
        }

        /// <summary>
        /// Pairs each compensated detector with the control child assigned to it and that child's
        /// analysis on the compute engine.
        /// </summary>
        private Dictionary<int, EntryToAnalysisPair> FindControls()
        {
            var controls = new Dictionary<int, EntryToAnalysisPair>();
            IComputeEngine engine = KaluzaComputeEngine.Current;
            foreach (WorklistEntry child in ParentEntry.Children)
            {
                if (child.ComponentType != ComponentType.CompensationControl || string.IsNullOrEmpty(child.ControlDetector))
                    continue;

                int positiveIndex = IndexOfDetector(child.ControlDetector);
                int? engineId = child.DataSet.EngineID;
                if (positiveIndex < 0 || controls.ContainsKey(positiveIndex) || engineId == null || !engine.Analyses.Contains(engineId.Value))
                    continue;

                controls.Add(positiveIndex, new EntryToAnalysisPair(child, engine.Analyses[engineId.Value]));
            }
            return controls;
        }

        private int IndexOfDetector(string detector)
        {
            for (int i = 0; i < Detectors.Count; i++)
            {
                if (Detector.NameComparer.Equals(Detectors[i], detector))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Builds the matrix that the calculation starts from: NaN in every cell still to be
        /// calculated, the default column for a positive without a usable control.
        /// </summary>
        protected virtual double[,] SetupSpillover(Dictionary<int, EntryToAnalysisPair> controls)
        {
            int count = Detectors.Count;
            var spillover = new double[count, count];
            for (int positive = 0; positive < count; positive++)
            {
                for (int detector = 0; detector < count; detector++)
                {
                    spillover[positive, detector] = double.NaN;
                }
            }

            for (int positive = 0; positive < count; positive++)
            {
                EntryToAnalysisPair control;
                if (!controls.TryGetValue(positive, out control))
                {
                    Presenter.AddErrorMessage(PaneMessages.NoControlDataSetFoundMessage(Detectors[positive]), -1);
                    DisposeSpilloverStatistics(positive);
                    SetupSpilloverColumnDefault(positive, spillover);
                    continue;
                }

                Measurement positiveMeasurement = GetCorrespondingMeasurement(Detectors[positive], control.First.Protocol);
                if (positiveMeasurement == null)
                {
                    Presenter.AddErrorMessage(PaneMessages.InvalidParameterMessage(Detectors[positive], Detectors[positive]), -1);
                    DisposeSpilloverStatistics(positive);
                    SetupSpilloverColumnDefault(positive, spillover);
                    continue;
                }

                SetupSpilloverColumnInner(positive, positiveMeasurement, spillover, controls);
            }
            return spillover;
        }

        /// <summary>
        /// Sets up the statistics of one positive's column.
        /// </summary>
        protected virtual void SetupSpilloverColumnInner(int positiveIndex, Measurement positiveMeasurement, double[,] newSpillover, Dictionary<int, EntryToAnalysisPair> controls)
        {
        }

        /// <summary>
        /// Requests the values of every statistics set up.
        /// </summary>
        protected abstract void RefreshSpilloverData();

        /// <summary>
        /// Fills the cells of one positive's column that are still NaN.
        /// </summary>
        protected abstract void CalculateSpilloverColumn(int positiveIndex, double[,] newSpillover);

        /// <summary>
        /// Releases the statistics of one positive's column.
        /// </summary>
        protected abstract void DisposeSpilloverStatistics(int positiveIndex);

        /// <summary>
        /// Releases every statistics set up.
        /// </summary>
        protected abstract void CleanupSpillover();

        /// <summary>
        /// Stores values that arrived for a statistics of this calculation; false when the
        /// statistics is not one of them.
        /// </summary>
        protected virtual bool SaveCompensationStatisticsValues(IComputeEngineStatistics statistics, IComputeEngineStatisticsValues values)
        {
            return false;
        }

        /// <summary>
        /// Gets whether the statistics is one of this calculation's.
        /// </summary>
        protected virtual bool IsCompensationStatistics(IComputeEngineStatistics statistics)
        {
            return false;
        }

        /// <summary>
        /// Calculates the matrix from the values that arrived and applies it when it differs from
        /// the entry's.
        /// </summary>
        private void CalculateSpillover()
        {
            Presenter.ClearErrorMessages(-2);
            var spillover = (double[,])_SetupSpillover.Clone();
            for (int positive = 0; positive < Detectors.Count; positive++)
            {
                CalculateSpilloverColumn(positive, spillover);
            }
            ApplySpillover(spillover);
        }

        private void ApplySpillover(double[,] spillover)
        {
            Protocol protocol = ParentEntry.Protocol;
            var action = new CompoundAction(Properties.Resources.SetSpilloverValueAction_Description);
            for (int positive = 0; positive < Detectors.Count; positive++)
            {
                for (int detector = 0; detector < Detectors.Count; detector++)
                {
                    double value = spillover[positive, detector];
                    // An unchanged matrix makes no action, so the model change that applying causes
                    // does not start another calculation that changes it again. The model holds the
                    // spillover of a positive into a detector as Spillover[detector, positive].
                    if (double.IsNaN(value) || DoubleUtilities.AreClose(value, protocol.Compensation.Spillover[Detectors[detector], Detectors[positive]]))
                        continue;

                    var selection = new DetectorSpilloverSelection(protocol.Detectors[Detectors[detector]], protocol.Detectors[Detectors[positive]])
                    {
                        Presenter = Presenter
                    };
                    action.Add(new SetSpilloverValueAction(selection, value));
                }
            }

            if (action.Actions.Count == 0)
                return;

            Presenter.Model.Execute(action);
            Presenter.ApplyCalculatedCompensationMatrix();
        }

        #endregion

        #region Helpers for the algorithms

        /// <summary>
        /// Sets one positive's column to the identity column: 1 on the diagonal, 0 elsewhere.
        /// </summary>
        public static void SetupSpilloverColumnDefault(int positiveIndex, double[,] spillover)
        {
            for (int detector = 0; detector < spillover.GetLength(1); detector++)
            {
                spillover[positiveIndex, detector] = positiveIndex == detector ? 1.0 : 0.0;
            }
        }

        /// <summary>
        /// Gets the first valid measurement of a detector in a protocol; null when the protocol
        /// lacks the detector or it has no valid measurement.
        /// </summary>
        public static Measurement GetCorrespondingMeasurement(string detector, Protocol protocol)
        {
            Detector found = protocol.Detectors.FirstOrDefault(d => Detector.NameComparer.Equals(d.Name, detector));
            return found == null ? null : found.Measurements.FirstOrDefault(m => m.IsValid);
        }

        /// <summary>
        /// Sets a statistics up on the analysis for a gate and a measurement, creating it the
        /// first time, and clears the values it held.
        /// </summary>
        protected IComputeEngineStatistics SetupCompensationStatistics(CompensationStatistics compensationStatistics, IComputeEngineAnalysis analysis, int gateId, Measurement measurement)
        {
            IComputeEngineStatistics statistics = GetCompensationStatistics(analysis, compensationStatistics);
            if (statistics == null)
            {
                statistics = analysis.Protocol.CreateStatistics();
                statistics.GetDataCompleted += StatisticsGetDataCompleted;
                compensationStatistics.Id = statistics.Id;
            }

            statistics.SetBaseGate(gateId);
            statistics.Axes[0].SetParameter(measurement.ID);
            statistics.Axes[0].SetTransformation(ComputeEngineTransformationType.LinearScale,
                new[] { DoubleUtilities.IsZero(measurement.Range) ? 0.0 : StatisticsDisplayRange / measurement.Range, 0.0 });
            compensationStatistics.DisplayRange = measurement.Range;
            compensationStatistics.Values = null;
            return statistics;
        }

        /// <summary>
        /// Gets the statistics on the analysis; null when the analysis or the statistics is gone.
        /// </summary>
        protected static IComputeEngineStatistics GetCompensationStatistics(IComputeEngineAnalysis analysis, CompensationStatistics compensationStatistics)
        {
            if (analysis == null || compensationStatistics.Id == null || !analysis.Protocol.Statistics.Contains(compensationStatistics.Id.Value))
                return null;
            return analysis.Protocol.Statistics[compensationStatistics.Id.Value];
        }

        /// <summary>
        /// Releases the statistics on the engine and forgets its id and values.
        /// </summary>
        protected void DisposeCompensationStatistics(IComputeEngineAnalysis analysis, CompensationStatistics compensationStatistics)
        {
            IComputeEngineStatistics statistics = GetCompensationStatistics(analysis, compensationStatistics);
            if (statistics != null)
            {
                statistics.GetDataCompleted -= StatisticsGetDataCompleted;
                statistics.Dispose();
            }
            compensationStatistics.Id = null;
            compensationStatistics.Values = null;
        }

        private void StatisticsGetDataCompleted(object sender, ComputeEngineGetDataCompletedEventArgs e)
        {
            var statistics = sender as IComputeEngineStatistics;
            if (_Disposed || statistics == null || !IsCompensationStatistics(statistics))
                return;
            SaveCompensationStatisticsValues(statistics, e.Values);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (_Disposed)
                return;
            CleanupSpillover();
            _Disposed = true;
        }

        #endregion
    }
}
