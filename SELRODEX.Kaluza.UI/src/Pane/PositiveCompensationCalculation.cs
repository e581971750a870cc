/*
 * Tracks, for each positive detector index, the id of the compute-engine control analysis its
 * spillover statistics were set up against, so derived calculations can tie their statistics to
 * it. SetupSpillover sizes the id list to the detector count before the base setup runs. Each
 * column setup swaps in the control's id, and refresh, cleanup and analysis lookup all go through
 * this list by positive index.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Pane
{
    internal abstract class PositiveCompensationCalculation : CompensationCalculation
    {
        /// <summary>
        /// One entry per positive detector index; null means no analysis is recorded for that
        /// column.
        /// </summary>
        private readonly List<int?> _SpilloverAnalysisIds;

        protected PositiveCompensationCalculation(CompensationPresenter presenter)
            : base(presenter)
        {
            _SpilloverAnalysisIds = new List<int?>();
        }

        protected override double[,] SetupSpillover(Dictionary<int, EntryToAnalysisPair> controls)
        {
            // Pads with nulls or trims from the end so every positive index used later is in
            // range. Trimmed entries are not disposed here; the derived calculation disposes its
            // statistics before calling this, while the ids still exist.
            while (_SpilloverAnalysisIds.Count < Detectors.Count)
            {
                _SpilloverAnalysisIds.Add(null);
            }
            while (_SpilloverAnalysisIds.Count > Detectors.Count)
            {
                int detectorIndex = _SpilloverAnalysisIds.Count - 1;
                _SpilloverAnalysisIds.RemoveAt(detectorIndex);
            }
            return base.SetupSpillover(controls);
        }

        protected override void SetupSpilloverColumnInner(int positiveIndex, Measurement positiveMeasurement, double[,] newSpillover, Dictionary<int, EntryToAnalysisPair> controls)
        {
            IComputeEngineAnalysis control = controls[positiveIndex].Second;
            int? analysisId = _SpilloverAnalysisIds[positiveIndex];
            // The same non-null analysis as last time keeps the existing statistics; a null id
            // always forces a reset.
            if (analysisId == control.Id && analysisId != null)
            {
                return;
            }
            // Dispose before storing the new id: disposal finds the analysis through the stored
            // id, so it must still reach the old analysis that owns those statistics.
            DisposeSpilloverStatistics(positiveIndex);
            _SpilloverAnalysisIds[positiveIndex] = control.Id;
        }

        protected override void RefreshSpilloverData()
        {
            for (int positive = 0; positive < _SpilloverAnalysisIds.Count; positive++)
            {
                RefreshSpilloverData(positive);
            }
        }

        protected abstract void RefreshSpilloverData(int positiveIndex);

        protected override void CleanupSpillover()
        {
            // Disposes each column while its id is still recorded, and only then empties the list.
            for (int positive = 0; positive < _SpilloverAnalysisIds.Count; positive++)
            {
                DisposeSpilloverStatistics(positive);
            }
            _SpilloverAnalysisIds.Clear();
        }

        protected IComputeEngineAnalysis GetDetectorAnalysis(int positiveIndex)
        {
            IComputeEngine computeEngine = KaluzaComputeEngine.Current;
            int? analysisId = _SpilloverAnalysisIds[positiveIndex];
            // Returns null when no id is recorded or the engine no longer holds that analysis, so
            // callers must handle a missing analysis.
            if (analysisId == null || !computeEngine.Analyses.Contains(analysisId.Value))
            {
                return null;
            }
            return computeEngine.Analyses[analysisId.Value];
        }
    }
}
