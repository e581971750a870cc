/*
 * Sorts the children of a selected worklist entry into single-stain, autofluorescence,
 * verification and sample controls, using per-detector event statistics from the compute engine.
 * Execute picks a master child, keeps the children whose compensation matches it, and gets the
 * mean and maximum of each compensated detector for each of them; entries whose statistics fail
 * are dropped. Unique detector proposals become single controls, then the entries with the lowest
 * score spread and lowest relative spread can become autofluorescence and verification controls. A
 * second single-control pass follows, and the rest become sample controls. The statistics objects
 * live in instance fields, so create, fetch and dispose run in that order for one entry at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
// For translation
using Resources = SELRODEX.Kaluza.UI.Properties.Resources;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    [Serializable]
    public class DoControlAssignmentAction : BaseAction
    {
        /// <summary>
        /// Per-entry summary of the detector scores. ProposedAssignment is the detector with the
        /// highest score, B is the mean of the scores and A their population standard deviation.
        /// </summary>
        private class AssignmentStatistics
        {
            public String ProposedAssignment { get; set; }
            public Double A { get; set; }
            public Double B { get; set; }
            /// <summary>
            /// For scores 10, 40 and 10, B is 20, A is about 14.14 and C about 0.71. A zero B gives
            /// NaN, and because a greater-than test against NaN is false, such an entry is never
            /// picked in AssignVerification.
            /// </summary>
            public Double C
            {
                get
                {
                    return (DoubleUtilities.IsZero(B)) ? Double.NaN : (A / B);
                }
            }
        }

        /// <summary>
        /// Each detector is scaled linearly by 1024 divided by its measurement range before mean
        /// and max are taken, so detectors with different ranges give comparable scores. A range of
        /// 262144 gives a factor of 0.00390625; a zero range gives 0.
        /// </summary>
        private const Double PseudoDisplayRange = 1024.0;

        /// <summary>
        /// Filled by StatisticsGetDataCompleted in the same slot order as DetectorStatistics. A
        /// slot that stays null makes the entry fail.
        /// </summary>
        [NonSerialized]
        private IComputeEngineStatisticsValues[] DetectorStatisticsValues;
        /// <summary>
        /// Holds one statistics object per detector only while GenerateStatistics runs;
        /// DisposeDetectorStatistics sets it back to null.
        /// </summary>
        [NonSerialized]
        private IComputeEngineStatistics[] DetectorStatistics;

        public DoControlAssignmentAction(WorklistModelSelection selection)
          : base(selection) { }

        public override String Description
        {
            get
            {
                return Properties.Resources.DoControlAssignmentAction_Description;
            }
        }

        public WorklistModelSelection Selection
        {
            get { return (WorklistModelSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            WorklistEntry selected = Selection.Entry;

            MouseUtilities.BeginLongOperation();
            int masterIndex = FindMaster(selected);
            if (masterIndex == -1)
            {
                throw new KaluzaException(CommonMessages.DoControlAssignment_NoEventDataError);
            }
            WorklistEntry master = selected.Children[masterIndex];
            // Every child with matching compensation is reconsidered, whatever component type it
            // already has.
            List<WorklistEntry> entries = selected.Children.Where(we => we.Protocol.IsCompensationMatch(master.Protocol))
                                                           .ToList();
            // A separate list is built so AssignSingleControls can remove detectors without
            // changing the master's compensation.
            List<String> remainingDetectors = new List<String>();
            foreach (String detector in master.Protocol.Compensation.CompensatedDetectorNames)
            {
                remainingDetectors.Add(detector);
            }
            if (remainingDetectors.Count == 0)
            {
                throw new KaluzaException(CommonMessages.DoControlAssignment_NoDetectorsError);
            }

            Dictionary<WorklistEntry, AssignmentStatistics> entryStatistics = new Dictionary<WorklistEntry, AssignmentStatistics>();

            // Entries whose statistics cannot be computed leave the candidate list and keep their
            // current component type.
            List<WorklistEntry> dropped = entries.Where(we => !GenerateStatistics(we, entryStatistics, remainingDetectors)).ToList();
            foreach (WorklistEntry we in dropped)
            {
                entries.Remove(we);
            }
            if (entries.Count == 0)
            {
                throw new KaluzaException(CommonMessages.DoControlAssignment_UnableToProcessError);
            }

            AssignSingleControls(entries, remainingDetectors, entryStatistics);
            // The thresholds use the detector count left after the first single-control pass. With
            // 3 detectors left and 5 entries, an autofluorescence control is taken, leaving 4
            // entries; since 4 is more than 3, a verification control is taken too.
            if (entries.Count >= (remainingDetectors.Count + 2))
            {
                AssignAutofluorescence(entries, entryStatistics);
            }
            if (entries.Count > remainingDetectors.Count)
            {
                AssignVerification(entries, entryStatistics);
            }
            // This pass can succeed where the first did not. If two entries proposed the same
            // detector and one became the autofluorescence or verification control, the other one
            // is now unique.
            AssignSingleControls(entries, remainingDetectors, entryStatistics);
            foreach (WorklistEntry we in entries)
            {
                we.ComponentType = ComponentType.SampleControl;
            }

            // are any controls now identified?
            Boolean anyIdentifiedControls = selected.Children.Any(we => we.ComponentType != ComponentType.SampleControl);
            if (!anyIdentifiedControls)
            {
                throw new KaluzaException(CommonMessages.DoControlAssignment_CouldNotIdentifyError);
            }
        }

        /// <summary>
        /// Returns the index of the first child that is not a sample control. If there is none, it
        /// returns the first child with event data, or -1 if no child has data. For example,
        /// [sample without data, sample with data, single control] gives 2, and [sample without
        /// data, sample with data] gives 1.
        /// </summary>
        private static Int32 FindMaster(WorklistEntry selected)
        {
            Int32 masterIndex = -1;
            Int32 firstDataIndex = -1;

            // find the first data and first control (if any)
            for (Int32 idx = 0; idx < selected.Children.Count; ++idx)
            {
                if (selected.Children[idx].HasEventData && (firstDataIndex == -1))
                {
                    firstDataIndex = idx;
                }
                if (selected.Children[idx].ComponentType != ComponentType.SampleControl)
                {
                    masterIndex = idx;
                    break;
                }
            }

            // if no controls, choose the first with data
            if (masterIndex == -1)
            {
                masterIndex = firstDataIndex;
            }

            return masterIndex;
        }

        /// <summary>
        /// Picks the candidate with the lowest C, the earlier one on ties because the comparison is
        /// strict, and removes it from the candidates.
        /// </summary>
        private static void AssignVerification(ICollection<WorklistEntry> controls,
                                               IDictionary<WorklistEntry, AssignmentStatistics> entryStatistics)
        {
            if (controls.Count == 0)
            {
                return;
            }
            Double bestResult = Double.MaxValue;
            WorklistEntry bestControl = null;
            foreach (WorklistEntry we in controls)
            {
                if (bestResult > entryStatistics[we].C)
                {
                    bestResult = entryStatistics[we].C;
                    bestControl = we;
                }
            }
            bestControl.ComponentType = ComponentType.VerificationControl;
            controls.Remove(bestControl);
        }

        /// <summary>
        /// Picks the candidate with the lowest A, the smallest spread across its detector scores,
        /// the earlier one on ties, and removes it from the candidates.
        /// </summary>
        private static void AssignAutofluorescence(ICollection<WorklistEntry> controls,
                                                   IDictionary<WorklistEntry, AssignmentStatistics> entryStatistics)
        {
            if (controls.Count == 0)
            {
                return;
            }
            Double bestResult = Double.MaxValue;
            WorklistEntry bestControl = null;
            foreach (WorklistEntry we in controls)
            {
                if (bestResult > entryStatistics[we].A)
                {
                    bestResult = entryStatistics[we].A;
                    bestControl = we;
                }
            }
            bestControl.ComponentType = ComponentType.AutofluorescenceControl;
            controls.Remove(bestControl);
        }

        /// <summary>
        /// A detector becomes a single control only when exactly one candidate proposes it; two or
        /// more proposals for the same detector leave all of them unassigned.
        /// </summary>
        private static void AssignSingleControls(ICollection<WorklistEntry> controls,
                                                 ICollection<String> remainingDetectors,
                                                 IDictionary<WorklistEntry, AssignmentStatistics> entryStatistics)
        {
            List<String> used = new List<String>();
            WorklistEntry unique;
            foreach (String detector in remainingDetectors)
            {
                if (controls.Count(e => String.Equals(entryStatistics[e].ProposedAssignment, detector)) == 1)
                {
                    unique = controls.First(e => String.Equals(entryStatistics[e].ProposedAssignment, detector));
                    unique.ComponentType = ComponentType.SingleControl;
                    unique.ControlDetector = detector;
                    controls.Remove(unique);
                    used.Add(detector);
                }
            }
            // Detectors are removed after the loop because removing from remainingDetectors while
            // enumerating it would throw.
            foreach (String detector in used)
            {
                remainingDetectors.Remove(detector);
            }
        }

        /// <summary>
        /// Any exception while querying the engine counts the entry as failed, including a missing
        /// EngineID value or a detector not found in the protocol. The finally block releases the
        /// statistics objects in every case.
        /// </summary>
        private Boolean GenerateStatistics(WorklistEntry we,
                                           IDictionary<WorklistEntry, AssignmentStatistics> entryStatistics,
                                           IList<String> detectors)
        {
            try
            {
                IComputeEngineAnalysis analysis = KaluzaComputeEngine.Current.Analyses[we.DataSet.EngineID.Value];
                CreateDetectorStatistics(analysis, we, detectors);
                GetDetectorStatisticsValues();
                AssignmentStatistics results = new AssignmentStatistics();
                Boolean resultValid = ProposeDetectorAssignment(detectors, results);
                if (!resultValid)
                {
                    return false;
                }
                entryStatistics.Add(we, results);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                DisposeDetectorStatistics();
            }
        }

        private void CreateDetectorStatistics(IComputeEngineAnalysis analysis,
                                              WorklistEntry entry,
                                              IList<String> detectors)
        {
            DetectorStatistics = new IComputeEngineStatistics[detectors.Count];
            for (Int32 idx = 0; idx < detectors.Count; ++idx)
            {
                String detector = detectors[idx];
                // Detectors are matched here with ordinal == and not with Detector.NameComparer,
                // and the first valid measurement is used. No match throws, which
                // GenerateStatistics catches.
                Measurement measurement = entry.Protocol.Detectors.First(d => d.Name == detector)
                                                                  .Measurements.First(m => m.IsValid);
                IComputeEngineStatistics statistics = analysis.Protocol.CreateStatistics();
                // Storing the object before configuring it lets DisposeDetectorStatistics release
                // it if a later step throws. Slots not reached stay null.
                DetectorStatistics[idx] = statistics;
                statistics.ComputeArithmeticMean = true;
                statistics.ComputeMax = true;
                statistics.Axes[0].SetParameter(measurement.ID);
                statistics.Axes[0].SetTransformation(ComputeEngineTransformationType.LinearScale,
                                                     new Double[] { DoubleUtilities.IsZero(measurement.Range) ? 0 :
                                                     (PseudoDisplayRange / measurement.Range), 0.0 });
                statistics.GetDataCompleted += StatisticsGetDataCompleted;
            }
        }

        private void GetDetectorStatisticsValues()
        {
            DetectorStatisticsValues = new IComputeEngineStatisticsValues[DetectorStatistics.Length];
            foreach (IComputeEngineStatistics statistics in DetectorStatistics)
            {
                statistics.GetDataAsync();
            }
            // Wait is called so the values filled in by the completion handler are in place before
            // ProposeDetectorAssignment reads them.
            KaluzaComputeEngine.Current.Wait();
        }

        private void StatisticsGetDataCompleted(object sender, ComputeEngineGetDataCompletedEventArgs e)
        {
            IComputeEngineStatistics statistics = sender as IComputeEngineStatistics;
            if (statistics == null)
            {
                return;
            }
            for (Int32 idx = 0; idx < DetectorStatistics.Length; ++idx)
            {
                // The sender is matched by reference to find its slot, because asynchronous
                // completions need not arrive in request order.
                if (ReferenceEquals(statistics, DetectorStatistics[idx]))
                {
                    DetectorStatisticsValues[idx] = e.Values;
                    break;
                }
            }
        }

        private void DisposeDetectorStatistics()
        {
            if (DetectorStatistics == null)
            {
                return;
            }
            // Each slot is cleared and unsubscribed before disposal, and null slots left by a
            // partial setup are skipped.
            for (Int32 idx = 0; idx < DetectorStatistics.Length; ++idx)
            {
                IComputeEngineStatistics statistics = DetectorStatistics[idx];
                DetectorStatistics[idx] = null;
                if (statistics != null)
                {
                    statistics.GetDataCompleted -= StatisticsGetDataCompleted;
                    statistics.Dispose();
                }
            }
            DetectorStatistics = null;
        }

        /// <summary>
        /// Each detector's score is mean times max. The highest score, the earlier detector on
        /// ties, sets ProposedAssignment, and a null or NaN statistic rejects the whole entry.
        /// </summary>
        private Boolean ProposeDetectorAssignment(IList<String> detectors,
                                                  AssignmentStatistics results)
        {
            results.ProposedAssignment = "";
            Double maxResult = Double.MinValue;
            Double sum = 0.0;
            List<Double> values = new List<Double>();
            Double value;
            for (Int32 idx = 0; idx < detectors.Count; ++idx)
            {
                IComputeEngineStatisticsValues stats = DetectorStatisticsValues[idx];
                if ((stats == null) || Double.IsNaN(stats.ArithmeticMean) || Double.IsNaN(stats.Max))
                {
                    return false;
                }
                value = stats.ArithmeticMean * stats.Max;
                sum += value;
                values.Add(value);
                if (maxResult < value)
                {
                    maxResult = value;
                    results.ProposedAssignment = detectors[idx];
                }
            }
            // B and A are taken over every detector, and the variance divides by the detector
            // count, not by the count minus one.
            results.B = sum / detectors.Count;
            sum = values.Sum(v => Math.Pow(v - results.B, 2));
            sum /= detectors.Count;
            results.A = Math.Sqrt(sum);
            return true;
        }
    }
}
