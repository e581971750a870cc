/*
 * Computes each off-diagonal spillover cell from median values in a pair of bright and dim gates
 * taken from a control sample. For each positive detector and each other detector it keeps four
 * compute-engine statistics: the positive measurement and the other detector's measurement, each
 * inside the bright gate and inside the dim gate. SetupSpillover reshapes the four grids to the
 * detector count, and column setup finds the gates and registers the statistics.
 * RefreshSpilloverData requests their data, SaveCompensationStatisticsValues stores arriving
 * values by statistics id, and CalculateSpilloverCell turns the four medians into a ratio. Missing
 * or invalid input writes 0.0, usually with an error message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Pane
{
    internal class PositiveNegativeCalculation : PositiveCompensationCalculation
    {
        /// <summary>
        /// Four parallel grids indexed [positiveIndex][detectorIndex], always resized together so
        /// the same indices are valid in each. The X grids hold statistics on the positive
        /// measurement, and the Y grids hold statistics on the other detector's measurement.
        /// </summary>
        private readonly List<List<CompensationStatistics>> BrightXSpilloverStatistics;
        private readonly List<List<CompensationStatistics>> DimXSpilloverStatistics;
        private readonly List<List<CompensationStatistics>> BrightYSpilloverStatistics;
        private readonly List<List<CompensationStatistics>> DimYSpilloverStatistics;

        public PositiveNegativeCalculation(CompensationPresenter presenter)
            : base(presenter)
        {
            BrightXSpilloverStatistics = new List<List<CompensationStatistics>>();
            DimXSpilloverStatistics = new List<List<CompensationStatistics>>();
            BrightYSpilloverStatistics = new List<List<CompensationStatistics>>();
            DimYSpilloverStatistics = new List<List<CompensationStatistics>>();
        }

        protected override double[,] SetupSpillover(Dictionary<int, EntryToAnalysisPair> controls)
        {
            // dirty is set only when the number of rows changes, and rows are reshaped only then,
            // because each row's length also follows Detectors.Count. Example: going from 3 to 4
            // detectors adds one empty row; then the three old rows get one new cell each and the
            // new row gets four.
            bool dirty = false;
            while (BrightXSpilloverStatistics.Count < Detectors.Count)
            {
                BrightXSpilloverStatistics.Add(new List<CompensationStatistics>());
                DimXSpilloverStatistics.Add(new List<CompensationStatistics>());
                BrightYSpilloverStatistics.Add(new List<CompensationStatistics>());
                DimYSpilloverStatistics.Add(new List<CompensationStatistics>());
                dirty = true;
            }
            while (BrightXSpilloverStatistics.Count > Detectors.Count)
            {
                int detectorIndex = BrightXSpilloverStatistics.Count - 1;
                // Disposes the row's statistics before removing the row. At this point the base
                // class still holds that row's analysis id, because base.SetupSpillover trims the
                // ids only at the end of this method.
                DisposeSpilloverStatistics(detectorIndex);
                BrightXSpilloverStatistics.RemoveAt(detectorIndex);
                DimXSpilloverStatistics.RemoveAt(detectorIndex);
                BrightYSpilloverStatistics.RemoveAt(detectorIndex);
                DimYSpilloverStatistics.RemoveAt(detectorIndex);
                dirty = true;
            }
            if (dirty)
            {
                for (int positive = 0; positive < BrightXSpilloverStatistics.Count; positive++)
                {
                    // Starts at the row's current length, so existing cells and their statistics
                    // are kept and each new cell is created for its own detector index.
                    for (int detector = BrightXSpilloverStatistics[positive].Count; detector < Detectors.Count; detector++)
                    {
                        BrightXSpilloverStatistics[positive].Add(new CompensationStatistics(detector));
                        DimXSpilloverStatistics[positive].Add(new CompensationStatistics(detector));
                        BrightYSpilloverStatistics[positive].Add(new CompensationStatistics(detector));
                        DimYSpilloverStatistics[positive].Add(new CompensationStatistics(detector));
                    }
                    while (BrightXSpilloverStatistics[positive].Count > Detectors.Count)
                    {
                        int detector = BrightXSpilloverStatistics[positive].Count - 1;
                        // Cells dropped when the detector count shrinks are disposed first, so
                        // their engine statistics are not left registered.
                        DisposeSpilloverStatistics(positive, detector);
                        BrightXSpilloverStatistics[positive].RemoveAt(detector);
                        DimXSpilloverStatistics[positive].RemoveAt(detector);
                        BrightYSpilloverStatistics[positive].RemoveAt(detector);
                        DimYSpilloverStatistics[positive].RemoveAt(detector);
                    }
                }
            }
            return base.SetupSpillover(controls);
        }

        protected override void SetupSpilloverColumnInner(int positiveIndex, Measurement positiveMeasurement, double[,] newSpillover, Dictionary<int, EntryToAnalysisPair> controls)
        {
            // The base call runs first. It records the control's analysis id and disposes stale
            // statistics when that analysis changed, so the cells set up below belong to the
            // current analysis.
            base.SetupSpilloverColumnInner(positiveIndex, positiveMeasurement, newSpillover, controls);
            for (int detectorIndex = 0; detectorIndex < Detectors.Count; detectorIndex++)
            {
                // The same control entry serves every cell in the column; First is the protocol
                // entry and Second is its analysis.
                var control = controls[positiveIndex];
                SetupSpilloverCell(positiveIndex, positiveMeasurement, detectorIndex, newSpillover, control);
            }
        }

        private void SetupSpilloverCell(int positiveIndex, Measurement positiveMeasurement, int detectorIndex, double[,] newSpillover, EntryToAnalysisPair control)
        {
            string positiveDetector = Detectors[positiveIndex];
            // The diagonal is fixed at 1.0 and needs no statistics.
            if (positiveIndex == detectorIndex)
            {
                newSpillover[positiveIndex, detectorIndex] = 1.0;
                return;
            }
            string detector = Detectors[detectorIndex];
            // The other detector must also be measured in the control's protocol. If it is not,
            // the cell cannot be computed, so its statistics are released and its value is 0.0.
            Measurement negativeMeasurement = GetCorrespondingMeasurement(detector, control.First.Protocol);
            if (negativeMeasurement == null)
            {
                Presenter.AddErrorMessage(PaneMessages.InvalidParameterMessage(detector, positiveDetector), -1);
                DisposeSpilloverStatistics(positiveIndex, detectorIndex);
                newSpillover[positiveIndex, detectorIndex] = 0.0;
                return;
            }
            // Gate names combine the positive and the other detector through a resource format.
            // CalculateSpilloverCell formats the same names again to quote them in its messages.
            string brightGateName = string.Format(CultureInfo.CurrentCulture, Resources.Autocompensation_BrightNameFormat, positiveDetector, detector);
            // Gates are looked up in the parent protocol, under the data set that matches the
            // control entry's position among the parent's children.
            DataSetRef dataSetRef = ParentEntry.Protocol.DataSetRefs.Find(ParentEntry.Children.IndexOf(control.First));
            Gate brightGate = ParentEntry.Protocol.Gates.Find(dataSetRef, brightGateName);
            // A null IsValid means the gate is usable. A missing gate or any validity message
            // stops the cell at 0.0.
            KaluzaMessage message = brightGate == null ? PaneMessages.GateNotFoundMessage(brightGateName) : brightGate.IsValid;
            if (message != null)
            {
                Presenter.AddErrorMessage(message, -1);
                DisposeSpilloverStatistics(positiveIndex, detectorIndex);
                newSpillover[positiveIndex, detectorIndex] = 0.0;
                return;
            }
            string dimGateName = string.Format(CultureInfo.CurrentCulture,Resources.Autocompensation_DimNameFormat, positiveDetector, detector);
            Gate dimGate = ParentEntry.Protocol.Gates.Find(dataSetRef, dimGateName);
            message = dimGate == null ? PaneMessages.GateNotFoundMessage(dimGateName) : dimGate.IsValid;
            if (message != null)
            {
                Presenter.AddErrorMessage(message, -1);
                DisposeSpilloverStatistics(positiveIndex, detectorIndex);
                newSpillover[positiveIndex, detectorIndex] = 0.0;
                return;
            }
            IComputeEngineAnalysis analysis = control.Second;
            // Each grid cell is bound to the control analysis with one gate and one measurement.
            // On this success path the newSpillover cell is left unwritten, so
            // CalculateSpilloverCell fills it later.
            IComputeEngineStatistics brightX = SetupCompensationStatistics(BrightXSpilloverStatistics[positiveIndex][detectorIndex], analysis, brightGate.EngineID.Value, positiveMeasurement);
            IComputeEngineStatistics dimX = SetupCompensationStatistics(DimXSpilloverStatistics[positiveIndex][detectorIndex], analysis, dimGate.EngineID.Value, positiveMeasurement);
            IComputeEngineStatistics brightY = SetupCompensationStatistics(BrightYSpilloverStatistics[positiveIndex][detectorIndex], analysis, brightGate.EngineID.Value, negativeMeasurement);
            IComputeEngineStatistics dimY = SetupCompensationStatistics(DimYSpilloverStatistics[positiveIndex][detectorIndex], analysis, dimGate.EngineID.Value, negativeMeasurement);
            // CalculateSpilloverCell reads only medians, so median computation must be enabled on
            // all four statistics.
            brightX.ComputeMedian = true;
            dimX.ComputeMedian = true;
            brightY.ComputeMedian = true;
            dimY.ComputeMedian = true;
        }

        protected override void CalculateSpilloverColumn(int positiveIndex, double[,] newSpillover)
        {
            for (int detectorIndex = 0; detectorIndex < Detectors.Count; detectorIndex++)
            {
                CalculateSpilloverCell(positiveIndex, detectorIndex, newSpillover);
            }
        }

        private void CalculateSpilloverCell(int positiveIndex, int detectorIndex, double[,] newSpillover)
        {
            // Only NaN cells are computed. Cells already set during setup, such as the 1.0
            // diagonal or a 0.0 after a failure, are kept as they are.
            if (!double.IsNaN(newSpillover[positiveIndex, detectorIndex]))
            {
                return;
            }
            string positive = Detectors[positiveIndex];
            string detector = Detectors[detectorIndex];
            string brightGateName = string.Format(CultureInfo.CurrentCulture, Resources.Autocompensation_BrightNameFormat, positive, detector);
            string dimGateName = string.Format(CultureInfo.CurrentCulture, Resources.Autocompensation_DimNameFormat, positive, detector);
            IComputeEngineStatisticsValues brightX = BrightXSpilloverStatistics[positiveIndex][detectorIndex].Values;
            // A null Values gives 0.0 with no error message, unlike a NaN median, which is
            // reported. The checks run in the order bright X, dim X, dim Y, bright Y, and the
            // first failure decides the outcome.
            if (brightX == null)
            {
                newSpillover[positiveIndex, detectorIndex] = 0.0;
                return;
            }
            if (double.IsNaN(brightX.Median))
            {
                Presenter.AddErrorMessage(PaneMessages.XMedianNaNMessage(brightGateName), -2);
                newSpillover[positiveIndex, detectorIndex] = 0.0;
                return;
            }
            IComputeEngineStatisticsValues dimX = DimXSpilloverStatistics[positiveIndex][detectorIndex].Values;
            if (dimX == null)
            {
                newSpillover[positiveIndex, detectorIndex] = 0.0;
                return;
            }
            if (double.IsNaN(dimX.Median))
            {
                Presenter.AddErrorMessage(PaneMessages.XMedianNaNMessage(dimGateName), -2);
                newSpillover[positiveIndex, detectorIndex] = 0.0;
                return;
            }
            // The Y messages name the gate whose other-detector median is NaN, matching the X
            // messages above.
            IComputeEngineStatisticsValues dimY = DimYSpilloverStatistics[positiveIndex][detectorIndex].Values;
            if (dimY == null)
            {
                newSpillover[positiveIndex, detectorIndex] = 0.0;
                return;
            }
            if (double.IsNaN(dimY.Median))
            {
                Presenter.AddErrorMessage(PaneMessages.YMedianNaNMessage(dimGateName), -2);
                newSpillover[positiveIndex, detectorIndex] = 0.0;
                return;
            }
            IComputeEngineStatisticsValues brightY = BrightYSpilloverStatistics[positiveIndex][detectorIndex].Values;
            if (brightY == null)
            {
                newSpillover[positiveIndex, detectorIndex] = 0.0;
                return;
            }
            if (double.IsNaN(brightY.Median))
            {
                Presenter.AddErrorMessage(PaneMessages.YMedianNaNMessage(brightGateName), -2);
                newSpillover[positiveIndex, detectorIndex] = 0.0;
                return;
            }
            // Spillover is the rise in the other detector's median per unit rise in the positive
            // detector's median, going from the dim gate to the bright gate. Example: brightX
            // 10000, dimX 200, brightY 1180 and dimY 200 give 980 / 9800 = 0.1.
            double numerator = brightY.Median - dimY.Median;
            double denominator = brightX.Median - dimX.Median;
            // Equal bright and dim X medians would divide by zero, so the cell is reported and set
            // to 0.0.
            if (DoubleUtilities.IsZero(denominator))
            {
                Presenter.AddErrorMessage(PaneMessages.BrightEqualsDimMessage(brightGateName, dimGateName), -2);
                newSpillover[positiveIndex, detectorIndex] = 0.0;
                return;
            }
            double newValue = numerator / denominator;
            // Ratios the presenter rejects are reported and replaced by 0.0 rather than stored.
            if (CompensationPresenter.CheckSpilloverValid(newValue) == InputState.Error)
            {
                Presenter.AddErrorMessage(PaneMessages.OutOfRangeMessage(brightGateName, dimGateName), -2);
                newSpillover[positiveIndex, detectorIndex] = 0.0;
                return;
            }
            newSpillover[positiveIndex, detectorIndex] = newValue;
        }

        protected override void RefreshSpilloverData(int positiveIndex)
        {
            // The analysis comes from the recorded id and may be null. Each statistic that
            // GetCompensationStatistics resolves gets an asynchronous data request, and null
            // results are skipped.
            IComputeEngineAnalysis analysis = GetDetectorAnalysis(positiveIndex);
            for (int detectorIndex = 0; detectorIndex < BrightXSpilloverStatistics[positiveIndex].Count; detectorIndex++)
            {
                IComputeEngineStatistics statistics = GetCompensationStatistics(analysis, BrightXSpilloverStatistics[positiveIndex][detectorIndex]);
                statistics?.GetDataAsync();
                statistics = GetCompensationStatistics(analysis, DimXSpilloverStatistics[positiveIndex][detectorIndex]);
                statistics?.GetDataAsync();
                statistics = GetCompensationStatistics(analysis, BrightYSpilloverStatistics[positiveIndex][detectorIndex]);
                statistics?.GetDataAsync();
                statistics = GetCompensationStatistics(analysis, DimYSpilloverStatistics[positiveIndex][detectorIndex]);
                statistics?.GetDataAsync();
            }
        }

        protected override bool SaveCompensationStatisticsValues(IComputeEngineStatistics statistics, IComputeEngineStatisticsValues values)
        {
            // Searches row by row through the four grids and stores the values in the first cell
            // whose statistics id matches. The extra null check keeps a statistic without an id
            // from matching cells that have none. Statistics that match nothing go to the base
            // class.
            for (int positive = 0; positive < BrightXSpilloverStatistics.Count; positive++)
            {
                List<CompensationStatistics> list = BrightXSpilloverStatistics[positive];
                int index = list.FindIndex(s => s.Id == statistics.Id && s.Id != null);
                if (index >= 0)
                {
                    BrightXSpilloverStatistics[positive][index].Values = values;
                    return true;
                }
                list = DimXSpilloverStatistics[positive];
                index = list.FindIndex(s => s.Id == statistics.Id && s.Id != null);
                if (index >= 0)
                {
                    DimXSpilloverStatistics[positive][index].Values = values;
                    return true;
                }
                list = BrightYSpilloverStatistics[positive];
                index = list.FindIndex(s => s.Id == statistics.Id && s.Id != null);
                if (index >= 0)
                {
                    BrightYSpilloverStatistics[positive][index].Values = values;
                    return true;
                }
                list = DimYSpilloverStatistics[positive];
                index = list.FindIndex(s => s.Id == statistics.Id && s.Id != null);
                if (index >= 0)
                {
                    DimYSpilloverStatistics[positive][index].Values = values;
                    return true;
                }
            }
            return base.SaveCompensationStatisticsValues(statistics, values);
        }

        protected override bool IsCompensationStatistics(IComputeEngineStatistics statistics)
        {
            // Uses the same id match as SaveCompensationStatisticsValues, so both agree on which
            // statistics belong to these grids.
            return BrightXSpilloverStatistics.Any(list => list.FindIndex(s => s.Id == statistics.Id && s.Id != null) >= 0)
                || DimXSpilloverStatistics.Any(list => list.FindIndex(s => s.Id == statistics.Id && s.Id != null) >= 0)
                || BrightYSpilloverStatistics.Any(list => list.FindIndex(s => s.Id == statistics.Id && s.Id != null) >= 0)
                || DimYSpilloverStatistics.Any(list => list.FindIndex(s => s.Id == statistics.Id && s.Id != null) >= 0)
                || base.IsCompensationStatistics(statistics);
        }

        protected override void DisposeSpilloverStatistics(int positiveIndex)
        {
            // Resolves the row's analysis once, then releases all four statistics of every cell in
            // the row. The cells stay in the grids; only their statistics are disposed.
            IComputeEngineAnalysis analysis = GetDetectorAnalysis(positiveIndex);
            for (int detectorIndex = 0; detectorIndex < BrightXSpilloverStatistics[positiveIndex].Count; detectorIndex++)
            {
                DisposeSpilloverStatistics(analysis, positiveIndex, detectorIndex);
            }
        }

        private void DisposeSpilloverStatistics(int positiveIndex, int detectorIndex)
        {
            // The analysis is looked up from the recorded id, which is why callers dispose before
            // that id is replaced or trimmed.
            IComputeEngineAnalysis analysis = GetDetectorAnalysis(positiveIndex);
            DisposeSpilloverStatistics(analysis, positiveIndex, detectorIndex);
        }

        private void DisposeSpilloverStatistics(IComputeEngineAnalysis analysis, int positiveIndex, int detectorIndex)
        {
            // All four grids are disposed together for the same cell, so they stay in step.
            DisposeCompensationStatistics(analysis, BrightXSpilloverStatistics[positiveIndex][detectorIndex]);
            DisposeCompensationStatistics(analysis, DimXSpilloverStatistics[positiveIndex][detectorIndex]);
            DisposeCompensationStatistics(analysis, BrightYSpilloverStatistics[positiveIndex][detectorIndex]);
            DisposeCompensationStatistics(analysis, DimYSpilloverStatistics[positiveIndex][detectorIndex]);
        }
    }
}
