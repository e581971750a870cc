/*
 * Holds an analysis's plots, statistics and gates in three containers and gives each new item an
 * id from one shared static counter. Public members check disposal, then either store a value at
 * once or queue a task through ComputeEngineTask.ExecuteAsync that changes state read by
 * computations, such as colour precedence, compensation and the QC flag. Answers for callers are
 * posted back through ComputeEngineHostDispatcher.BeginInvoke, where the protocol's events are
 * raised. Gates add and remove themselves in CoreGates, and CreateGating joins that table with the
 * compensated events for each computation. Update flags are forwarded to the analysis, and
 * UpdateRequired passes them on to the containers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The plots, gates and statistics of an analysis. The engine side keeps its own table of
    /// live gates, changed only on the engine thread, to evaluate gate membership.
    /// </summary>
    internal class ComputeEngineProtocol : ComputeEngineItem, IComputeEngineProtocol
    {
        /// <summary>
        /// The owner: update flags, resets, unhandled errors and the data set are all taken from it
        /// or passed to it.
        /// </summary>
        private readonly ComputeEngineAnalysis _Analysis;
        private readonly ComputeEnginePlotContainer _Plots;
        private readonly ComputeEngineStatisticsContainer _Statistics;
        private readonly ComputeEngineGateContainer _Gates;
        /// <summary>
        /// Keyed by gate id; a gate's CreateGateCore adds it and its DeleteGateCore removes it, and
        /// a gating counts a missing id as holding no events.
        /// </summary>
        private readonly Dictionary<int, ComputeEngineGate> _CoreGates = new Dictionary<int, ComputeEngineGate>();
        /// <summary>
        /// Plots, gates and statistics take ids unique across every analysis: callers name one item
        /// by its id alone.
        /// </summary>
        private static int _LastId;
        /// <summary>
        /// The colour of events that no colour gate claims, and of histogram gate data whose id has
        /// no live gate.
        /// </summary>
        private int _DefaultEventColor = ComputeEngineConstants.DefaultGateColor;
        /// <summary>
        /// Replaced whole by SetColorPrecedenceCore; an empty list lets no gate colour events.
        /// </summary>
        private int[] _ColorPrecedence = new int[0];
        /// <summary>
        /// Stays -1 until the first SetSpilloverData call, and is returned as it was given.
        /// </summary>
        private int _SpilloverRevision = -1;
        /// <summary>
        /// Assigned only inside a queued task; CreateGating hands it to the data set for each
        /// gating.
        /// </summary>
        private ComputeEngineCompensation _Compensation;
        /// <summary>
        /// With Ungated, the stop count is every event, since a gating counts all events for
        /// Ungated.
        /// </summary>
        private int _StopGate = ComputeEngineConstants.Ungated;
        /// <summary>
        /// With the default 0, the first append while the condition is enabled reaches it, because
        /// any count is at least 0.
        /// </summary>
        private int _StopLimit;
        /// <summary>
        /// Written by OnDataAppended and read by callers through StopConditionCount.
        /// </summary>
        private volatile int _StopConditionCount;
        private bool _IsStopConditionEnabled;
        private ComputeEngineStopConditionStatus _StopConditionStatus;
        /// <summary>
        /// Set by each append and cleared by the queued ResetQCDataChangedFlag task.
        /// </summary>
        private bool _QCDataChanged;
        private EventHandler<ComputeEngineStopConditionStatusChangedEventArgs> _StopConditionStatusChanged;
        private EventHandler<ComputeEngineQCDataChangedEventArgs> _QCDataSourceChanged;

        internal ComputeEngineProtocol(ComputeEngineAnalysis analysis)
        {
            _Analysis = analysis;
            _Plots = new ComputeEnginePlotContainer(this);
            _Statistics = new ComputeEngineStatisticsContainer(this);
            _Gates = new ComputeEngineGateContainer(this);
        }

        public virtual IComputeEngineAnalysis Analysis
        {
            get { return _Analysis; }
        }

        public virtual int DefaultEventColor
        {
            get { return _DefaultEventColor; }
            set
            {
                CheckNotDisposed();
                _DefaultEventColor = value;
                // Only the update flag is queued, so the getter returns the new colour before any
                // computation uses it.
                ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, a => SetUpdateRequired());
            }
        }

        public virtual IComputeEngineContainer<IComputeEnginePlot> Plots
        {
            get { CheckNotDisposed(); return _Plots; }
        }

        public virtual IComputeEnginePlot CreatePlot(ComputeEnginePlotType plotType, int size)
        {
            CheckNotDisposed();
            // Interlocked.Increment keeps ids unique when items are created on several threads at
            // once; the first id is 1.
            var plot = new ComputeEnginePlot(this, Interlocked.Increment(ref _LastId), plotType, size);
            _Plots.Add(plot);
            return plot;
        }

        public virtual IComputeEngineContainer<IComputeEngineStatistics> Statistics
        {
            get { CheckNotDisposed(); return _Statistics; }
        }

        public virtual IComputeEngineStatistics CreateStatistics()
        {
            CheckNotDisposed();
            var statistics = new ComputeEngineStatistics(this, Interlocked.Increment(ref _LastId));
            _Statistics.Add(statistics);
            return statistics;
        }

        public virtual IComputeEngineContainer<IComputeEngineGate> Gates
        {
            get { CheckNotDisposed(); return _Gates; }
        }

        public virtual IComputeEngineGate CreateGate(ComputeEngineGateType gateType, [MarshalAs(UnmanagedType.U1)] bool isMarker)
        {
            CheckNotDisposed();
            // The gate enters _Gates here, but CoreGates gains it only when its CreateGateCore
            // runs, and until then IsValidGateId is false for it.
            var gate = new ComputeEngineGate(this, Interlocked.Increment(ref _LastId), gateType, isMarker);
            _Gates.Add(gate);
            return gate;
        }

        /// <summary>
        /// The gates whose colour an event takes, first match first.
        /// </summary>
        public virtual void SetColorPrecedence(IEnumerable<int> values)
        {
            CheckNotDisposed();
            // ToArray takes a copy, so later changes to the caller's sequence do not reach the
            // engine; the array goes as one argument, read back as arguments[0].
            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, SetColorPrecedenceCore, (object)values.ToArray());
        }

        /// <summary>
        /// The data is checked at once; the events are compensated from the next computation on.
        /// </summary>
        public virtual void SetSpilloverData(double[,] spilloverMatrix, IList<double> autofluorescence, int[,] spilloverMap, int spilloverRevision)
        {
            CheckNotDisposed();
            // Built on the calling thread against the data set's parameter count, before anything
            // is queued.
            var compensation = ComputeEngineCompensation.Create(spilloverMatrix, autofluorescence, spilloverMap, DataSet.ParameterCount);
            // Recorded at once, so SpilloverRevision can report a revision whose compensation task
            // has not run yet.
            _SpilloverRevision = spilloverRevision;
            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, a =>
            {
                _Compensation = compensation;
                SetUpdateRequired();
            });
        }

        public virtual int SpilloverRevision
        {
            get { return _SpilloverRevision; }
        }

        /// <summary>
        /// The stop condition is reached when limit events lie in the gate.
        /// </summary>
        public virtual void SetStopCondition(int gateId, int limit)
        {
            CheckNotDisposed();
            // Stored directly with no task; OnDataAppended uses the new gate and limit from the
            // next append on.
            _StopGate = gateId;
            _StopLimit = limit;
        }

        public virtual int StopConditionCount
        {
            get { return _StopConditionCount; }
        }

        public virtual void EnableStopCondition([MarshalAs(UnmanagedType.U1)] bool value)
        {
            CheckNotDisposed();
            _IsStopConditionEnabled = value;
            // Enabling sets Running and disabling sets Disabled; the event is raised only when
            // this differs from the current status.
            SetStopConditionStatus(value ? ComputeEngineStopConditionStatus.Running : ComputeEngineStopConditionStatus.Disabled);
        }

        public virtual ComputeEngineStopConditionStatus StopConditionStatus
        {
            get { return _StopConditionStatus; }
        }

        public virtual event EventHandler<ComputeEngineStopConditionStatusChangedEventArgs> StopConditionStatusChanged
        {
            add { CheckNotDisposed(); _StopConditionStatusChanged += value; }
            // Removing checks no disposal, so handlers can still be detached after the protocol is
            // disposed.
            remove { _StopConditionStatusChanged -= value; }
        }

        public virtual void ResetQCDataChangedFlag()
        {
            CheckNotDisposed();
            // Cleared inside the task queue, so the clearing keeps its place among the appends
            // queued around it.
            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, a => _QCDataChanged = false);
        }

        public virtual event EventHandler<ComputeEngineQCDataChangedEventArgs> QCDataSourceChanged
        {
            add { CheckNotDisposed(); _QCDataSourceChanged += value; }
            remove { _QCDataSourceChanged -= value; }
        }

        /// <summary>
        /// Answers through QCDataSourceChanged once the tasks queued before it have run.
        /// </summary>
        public virtual void GetQCDataChangedFlag()
        {
            CheckNotDisposed();
            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.PipelineTaskPriority, GetQCDataChangedFlagCore);
        }

        internal IDictionary<int, ComputeEngineGate> CoreGates
        {
            get { return _CoreGates; }
        }

        internal ComputeEngineDataSet DataSet
        {
            get { return _Analysis.DataSetCore; }
        }

        internal int[] ColorPrecedence
        {
            get { return _ColorPrecedence; }
        }

        /// <summary>
        /// Gate membership over the current events, compensated, for one computation on the
        /// engine thread.
        /// </summary>
        internal ComputeEngineGating CreateGating()
        {
            // A new gating each call, so its cached memberships serve one computation and each
            // computation evaluates the gates afresh.
            return new ComputeEngineGating(_CoreGates, DataSet.GetEvents(_Compensation));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal bool IsValidGateId(int id)
        {
            // Ungated is always valid; any other id is valid only between its gate's
            // CreateGateCore and DeleteGateCore.
            return id == ComputeEngineConstants.Ungated || _CoreGates.ContainsKey(id);
        }

        internal void NeedsReset()
        {
            _Analysis.NeedsReset();
        }

        internal void SetUpdateRequired()
        {
            _Analysis.SetUpdateRequired();
        }

        internal void ResetUpdateRequired()
        {
            _Analysis.ResetUpdateRequired();
        }

        /// <summary>
        /// A change reaches every plot and statistics; a reset reaches the gates too.
        /// </summary>
        internal void UpdateRequired([MarshalAs(UnmanagedType.U1)] bool isChanged)
        {
            _Plots.UpdateRequired(isChanged);
            _Statistics.UpdateRequired(isChanged);
            // Only a reset (isChanged false) reaches the gates; a plain change reaches plots and
            // statistics alone.
            if (!isChanged)
            {
                _Gates.UpdateRequired(false);
            }
        }

        internal void OnUnhandledError(ComputeEngineUnhandledErrorEventArgs e)
        {
            _Analysis.OnUnhandledError(e);
        }

        /// <summary>
        /// Runs on the engine thread after rows were appended.
        /// </summary>
        internal void OnDataAppended()
        {
            _QCDataChanged = true;
            if (_IsStopConditionEnabled)
            {
                // Counted with a fresh gating over every row so far. For example, with limit 1000,
                // a count of 1200 reaches the condition.
                _StopConditionCount = CreateGating().Count(_StopGate);
                // Several appends can each post Reached before the first post runs;
                // SetStopConditionStatus ignores the repeats because the status no longer differs.
                if (_StopConditionCount >= _StopLimit && _StopConditionStatus == ComputeEngineStopConditionStatus.Running)
                {
                    // Status changes run on the host dispatcher, so StopConditionStatusChanged
                    // handlers run there too.
                    ComputeEngineHostDispatcher.BeginInvoke(DispatcherPriority.Normal, a => SetStopConditionStatus(ComputeEngineStopConditionStatus.Reached));
                }
            }
        }

        private void SetStopConditionStatus(ComputeEngineStopConditionStatus status)
        {
            if (_StopConditionStatus != status)
            {
                _StopConditionStatus = status;
                _StopConditionStatusChanged?.Invoke(this, new ComputeEngineStopConditionStatusChangedEventArgs(status));
            }
        }

        private void SetColorPrecedenceCore(object[] arguments)
        {
            // Ids are not checked here; plots reading the list skip any id with no live gate.
            _ColorPrecedence = (int[])arguments[0];
            SetUpdateRequired();
        }

        private void GetQCDataChangedFlagCore(object[] arguments)
        {
            // The flag is read on the engine side before posting, so later appends do not change
            // what handlers receive.
            var e = new ComputeEngineQCDataChangedEventArgs(_QCDataChanged);
            ComputeEngineHostDispatcher.BeginInvoke(DispatcherPriority.Normal, a => _QCDataSourceChanged?.Invoke(this, e));
        }

        protected override void Dispose(bool disposing)
        {
            // Containers are disposed only on the first explicit dispose; base.Dispose runs in
            // every case.
            if (disposing && !IsDisposed)
            {
                ((IDisposable)_Plots).Dispose();
                ((IDisposable)_Statistics).Dispose();
                ((IDisposable)_Gates).Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
