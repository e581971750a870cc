/*
 * Computes statistics over the events of a base gate on the engine thread. Public setters check
 * their input on the caller's thread and queue a Change through ComputeEngineTask.ExecuteAsync.
 * GetDataAsync queues GetDataCore, which builds a fresh gating from the protocol, runs Compute and
 * posts the result to the host dispatcher. Radar geometry and axis layout are fixed, so those
 * setters accept only the defaults and axis creation throws. Dispose queues a task that sets the
 * deleted flag; after that task runs, Change and GetDataCore do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// Statistics of the events of a base gate: population figures, and for the parameter of its
    /// axis the values that the Compute flags ask for, in the parameter's own units times the
    /// axis's unit scale (a Time parameter's time step). Mode, median bin (the value of the
    /// median's bin) and half-peak CV bin the values in LogicalRange bins of the display
    /// transformation, else of the axis's.
    /// </summary>
    internal class ComputeEngineStatistics : ComputeEngineProtocolDataItem, IComputeEngineStatistics
    {
        /// <summary>
        /// Ungated means the statistics cover every event. The field is written only on the engine
        /// thread, through Change.
        /// </summary>
        private int _BaseGate = ComputeEngineConstants.Ungated;
        /// <summary>
        /// Set by a delete-priority task. Once it is true, Change skips its action and GetDataCore
        /// returns without posting a result.
        /// </summary>
        private bool _IsDeleted;
        /// <summary>
        /// Multiplies the event count in AbsCnt; the volume overload stores the reciprocal of the
        /// volume here.
        /// </summary>
        private float _AbsoluteCountFactor;
        private int _BeadsGate = ComputeEngineConstants.Ungated;
        /// <summary>
        /// Null until SetDisplayTransformation runs; while it is null, Compute bins with the axis
        /// state instead.
        /// </summary>
        private ComputeEngineAxisState _Display;
        private double _UnitScale = ComputeEngineConstants.DefaultUnitScale;

        internal ComputeEngineStatistics(ComputeEngineProtocol protocol, int id)
            : base(protocol, id)
        {
            // Compute always reads _AxisStates[0], so exactly one axis and one matching state must
            // exist from construction on.
            _Axes.Add(0, new ComputeEngineStatisticsAxis(this));
            AddAxisStates();
        }

        /// <summary>
        /// These flags queue no task and mark no update. Compute reads them on the engine thread
        /// and copies them into the result; every value is computed whatever the flags say.
        /// </summary>
        public virtual bool ComputeCount { get; set; }
        public virtual bool ComputePctTotal { get; set; }
        public virtual bool ComputePctGated { get; set; }
        public virtual bool ComputeGptPctGated { get; set; }
        public virtual bool ComputeArithmeticMean { get; set; }
        public virtual bool ComputeMode { get; set; }
        public virtual bool ComputeMax { get; set; }
        public virtual bool ComputeMin { get; set; }
        public virtual bool ComputeMedian { get; set; }
        public virtual bool ComputeMedianBin { get; set; }
        public virtual bool ComputeStdDev { get; set; }
        public virtual bool ComputeCv { get; set; }
        public virtual bool ComputeHpcv { get; set; }
        public virtual bool ComputeGeometricMean { get; set; }
        public virtual bool ComputeFilterMin { get; set; }
        public virtual bool ComputeFilterMax { get; set; }
        /// <summary>
        /// Percent trimmed from each end for FilterMin and FilterMax. With 200 events and 5,
        /// FilterMin is data[10] and FilterMax is data[189].
        /// </summary>
        public virtual double PlotFilterPercentage { get; set; }

        public virtual bool IsMarker
        {
            get { return false; }
        }

        public virtual bool ComputeAbsCnt { get; private set; }

        /// <summary>
        /// The scale the parameter is shown on, which mode, median bin and half-peak CV bin by in
        /// place of the axis's transformation.
        /// </summary>
        public virtual void SetDisplayTransformation(ComputeEngineTransformationType type, IList<double> coefficients, double parameterRange)
        {
            CheckNotDisposed();
            // Parameter is left unset here; Compute copies the axis's parameter into this state
            // before binning.
            var display = new ComputeEngineAxisState { Transformation = type, Coefficients = ComputeEngineUtilities.ToFloat(coefficients) };
            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, a => Change(() => _Display = display));
        }

        /// <summary>
        /// The absolute count is the event count per unit of volume.
        /// </summary>
        public virtual void SetComputeAbsCnt(bool bAbsCntFlag, float volumn)
        {
            // With 300 events and a volume of 0.5, the factor is 2 and AbsCnt is 600. A volume of
            // zero gives an infinite factor by float division.
            SetComputeAbsCnt(bAbsCntFlag, 1 / volumn, ComputeEngineConstants.Ungated);
        }

        /// <summary>
        /// With a beads gate, the absolute count is the event count times the factor divided by
        /// the count of beads events.
        /// </summary>
        public virtual void SetComputeAbsCnt(bool bAbsCntFlag, float fAbsCntFactor, int iBeadsStatsGateApplicationId)
        {
            CheckNotDisposed();
            // These three are assigned at once on the caller's thread rather than queued; the next
            // Compute reads them.
            ComputeAbsCnt = bAbsCntFlag;
            _AbsoluteCountFactor = fAbsCntFactor;
            _BeadsGate = iBeadsStatsGateApplicationId;
        }

        public override void SetBaseGate(int value)
        {
            CheckNotDisposed();
            // Ungated is always accepted; any other id must already be one of the protocol's
            // gates.
            if (value != ComputeEngineConstants.Ungated && !_Protocol.Gates.Contains(value))
            {
                throw new ArgumentException("The base gate must be a valid gate id!", "value");
            }

            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, a => Change(() => _BaseGate = (int)a[0]), value);
        }

        public override IComputeEngineAxis CreateAxis(int index)
        {
            throw new InvalidOperationException();
        }

        public override void SetCenter(Point value)
        {
            CheckNotDisposed();
            // The center, offset and scale are fixed. Passing the default is a no-op and any other
            // value throws.
            if (value != ComputeEngineConstants.DefaultAxisCenter)
            {
                throw new InvalidOperationException();
            }
        }

        public override void SetOffset(Vector value)
        {
            CheckNotDisposed();
            if (value != ComputeEngineConstants.DefaultAxisOffset)
            {
                throw new InvalidOperationException();
            }
        }

        public override void SetScale(double value)
        {
            CheckNotDisposed();
            if (value != ComputeEngineConstants.DefaultAxisScale)
            {
                throw new InvalidOperationException();
            }
        }

        public override void GetDataAsync()
        {
            CheckNotDisposed();
            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.PipelineTaskPriority, GetDataCore);
        }

        private void GetDataCore(object[] arguments)
        {
            if (_IsDeleted)
            {
                return;
            }

            var gating = _Protocol.CreateGating();
            var values = Compute(gating);
            // The values go to the host dispatcher, so completion handlers run there and not on
            // the engine thread.
            ComputeEngineHostDispatcher.BeginInvoke(DispatcherPriority.Normal, OnGetDataCompleted, new ComputeEngineGetDataCompletedEventArgs(values));
            _Protocol.ResetUpdateRequired();
        }

        internal override void Change(Action change)
        {
            if (!_IsDeleted)
            {
                change();
                SetUpdateRequired();
            }
        }

        /// <summary>
        /// Population figures come first and are always filled. The parameter figures are NaN when
        /// there is no parameter or no member event; otherwise they come from sorted values and a
        /// LogicalRange-bin histogram.
        /// </summary>
        private ComputeEngineStatisticsValues Compute(ComputeEngineGating gating)
        {
            var events = gating.Events;
            var members = Enumerable.Range(0, events.Count).Where(i => gating.Contains(_BaseGate, i)).ToArray();
            // The input gate of the base gate is the denominator of PctGated. It is Ungated when
            // the base gate is not a core gate.
            int parent = InputGateOf(_BaseGate);
            int count = members.Length;
            var result = new ComputeEngineStatisticsValues
            {
                ComputeCount = ComputeCount, ComputePctTotal = ComputePctTotal, ComputePctGated = ComputePctGated,
                ComputeGptPctGated = ComputeGptPctGated, ComputeAbsCnt = ComputeAbsCnt, ComputeArithmeticMean = ComputeArithmeticMean,
                ComputeMode = ComputeMode, ComputeMax = ComputeMax, ComputeMin = ComputeMin, ComputeFilterMax = ComputeFilterMax,
                ComputeFilterMin = ComputeFilterMin, ComputeMedian = ComputeMedian, ComputeMedianBin = ComputeMedianBin,
                ComputeStdDev = ComputeStdDev, ComputeCv = ComputeCv, ComputeHpcv = ComputeHpcv, ComputeGeometricMean = ComputeGeometricMean,
                Count = count,
                PctTotal = 100.0 * count / events.Count,
                PctGated = 100.0 * count / gating.Count(parent),
                // Of all events, for every gate alike: the statistics table divides a grandson's
                // value by its grandparent's, which gives the grandson's share of its grandparent.
                GptPctGated = 100.0 * count / events.Count,
                AbsCnt = _BeadsGate == ComputeEngineConstants.Ungated
                    ? count * _AbsoluteCountFactor
                    : count * _AbsoluteCountFactor / gating.Count(_BeadsGate),
            };

            // Math.Max keeps the index valid for a negative parameter; the next line then discards
            // these values.
            var data = members.Select(i => events[i][Math.Max(_AxisStates[0].Parameter, 0)] * _UnitScale).OrderBy(v => v).ToArray();
            if (_AxisStates[0].Parameter < 0 || data.Length == 0)
            {
                result.ArithmeticMean = result.Mode = result.Max = result.Min = result.FilterMax = result.FilterMin = double.NaN;
                result.Median = result.MedianBin = result.StdDev = result.Cv = result.Hpcv = result.GeometricMean = double.NaN;
                return result;
            }

            int n = data.Length;
            double mean = data.Average();
            result.ArithmeticMean = mean;
            result.Min = data[0];
            result.Max = data[n - 1];
            // Three sorted values [1,2,3] give data[1] = 2. Four values [1,2,3,4] give (2+3)/2 =
            // 2.5.
            result.Median = n % 2 == 1 ? data[n / 2] : (data[n / 2 - 1] + data[n / 2]) / 2;
            // Sample standard deviation, dividing by n − 1; a single value gives 0.
            result.StdDev = n > 1 ? Math.Sqrt(data.Sum(v => (v - mean) * (v - mean)) / (n - 1)) : 0;
            result.Cv = 100 * result.StdDev / mean;
            var positive = data.Where(v => v > 0).ToArray();
            // Only positive values enter the log average. With none, the geometric mean is NaN.
            result.GeometricMean = positive.Length > 0 ? Math.Exp(positive.Average(v => Math.Log(v))) : double.NaN;
            result.FilterMin = data[(int)Math.Min(n - 1, Math.Floor(n * PlotFilterPercentage / 100))];
            result.FilterMax = data[(int)Math.Max(0, Math.Ceiling(n * (100 - PlotFilterPercentage) / 100) - 1)];

            var scale = _Display ?? _AxisStates[0];
            // This writes into the chosen state itself, so the display state takes on the axis's
            // parameter. When there is no display state, the assignment is the axis state to
            // itself.
            scale.Parameter = _AxisStates[0].Parameter;
            var bins = new int[ComputeEngineConstants.LogicalRange];
            foreach (var i in members)
            {
                // A negative bin is not counted.
                int bin = ComputeEnginePlot.Bin(scale.ToLogical(events[i]), bins.Length);
                if (bin >= 0)
                {
                    bins[bin]++;
                }
            }

            // Ties go to the lowest bin. With every bin empty, the peak is bin 0.
            int peak = Array.IndexOf(bins, bins.Max());
            // The mode is the center of the peak bin, converted back to data units and then times
            // the unit scale.
            result.Mode = scale.ToValue(peak + 0.5) * _UnitScale;
            // The median is divided back to parameter units and placed in a row at the parameter's
            // index so ToLogical can read it. It is then binned, and the value at that bin's lower
            // edge is scaled back.
            result.MedianBin = scale.ToValue(ComputeEnginePlot.Bin(scale.ToLogical(MedianRow(result.Median / _UnitScale)), bins.Length)) * _UnitScale;
            int left = peak, right = peak;
            // The band widens outward while each neighbour holds at least half the peak count. For
            // bins 3, 8, 10, 6, 4 with the peak at 10, the band takes in 8 and 6 but stops at 3
            // and 4.
            while (left > 0 && bins[left - 1] * 2 >= bins[peak])
            {
                left--;
            }

            while (right < bins.Length - 1 && bins[right + 1] * 2 >= bins[peak])
            {
                right++;
            }

            // The band runs from the left bin's lower edge to the right bin's upper edge. 2.3548
            // is a Gaussian's full width at half maximum divided by its standard deviation, so the
            // result is a CV in percent of the mode.
            result.Hpcv = 100 * (scale.ToValue(right + 1) - scale.ToValue(left)) * _UnitScale / (2.3548 * result.Mode);
            return result;
        }

        private float[] MedianRow(double median)
        {
            // Only the last slot is set, which is the parameter's column. Compute calls this only
            // after returning early for a negative parameter.
            var row = new float[_AxisStates[0].Parameter + 1];
            row[row.Length - 1] = (float)median;
            return row;
        }

        internal void SetUnitScaleCore(object[] arguments)
        {
            // The argument must be a boxed double, as the statistics axis passes it.
            Change(() => _UnitScale = (double)arguments[0]);
        }

        private int InputGateOf(int gateId)
        {
            ComputeEngineGate gate;
            return _Protocol.CoreGates.TryGetValue(gateId, out gate) ? gate.CoreBaseGate : ComputeEngineConstants.Ungated;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed && !_Protocol.Statistics.Remove(Id))
            {
                // The flag is set by a queued task, so the task is ordered with other
                // engine-thread work that is already pending.
                ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.DeleteTaskPriority, a => _IsDeleted = true);
                OnChanged(EventArgs.Empty);
            }

            base.Dispose(disposing);
        }
    }
}
