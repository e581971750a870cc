/*
 * Keeps the compute engine's analyses in step with the analysis model's worklist. On each model
 * change it opens an engine transaction, deletes analyses that no worklist entry or child
 * references, finds the single selected entry and gathers it with its children, then for each one
 * either refreshes its existing analysis or creates a new one and streams its events in, raising
 * progress notifications. Model data sets and gates point at engine objects only through their
 * EngineID values, and flushing an analysis clears those values. Gates are translated by nested
 * visitors that order them by dependency, create missing engine gates, then push geometry, axes,
 * terms and colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using AbsoluteCountSetting = SELRODEX.Kaluza.Model.AbsoluteCountSetting;
using DataSetRef = SELRODEX.Kaluza.Model.DataSetRef;
using Gate = SELRODEX.Kaluza.Model.Gate;
using GateAxis = SELRODEX.Kaluza.Model.GateAxis;

namespace SELRODEX.Kaluza.UI.Common {
    /// <summary>
    /// Any EngineID that the current engine no longer contains counts as not loaded, through
    /// IsAnalysisLoadedFor, ModelGatesVisitor and the Contains checks in the gate visitors. So
    /// deleting engine objects behind the model's back is tolerated; stale IDs are simply replaced
    /// on the next load.
    /// </summary>
    public class ComputeEngineNotifier : IDisposable {
        #region Fields

        /// <summary>
        /// Sets the number of rows per chunk when streaming events into a new analysis. The read
        /// loop also uses it as its end test: any read that returns fewer rows than this ends the
        /// loop.
        /// </summary>
        private const int EventBufferSize = 1000;
        /// <summary>
        /// Dispose sets this to null, and Dispose(bool) tests that null to make a second call do
        /// nothing.
        /// </summary>
        private AnalysisModel _Model;
        private ComputeEngineNotifierProxy Proxy;
        /// <summary>
        /// Set only by the constructor that builds its own proxy, so a proxy handed in by the
        /// caller is never disposed here.
        /// </summary>
        private readonly bool ShouldDisposeProxy;
        private readonly ComputeEngineNotifierMode _Mode;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds and owns a proxy for the model. The chained constructor runs first, so
        /// ShouldDisposeProxy is set after the proxy already has this notifier as its Notifier.
        /// </summary>
        public ComputeEngineNotifier(AnalysisModel model, ComputeEngineNotifierMode mode) :
            this(model, new ComputeEngineNotifierProxy(model), mode) {
            ShouldDisposeProxy = true;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null model or proxy. Registers this instance as the
        /// proxy's Notifier and starts MaximumAcquisitionParameterEvents at the static default; the
        /// mode is fixed for the object's lifetime.
        /// </summary>
        public ComputeEngineNotifier(AnalysisModel model, ComputeEngineNotifierProxy proxy, ComputeEngineNotifierMode mode) {
            if (model == null) {
                throw new ArgumentNullException("model");
            }

            if (proxy == null) {
                throw new ArgumentNullException("proxy");
            }

            MaximumAcquisitionParameterEvents = DefaultMaximumAcquisitionParameterEvents;

            this._Model = model;
            Proxy = proxy;
            Proxy.Notifier = this;
            this._Mode = mode;
        }

        /// <summary>
        /// Dispose(false) returns at once, so finalization never touches the model, the proxy or
        /// the engine; cleanup happens only through an explicit Dispose.
        /// </summary>
        ~ComputeEngineNotifier() {
            Dispose(false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// When true, ModelChanged loads data inline even above the 100,000-event threshold instead
        /// of going through ProgressDialog.
        /// </summary>
        public bool NoProgress { get; set; }

        public AnalysisModel Model {
            get {
                return this._Model;
            }
        }

        public ComputeEngineNotifierMode Mode {
            get {
                return this._Mode;
            }
        }

        /// <summary>
        /// Read only in acquisition mode, where it is divided by the column count to size the new
        /// analysis's buffer.
        /// </summary>
        public int MaximumAcquisitionParameterEvents { get; set; }

        private Model.Worklist Worklist {
            get {
                return this._Model.Worklist;
            }
        }

        /// <summary>
        /// Returns the index of the one selected top-level entry, or -1 when none is selected or
        /// more than one is. Example: with entries 2 and 5 selected, index becomes 2 at i = 2, then
        /// at i = 5 it is reset to -1 and the loop stops.
        /// </summary>
        private int SelectedWorklistEntryIndex {
            get {
                int index = -1;
                for (int i = 0; i < this.Worklist.Count; i++) {
                    WorklistEntry worklistEntry = this.Worklist[i];
                    if (worklistEntry.IsSelected) {
                        if (index != -1) {
                            index = -1;
                            break;
                        }

                        index = i;
                    }
                }

                return index;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Default cap shared by all instances. With 12 valid measurements in acquisition mode it
        /// yields a buffer of 200,000,000 / 12 = 16,666,666 events.
        /// </summary>
        public static readonly int DefaultMaximumAcquisitionParameterEvents = 200000000;

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Passing -1 means no worklist index is kept, so the analyses of every top-level entry and
        /// direct child are deleted and their EngineIDs cleared. Only then is an owned proxy
        /// disposed. A second call, or a call from the finalizer, returns early.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposing || this._Model == null) {
                return;
            }

            FlushNonSelectedComputeEngineAnalyses(-1);
            if (ShouldDisposeProxy) {
                Proxy.Dispose();
            }

            Proxy = null;
            this._Model = null;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns true only when the entry's protocol has a selected sheet that is a QC plot sheet
        /// or a QC template plot sheet. A null anywhere along entry, protocol, sheets or selected
        /// sheet gives false rather than an exception.
        /// </summary>
        private static bool IsForQCReport(WorklistEntry entry) {
            if (entry == null) {
                return false;
            }

            if (entry.Protocol == null) {
                return false;
            }

            if (entry.Protocol.Sheets == null) {
                return false;
            }

            if (entry.Protocol.Sheets.SelectedSheet == null) {
                return false;
            }

            if (entry.Protocol.Sheets.SelectedSheet.IsQCPlotSheet || entry.Protocol.Sheets.SelectedSheet.IsQCTemplatePlotSheet) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds each child with its position as composite index, then the entry itself with -1. The
        /// loading loop keeps this order, so child data sets are loaded before the parent entry is
        /// refreshed.
        /// </summary>
        private static void GetAllWorklistEntriesFrom(WorklistEntry entry, int worklistIndex, ICollection<WorklistEntryRef> entries) {
            for (int i = 0; i < entry.Children.Count; i++) {
                WorklistEntry child = entry.Children[i];
                entries.Add(new WorklistEntryRef(child, worklistIndex, i));
            }

            entries.Add(new WorklistEntryRef(entry, worklistIndex, -1));
        }

        /// <summary>
        /// Same ordering as GetAllWorklistEntriesFrom, but a child is included only when it is
        /// selected or its data set is not QC-locked. The parent is always appended last with -1.
        /// </summary>
        private static void GetQCWorklistEntriesFrom(WorklistEntry entry, int worklistIndex, ICollection<WorklistEntryRef> entries) {
            int selecedEntryIndex = entry.Children.SelectedEntryIndex;
            for (int i = 0; i < entry.Children.Count; i++) {
                WorklistEntry child = entry.Children[i];
                bool isQCLocked = child.DataSet.IsQCLocked;
                bool isSelected = child.IsSelected;
                if (isSelected || !isQCLocked) {
                    entries.Add(new WorklistEntryRef(child, worklistIndex, i));
                }
            }

            entries.Add(new WorklistEntryRef(entry, worklistIndex, -1));
        }

        /// <summary>
        /// Gathers the EngineIDs of every top-level entry and its direct children, then deletes
        /// each engine analysis whose Id is not among them. Nothing is deleted when there is no
        /// current engine.
        /// </summary>
        private void FlushUnreferencedComputeEngineAnalyses() {
            List<int> referencedAnalysisIds = new List<int>();
            foreach (WorklistEntry entry in this.Worklist) {
                if (entry.DataSet.EngineID != null) {
                    referencedAnalysisIds.Add(entry.DataSet.EngineID.Value);
                }

                foreach (WorklistEntry child in entry.Children) {
                    if (child.DataSet.EngineID != null) {
                        referencedAnalysisIds.Add(child.DataSet.EngineID.Value);
                    }
                }
            }

            List<int> unreferencedAnalyses = new List<int>();
            if (KaluzaComputeEngine.Current != null) {
                foreach (IComputeEngineAnalysis analysis in KaluzaComputeEngine.Current.Analyses) {
                    if (!referencedAnalysisIds.Contains(analysis.Id)) {
                        unreferencedAnalyses.Add(analysis.Id);
                    }
                }
            }

            // The non-short-circuit | makes every DeleteAnalysis call run; the combined result is
            // discarded.
            unreferencedAnalyses.Aggregate(false, (current, unreferencedAnalysisId) => current | DeleteAnalysis(unreferencedAnalysisId));
        }

        /// <summary>
        /// Keeps only the analyses of the single selected entry. If none or several entries are
        /// selected, the index is -1 and every entry is flushed.
        /// </summary>
        public bool FlushNonSelectedComputeEngineAnalyses() {
            return FlushNonSelectedComputeEngineAnalyses(SelectedWorklistEntryIndex);
        }

        /// <summary>
        /// Deletes the parent and child analyses of every top-level entry except the one at the
        /// given index, and clears their EngineIDs even when nothing was removed. Returns true if
        /// at least one analysis was actually removed; the out-of-memory retry in the loader
        /// depends on that result.
        /// </summary>
        private bool FlushNonSelectedComputeEngineAnalyses(int selectedWorklistEntryIndex) {
            bool flushed = false;
            for (int i = 0; i < this.Worklist.Count; i++) {
                if (i == selectedWorklistEntryIndex) {
                    continue;
                }

                WorklistEntry parentEntry = this.Worklist[i];
                flushed |= DeleteAnalysis(parentEntry.DataSet.EngineID);
                parentEntry.DataSet.EngineID = null;

                foreach (WorklistEntry childEntry in parentEntry.Children) {
                    flushed |= DeleteAnalysis(childEntry.DataSet.EngineID);
                    childEntry.DataSet.EngineID = null;
                }
            }

            return flushed;
        }

        /// <summary>
        /// Walks the refs in order. A ref whose analysis is still loaded has only its settings
        /// refreshed; its events are not reread. Any other ref gets a new analysis filled with
        /// events. Returns false as soon as the user cancels, and true otherwise.
        /// </summary>
        private bool LoadSelectedWorklistEntryProtocolAndDataSets(IEnumerable<WorklistEntryRef> allSelectedWorklistEntries, IList<int> eventsPerDataSet, int totalEvents, bool canCancel) {
            int eventsLoaded = 0;
            // One-based position in eventsPerDataSet. It advances only for data sets with events,
            // matching ModelChanged, which lists only unloaded data sets with a positive
            // EventCount.
            int loadingEntry = 1;
            // Also serves as a once-only guard for the out-of-memory retry: after one successful
            // flush it is set to true, so a second out-of-memory error is rethrown.
            bool acquisitionMode = IsAcquisitionMode;
            int lastLoadedWorklistEntry = -1;
            foreach (WorklistEntryRef entryRef in allSelectedWorklistEntries) {
                if (entryRef.WorklistEntry.Protocol != null) {
                    // Customized parameters are built on the protocol for every ref, whether or
                    // not its analysis is reloaded.
                    entryRef.WorklistEntry.Protocol.CreateCustomizedParameters(entryRef.WorklistEntry.DataSet);
                }

                if (entryRef.IsAnalysisLoaded) {
                    var engineAnalysis = entryRef.EngineAnalysis;
                    LoadCustomizedParameters(entryRef, engineAnalysis);
                    LoadParameterRanges(entryRef, engineAnalysis);
                    LoadWorklistEntryCompensation(entryRef, engineAnalysis);
                    // The adapter works on the container entry (the parent for a child ref), but
                    // the time axis is adapted for the ref's own entry.
                    var versionAdapter = new VersionAdapterForKaluza15(FindContainerEntry(entryRef));
                    versionAdapter.AdaptForTimeAxis(entryRef.WorklistEntry);
                    LoadWorklistEntryGates(entryRef, engineAnalysis);
                    UpdateComputeEngineGateColorPrecedence(entryRef, engineAnalysis);
                    UpdateAcquisitionStopConditions(entryRef, engineAnalysis);
                }
                else {
                    // The Starting notification is sent once per worklist index. In the call from
                    // ModelChanged every ref carries the same index, so it fires at most once,
                    // just before the first data set that needs loading.
                    if (lastLoadedWorklistEntry != entryRef.WorklistIndex) {
                        if (!OnProgress(ComputeEngineNotifierProgressNotificationType.Starting, 0, eventsPerDataSet, canCancel)) {
                            return false;
                        }

                        lastLoadedWorklistEntry = entryRef.WorklistIndex;
                    }

                    try {
                        if (!LoadWorklistEntryEventData(entryRef, eventsPerDataSet, loadingEntry, totalEvents, eventsLoaded, canCancel)) {
                            return false;
                        }
                    }
                    catch (Exception ex) {
                        // In analysis mode an out-of-memory error first flushes every other
                        // worklist entry's analyses. The load is then retried once below. Any
                        // other exception, an out-of-memory error in acquisition mode, a second
                        // one, or a flush that removed nothing is rethrown.
                        if (!KaluzaException.IsOutOfMemoryException(ex) || acquisitionMode || !FlushNonSelectedComputeEngineAnalyses(entryRef.WorklistIndex)) {
                            throw;
                        }

                        acquisitionMode = true;
                    }

                    // After a successful first attempt the EngineID points at a live analysis, so
                    // IsAnalysisLoaded is true and no second load happens. Only the path through
                    // the catch block reaches a retry.
                    if (!entryRef.IsAnalysisLoaded && !LoadWorklistEntryEventData(entryRef, eventsPerDataSet, loadingEntry, totalEvents, eventsLoaded, canCancel)) {
                        return false;
                    }

                    // Counts events already loaded, so the next data set's progress starts from
                    // this cumulative total.
                    eventsLoaded += entryRef.WorklistEntry.DataSet.EventCount;
                    if (entryRef.WorklistEntry.DataSet.EventCount > 0) {
                        loadingEntry++;
                    }
                }

                // Runs only when the data set has at least one enabled Signal column. It
                // recomputes the engine data range and subscribes to DataRangeChanged; the handler
                // unsubscribes itself after it first fires.
                if (entryRef.WorklistEntry.DataSet.Columns.Count(c => c.IsEnabled && c.ColumnType == DataColumnType.Signal) > 0) {
                    entryRef.EngineAnalysis.DataSet.UpdateDataRange();
                    entryRef.EngineAnalysis.DataRangeChanged += OnDataRangeChanged;
                }
            }

            // Finished is sent only if Starting was sent. It reports the last entry number and
            // passes canCancel false, so the user cannot cancel at this stage.
            if (lastLoadedWorklistEntry != -1) {
                OnProgress(ComputeEngineNotifierProgressNotificationType.Finished, eventsPerDataSet.Count, eventsPerDataSet, false);
            }

            return true;
        }

        /// <summary>
        /// Dispatcher.CurrentDispatcher belongs to the thread that raises the event, so the work is
        /// queued there. The queued action detaches from the sending analysis first, so each
        /// subscription triggers a single model RefreshAction.
        /// </summary>
        private void OnDataRangeChanged(object sender, EventArgs e) {
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                if (sender is IComputeEngineAnalysis) {
                    ((IComputeEngineAnalysis)sender).DataRangeChanged -= OnDataRangeChanged;
                }

                Model.Execute(new SELRODEX.Kaluza.Model.Actions.RefreshAction());
            }));
        }

        /// <summary>
        /// True only when the entry has an EngineID and the current engine still contains an
        /// analysis with it. KaluzaComputeEngine.Current must be non-null here.
        /// </summary>
        private static bool IsAnalysisLoadedFor(WorklistEntry entry) {
            return entry.DataSet.EngineID != null && KaluzaComputeEngine.Current.Analyses.Contains(entry.DataSet.EngineID.Value);
        }

        /// <summary>
        /// For a child entry Owner.Owner is the parent whose protocol the child shares. When
        /// Owner.Owner is null, the entry itself is the container.
        /// </summary>
        private static WorklistEntry FindContainerEntry(WorklistEntryRef entryRef) {
            return entryRef.WorklistEntry.Owner.Owner ?? entryRef.WorklistEntry;
        }

        /// <summary>
        /// Runs after events are loaded so gates can follow the new data range. Free gates on this
        /// data set are synced to the time gate and clamped. Gates that belong to vertical, hinged,
        /// staggered or quadrant constraints are skipped here, and the constraint loops below fit
        /// them instead.
        /// </summary>
        private void UpdateRangeAfterLoadData(WorklistEntryRef entryRef) {
            WorklistEntry entry = FindContainerEntry(entryRef);
            foreach (var gate in entry.Protocol.Gates.AllGates) {
                // Any non-zero count means the gate is positioned through its constraint, so
                // clamping it alone would fight the constraint's own layout.
                int gateCountSuportedProtocol = gate.Constraints.Count(a => a is VerticalGateConstraint
                                                                          || a is HingedGateConstraint
                                                                          || a is StaggeredGateConstraint
                                                                          || a is QuadrantGateConstraint);
                // Boolean gates have no geometry, and gates of other data sets (compared by
                // DataSetRef.Index) are left for their own entry's load.
                if (gateCountSuportedProtocol > 0 ||
                    gate is BooleanGate ||
                    gate.DataSetRef.Index != entryRef.ModelDataSetRef.Index) {
                    continue;
                } 

                if (!entry.Protocol.IsTimeGateLoaded) {
                    gate.SyncTimeGatePosition(false);
                }

                gate.ClampToRange();
            }

            // One entry per link constraint, starting false. LinkedConstraintSynchronized later
            // sets true the links that contain the most recently synchronized member, so other
            // members of the same link skip re-centering.
            Dictionary<GateConstraint, bool> mapConstraints = new Dictionary<GateConstraint, bool>();
            foreach (var constraint in entry.Protocol.GateConstraints) {
                if (constraint is LinkVerticalAndStaggeredGatesConstraint || constraint is LinkMultiQuadrantGatesConstraint) {
                    mapConstraints.Add(constraint, false); 
                }
            }

            // Constraints are checked as hinged, then staggered, then vertical, each limited to
            // this data set by its first gate's DataSetRef.Index. Without link constraints every
            // match re-centers. Otherwise it re-centers only if no link marks it synchronized.
            // Example: if V and S share link L, the first one reached re-centers and sets L true;
            // the second only runs FitForRange.
            foreach (var constraint in entry.Protocol.GateConstraints) {
                var hinged = constraint as HingedGateConstraint;
                if (hinged != null && hinged.LowerLeft.DataSetRef.Index == entryRef.ModelDataSetRef.Index) {
                    if (!entry.Protocol.IsTimeGateLoaded) {
                        if (mapConstraints.Count == 0) {
                            hinged.SyncTimeGateCenterPosition(hinged.LowerLeft.XMeasurement, hinged.LowerLeft.YMeasurement);
                        }
                        else {
                            if (!IsLinkedConstraintSynchronized(mapConstraints, hinged)) {
                                hinged.SyncTimeGateCenterPosition(hinged.LowerLeft.XMeasurement, hinged.LowerLeft.YMeasurement);
                                LinkedConstraintSynchronized(mapConstraints, hinged);
                            }
                        }

                    }
                    // FitForRange runs whether or not re-centering happened, so every matching
                    // constraint is fitted to the loaded range.
                    hinged.FitForRange();
                    continue;
                }

                var staggered = constraint as StaggeredGateConstraint;
                if (staggered != null && staggered.LowerLeft.DataSetRef.Index == entryRef.ModelDataSetRef.Index) {
                    if (!entry.Protocol.IsTimeGateLoaded) {
                        if (mapConstraints.Count == 0) {
                            staggered.SyncTimeGateCenterPosition();
                        }
                        else {
                            if (!IsLinkedConstraintSynchronized(mapConstraints, staggered)) {
                                staggered.SyncTimeGateCenterPosition();
                                LinkedConstraintSynchronized(mapConstraints, staggered);
                            }
                        }
                    }
                    staggered.FitForRange();
                    continue;
                }

                var vertical = constraint as VerticalGateConstraint;
                if (vertical != null && vertical.Left.DataSetRef.Index == entryRef.ModelDataSetRef.Index) {
                    if (!entry.Protocol.IsTimeGateLoaded) {
                        if (mapConstraints.Count == 0) {
                            vertical.SyncTimeGateCenterPosition();
                        }
                        else {
                            if (!IsLinkedConstraintSynchronized(mapConstraints, vertical)) {
                                vertical.SyncTimeGateCenterPosition();
                                LinkedConstraintSynchronized(mapConstraints, vertical);
                            }
                        }
                    }
                    vertical.FitForRange();
                    continue;
                }
            }
        }

        /// <summary>
        /// Returns the flag of the first link in dictionary enumeration order whose
        /// LinkGateConstraintList contains the constraint, or false when no link contains it.
        /// </summary>
        private bool IsLinkedConstraintSynchronized(Dictionary<GateConstraint, bool> mapConstraints, GateConstraint constraintNew) {
            for (int index = 0; index < mapConstraints.Count; index ++) {
                var item = mapConstraints.ElementAt(index);
                var linkVerticalStaggered = item.Key as LinkVerticalAndStaggeredGatesConstraint;
                if (linkVerticalStaggered != null && linkVerticalStaggered.LinkGateConstraintList.Contains(constraintNew)) {
                    return mapConstraints.ElementAt(index).Value;
                }

                var linkMultiQuad = item.Key as LinkMultiQuadrantGatesConstraint;
                if (linkMultiQuad != null && linkMultiQuad.LinkGateConstraintList.Contains(constraintNew)) {
                    return mapConstraints.ElementAt(index).Value;
                }

            }
            return false;
        }

        /// <summary>
        /// Rebuilds the map from a copy of its keys so it is not changed while being enumerated.
        /// Each link is re-added as true if it contains the given constraint and false otherwise,
        /// so earlier true flags of unrelated links are reset.
        /// </summary>
        private void LinkedConstraintSynchronized(Dictionary<GateConstraint, bool> mapConstraints, GateConstraint constraintNew) {
            List<GateConstraint> keyConstraints = new List<GateConstraint>(mapConstraints.Keys);
            mapConstraints.Clear();
            for (int index = 0; index < keyConstraints.Count; index ++) {
                var constraint = keyConstraints[index];
                var linkVerticalStaggered = constraint as LinkVerticalAndStaggeredGatesConstraint;
                if (linkVerticalStaggered != null) {
                    if (( linkVerticalStaggered).LinkGateConstraintList.Contains(constraintNew)) {
                        mapConstraints.Add(constraint, true);
                    }
                    else {
                        mapConstraints.Add(constraint, false);
                    }
                }
                else {
                    var linkMultiQuad = constraint as LinkMultiQuadrantGatesConstraint;
                    if (linkMultiQuad != null) {
                        if (linkMultiQuad.LinkGateConstraintList.Contains(constraintNew)) {
                            mapConstraints.Add(constraint, true);
                        }
                        else {
                            mapConstraints.Add(constraint, false);
                        }
                    }
                }

                
            }
        }

        /// <summary>
        /// Creates a new engine analysis for one entry and configures it fully before recording its
        /// ID on the data set. In analysis mode it then streams every event from the data set. In
        /// acquisition mode the analysis is sized from valid measurements and no events are read.
        /// Returns false on cancel; any exception deletes the new analysis and is rethrown.
        /// </summary>
        private bool LoadWorklistEntryEventData(WorklistEntryRef entryRef, IList<int> eventsPerDataSet, int loadingEntry, int totalEvents, int totalProgress, bool canCancel) {
            int dataWidth, width, bufferSize;
            int measures = 0;
            if (IsAcquisitionMode) {    // given parameters
                dataWidth = entryRef.WorklistEntry.Protocol.Measurements.Count(measurement => measurement.IsValid);
                width = 0;
                // At least 8 columns are assumed when sizing. Example: 5 valid measurements with
                // the default cap give 200,000,000 / 8 = 25,000,000 buffered events.
                bufferSize = MaximumAcquisitionParameterEvents / Math.Max(dataWidth, 8);
            }
            else {
                dataWidth = entryRef.WorklistEntry.DataSet.Columns.EngineCount;
                // The number of enabled Signal columns becomes the analysis's
                // CustomizedParamCount. LoadReverseCompensationMatrix subtracts it from
                // EngineCount to size the source-only matrix.
                measures = entryRef.WorklistEntry.DataSet.Columns.Where(
                    c => c.ColumnType == DataColumnType.Signal && c.IsEnabled).Count();
                // In analysis mode the buffer is sized exactly to the file's event count, and
                // width drives both the read loop and the mismatch checks.
                width = entryRef.WorklistEntry.DataSet.EventCount;
                bufferSize = width;
            }

            var engineAnalysis = KaluzaComputeEngine.Current.CreateAnalysis(dataWidth, bufferSize);
            engineAnalysis.DataSet.CustomizedParamCount = measures;
            engineAnalysis.DataSet.RegisterCustomizedParameterCallBack(new ParameterFormulaEvaluator(),
                new CustomizedParameterUpdate(
                entryRef.WorklistEntry.DataSet, entryRef.WorklistEntry.Protocol.Measurements));

            // The ID is taken before anything can fail, so the cancel path and the catch block can
            // delete the half-built analysis.
            int engineAnalysisID = engineAnalysis.Id;
            try {
                LoadCustomizedParameters(entryRef, engineAnalysis);
                LoadParameterRanges(entryRef, engineAnalysis);
                LoadReverseTransformationData(entryRef, engineAnalysis);
                LoadReverseCompensationMatrix(entryRef, engineAnalysis);
                LoadWorklistEntryCompensation(entryRef, engineAnalysis);
                LoadWorklistEntryGates(entryRef, engineAnalysis);
                UpdateComputeEngineGateColorPrecedence(entryRef, engineAnalysis);
                UpdateAcquisitionStopConditions(entryRef, engineAnalysis);

                bool vResolutionChanged = false;
                if (width > 0) {
                    // Chunk rows are capped at 1000 but no larger than the data. Example: 2500
                    // events read as 1000, 1000 and 500, and the short last read ends the loop.
                    var buffer = new double[Math.Min(EventBufferSize, width),dataWidth];

                    // Rewind is needed because the data set may have been read before; without it
                    // the reads would start mid-file and trip the mismatch checks.
                    entryRef.WorklistEntry.DataSet.Rewind();

                    var eventsLeft = width;
                    int eventsRead;
                    do {
                        eventsRead = entryRef.WorklistEntry.DataSet.Read(buffer);
                        // More rows than remain means the file holds more events than EventCount
                        // claims. The exception reaches the catch below, which deletes the
                        // analysis.
                        if (eventsRead > eventsLeft) {
                            throw new KaluzaException(CommonMessages.FileEventCountMismatchError);
                        }

                        // In a do-while, continue jumps to the condition, so a read of zero rows
                        // ends the loop instead of spinning.
                        if (eventsRead <= 0) continue;

                        engineAnalysis.DataSet.AppendData(buffer, eventsRead);
                        eventsLeft -= eventsRead;

                        // Carries the entry number, the per-entry totals, this entry's events so
                        // far out of width, and the cumulative count out of totalEvents for an
                        // overall bar.
                        var notification = new ComputeEngineNotifierProgressEventArgs(ComputeEngineNotifierProgressNotificationType.Progress, loadingEntry, eventsPerDataSet, width, width - eventsLeft, totalEvents, totalProgress + width - eventsLeft, canCancel);
                        OnProgress(notification);
                        // Cancellation is checked after each chunk. The partial analysis is
                        // deleted and EngineID is not set, so the entry stays unloaded.
                        if (notification.IsCanceled) {
                            DeleteAnalysis(engineAnalysisID);
                            return false;
                        }
                    } while (eventsRead >= EventBufferSize);

                    // Fewer events than EventCount is treated as the same file mismatch as too
                    // many.
                    if (eventsLeft != 0) {
                        throw new KaluzaException(CommonMessages.FileEventCountMismatchError);
                    }

                    // Loading data always forces gate definitions to be pushed again at the end,
                    // since ranges and time coefficients change below.
                    vResolutionChanged = true;
                    UpdateSpecialMeasurementCoefficients(entryRef);

                    WorklistEntry entry = FindContainerEntry(entryRef);
                    // Only for protocol containers whose time gate is not yet loaded: time gates
                    // are set on every transformation plot before ranges are refitted.
                    if (entry.ContainerType == ContainerType.Protocol && !entry.Protocol.IsTimeGateLoaded) {
                        foreach (var sheetItem in entry.Protocol.Sheets.AllNodes.Select(a => a.Item)) {
                            var trPlot = sheetItem as TransformationPlotSheetItem;
                            if (trPlot != null) {
                                SetTimeGateVisitor sparsiyGenGateVisitor = new SetTimeGateVisitor(trPlot);
                                trPlot.VisibleGates.VisitAll(sparsiyGenGateVisitor);
                            }
                        }
                    }

                    // Ranges are refitted after the time gates are set, and the time measurement's
                    // IsDataLoaded flag is cleared afterwards.
                    UpdateRangeAfterLoadData(entryRef);
                    ResetTimeMeasurementIsDataLoaded(entry.Protocol);
                }

                VersionAdapterForKaluza15 adapter = new VersionAdapterForKaluza15(FindContainerEntry(entryRef));
                // The adapter runs in both modes. A true result alone is enough to trigger the
                // redefinition.
                vResolutionChanged |= adapter.AdaptForTimeAxis(entryRef.WorklistEntry);

                if (vResolutionChanged) {
                    // Null hints make UpdateGateTerms return early, so this pass refreshes
                    // geometry, axes, input, color and clamps but leaves minterms as set in
                    // LoadWorklistEntryGates.
                    UpdateComputeEngineGateDefinitions(engineAnalysis, null, entryRef.ModelGates);
                }

                // Set last, so the data set points only at an analysis that finished loading;
                // earlier failures leave EngineID as it was.
                entryRef.WorklistEntry.DataSet.EngineID = engineAnalysisID;
            }
            catch {
                DeleteAnalysis(engineAnalysisID);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Maps each enabled column's name to its EngineIndex. A duplicate name makes
        /// Dictionary.Add throw, and an enabled column without an EngineIndex fails the cast.
        /// </summary>
        private Dictionary<string, int> BuildParametersEngineMap(DataColumnList columns) {
            columns.GetEngineMap();
            Dictionary<string, int> map = new Dictionary<string, int>();
            foreach (DataColumn col in columns.Where(a => a.IsEnabled).ToList()) {
                map.Add(col.Name, (int)col.EngineIndex);
            }
            return map;
            
        }

        /// <summary>
        /// Analysis mode only. Sends the engine two n-by-2 tables: (name, engine index) for every
        /// enabled column, and (name, FormulaInfo) for each enabled Signal column. With no Signal
        /// columns a 1-by-1 table holding null is sent.
        /// </summary>
        private void LoadCustomizedParameters(WorklistEntryRef entryRef, IComputeEngineAnalysis engineAnalysis) {
            if (!IsAcquisitionMode) {
                List<Func<object>> calculateFuncs = new List<Func<object>>();
                List<DataColumn> allCustomizedParams = entryRef.WorklistEntry.DataSet.Columns.AvailableParameters
                    .Where(c => c.ColumnType == DataColumnType.Signal && c.IsEnabled).ToList();
                Dictionary<string, int>  allParametersAndIndex = BuildParametersEngineMap(entryRef.WorklistEntry.DataSet.Columns);
                int dimension = allParametersAndIndex.Keys.Count;
                // Rows follow the dictionary's key enumeration order, and each row pairs a key
                // with its own index.
                object[,] AllParameters = new object[dimension,2];
                int index = 0;
                foreach (string key in allParametersAndIndex.Keys) {
                    AllParameters[index, 0] = key;
                    AllParameters[index, 1] = allParametersAndIndex[key];
                    index ++;
                }
                object[,] formulasInfo = new object[1, 1];
                if (allCustomizedParams.Count > 0) {
                    formulasInfo = new object[allCustomizedParams.Count, 2];
                    for (index = 0; index < allCustomizedParams.Count; index ++) {
                        formulasInfo[index, 0] = allCustomizedParams[index].Name;
                        formulasInfo[index, 1] = allCustomizedParams[index].FormulaInfo;

                    }
                }

                engineAnalysis.DataSet.AddCustomizedParameters(formulasInfo, AllParameters);
            }          
        }

        /// <summary>
        /// Time measurements get a linear scale from 0 to their Range. Each measurement is then
        /// matched to at most one sorted column of the default data set, by source ID and sort
        /// type, and takes that column's range.
        /// </summary>
        private static void UpdateSpecialMeasurementCoefficients(WorklistEntryRef entryRef) {
            foreach (var measurement in entryRef.WorklistEntry.Protocol.Measurements) {
                if (measurement.MeasurementType == SignalMeasurement.Time) {
                    measurement.ScaleCoefficients[Core.Scale.Linear].Min = 0;
                    measurement.ScaleCoefficients[Core.Scale.Linear].Max = measurement.Range;
                }

                foreach (var column in measurement.Protocol.DataSetRefs.Default.DataSet.Columns) {
                    if (measurement.GetSourceId() == column.SourceColumnIndex && column.SortType != SortIndexType.None &&
                        measurement.SortType == column.SortType) {
                        //Special case : Sort range needed one more space as litter biger as data max value
                        measurement.UpdateRange(column.Range + 1);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears IsDataLoaded on the first time measurement of the protocol. For a composite
        /// protocol it does so in every child of the owning entry instead, and a null protocol is
        /// ignored.
        /// </summary>
        private void ResetTimeMeasurementIsDataLoaded(Protocol protocolObject) {
            if (protocolObject == null) {
                return;
            }
            if (protocolObject.IsCompositeProtocol) {
                foreach (WorklistEntry comp in protocolObject.Owner.Children) {
                    foreach (var measurement in comp.Protocol.Measurements) {
                        if (measurement.MeasurementType == SignalMeasurement.Time) {
                            measurement.IsDataLoaded = false;
                            break;
                        }
                    }
                }
            }
            else {
                foreach (var measurement in protocolObject.Measurements) {
                    if (measurement.MeasurementType == SignalMeasurement.Time) {
                        measurement.IsDataLoaded = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a per-parameter resolution array sized to the engine's ParameterCount.
        /// Acquisition mode indexes it by measurement ID; analysis mode indexes it by column
        /// EngineIndex. Parameters not covered stay 0, and an index at or above ParameterCount
        /// throws.
        /// </summary>
        private void LoadParameterRanges(WorklistEntryRef entryRef, IComputeEngineAnalysis engineAnalysis) {
            double[] resolutions = new double[engineAnalysis.DataSet.ParameterCount];
            if (IsAcquisitionMode) {
                foreach (Measurement measurement in entryRef.WorklistEntry.Protocol.Measurements.Where(measurement => measurement.IsValid)) {
                    resolutions[measurement.ID] = GetMeasurementRange(measurement, this._Mode) ;
                }
            }
            else {
                foreach (var column in entryRef.WorklistEntry.DataSet.Columns.Where(column => column.EngineIndex.HasValue)) {
                    resolutions[(int)column.EngineIndex] = column.DisplayRange;
                }
            }

            engineAnalysis.DataSet.SetParameterResolutions(resolutions);
        }

        private bool IsAcquisitionMode {
            get {
                return this._Mode == ComputeEngineNotifierMode.Acquisition;
            }
        }

        /// <summary>
        /// Only a time measurement in acquisition mode gets a computed range; everything else uses
        /// Range as it stands.
        /// </summary>
        private static double GetMeasurementRange(Measurement measurement, ComputeEngineNotifierMode mode) {
            if (measurement.MeasurementType == SignalMeasurement.Time
                && mode == ComputeEngineNotifierMode.Acquisition) {
                return GetTimeMeasurementRange(measurement);
            }

            return measurement.Range;
        }

        /// <summary>
        /// Example: a stop time of 60 s, a pause of 0 and a TimeStepInSeconds of 0.5 give
        /// floor(120) + 1 = 121. Without a hardware configuration it falls back to Range.
        /// </summary>
        private static double GetTimeMeasurementRange(Measurement measurement) {
            if (HardwareConfiguration.Current == null) {
                return measurement.Range;
            }

            double stopTimeInSeconds = measurement.Protocol.AcquisitionSettings.StopTime.TotalSeconds;
            double pauseTimeInSeconds = ApplicationState.CurrentState.PauseTime; 
            double eventsPerSecond = HardwareConfiguration.Current.TimeStepInSeconds;

            return Math.Floor((stopTimeInSeconds + pauseTimeInSeconds) / eventsPerSecond) + 1;
        }

        /// <summary>
        /// Analysis mode only. For each engine column it passes LogDecades, then 0 when LogDecades
        /// is zero or LogBase otherwise, then Range.
        /// </summary>
        private void LoadReverseTransformationData(WorklistEntryRef entryRef, IComputeEngineAnalysis engineAnalysis) {
            if (IsAcquisitionMode) {
                return;
            }

            foreach (var column in entryRef.WorklistEntry.DataSet.Columns.Where(column => column.EngineIndex.HasValue)) {
                var logDecades = DoubleUtilities.IsZero(column.LogDecades) ? 0 : column.LogBase;
                engineAnalysis.DataSet.SetReverseTransformation((int)column.EngineIndex, column.LogDecades, logDecades, column.Range);
            }
        }

        /// <summary>
        /// Builds the source-only compensation matrix sized EngineCount minus the customized
        /// parameter count. The diagonal is 1, and off-diagonal cells copy Spillover by column
        /// position (a, j) but are stored at the columns' engine indexes. Columns that are not
        /// Source or have no engine index are skipped.
        /// </summary>
        private void LoadReverseCompensationMatrix(WorklistEntryRef entryRef, IComputeEngineAnalysis engineAnalysis) {
            if (IsAcquisitionMode) {
                return;
            }

            int dataWidth = entryRef.WorklistEntry.DataSet.Columns.EngineCount - engineAnalysis.DataSet.CustomizedParamCount;
            double[,] matrix = new double[dataWidth, dataWidth];
            // i holds the column count for the whole loop and a is the outer column position; the
            // inner loop reuses i as its bound.
            for (int i = entryRef.WorklistEntry.DataSet.Columns.Count, a = 0; a < i; a++) {
                DataColumn column1 = entryRef.WorklistEntry.DataSet.Columns[a];
                if (column1.EngineIndex == null || column1.ColumnType != DataColumnType.Source)
                    continue;

                for (int j = 0; j < i; j++) {
                    DataColumn column2 = entryRef.WorklistEntry.DataSet.Columns[j];
                    if (column2.EngineIndex == null || column2.ColumnType != DataColumnType.Source)
                        continue;

                    matrix[column1.EngineIndex.Value, column2.EngineIndex.Value] = column1.EngineIndex.Value == column2.EngineIndex.Value ? 1 : entryRef.WorklistEntry.DataSet.SourceCompensation.Spillover[a, j];
                }
            }

            engineAnalysis.DataSet.SetReverseCompensationMatrix(matrix);
        }

        /// <summary>
        /// Forwards to the entry-based overload, which reads the compensation from the ref's own
        /// entry protocol.
        /// </summary>
        private static void LoadWorklistEntryCompensation(WorklistEntryRef entryRef, IComputeEngineAnalysis engineAnalysis) {
            LoadWorklistEntryCompensation(entryRef.WorklistEntry, engineAnalysis);
        }

        /// <summary>
        /// Skips the call when the engine protocol already holds the model's spillover revision, so
        /// unchanged compensation is not pushed again.
        /// </summary>
        private static void LoadWorklistEntryCompensation(WorklistEntry entry, IComputeEngineAnalysis engineAnalysis) {
            var spilloverRevision = entry.Protocol.Compensation.Revision;
            if (engineAnalysis.Protocol.SpilloverRevision == spilloverRevision) {
                return;
            }

            // The model's map and autofluorescence have a row per valid signal but the time, in
            // measurement order. The engine's parameter of a measurement is its ID, so each row
            // goes to its signal's parameter, wherever the time sits, and the time is left as it is.
            int[] parameters = entry.Protocol.Measurements.Where(m => m.IsValid && m.MeasurementType != SignalMeasurement.Time).Select(m => m.ID).ToArray();
            int[,] signalMap = entry.Protocol.Compensation.GetSpilloverMap();
            double[] signalAutofluorescence = entry.Protocol.Compensation.GetAutofluorescenceVector();
            // Sized to the highest valid signal ID plus one. Example: signal IDs [1, 3] with time
            // at 2 give size 4; row 0 of the model map goes to parameter 1, row 1 to parameter 3,
            // and rows 0 and 2 keep the identity.
            int size = parameters.Length == 0 ? 0 : parameters.Max() + 1;
            var map = new int[size, size];
            var autofluorescence = new double[size];
            for (int p = 0; p < size; p++) {
                map[p, p] = 1;
            }

            for (int r = 0; r < parameters.Length; r++) {
                autofluorescence[parameters[r]] = signalAutofluorescence[r];
                for (int c = 0; c < parameters.Length; c++) {
                    map[parameters[r], parameters[c]] = signalMap[r, c];
                }
            }

            // The spillover matrix goes in as the model gives it; only the map and the
            // autofluorescence are re-indexed by parameter.
            engineAnalysis.Protocol.SetSpilloverData(
                entry.Protocol.Compensation.GetSpilloverMatrix(),
                autofluorescence,
                map,
                entry.Protocol.Compensation.Revision);
        }

        /// <summary>
        /// Deletes engine gates that no longer match a model gate (markers excepted), orders the
        /// model gates, then creates and updates engine gates and refreshes the bead gate ID. If
        /// the engine runs out of gates, every engine gate is removed and the whole step is retried
        /// once.
        /// </summary>
        private void LoadWorklistEntryGates(WorklistEntryRef entryRef, IComputeEngineAnalysis engineAnalysis) {
            RemoveComputeEngineGates(entryRef, engineAnalysis, true);

            var gateHints = new Dictionary<string, bool>();
            var visitList = new List<Gate>();
            BuildGateHintTableAndVisitList(entryRef, gateHints, visitList);
            bool overlayGateFlushed = false;
            for (;;) {
                try {
                    CreateNewComputeEngineGates(engineAnalysis, visitList);
                    UpdateComputeEngineGateDefinitions(engineAnalysis, gateHints, visitList);
                    UpdateStatisticSetting(entryRef);
                    break;
                }

                catch (Exception ex) {
                    ComputeEngineException computeEngineException = ComputeEngineException.FromException(ex);
                    // Retries only once; any other error, or a second out-of-gates error,
                    // propagates.
                    if (computeEngineException == null || !computeEngineException.IsOutOfGatesException || overlayGateFlushed) {
                        throw;
                    }

                    overlayGateFlushed = true;
                    // With false, the referenced list stays empty and markers are not skipped, so
                    // every engine gate in this analysis is deleted. The retry then recreates
                    // gates for model IDs that no longer exist.
                    RemoveComputeEngineGates(entryRef, engineAnalysis, false);
                }
            }
        }

        /// <summary>
        /// Records the engine ID of the bead gate named in the absolute count setting. That gate is
        /// the first in the protocol with matching data set index and name. Any missing piece
        /// yields -1, and it runs after gate creation so the ID is current.
        /// </summary>
        private void UpdateStatisticSetting(WorklistEntryRef entryRef) {
            var protocol = entryRef.Protocol;
            if (entryRef.ModelDataSetRef == null) {
                return;
            }

            AbsoluteCountSetting absoluteSetting = entryRef.ModelDataSetRef.DataSet.ACSetting;
            if (absoluteSetting == null) {
                return;
            }

            if (!string.IsNullOrEmpty(absoluteSetting.FactorSetting.BeadsGateName)) {
                Gate gate = null;
                foreach (var temp in protocol.Gates.AllGates) {
                    if (temp.DataSetRef.Index == absoluteSetting.FactorSetting.DataSetIndex &&
                        temp.Name.Equals(absoluteSetting.FactorSetting.BeadsGateName)) {
                        gate = temp;
                        break;
                    }
                }

                if (gate == null) {
                    absoluteSetting.FactorSetting.BeadsGateEngineId = -1;
                    return;
                }
                var id = gate.EngineID;
                if (id != null) {
                    absoluteSetting.FactorSetting.BeadsGateEngineId = (int)gate.EngineID;
                }
                else {
                    absoluteSetting.FactorSetting.BeadsGateEngineId = -1;
                }
            }
            else {
                absoluteSetting.FactorSetting.BeadsGateEngineId = -1;
            }
        }

        /// <summary>
        /// With unreferencedGatesOnly, every engine gate is deleted except markers and those a
        /// model gate points at with a matching type. Without it, every engine gate is deleted.
        /// </summary>
        private static void RemoveComputeEngineGates(WorklistEntryRef entryRef, IComputeEngineAnalysis engineAnalysis, bool unreferencedGatesOnly) {
            List<int> referencedGates = new List<int>();
            if (unreferencedGatesOnly) {
                BuildModelGatesList(entryRef, engineAnalysis, referencedGates);
            }

            List<int> unreferencedGates = new List<int>();
            foreach (var gate in engineAnalysis.Protocol.Gates) {
                if (unreferencedGatesOnly && gate.IsMarker) {
                    continue;
                }

                // IDs are gathered first and deleted afterwards, so the engine's gate collection
                // is not changed while it is being enumerated.
                if (!referencedGates.Contains(gate.Id)) {
                    unreferencedGates.Add(gate.Id);
                }                
            }

            foreach (int id in unreferencedGates) {
                DeleteGate(engineAnalysis, id);
            }
        }

        /// <summary>
        /// Collects the EngineIDs of model gates whose engine gate exists and has the engine type
        /// for the gate's kind (Boolean maps to Ternary). A model gate whose engine gate has
        /// another type is left out, so RemoveComputeEngineGates deletes that stale engine gate.
        /// </summary>
        private class ModelGatesVisitor : IGateVisitor {
            private readonly IList<int> ModelGates;
            private readonly IComputeEngineAnalysis EngineAnalysis;

            public ModelGatesVisitor(IComputeEngineAnalysis engineAnalysis, IList<int> modelGates) {
                this.ModelGates = modelGates;
                this.EngineAnalysis = engineAnalysis;
            }

            public void Visit(BooleanGate gate) {
                Visit(gate, ComputeEngineGateType.Ternary);
            }

            public void Visit(EllipticalGate gate) {
                Visit(gate, ComputeEngineGateType.Elliptical);
            }

            public void Visit(LinearGate gate) {
                Visit(gate, ComputeEngineGateType.Linear);
            }

            public void Visit(PolygonalGate gate) {
                Visit(gate, ComputeEngineGateType.Polygonal);
            }

            public void Visit(RectangularGate gate) {
                Visit(gate, ComputeEngineGateType.Rectangular);
            }

            public void Visit(RadarRectangularGate gate) {
                Visit(gate, ComputeEngineGateType.RadarRectangular);
            }

            public void Visit(RadarEllipticalGate gate) {
                Visit(gate, ComputeEngineGateType.RadarElliptical);
            }

            public void Visit(RadarPolygonalGate gate) {
                Visit(gate, ComputeEngineGateType.RadarPolygonal);
            }
            
            private void Visit(Gate modelGate, ComputeEngineGateType gateType) {
                if (modelGate.EngineID == null || !EngineAnalysis.Protocol.Gates.Contains((int)modelGate.EngineID)) {
                    return;
                }

                var engineGate = EngineAnalysis.Protocol.Gates[(int)modelGate.EngineID];
                if (engineGate.GateType != gateType) {
                    return;
                }

                ModelGates.Add((int)modelGate.EngineID);
            }
        }

        /// <summary>
        /// Walks sheet items and records every gate they take as input, including tree branch and
        /// leaf gates and overlay layers on this entry's data set. Each such gate gets a true hint
        /// and is appended to the visit list once; items without a gate input are ignored.
        /// </summary>
        private class GateReferenceSheetItemVisitor : ISheetItemVisitor {
            private readonly WorklistEntryRef EntryRef;
            private readonly IDictionary<string, bool> GateHints;
            private readonly IList<Gate> VisitList;

            public GateReferenceSheetItemVisitor(WorklistEntryRef entryRef, IDictionary<string, bool> gateHints, IList<Gate> visitList) {
                this.EntryRef = entryRef;
                this.GateHints = gateHints;
                this.VisitList = visitList;
            }

            public void Visit(CorrelationSheetItem item) {
            }

            public void Visit(DateTimeSheetItem item) {
            }

            public void Visit(QCSheetItem item) {
            }

            public void Visit(HistogramPlotSheetItem item) {
                Inspect(item.InputGate);
            }

            public void Visit(CellCyclePlotSheetItem item) {
                Inspect(item.InputGate);
            }

            public void Visit(ImageSheetItem item) {
            }

            public void Visit(InformationSheetItem item) {
            }

            public void Visit(InformationExSheetItem item) {
            }

            public void Visit(CytoSettingsSheetItem item) {
            }

            public void Visit(OverlaySheetItem item) {
                if (this.EntryRef.ModelDataSetRef == null) {
                    return;
                }

                // Only layers whose data set is the very same object as the entry's are inspected.
                // A parent entry of a composite has no model data set ref and is skipped.
                foreach (var layer in item.OverlayLayers.Where(layer => ReferenceEquals(layer.DataSetRef.DataSet, this.EntryRef.ModelDataSetRef.DataSet))) {
                    Inspect(layer.InputGate);
                }
            }

            public void Visit(PageNumberSheetItem item) {
            }

            public void Visit(RadarPlotSheetItem item) {
                Inspect(item.InputGate);
            }

            public void Visit(ScatterPlotSheetItem item) {
                Inspect(item.InputGate);
            }

            public void Visit(StatisticsSheetItem item) {
            }

            public void Visit(TextSheetItem item) {
            }

            public void Visit(TreePlotSheetItem item) {
                Inspect(item.InputGate);
                foreach (Gate gate in item.BranchGates) {
                    Inspect(gate);
                }

                foreach (Gate gate in item.LeafGates) {
                    Inspect(gate);
                }
            }

            /// <summary>
            /// Ignores null gates, gates not defined for this entry, and gates already in the list
            /// by reference.
            /// </summary>
            private void Inspect(Gate referencedGate) {
                if (referencedGate != null && referencedGate.IsDefinedFor(this.EntryRef.WorklistEntry) && !this.VisitList.ContainsReference(referencedGate)) {
                    this.GateHints[referencedGate.Name] = true;
                    this.VisitList.Add(referencedGate);
                }
            }
        }

        /// <summary>
        /// Fills modelGates with the engine IDs that still match this entry's model gates, for
        /// RemoveComputeEngineGates.
        /// </summary>
        private static void BuildModelGatesList(WorklistEntryRef entryRef, IComputeEngineAnalysis engineAnalysis, IList<int> modelGates) {
            var visitor = new ModelGatesVisitor(engineAnalysis, modelGates);

            foreach (var modelGate in entryRef.ModelGates) {
                modelGate.Accept(visitor);
            }
        }

        /// <summary>
        /// Produces the gate order used by the create and update passes and a name-to-hint table.
        /// Colored, Boolean and (in acquisition) stop gates come first, each after its term gates.
        /// Gates read by sheet items follow, and gates still hinted false come last. The hint is
        /// later passed to SetMinTerms and compared with the engine gate's IsInput.
        /// </summary>
        internal void BuildGateHintTableAndVisitList(WorklistEntryRef entryRef, IDictionary<string, bool> gateHints, IList<Gate> visitList) {
            foreach (var gate in entryRef.ModelGates) {
                if (visitList.ContainsReference(gate)) {
                    continue;
                }

                // && binds tighter than ||, so the stop gate counts only in acquisition mode.
                bool gateHint = gate.IsColorEnabled || gate.GetGateType() == GateType.Boolean || IsAcquisitionMode && gate == entryRef.Protocol.AcquisitionSettings.StopGate;
                gateHints[gate.Name] = gateHint;
                InspectGateForReferences(gate, gateHints, visitList);
                if (gateHint) {
                    visitList.Add(gate);
                }
            }

            var visitor = new GateReferenceSheetItemVisitor(entryRef, gateHints, visitList);
            entryRef.Protocol.Sheets.VisitAll(visitor);

            foreach (var gate in entryRef.ModelGates) {
                // Every model gate got a hint in the first loop, so this lookup cannot miss. A
                // gate whose hint became true through terms or sheets is already listed and is not
                // added twice.
                if (!gateHints[gate.Name]) {
                    visitList.Add(gate);
                }
            }
        }

        /// <summary>
        /// Depth first: term gates are listed after their own terms and before the gate that uses
        /// them, with true hints. Gates already listed are not descended into again.
        /// </summary>
        private static void InspectGateForReferences(Gate modelGate, IDictionary<string, bool> gateHints, IList<Gate> visitList) {
            if (visitList.ContainsReference(modelGate)) {
                return;
            }

            foreach (var term in modelGate.Terms.Gates) {
                if (!visitList.ContainsReference(term)) {
                    gateHints[term.Name] = true;
                    InspectGateForReferences(term, gateHints, visitList);
                    visitList.Add(term);
                }
            }
        }

        /// <summary>
        /// Walks the list from last to first; i-- in the condition yields Count - 1 down to 0.
        /// </summary>
        private static void CreateNewComputeEngineGates(IComputeEngineAnalysis engineAnalysis, IList<Gate> visitList) {
            var visitor = new CreateComputeEngineGateVisitor(engineAnalysis);

            for (int i = visitList.Count; 0 < i--; ) {
                visitList[i].Accept(visitor);
            }
        }

        /// <summary>
        /// Walks the list forward, so term gates, which sit earlier, are updated before gates that
        /// combine them. Null hints skip minterm updates.
        /// </summary>
        private void UpdateComputeEngineGateDefinitions(IComputeEngineAnalysis engineAnalysis, IDictionary<string, bool> gateHints, IEnumerable<Gate> visitList) {
            var visitor = new UpdateComputeEngineGateVisitor(engineAnalysis, gateHints, this._Mode);

            foreach (var gate in visitList) {
                gate.Accept(visitor);
            }
        }

        /// <summary>
        /// Sets the default event color, then the precedence as the engine IDs of this entry's
        /// model gates that exist in the engine, in model gate order.
        /// </summary>
        private static void UpdateComputeEngineGateColorPrecedence(WorklistEntryRef entryRef, IComputeEngineAnalysis engineAnalysis) {
            engineAnalysis.Protocol.DefaultEventColor = entryRef.Protocol.DefaultEventColor.Color;
            List<int> colorPrecedenceID = new List<int>();
            foreach (Gate g in entryRef.ModelGates) {
                if (g.EngineID != null) {
                    if (engineAnalysis.Protocol.Gates.Contains((int)g.EngineID)) {
                        colorPrecedenceID.Add((int)g.EngineID);
                    }
                }
            }

            engineAnalysis.Protocol.SetColorPrecedence(colorPrecedenceID.ToArray());
        }

        /// <summary>
        /// Acquisition mode only: stops after StopCount events in the stop gate, or ungated when
        /// the stop gate has no engine gate.
        /// </summary>
        private void UpdateAcquisitionStopConditions(WorklistEntryRef entryRef, IComputeEngineAnalysis engineAnalysis) {
            if (!IsAcquisitionMode) {
                return;
            }

            int gateID = GetAcquisitionStopConditionGate(entryRef, engineAnalysis);
            int maxEvents = entryRef.Protocol.AcquisitionSettings.StopCount;
            engineAnalysis.Protocol.SetStopCondition(gateID, maxEvents);
        }

        private static int GetAcquisitionStopConditionGate(WorklistEntryRef entryRef, IComputeEngineAnalysis engineAnalysis) {
            var gate = entryRef.Protocol.AcquisitionSettings.StopGate;
            if (gate != null && gate.EngineID != null && engineAnalysis.Protocol.Gates.Contains((int) gate.EngineID)) {
                return (int) gate.EngineID;
            }

            return ComputeEngineConstants.Ungated;
        }

        /// <summary>
        /// Returns false when there is no engine, no ID, or no such analysis. A removal failure
        /// that converts to KaluzaException is logged and also gives false; any other exception is
        /// rethrown.
        /// </summary>
        private static bool DeleteAnalysis(int? analysisId) {
            IComputeEngine computeEngine = KaluzaComputeEngine.Current;
            if (computeEngine != null && analysisId.HasValue && computeEngine.Analyses.Contains(analysisId.Value)) {
                try {
                    computeEngine.Analyses.Remove(analysisId.Value);
                    return true;
                }
                catch (Exception ex) {
                    KaluzaException kaluzaException = KaluzaException.GetKaluzaExceptionFromGenericException(ex);
                    if (kaluzaException == null) {
                        throw;
                    }

                    ExceptionLoggerUtilities.AppendExceptionToLogFile(kaluzaException);
                }
            }

            return false;
        }

        /// <summary>
        /// Null or unknown IDs are ignored. Removal failures that convert to KaluzaException are
        /// logged, and others are rethrown.
        /// </summary>
        private static void DeleteGate(IComputeEngineAnalysis engineAnalysis, int? gateId) {
            if (!gateId.HasValue || !engineAnalysis.Protocol.Gates.Contains(gateId.Value)) {
                return;
            }

            try {
                engineAnalysis.Protocol.Gates.Remove(gateId.Value);                
            }
            catch (Exception ex) {
                KaluzaException kaluzaException = KaluzaException.GetKaluzaExceptionFromGenericException(ex);
                if (kaluzaException == null) {
                    throw;
                }

                ExceptionLoggerUtilities.AppendExceptionToLogFile(kaluzaException);
            }
        }

        /// <summary>
        /// Same pattern as DeleteGate, applied to engine statistics.
        /// </summary>
        private static void DeleteStat(IComputeEngineAnalysis engineAnalysis, int? statId) {
            if (!statId.HasValue || !engineAnalysis.Protocol.Statistics.Contains(statId.Value)) {
                return;
            }

            try {
                engineAnalysis.Protocol.Statistics.Remove(statId.Value);
            }
            catch (Exception ex) {
                KaluzaException kaluzaException = KaluzaException.GetKaluzaExceptionFromGenericException(ex);
                if (kaluzaException == null) {
                    throw;
                }

                ExceptionLoggerUtilities.AppendExceptionToLogFile(kaluzaException);
            }
        }

        internal void HandleModelChanged(object sender, ModelChangedEventArgs e) {
            ModelChanged(e);
        }

        internal void HandleModelAfterChanged(object sender, EventArgs e) {
            ModelAfterChanged();
        }

        /// <summary>
        /// Runs inside an engine transaction whose commit is in finally, so it happens even on an
        /// early return or an exception. It flushes unreferenced analyses, gives up when there is
        /// no single selection, then gathers the refs and loads them. Above 100,000 new events it
        /// loads through a progress dialog.
        /// </summary>
        private void ModelChanged(ModelChangedEventArgs e) {
            int selectedEntryIndex;

            KaluzaComputeEngine.BeginTransaction();
            try {
                // loadAction is null at this point, so the coalescing expression below always
                // creates and assigns the lambda.
                Action loadAction = null;
                FlushUnreferencedComputeEngineAnalyses();

                // With no single selected entry, only the flush of unreferenced analyses happens.
                if ((selectedEntryIndex = SelectedWorklistEntryIndex) < 0) {
                    return;
                }

                // In acquisition mode only the selected entry's analysis may survive, and only if
                // its parameter count still equals the number of valid measurements. Otherwise -1
                // flushes it too, so it is recreated at the right width.
                if (IsAcquisitionMode) {
                    int worklistIndexToKeep = selectedEntryIndex;
                    var entry = Worklist[worklistIndexToKeep];
                    if (IsAnalysisLoadedFor(entry)) {
                        IComputeEngineAnalysis analysis = KaluzaComputeEngine.Current.Analyses[(int)entry.DataSet.EngineID];
                        int eventCount = entry.Protocol.Measurements.Count(measurement => measurement.IsValid);
                        if (analysis.DataSet.ParameterCount != eventCount) {
                            worklistIndexToKeep = -1;
                        }
                    }

                    FlushNonSelectedComputeEngineAnalyses(worklistIndexToKeep);
                }

                List<WorklistEntryRef> allSelectedWorklistEntries = new List<WorklistEntryRef>();
                WorklistEntry selectedWorklistEntry = Worklist[selectedEntryIndex];
                if (IsForQCReport(selectedWorklistEntry)) {
                    GetQCWorklistEntriesFrom(selectedWorklistEntry, selectedEntryIndex, allSelectedWorklistEntries);
                }
                else {
                    GetAllWorklistEntriesFrom(selectedWorklistEntry, selectedEntryIndex, allSelectedWorklistEntries);
                }

                // In acquisition mode nothing is counted, so the total stays 0, the list stays
                // empty and the dialog is never used.
                int totalEventsToLoad = 0;
                var eventsPerDataSet = new List<int>();
                if (!IsAcquisitionMode) {
                    foreach (WorklistEntryRef entryRef in allSelectedWorklistEntries.Where(entryRef => !entryRef.IsAnalysisLoaded && entryRef.WorklistEntry.DataSet.EventCount > 0)) {
                        totalEventsToLoad += entryRef.WorklistEntry.DataSet.EventCount;
                        eventsPerDataSet.Add(entryRef.WorklistEntry.DataSet.EventCount);
                    }
                }
                 
                // Example: two unloaded data sets of 60,000 events give 120,000, over the
                // threshold, so the dialog runs unless NoProgress is set.
                if (totalEventsToLoad > 100000 && !NoProgress) {
                    var canCancel = e.CanCancel;
                    ProgressDialog.DoWork(new LoadProgressDialogConstituent(canCancel, this, loadAction ?? (loadAction = () => {
                        // A canceled load is reported back by setting IsCanceled on the change
                        // event args.
                        if (!LoadSelectedWorklistEntryProtocolAndDataSets(allSelectedWorklistEntries, eventsPerDataSet, totalEventsToLoad, e.CanCancel)) {
                            e.IsCanceled = true;
                        }
                    })));
                }
                else {
                    if (!LoadSelectedWorklistEntryProtocolAndDataSets(allSelectedWorklistEntries, eventsPerDataSet, totalEventsToLoad, e.CanCancel)) {
                        e.IsCanceled = true;
                    }
                }
            }
            finally {
                KaluzaComputeEngine.CommitTransaction();
            }
        }

        /// <summary>
        /// Asks the current engine, if there is one, to synchronize after the model finishes
        /// changing.
        /// </summary>
        private static void ModelAfterChanged() {
            if (KaluzaComputeEngine.Current != null) {
                KaluzaComputeEngine.Current.OnSynchronize();
            }
        }

        #endregion

        #region Model Change Handling

        /// <summary>
        /// For each gate whose terms allow it, ensures an engine gate of the matching type exists.
        /// Otherwise it deletes any engine gate the gate points at and clears its EngineID, which
        /// later makes the update visitor skip it.
        /// </summary>
        private class CreateComputeEngineGateVisitor : IGateVisitor {
            private readonly IComputeEngineAnalysis EngineAnalysis;

            public CreateComputeEngineGateVisitor(IComputeEngineAnalysis engineAnalysis) {
                this.EngineAnalysis = engineAnalysis;
            }

            public void Visit(BooleanGate gate) {
                Visit(gate, ComputeEngineGateType.Ternary);
            }

            public void Visit(EllipticalGate gate) {
                Visit(gate, ComputeEngineGateType.Elliptical);
            }

            public void Visit(LinearGate gate) {
                Visit(gate, ComputeEngineGateType.Linear);
            }

            public void Visit(PolygonalGate gate) {
                Visit(gate, ComputeEngineGateType.Polygonal);
            }

            public void Visit(RectangularGate gate) {
                Visit(gate, ComputeEngineGateType.Rectangular);
            }

            public void Visit(RadarRectangularGate gate) {
                Visit(gate, ComputeEngineGateType.RadarRectangular);
            }

            public void Visit(RadarEllipticalGate gate) {
                Visit(gate, ComputeEngineGateType.RadarElliptical);
            }

            public void Visit(RadarPolygonalGate gate) {
                Visit(gate, ComputeEngineGateType.RadarPolygonal);
            }

            private void Visit(Gate modelGate, ComputeEngineGateType gateType) {
                if (EnoughGateParametersAvailable(modelGate)) {
                    CreateComputeEngineGate(modelGate, gateType);
                } else {
                    DeleteGate(this.EngineAnalysis, modelGate.EngineID);
                    modelGate.EngineID = null;
                }
            }

            /// <summary>
            /// Incomplete terms always fail. The other known states pass only when IsValid is null,
            /// and an unknown state throws NotSupportedException.
            /// </summary>
            private static bool EnoughGateParametersAvailable(Gate modelGate) {
                switch (modelGate.Terms.State) {
                    case MinTermState.Incomplete:
                        return false;
                    case MinTermState.Unused:
                    case MinTermState.Complete:
                    case MinTermState.Sparse:
                        return modelGate.IsValid == null;
                    default:
                        throw new NotSupportedException();
                }
            }

            /// <summary>
            /// An existing engine gate is kept; type mismatches were already removed by
            /// RemoveComputeEngineGates. New gates get their ID recorded on the model gate at once.
            /// </summary>
            private void CreateComputeEngineGate(Gate modelGate, ComputeEngineGateType gateType) {
                if (modelGate.EngineID != null && this.EngineAnalysis.Protocol.Gates.Contains((int)modelGate.EngineID)) {
                    return;
                }

                bool overlayGateFlushed = false;
                for (;;) {
                    try {
                        var computeEngineGate = this.EngineAnalysis.Protocol.CreateGate(gateType, false);
                        modelGate.EngineID = computeEngineGate.Id;
                        break;
                    }
                    catch (Exception ex) {
                        ComputeEngineException computeEngineException = ComputeEngineException.FromException(ex);
                        // On out-of-gates it flushes marker gates once and retries. It rethrows if
                        // there were no markers to flush or the retry also fails.
                        if (computeEngineException == null || !computeEngineException.IsOutOfGatesException || overlayGateFlushed || !FlushOverlayMarkerGates()) {
                            throw;
                        }

                        overlayGateFlushed = true;
                    }
                }
            }

            /// <summary>
            /// Deletes marker statistics, then marker gates. Returns false without deleting
            /// anything when no marker gates exist, so the caller rethrows.
            /// </summary>
            private bool FlushOverlayMarkerGates() {
                List<IComputeEngineGate> markerGates = new List<IComputeEngineGate>();
                foreach (IComputeEngineGate gate in this.EngineAnalysis.Protocol.Gates) {
                    if (gate.IsMarker) {
                        markerGates.Add(gate);
                    }
                }

                if (markerGates.Count == 0) {
                    return false;
                }

                List<IComputeEngineStatistics> markerStats = new List<IComputeEngineStatistics>();
                foreach (IComputeEngineStatistics stat in this.EngineAnalysis.Protocol.Statistics) {
                    if (stat.IsMarker) {
                        markerStats.Add(stat);
                    }
                }

                foreach (var stat in markerStats) {
                    DeleteStat(this.EngineAnalysis, stat.Id);
                }

                foreach (IComputeEngineGate gate in markerGates) {
                    DeleteGate(this.EngineAnalysis, gate.Id);
                }

                return true;
            }
        }

        /// <summary>
        /// Pushes each model gate's state into its engine gate: geometry in logical coordinates,
        /// axis transforms, input gate, minterms, color, clamps and rare-event settings. The set
        /// varies by type: radar gates get no clamp, and linear and radar gates get no rare-event
        /// settings. Gates without a live engine gate are skipped.
        /// </summary>
        private class UpdateComputeEngineGateVisitor : IGateVisitor {
            /// <summary>
            /// Binds one engine gate axis to a measurement by its ID and sets the transformation
            /// matching the measurement's scale type.
            /// </summary>
            private class GateAxisScaleCoefficientsVisitor : IScaleCoefficientsVisitor {
                private readonly int MeasurementId;
                private readonly double MeasurementRange;
                private readonly IComputeEngineGate EngineGate;
                private readonly int Axis;

                public GateAxisScaleCoefficientsVisitor(Measurement measurement, IComputeEngineGate engineGate, int axis, ComputeEngineNotifierMode mode) {
                    this.MeasurementId = measurement.ID;
                    this.MeasurementRange = GetMeasurementRange(measurement, mode);
                    this.EngineGate = engineGate;
                    this.Axis = axis;
                }

                /// <summary>
                /// Maps Min to 0 and Max to the histogram bin count B. Example: Min 100 and Max
                /// 1100 give slope B/1000 and offset -B/10, so 100 maps to 0. A zero range sends
                /// both coefficients as 0.
                /// </summary>
                public void Visit(LinearScaleCoefficients scale) {
                    double dataRange = scale.Max - scale.Min;
                    ConfigureGateAxis(this.MeasurementId,
                        ComputeEngineTransformationType.Linear,
                        new[] {
                            DoubleUtilities.IsZero(dataRange) ? 0.0 : PlotConstants.DefaultHistogramBinCount / dataRange,
                            DoubleUtilities.IsZero(dataRange) ? 0.0 : -PlotConstants.DefaultHistogramBinCount * scale.Min / dataRange
                        });
                }

                /// <summary>
                /// Sends 1/Min (or DisplayRange/B when Min is zero), then bins per decade
                /// B/log10(Max/Min) (or B when Decades is zero), then Decades. Example: Min 1 and
                /// Max 10,000 give 1.0 and B/4.
                /// </summary>
                public void Visit(LogarithmicScaleCoefficients scale) {
                    ConfigureGateAxis(this.MeasurementId,
                        ComputeEngineTransformationType.Logarithmic,
                        new[] {
                            DoubleUtilities.IsZero(scale.Min) ? scale.DisplayRange / PlotConstants.DefaultHistogramBinCount : 1.0 / scale.Min,
                            DoubleUtilities.IsZero(scale.Decades) ? PlotConstants.DefaultHistogramBinCount : (PlotConstants.DefaultHistogramBinCount / Math.Log10(scale.Max / scale.Min)),
                            scale.Decades
                        });
                }

                /// <summary>
                /// Logicle gets width, decades, the measurement range (computed for time in
                /// acquisition mode), then min and max.
                /// </summary>
                public void Visit(LogicleScaleCoefficients scale) {
                    ConfigureGateAxis(this.MeasurementId,
                        ComputeEngineTransformationType.Logicle,
                        new[] {
                            scale.Width,
                            scale.Decades,
                            this.MeasurementRange,
                            scale.Min,
                            scale.Max
                        });
                }

                private void ConfigureGateAxis(int index, ComputeEngineTransformationType transformation, IList<double> coefficients) {
                    this.EngineGate.Axes[this.Axis].SetParameter(index);
                    this.EngineGate.Axes[this.Axis].SetTransformation(transformation, coefficients);
                }
            }

            private readonly IDictionary<string, bool> GateHints;
            private readonly IComputeEngineAnalysis EngineAnalysis;
            private readonly ComputeEngineNotifierMode Mode;

            public UpdateComputeEngineGateVisitor(IComputeEngineAnalysis engineAnalysis, IDictionary<string, bool> gateHints, ComputeEngineNotifierMode mode) {
                this.GateHints = gateHints;
                this.EngineAnalysis = engineAnalysis;
                this.Mode = mode;
            }

            /// <summary>
            /// Boolean gates carry only terms, color and rare-event settings; they have no geometry
            /// or axes.
            /// </summary>
            public void Visit(BooleanGate gate) {
                if (gate.EngineID == null || !this.EngineAnalysis.Protocol.Gates.Contains((int)gate.EngineID)) {
                    return;
                }

                var engineGate = this.EngineAnalysis.Protocol.Gates[(int)gate.EngineID];
                UpdateGateTerms(engineGate, gate);
                UpdateGateColor(engineGate, gate);
                UpdateRareEventAnalysis(engineGate, gate);
            }

            public void Visit(EllipticalGate gate) {
                if (gate.EngineID == null || !this.EngineAnalysis.Protocol.Gates.Contains((int)gate.EngineID)) {
                    return;
                }

                var engineGate = this.EngineAnalysis.Protocol.Gates[(int)gate.EngineID];
                UpdateGateGeometry(engineGate, gate);
                UpdateGateAxisTransforms(engineGate, gate.Axes, this.Mode);
                UpdateGateInput(engineGate, gate.InputGate);
                UpdateGateTerms(engineGate, gate);
                UpdateGateColor(engineGate, gate);
                UpdateGateClamp(engineGate, gate);
                UpdateRareEventAnalysis(engineGate, gate);
            }

            public void Visit(LinearGate gate) {
                if (gate.EngineID == null || !this.EngineAnalysis.Protocol.Gates.Contains((int)gate.EngineID)) {
                    return;
                }

                var engineGate = this.EngineAnalysis.Protocol.Gates[(int)gate.EngineID];
                // Tag holds the gate's vertical constraint, or null when it has none.
                engineGate.Tag = gate.VerticalConstraint;
                UpdateGateGeometry(engineGate, gate);
                UpdateGateAxisTransforms(engineGate, gate.Axes, this.Mode);
                UpdateGateInput(engineGate, gate.InputGate);
                UpdateGateTerms(engineGate, gate);
                UpdateGateColor(engineGate, gate);
                UpdateGateClamp(engineGate, gate);
            }

            public void Visit(PolygonalGate gate) {
                if (gate.EngineID == null || !this.EngineAnalysis.Protocol.Gates.Contains((int)gate.EngineID)) {
                    return;
                }

                var engineGate = this.EngineAnalysis.Protocol.Gates[(int)gate.EngineID];
                // Hinged polygons get a null Tag; other polygons carry their staggered constraint,
                // which may be null.
                engineGate.Tag = gate.HingedGateConstraint == null ? gate.StaggeredGateConstraint : null;
                UpdateGateGeometry(engineGate, gate);
                UpdateGateAxisTransforms(engineGate, gate.Axes, this.Mode);
                UpdateGateInput(engineGate, gate.InputGate);
                UpdateGateTerms(engineGate, gate);
                UpdateGateColor(engineGate, gate);
                UpdateGateClamp(engineGate, gate);
                UpdateRareEventAnalysis(engineGate, gate);
            }

            public void Visit(RectangularGate gate) {
                if (gate.EngineID == null || !this.EngineAnalysis.Protocol.Gates.Contains((int)gate.EngineID)) {
                    return;
                }

                var engineGate = this.EngineAnalysis.Protocol.Gates[(int)gate.EngineID];
                engineGate.Tag = gate.QuadrantGateConstraint;
                UpdateGateGeometry(engineGate, gate);
                UpdateGateAxisTransforms(engineGate, gate.Axes, this.Mode);
                UpdateGateInput(engineGate, gate.InputGate);
                UpdateGateTerms(engineGate, gate);
                UpdateGateColor(engineGate, gate);
                UpdateGateClamp(engineGate, gate);
                UpdateRareEventAnalysis(engineGate, gate);
            }

            public void Visit(RadarRectangularGate gate) {
                if (gate.EngineID == null || !this.EngineAnalysis.Protocol.Gates.Contains((int)gate.EngineID)) {
                    return;
                }

                var engineGate = this.EngineAnalysis.Protocol.Gates[(int)gate.EngineID];
                // Radar coordinates are sent as stored, without WorldToLogical, unlike the
                // Cartesian gates.
                UpdateGateGeometry(engineGate, gate.X0, gate.X1, gate.Y0, gate.Y1);
                UpdateGateAxisTransforms(engineGate, gate.Axes, this.Mode);
                // With size 1024 the center is (512, 512) and the scale is 512 / (zoom × 1024) =
                // 0.5 / zoom; zoom 2 gives 0.25.
                UpdateRadarGateAxisPosition(engineGate, 1024, gate.Zoom, gate.Offset.X, gate.Offset.Y);
                UpdateGateInput(engineGate, gate.InputGate);
                UpdateGateTerms(engineGate, gate);
                UpdateGateColor(engineGate, gate);
            }

            public void Visit(RadarEllipticalGate gate) {
                if (gate.EngineID == null || !this.EngineAnalysis.Protocol.Gates.Contains((int)gate.EngineID)) {
                    return;
                }

                var engineGate = this.EngineAnalysis.Protocol.Gates[(int)gate.EngineID];
                UpdateGateGeometry(engineGate, gate.X, gate.Y, gate.A, gate.B, gate.Angle);
                UpdateGateAxisTransforms(engineGate, gate.Axes, this.Mode);
                UpdateRadarGateAxisPosition(engineGate, 1024, gate.Zoom, gate.Offset.X, gate.Offset.Y);
                UpdateGateInput(engineGate, gate.InputGate);
                UpdateGateTerms(engineGate, gate);
                UpdateGateColor(engineGate, gate);
            }

            public void Visit(RadarPolygonalGate gate) {
                if (gate.EngineID == null || !this.EngineAnalysis.Protocol.Gates.Contains((int)gate.EngineID)) {
                    return;
                }

                var engineGate = this.EngineAnalysis.Protocol.Gates[(int)gate.EngineID];
                UpdateGateGeometry(engineGate, gate.Points);
                UpdateGateAxisTransforms(engineGate, gate.Axes, this.Mode);
                UpdateRadarGateAxisPosition(engineGate, 1024, gate.Zoom, gate.Offset.X, gate.Offset.Y);
                UpdateGateInput(engineGate, gate.InputGate);
                UpdateGateTerms(engineGate, gate);
                UpdateGateColor(engineGate, gate);
            }

            /// <summary>
            /// Endpoints are sorted, so X0 = 300 and X1 = 100 are sent as (100, 300).
            /// </summary>
            private static void UpdateGateGeometry(IComputeEngineGate engineGate, double x0, double x1) {
                engineGate.SetGeometry(Math.Min(x0, x1), Math.Max(x0, x1));
            }

            private static void UpdateGateGeometry(IComputeEngineGate engineGate, double x0, double x1, double y0, double y1) {
                engineGate.SetGeometry(Math.Min(x0, x1), Math.Max(x0, x1), Math.Min(y0, y1), Math.Max(y0, y1));
            }
            
            private static void UpdateGateGeometry(IComputeEngineGate engineGate, double x, double y, double a, double b, double angle) {
                engineGate.SetGeometry(new Point(x, y), a, b, angle);
            }

            /// <summary>
            /// A hinged polygon takes its logical vertices from the helper according to which of
            /// the four corners it is. It throws if it has a hinged constraint but is none of them.
            /// Other polygons convert each world point per axis.
            /// </summary>
            private static void UpdateGateGeometry(IComputeEngineGate engineGate, PolygonalGate modelGate) {
                IList<PointM> vertices = new List<PointM>();
                GateAxis axis0 = modelGate.Axes[0];
                GateAxis axis1 = modelGate.Axes[1];
                HingedGateConstraint hinged = modelGate.HingedGateConstraint;
                if (hinged != null) {
                    var helper = new HingedGateHelper(hinged);
                    IList<PointM> points = null;
                    if (modelGate == hinged.LowerLeft) {
                        points = helper.GetlowerLeftLogicalPoints(axis0.Measurement, axis0.Scale, axis1.Measurement, axis1.Scale);
                    } else if (modelGate == hinged.LowerRight) {
                        points = helper.GetlowerRightLogicalPoints(axis0.Measurement, axis0.Scale, axis1.Measurement, axis1.Scale);
                    } else if (modelGate == hinged.UpperLeft) {
                        points = helper.GetTopLeftLogicalPoints(axis0.Measurement, axis0.Scale, axis1.Measurement, axis1.Scale);
                    } else if (modelGate == hinged.UpperRight) {
                        points = helper.GetTopRightLogicalPoints(axis0.Measurement, axis0.Scale, axis1.Measurement, axis1.Scale);
                    } else {
                        throw new KaluzaException("gate not belone a hinged gate but gate have hinged constraint.");
                    }

                    foreach (var point in points) {
                        vertices.Add(point);
                    }
                }
                else {
                    foreach (PointM point in modelGate.Points) {
                        vertices.Add(new PointM(axis0.WorldToLogical(point.X), axis1.WorldToLogical(point.Y)));
                    }
                }

                UpdateGateGeometry(engineGate, vertices);
            }

            private static void UpdateGateGeometry(IComputeEngineGate engineGate, RectangularGate modelGate) {
                GateAxis axis0 = modelGate.Axes[0];
                GateAxis axis1 = modelGate.Axes[1];
                double x0 = axis0.WorldToLogical(modelGate.X0);
                double x1 = axis0.WorldToLogical(modelGate.X1);
                double y0 = axis1.WorldToLogical(modelGate.Y0);
                double y1 = axis1.WorldToLogical(modelGate.Y1);

                UpdateGateGeometry(engineGate, x0, x1, y0, y1);
            }

            /// <summary>
            /// Only the center is converted to logical units; A, B and Angle are sent unchanged.
            /// </summary>
            private static void UpdateGateGeometry(IComputeEngineGate engineGate, EllipticalGate modelGate) {
                GateAxis axis0 = modelGate.Axes[0];
                GateAxis axis1 = modelGate.Axes[1];
                double x = axis0.WorldToLogical(modelGate.X);
                double y = axis1.WorldToLogical(modelGate.Y);

                UpdateGateGeometry(engineGate, x, y, modelGate.A, modelGate.B, modelGate.Angle);
            }

             private static void UpdateGateGeometry(IComputeEngineGate engineGate, LinearGate modelGate) {
                 GateAxis axis0 = modelGate.Axes[0];
                 double x0 = axis0.WorldToLogical(modelGate.X0);
                 double x1 = axis0.WorldToLogical(modelGate.X1);
                 UpdateGateGeometry(engineGate, x0, x1);
             }

            private static void UpdateGateGeometry(IComputeEngineGate engineGate, IList<PointM> vertices) {
                Point[] points = new Point[vertices.Count];
                for (int i = 0; i < vertices.Count; i++) {
                    points[i] = new Point(vertices[i].X, vertices[i].Y);
                }

                engineGate.SetGeometry(points);
            }

            /// <summary>
            /// Grows or shrinks the engine's axes to the model's count, removing from the end. It
            /// then sets scale, angle and radius per axis. Example: 3 engine axes and 2 model axes
            /// remove index 2.
            /// </summary>
            private static void UpdateGateAxisTransforms(IComputeEngineGate engineGate, GateAxisList axes, ComputeEngineNotifierMode mode) {
                int axisCount = engineGate.Axes.Count;
                while (axisCount < axes.Count) {
                    engineGate.CreateAxis(axisCount++);
                }

                while (axisCount > axes.Count) {
                    engineGate.Axes.Remove(--axisCount);
                }

                for (int i = 0; i < axisCount; i++) {
                    GateAxis axis = axes[i];
                    UpdateGateAxisScale(engineGate, i, axis, mode);
                    engineGate.Axes[i].SetAngle(axis.Angle);
                    engineGate.Axes[i].SetRadius(axis.Length);
                }
            }

            private static void UpdateGateAxisScale(IComputeEngineGate engineGate, int axis, GateAxis gateAxis, ComputeEngineNotifierMode mode) {
                var visitor = new GateAxisScaleCoefficientsVisitor(gateAxis.Measurement, engineGate, axis, mode);
                gateAxis.Measurement.ScaleCoefficients[gateAxis.Scale].Accept(visitor);
            }

            private static void UpdateRadarGateAxisPosition(IComputeEngineGate engineGate, double size, double zoom, double xOffset, double yOffset) {
                double halfSize = 0.5 * size;
                engineGate.SetCenter(new Point(halfSize, halfSize));
                engineGate.SetOffset(new Vector(xOffset, yOffset));
                engineGate.SetScale(halfSize / (zoom * 1024));
            }

            /// <summary>
            /// The base gate is the input's engine ID only when that ID exists in this gate's own
            /// protocol; otherwise the gate is ungated.
            /// </summary>
            private static void UpdateGateInput(IComputeEngineGate engineGate, Gate inputGate) {
                engineGate.SetBaseGate(inputGate != null && inputGate.EngineID != null && engineGate.Protocol.Gates.Contains((int)inputGate.EngineID) ?
                    (int)inputGate.EngineID : ComputeEngineConstants.Ungated);
            }

            /// <summary>
            /// Skipped when hints are null, or when both the terms revision and the hint match the
            /// engine gate. Sparse terms get the ungated input appended to each term with mask and
            /// pattern 1. Example: arity 2, masks [1,1,1,0] and patterns [1,0,1,0] become
            /// [1,1,1,1,0,1] and [1,0,1,1,0,1].
            /// </summary>
            private void UpdateGateTerms(IComputeEngineGate engineGate, Gate modelGate) {
                if (this.GateHints == null) {
                    return;
                }

                bool gateHint = this.GateHints[modelGate.Name];
                if (engineGate.MinTermsRevision == modelGate.Terms.Revision && gateHint == engineGate.IsInput) {
                    return;
                }

                switch (modelGate.Terms.State) {
                    case MinTermState.Unused:
                        engineGate.SetMinTerms(new[] { ComputeEngineConstants.Ungated }, new[] { 1 }, new[] { 1 }, gateHint, modelGate.Terms.Revision);
                        break;
                    case MinTermState.Complete:
                        // Complete sends pattern 0 for the ungated input, where Unused sends 1.
                        engineGate.SetMinTerms(new[] { ComputeEngineConstants.Ungated }, new[] { 1 }, new int[1], gateHint, modelGate.Terms.Revision);
                        break;
                    case MinTermState.Sparse: {
                            int arity = modelGate.Terms.Gates.Count;
                            int[] inputGateIDs = new int[arity + 1];
                            inputGateIDs[arity] = ComputeEngineConstants.Ungated;
                            for (int i = arity; 0 < i--; ) {
                                inputGateIDs[i] = (int)modelGate.Terms.Gates[i].EngineID;
                            }

                            int termCount = modelGate.Terms.Masks.Count / arity;
                            int[] inputMasks = new int[termCount * (arity + 1)];
                            for (int i = 0; i < termCount; i++) {
                                for (int j = 0; j < arity; j++) {
                                    inputMasks[i * (arity + 1) + j] = modelGate.Terms.Masks[i * arity + j];
                                }

                                inputMasks[i * (arity + 1) + arity] = 1;
                            }

                            int[] minTermPatterns = new int[termCount * (arity + 1)];
                            for (int i = 0; i < termCount; i++) {
                                for (int j = 0; j < arity; j++) {
                                    minTermPatterns[i * (arity + 1) + j] = modelGate.Terms.Patterns[i * arity + j];
                                }

                                minTermPatterns[i * (arity + 1) + arity] = 1;
                            }

                            engineGate.SetMinTerms(inputGateIDs, inputMasks, minTermPatterns, gateHint, modelGate.Terms.Revision);
                        }

                        break;
                    // Gates with Incomplete terms lost their EngineID in
                    // CreateComputeEngineGateVisitor, so Visit returns before reaching here.
                    case MinTermState.Incomplete:
                        throw new InvalidOperationException();
                    default:
                        throw new NotSupportedException();
                }
            }

            private static void UpdateGateColor(IComputeEngineGate engineGate, Gate modelGate) {
                engineGate.IsColorPrecedenceEnabled = modelGate.IsColorEnabled;
                engineGate.Color = modelGate.Color.Color;
            }

            /// <summary>
            /// Clamps to each axis's logical minimum and maximum minus one. Example: a logical span
            /// of 0 to 1024 clamps to 0 to 1023. Single-axis gates leave Y at the full double range
            /// before conversion to float.
            /// </summary>
            private static void UpdateGateClamp(IComputeEngineGate engineGate, Gate modelGate) {
                if (modelGate.Axes.Count < 1) {
                    throw new InvalidOperationException("Gates must base on one aixs at least.");
                }

                GateAxis axis0 = modelGate.Axes[0];
                double minX = axis0.WorldToLogical(axis0.Minimum);
                double maxX = axis0.WorldToLogical(axis0.Maximum) - 1;

                double minY = Double.MinValue;
                double maxY = Double.MaxValue;

                if (modelGate.Axes.Count > 1) {
                    GateAxis axis1 = modelGate.Axes[1];
                    minY = axis1.WorldToLogical(axis1.Minimum);
                    maxY = axis1.WorldToLogical(axis1.Maximum) - 1;
                }

                engineGate.SetClamp(Convert.ToSingle(minX), Convert.ToSingle(maxX), Convert.ToSingle(minY), Convert.ToSingle(maxY));
            }

            /// <summary>
            /// Sends the rare-event flag and RareEventInfo cast to uint as the extend size.
            /// </summary>
            private static void UpdateRareEventAnalysis(IComputeEngineGate engineGate, Gate modelGate) {
                engineGate.SetShowRareEvent(modelGate.ShowRareEvent);
                uint extenSize = (uint)modelGate.RareEventInfo;
                engineGate.SetExtendSize(extenSize);
            }
        }

        #endregion

        #region Progress

        public event EventHandler<ComputeEngineNotifierProgressEventArgs> Progress;

        private void OnProgress(ComputeEngineNotifierProgressEventArgs e) {
            if (Progress != null) {
                Progress(this, e);
            }
        }

        /// <summary>
        /// Returns true to continue. When canCancel is false it returns true even if a handler sets
        /// IsCanceled.
        /// </summary>
        private bool OnProgress(ComputeEngineNotifierProgressNotificationType type, int numberEntriesToLoadProgress, IList<int> dataSetEventsPerEntry, bool canCancel) {
            var notification = new ComputeEngineNotifierProgressEventArgs(type, numberEntriesToLoadProgress, dataSetEventsPerEntry, 0, 0, 0, 0, canCancel);
            OnProgress(notification);
            return !canCancel || !notification.IsCanceled;
        }

        #endregion

        #region Helper classes

        /// <summary>
        /// CompositeIndex -1 marks a top-level entry. Otherwise it is the child's position in its
        /// parent, and the protocol and data set ref come from the parent's protocol.
        /// </summary>
        internal class WorklistEntryRef {
            private readonly int CompositeIndex;

            public WorklistEntryRef(WorklistEntry worklistEntry, int worklistIndex, int compositeIndex) {
                this.WorklistEntry = worklistEntry;
                this.WorklistIndex = worklistIndex;
                this.CompositeIndex = compositeIndex;
            }

            public WorklistEntry WorklistEntry { get; private set; }

            public int WorklistIndex { get; private set; }

            public Protocol Protocol {
                get {
                    return this.CompositeIndex == -1 ? this.WorklistEntry.Protocol : this.WorklistEntry.Owner.Owner.Protocol;
                }
            }

            public IComputeEngineAnalysis EngineAnalysis {
                get {
                    // Unlike IsAnalysisLoaded, it does not check that the engine still holds the
                    // ID.
                    return this.WorklistEntry.DataSet.EngineID == null ? null : KaluzaComputeEngine.Current.Analyses[(int) this.WorklistEntry.DataSet.EngineID];
                }
            }

            public DataSetRef ModelDataSetRef {
                get {
                    if (this.CompositeIndex == -1) {
                        // A top-level entry with children has no data set ref of its own, so it
                        // returns null and ModelGates is empty. A plain entry uses data set ref 0.
                        return this.WorklistEntry.Children.Count == 0 ? this.Protocol.DataSetRefs.Find(0) : null;
                    }

                    return this.Protocol.DataSetRefs.Find(this.CompositeIndex);
                }
            }

            public IEnumerable<Gate> ModelGates {
                get {
                    // Parents of composites have no gates; every other ref gets the protocol gates
                    // in its data set ref.
                    return this.CompositeIndex == -1 && this.WorklistEntry.Children.Count != 0 ? new Gate[0] : this.Protocol.Gates.GetGatesIn(this.ModelDataSetRef);
                }
            }

            public bool IsAnalysisLoaded {
                get {
                    return IsAnalysisLoadedFor(this.WorklistEntry);
                }
            }

            public bool IsParentEntry {
                get {
                    return this.CompositeIndex == -1;
                }
            }
        }

        #endregion
    }
}
