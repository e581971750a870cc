/*
 * Loads analysis files into a fresh Analysis, or writes worklist entries out to a file, in two
 * phases. The constructors do the quick part. The loading one sniffs each file's leading bytes and
 * reads a zip archive, an FCS file, a serialized protocol or a tab-separated compensation table.
 * It records per-file problems in Messages and keeps source streams open as locks. The saving one
 * serializes entries into cache items, or writes a text compensation file directly. Execute then
 * walks the collected RepositoryHandles: it copies or extracts source data into the cache when
 * loading, or zips cache items into the target when saving, raising Progress as it goes, and
 * finally upgrades entries loaded from older serialized versions. Detach hands the Analysis to the
 * caller, and Dispose frees what is still owned.
 */
namespace SELRODEX.Kaluza.Model {
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model.Properties;
    using SELRODEX.Kaluza.Unzip;
    using SELRODEX.Kaluza.Zip;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// A session is fixed to one direction by the constructor that built it; IsLoading never
    /// changes afterwards, and both public-facing constructors are internal.
    /// </summary>
    public sealed class RepositorySession : IDisposable {

        /// <summary>
        /// Owned by the session until Detach or Dispose; a loading session appends every loaded
        /// worklist entry to it, while a saving session starts it empty and Execute only requires
        /// it to be present.
        /// </summary>
        private Analysis _Analysis;
        /// <summary>
        /// Cache item for the archive header; the save constructor writes it empty, and
        /// ExecuteSaveHandle rewrites it after the first zip pass with the lengths and checksums of
        /// the other entries.
        /// </summary>
        private FileCacheItem _AppHeader;
        /// <summary>
        /// Passed to the zip writer's Compress flag for each saved handle; it has no effect on
        /// loading or on the two text compensation modes.
        /// </summary>
        private Boolean _Compression;
        /// <summary>
        /// One handle per source file when loading or per target file when saving; Execute
        /// processes them in insertion order and TotalBytes sums their lengths.
        /// </summary>
        private List<RepositoryHandle> _Handles;
        /// <summary>
        /// Source streams kept open after a successful zip or FCS load; the set compares by
        /// reference, and LoadFile's finally block disposes any stream that isn't found here.
        /// </summary>
        private HashSet<FileStream> _Locks;
        private Boolean _IsLoading;
        private List<ModelMessage> _Messages;
        /// <summary>
        /// Set only by the saving constructor; ExecuteSaveHandle reads it to skip zipping for
        /// TextCompensation and NaviosCompensation, whose output the constructor has already
        /// written.
        /// </summary>
        private StorageMode _StorageMode;

        /// <summary>
        /// Raised through SetProgress with cumulative bytes and the count of finished handles;
        /// handlers run on the thread that calls Execute.
        /// </summary>
        public event EventHandler<RepositorySessionProgressEventArgs> Progress;

        public Analysis Analysis {
            get {
                return _Analysis;
            }
        }

        public Boolean Compression {
            get {
                return _Compression;
            }
            set {
                _Compression = value;
            }
        }

        public IEnumerable<RepositoryHandle> Handles {
            get {
                return _Handles;
            }
        }

        public Boolean IsLoading {
            get {
                return _IsLoading;
            }
        }

        /// <summary>
        /// Derived rather than stored: a session that isn't loading is saving.
        /// </summary>
        public Boolean IsSaving {
            get {
                return (!_IsLoading);
            }
        }

        public IEnumerable<ModelMessage> Messages {
            get {
                return _Messages;
            }
        }
        /// <summary>
        /// Read once from application settings when the type initializes; LoadFcsFile rejects any
        /// FCS file whose event count exceeds it.
        /// </summary>
        private static readonly Int64 _MaximumEventCount = Convert.ToInt64(Settings.Default.MaximumEventCount);

        public Int64 TotalBytes {
            get {
                // Recomputed from the handles on every call, e.g. handles of 100 and 250 bytes
                // give 350, and an empty session gives 0.
                return _Handles.Sum(delegate(RepositoryHandle h) { return h.Length; });
            }
        }

        public Int32 TotalHandles {
            get {
                return _Handles.Count;
            }
        }

        public void ClearMessages() {
            _Messages.Clear();
        }

        /// <summary>
        /// Hands ownership of the analysis to the caller, so Dispose leaves it alone afterwards and
        /// Execute throws because no analysis remains.
        /// </summary>
        public Analysis Detach() {
            Analysis result = _Analysis;
            _Analysis = null;
            return result;
        }

        /// <summary>
        /// Each owned resource is nulled after it is disposed, so a second call finds nothing left
        /// to free.
        /// </summary>
        public void Dispose() {
            if (_Analysis != null) {
                _Analysis.Dispose();
                _Analysis = null;
            }
            //
            // NOTE: locks are yielded to the Analysis; to dispose them, we would have to dig
            // through the entire analysis to find each entry referring to one of our locks:
            if (_Locks != null) {
                foreach (FileStream stream
                in _Locks) {
                    stream.Dispose();
                }
                _Locks = null;
            }
        }

        /// <summary>
        /// Moves the data for every handle, then runs the post-load fix-ups on the worklist; in a
        /// saving session those loops only see what the empty analysis holds.
        /// </summary>
        public void Execute() {
            if (_Analysis == null) {
                throw new InvalidOperationException("no analysis");
            }
            try {
                Int64 bytes = 0;
                Int32 handles = 0;
                foreach (RepositoryHandle handle in _Handles) {
                    // Reported before each handle so listeners see the boundary; the callbacks
                    // below add their within-handle offset to the bytes of earlier handles, read
                    // through the captured local.
                    SetProgress(bytes, handles);
                    if (_IsLoading) {
                        ExecuteLoadHandle(handle, delegate(Int64 p) { SetProgress(bytes + p, handles); });
                    } else {
                        ExecuteSaveHandle(_Analysis.Model.Cache, handle, delegate(Int64 p) { SetProgress(bytes + p, handles); });
                    }
                    // The running totals advance by the declared handle length, not by what the
                    // callbacks reported.
                    bytes += handle.Length;
                    handles++;
                }
                // The final report uses the summed lengths, so it reaches the full total even if a
                // handle stopped early.
                SetProgress(TotalBytes, _Handles.Count);
                // Only entries with a LoadedVersion are candidates for the upgrades below;
                // LoadZipFile sets it from the serializer version.
                WorklistEntry[] tasks = _Analysis.Worklist.Where(a => a.LoadedVersion.HasValue).ToArray();
                // For entries at version 169 or below, the FCS rule set of the first segment
                // decides whether the stored source compensation survives: when
                // LoadReverseCompensation is false it is emptied, and entries without segments
                // stay untouched.
                foreach (WorklistEntry entry in tasks.Where(a => a.LoadedVersion.Value <= 169)) {
                    FcsRuleSet ruleSet = new FcsRuleSet();
                    DataSegment segment = entry.DataSet.Segments.FirstOrDefault();
                    if (segment != null) {
                        ruleSet.Execute(segment.FcsFile.Attributes);
                        if (ruleSet.LoadReverseCompensation == false) {
                            entry.DataSet.SourceCompensation.Clear();
                        }
                    }
                }
                //
                // for all files saved prior to Kaluza 3.0, we need to convert hidden parameters
                // in FCS compensation controls into actual columns, so that we can hide and show
                // them in the formatters:
                //
                foreach (WorklistEntry entry in tasks.Where(a => a.LoadedVersion.Value <= 182)) {
                    // A throwaway model gives ConvertHiddenParameters a repository to retrieve
                    // stored segment analyses from; it is disposed once this entry and its
                    // children are converted.
                    using (AnalysisModel model = new AnalysisModel()) {
                        ConvertHiddenParameters(model, entry);
                    }
                }
                //
                // here we remove unused parameters from each entry's protocol:
                //
                foreach (WorklistEntry entry in _Analysis.Worklist) {
                    // Runs for every worklist entry and its direct children, not only the upgraded
                    // ones.
                    entry.Protocol.RemoveUnusedMeasurements();
                    foreach (WorklistEntry child in entry.Children) {
                        child.Protocol.RemoveUnusedMeasurements();
                    }
                }
                foreach (WorklistEntry entry in _Analysis.Worklist) {
                    // The adapter runs on every entry, whatever its LoadedVersion.
                    VersionAdapterForKaluza15 adapter = new VersionAdapterForKaluza15(entry);
                    adapter.Adapt();
                }
            }
            catch (IOException e) {
                // The message text picks the wrapper: an exact match, then a prefix match, then a
                // generic zip error, with the IOException kept as the inner exception.
                if (e.Message == "disk is full") {
                    throw new KaluzaException(ModelMessages.DiskIsFull(), e);
                } else if (Invariant.StartsWith(e.Message, "insufficient memory", true)) {
                    throw new KaluzaException(ModelMessages.InsufficientMemory(), e);
                } else {
                    throw new KaluzaException(ModelMessages.UnexpectedZipError3(), e);
                }
            } catch (Exception e) {
                // Any other failure, including a KaluzaException raised by the steps above, is
                // wrapped in a generic error.
                throw new KaluzaException(ModelMessages.UnexpectedZipError4(), e);
            }
        }

        /// <summary>
        /// Carries autofluorescence across a column rebuild by detector name. Non-zero values are
        /// snapshotted per detector, inner() replaces the columns, and each new column then looks
        /// up its detector. A column gets def when its detector is null, unknown or was dropped as
        /// ambiguous.
        /// </summary>
        private static void ConvertAutofluorescence(ListmodeCompensation compensation, Double def, Action inner) {
            // The autofluorescence is indexed by column position, so the snapshot must be taken
            // before inner() changes the columns.
            Autofluorescence af = compensation.Autofluorescence;
            DataColumnList columns = compensation.Owner.Columns;
            //
            // cache source autofluorescence values:
            //
            var temp = Enumerable.Range(0, columns.Count).Select(a => new {
                Detector = columns[a].Detector,
                Value = af[a],
            }).Distinct().Where(a => a.Value != 0).ToArray();
            //
            // remove any duplicates of non-zero detector entries:
            //
            String[] duplicates = temp.GroupBy(a => a.Detector, StringComparer.OrdinalIgnoreCase).Where(a => a.Count() > 1).Select(a => a.Key).ToArray();

            // Distinct first folds repeated detector/value pairs, so only a detector carrying two
            // different non-zero values, or names that differ just in case, lands in duplicates
            // and is dropped; null detectors are dropped too.
            var data = temp.Where(a => a.Detector != null && !duplicates.Contains(a.Detector, StringComparer.OrdinalIgnoreCase)).ToDictionary(a => a.Detector, a => a.Value, StringComparer.OrdinalIgnoreCase);
            //
            // now perform the inner action:
            //
            inner();
            //
            // clear existing values and attempt to restore from name table:
            //
            af.Clear();
            // Example: FL1 0.2, FL2 0, FL1 0.2 gives data {FL1: 0.2}; if inner() leaves columns
            // FL3 and FL1, the result is [def, 0.2].
            for (Int32 i = 0; i < columns.Count; i++) {
                Double value = 0;
                String index = columns[i].Detector;
                if (index == null || (!data.TryGetValue(index, out value))) {
                    value = def; // fall back on default value
                }
                af[i] = value; // set restored value or zero
            }
        }

        /// <summary>
        /// Nests the two snapshots: autofluorescence is captured first, then spillover, then
        /// inner() runs. Spillover is restored before autofluorescence, so both lookups see the
        /// final columns.
        /// </summary>
        private static void ConvertCompensation(ListmodeCompensation compensation, Double def, Int32 source, Action inner) {
            ConvertAutofluorescence(compensation, def, delegate() { ConvertSpillover(compensation, source, delegate() { inner(); }); });
        }

        /// <summary>
        /// Replaces the target columns with copies of the source, keeps the earlier settings for
        /// columns that match by source index, and renames everything so names stay unique within
        /// target.
        /// </summary>
        private static void ConvertCopyParameters(DataColumnList source, DataColumnList target, Int32 sourceDataSetIndex) {
            // Takes a snapshot of the target's per-column settings, keyed by source column index,
            // before CopyTo overwrites them.
            var unique = target.ToDictionary(a => a.SourceColumnIndex, a => new {
                Description = a.Description,
                Detector = a.Detector,
                Name = a.Name,
                SignalMeasurement = a.SignalMeasurement,
                SourceColumnIndex = a.SourceColumnIndex,
                SourceType = a.SourceType,
                State = a.State,
            });
            // After this, target mirrors the source columns, including parameters that were hidden
            // in the stored file.
            source.CopyTo(target);
            // Every enabled copy is hidden first; the matched columns below get their own earlier
            // state back.
            foreach (DataColumn column in target.Where(a => a.IsEnabled)) {
                column.State = DataColumnState.Hidden; // don't want hidden parameters to suddenly appear in the graph toolbar any more!
            }
            // Only copies from the given source data set are matched against the snapshot by
            // SourceColumnIndex; their description, detector, signal, source type, state and name
            // come from before the copy.
            var links = target.Where(a => a.SourceDataSetIndex == sourceDataSetIndex).Join(unique, a => a.SourceColumnIndex, a => a.Key, (outer, inner) => new {
                Column = outer,
                Description = inner.Value.Description,
                Detector = inner.Value.Detector,
                Name = inner.Value.Name,
                SignalMeasurement = inner.Value.SignalMeasurement,
                SourceType = inner.Value.SourceType,
                State = inner.Value.State,
            }).ToArray();
            //
            // NOTE: we have to do two passes on the parameter names: first, we want to ensure that
            // parameters named 'P(1)' are converted to something that isn't going to conflict with
            // the other renaming operations (otherwise, we can get some VERY strange results)!
            //
            var old = target.ToDictionary(a => a, a => a.Name);

            // First pass gives every column a placeholder from MakeUnique, e.g. columns A and B
            // become P(1) and P(2) when neither name exists, so later renames can't collide with
            // leftover copied names.
            foreach (var column in old) {
                column.Key.Name = MakeUnique(target, "P(1)", "P({0})");
            }
            // Restores the snapshotted properties other than the name, which needs the uniqueness
            // handling below.
            foreach (var link in links) {
                link.Column.Description = link.Description;
                link.Column.Detector = link.Detector;
                link.Column.SignalMeasurement = link.SignalMeasurement;
                link.Column.SourceType = link.SourceType;
                link.Column.State = link.State;
            }
            // Matched columns take their earlier name back, suffixed if it is taken, and old is
            // updated so the last pass skips them.
            foreach (var link in links) {
                link.Column.Name = MakeUnique(target, link.Name, link.Name + " ({0})");
                old[link.Column] = link.Column.Name;
            }
            // The remaining columns return to the names they had right after the copy, again made
            // unique, e.g. a second FSC becomes 'FSC (2)'.
            foreach (var column in old.Where(a => a.Key.Name != a.Value)) {
                column.Key.Name = MakeUnique(target, column.Value, column.Value + " ({0})");
            }
        }

        /// <summary>
        /// Upgrades one entry and, recursively, its children. It rebuilds the columns from the
        /// stored analysis of the entry's FCS segment so that hidden parameters become real, hidden
        /// columns, keeping compensation across the rebuild. Compensation containers without a
        /// segment copy their columns from a component child instead.
        /// </summary>
        private void ConvertHiddenParameters(AnalysisModel model, WorklistEntry entry) {
            DataSet ds = entry.DataSet;
            DataSegment segment = ds.Segments.FirstOrDefault();
            //
            // COMPENSATION CONTROLS: we have to load data from FCS file to find our data:
            //
            if (segment != null) {
                FcsRuleSet ruleSet = new FcsRuleSet();
                ruleSet.Execute(segment.FcsFile.Attributes);

                // The fallback autofluorescence is the default value only when the FCS rules ask
                // for it; otherwise it is 0.
                Double defaultOffset = (ruleSet.LoadDefaultAutofluorescence == true)
                    ? Constants.DefaultAutofluorescenceValue
                    : 0;
                // Reverse compensation reuses defaultOffset, so the fallback is the default value
                // only when both flags are set, and 0 otherwise.
                Double originalOffsets = (ruleSet.LoadReverseCompensation == true)
                    ? defaultOffset
                    : 0;
                // Retrieves the stored analysis for this segment's cache item through the
                // throwaway model; its first entry supplies the full column list, hidden
                // parameters included.
                using (Analysis stub = model.Repository.Retrieve(segment.CacheItem.FullName)) {
                    WorklistEntry source = stub.Worklist.FirstOrDefault();
                    if (source != null && source.DataSet.Columns.Count > 0) {
                        // The highest data set index among the stored columns chooses which copies
                        // are matched for renaming and which spillover cells are restored.
                        Int32 sourceDataSetIndex = source.DataSet.Columns.Max(a => a.SourceDataSetIndex);
                        // Compensation is snapshotted, the columns are replaced inside a batch
                        // update, and compensation is then restored onto the new columns.
                        ConvertCompensation(ds.SourceCompensation, originalOffsets, sourceDataSetIndex, delegate() {
                            using (entry.StartBatchUpdate(SyncReason.DataSetChanged)) {
                                ConvertCopyParameters(source.DataSet.Columns, entry.DataSet.Columns, sourceDataSetIndex);
                            }
                        });
                    }
                }
            }
            // Children are converted before the container step below, so a compensation container
            // copies columns its child has already received.
            foreach (WorklistEntry child in entry.Children) {
                ConvertHiddenParameters(model, child);
            }
            //
            // KALUZA 2.0 TO 3.0 CONVERSION: FCS COMPENSATION STUFF:
            //
            if (segment == null && entry.ContainerType == ContainerType.Compensation && entry.DataSet.Columns.Any()) {
                // The first child whose ComponentType isn't None supplies both the FCS rules and
                // the columns; without such a child, or when it has no columns, nothing changes.
                WorklistEntry child = entry.Children.FirstOrDefault(a => a.ComponentType != ComponentType.None);
                Double originalOffsets = 0;
                if (child != null && child.DataSet.Columns.Any()) {
                    DataSegment childSegment = child.DataSet.Segments.FirstOrDefault();
                    if (childSegment != null) {
                        FcsRuleSet ruleSet = new FcsRuleSet();
                        ruleSet.Execute(childSegment.FcsFile.Attributes);

                        // Here the default value depends only on reverse compensation;
                        // LoadDefaultAutofluorescence is not consulted.
                        originalOffsets = (ruleSet.LoadReverseCompensation == true)
                            ? Constants.DefaultAutofluorescenceValue
                            : 0;
                    }
                    // Matching uses the child's highest source data set index, and its columns
                    // replace the container's inside the compensation snapshot and restore.
                    Int32 sourceDataSetIndex = child.DataSet.Columns.Max(a => a.SourceDataSetIndex);
                    ConvertCompensation(entry.DataSet.SourceCompensation, originalOffsets, sourceDataSetIndex, delegate() {
                        child.DataSet.Columns.CopyTo(entry.DataSet.Columns);
                    });
                }
            }
        }

        /// <summary>
        /// Carries spillover across a column rebuild by source column indexes. Non-zero
        /// off-diagonal cells whose row and column source indexes fit in Int16 are keyed by the
        /// packed index pair, and pairs seen more than once are dropped. After inner(), cells are
        /// restored by the same key.
        /// </summary>
        private static void ConvertSpillover(ListmodeCompensation compensation, Int32 source, Action inner) {
            Spillover sp = compensation.Spillover;
            DataColumnList columns = compensation.Owner.Columns;
            //
            // cache source spillover values:
            //
            var temp = Enumerable.Range(0, columns.Count).SelectMany(a => Enumerable.Range(0, columns.Count).Select(b => new {
                Row = columns[a],
                Column = columns[b],
                Value = sp[a, b],
            })).Where(a => a.Value != 0 && a.Row != a.Column && a.Row.SourceColumnIndex <= Int16.MaxValue && a.Column.SourceColumnIndex <= Int16.MaxValue).Select(a => new {
                a.Value,
                Key = Util.MakeInt32((Int16)a.Row.SourceColumnIndex, (Int16)a.Column.SourceColumnIndex),
            }).ToArray();
            //
            // remove any duplicates of non-zero spillover cells:
            //
            Int32[] duplicates = temp.GroupBy(a => a.Key).Where(a => a.Count() > 1).Select(a => a.Key).ToArray();
            //
            // NOTE: we cannot use ToDictionary(), because it throws exceptions for duplicates even 
            // when they have zero values; we have to assume that duplicates indicate corrupt data:
            //
            var data = temp.Where(a => !duplicates.Contains(a.Key)).ToDictionary(a => a.Key, a => a.Value);
            //
            // now perform the inner action:
            //
            inner();
            //
            // clear existing values and attempt to restore from name table:
            //
            sp.Clear();
            // A cell is refilled only when both columns come from the chosen source data set, e.g.
            // a snapshot cell (source 3, source 5) = 0.04 lands at whatever new positions carry
            // source indexes 3 and 5; unmatched cells stay cleared.
            for (Int32 i = 0; i < columns.Count; i++) {
                for (Int32 j = 0; j < columns.Count; j++) {
                    Int32 sourceDataSetIndexI = columns[i].SourceDataSetIndex;
                    Int32 sourceDataSetIndexJ = columns[j].SourceDataSetIndex;
                    if (sourceDataSetIndexI == source && sourceDataSetIndexJ == source) {
                        Int32 sourceIndexI = columns[i].SourceColumnIndex;
                        Int32 sourceIndexJ = columns[j].SourceColumnIndex;
                        // Uses the same Int16 bound as the snapshot, so the keys are built the
                        // same way on both sides.
                        if (sourceIndexI <= Int16.MaxValue && sourceIndexJ <= Int16.MaxValue) {
                            Int32 index = Util.MakeInt32((Int16)sourceIndexI, (Int16)sourceIndexJ);
                            Double value = 0;
                            if (data.TryGetValue(index, out value)) {
                                sp[i, j] = value;
                            }
                        }
                    }
                }
            }
            //
            // once we have attempted to restore spillover values from their FCS parameter indexes,
            // we need to propagate spillover values to the related columns:
            //
            CompensationProcessor.CopySpilloverToRelatedColumns(sp);
        }

        /// <summary>
        /// Removes a file at the target path that the zip library doesn't accept as an archive.
        /// Other outcomes only leave messages that stop ExecuteSaveHandle.
        /// </summary>
        private void DeleteNonZipFile(String path) {
            Boolean ignorableError = false;

            // An archive with zero total bytes and a no-op progress callback is written to the
            // path only to see how the library reacts to what is there.
            ZipArchive temp = new ZipArchive(0, delegate(Int64 p) { return; });
            try {
                temp.ZipPath = path;
                SELRODEX.Kaluza.Zip.Library.Instance.Write(temp);
            } catch (IOException) {
                // A lone structure-invalid message makes TranslateZipMessages return true without
                // adding a message, which is the case where deletion proceeds.
                ignorableError = TranslateZipMessages(path, temp.PopMessages());
            }
            // Deletion happens only when nothing is recorded yet; a delete failure that isn't
            // ignorable is recorded and ends the save of this handle.
            if (_Messages.Count <= 0) {
                if (ignorableError) {
                    String folder = Path.GetDirectoryName(path);
                    String name = Path.GetFileName(path);
                    ModelMessage result1 = FileSystem.DeleteFile(folder, name);
                    if (!Util.IsIgnorableDeleteFileError(result1)) {
                        _Messages.Add(result1);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the cache items of one loaded handle and stops at the first failure it records in
        /// _Messages.
        /// </summary>
        private void ExecuteLoadHandle(RepositoryHandle handle, Action<Int64> progress) {
            using (FileCache temp = new FileCache()) {
                Int64 expected = 0;
                foreach (RepositoryHandleEntry entry in handle.Entries) {
                    // A null zip entry marks a whole-file handle from LoadFcsFile: the cache
                    // item's file is deleted, and the source is then copied onto that path.
                    if (entry.Entry == null) {
                        ModelMessage result1 = FileSystem.DeleteFile(Path.GetDirectoryName(entry.Item.FullName), entry.Item.Name);
                        if (!Util.IsIgnorableDeleteFileError(result1)) {
                            _Messages.Add(result1);
                            return;
                        } else {
                            String source = handle.File;
                            String target = entry.Item.FullName;
                            ModelMessage result2 = FileSystem.CopyFileEx(source, target, delegate(Int64 p) {
                                progress(p);
                            });
                            if (result2 != null) {
                                _Messages.Add(result2);
                                return;
                            }
                        }
                    } else {
                        // A zip entry is extracted into a temporary cache folder and then moved to
                        // the cache item path that LoadZipFile assigned.
                        FileCacheItem source = temp.Create(entry.Entry, null, null);
                        MessageSession session = new MessageSession();
                        SELRODEX.Kaluza.Unzip.Library.Extract(session, handle.File, entry.Entry, temp.FullPath);
                        ModelMessage result = FileSystem.MoveFile(source.FullName, entry.Item.FullName);
                        if (result != null) {
                            _Messages.Add(result);
                            return;
                        }
                    }
                    // Progress is cumulative within the handle, e.g. entries of 40 and 60 bytes
                    // report 40 then 100, and Execute adds the bytes of earlier handles.
                    expected = expected + entry.Length;
                    progress(expected);
                }
            }
        }

        /// <summary>
        /// Zips the handle's cache items into the target file in two passes, so that the archive's
        /// header entry describes the other entries.
        /// </summary>
        private void ExecuteSaveHandle(FileCache cache, RepositoryHandle handle, Action<Int64> progress) {
            if (_StorageMode == StorageMode.TextCompensation || _StorageMode == StorageMode.NaviosCompensation) {
                return;
            }
            String file = Path.GetFullPath(handle.File);
            // A non-zip file already at the target is removed first; any message recorded by that
            // probe abandons this handle.
            DeleteNonZipFile(file);
            if (_Messages.Count > 0) {
                return;
            }
            Int32 pass = 0;
            // Both passes share one callback that reports (pass * TotalBytes + a) / 2, e.g. with
            // TotalBytes 1000 and a = 500 it reports 250 on the first pass and 750 on the second.
            ZipArchive zip = new ZipArchive(TotalBytes, delegate(Int64 a) { progress((pass * TotalBytes + a) / 2); });
            zip.AddFiles(handle.Entries.Select(delegate(RepositoryHandleEntry e) { return e.Item.Name; }));
            zip.Compress = _Compression;
            // Entries are stored under bare file names, read from the cache folder set as
            // RootPath.
            zip.JunkPathNames = true;
            zip.RootPath = cache.FullPath;
            zip.ZipPath = file;
            // pass advances only after a successful write; a failure that records a message
            // returns, and otherwise the same pass runs again.
            while (pass <= 1) {
                try {
                    zip.Reset();
                    SELRODEX.Kaluza.Zip.Library.Instance.Write(zip);
                    pass++;
                } catch (IOException) {
                    TranslateZipMessages(handle.File, zip.PopMessages());
                }
                if (_Messages.Count > 0) {
                    return;
                }
                // After the first write, the archive is listed and every entry except the .app one
                // goes into a new header that overwrites the header cache item; the second pass
                // then rewrites the archive with it.
                if (pass == 1) {
                    AppHeader header = new AppHeader();
                    ListContentsSession session = new ListContentsSession();
                    SELRODEX.Kaluza.Unzip.Library.ListContents(session, file);
                    foreach (KeyValuePair<String, ZipInfo> entry in session.Entries) {
                        String extension = Path.GetExtension(entry.Key);
                        if (!extension.Equals(".app", StringComparison.OrdinalIgnoreCase)) {
                            header.Add(entry.Key, entry.Value.Length, entry.Value.Checksum);
                        }
                    }
                    header.Write(_AppHeader.FullName);
                }
            }
        }

        /// <summary>
        /// Picks a loader from the file's leading bytes and turns known failures into messages. The
        /// stream is closed at the end unless a loader has kept it as a lock.
        /// </summary>
        private void LoadFile(String file, Boolean isImportOnly) {
            // QC result and protocol extensions are refused unless the model is in QC mode.
            if ((!_Analysis.Model.IsQCMode) && (file.EndsWith(".qcr", StringComparison.OrdinalIgnoreCase) || (file.EndsWith(".qcp", StringComparison.OrdinalIgnoreCase)))) {
                _Messages.Add(ModelMessages.UnrecognizedFileType(file));
                return;
            }
            FileStream stream = null;
            try {
                try {
                    // Opened read-only with read sharing; a stream kept in _Locks stays open on
                    // the source until Dispose.
                    stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                    Byte[] mask = new Byte[256];
                    // Up to 256 bytes identify the format; bytes not read keep their initial zero.
                    stream.Read(mask, 0, mask.Length);
                    // A PK signature means a zip archive.
                    if (mask[0] == (Byte)'P' && mask[1] == (Byte)'K') {
                        LoadZipFile(stream, isImportOnly);
                        return;
                    }
                    if (mask[0] == (Byte)'F' && mask[1] == (Byte)'C' && mask[2] == (Byte)'S') {
                        LoadFcsFile(stream, isImportOnly);
                        return;
                    }
                    // Also treated as FCS: byte 0 is zero, byte 1 is a form feed, and FCS appears
                    // at offset 128, a 128-byte prefix before the header.
                    if (mask[0] == 0 && mask[1] == (Byte)'\f' && mask[128] == (Byte)'F' && mask[129] == (Byte)'C' && mask[130] == (Byte)'S') {
                        LoadFcsFile(stream, isImportOnly);
                        return;
                    }
                    //
                    // NOTE: we have to check FCS *before* protocol - otherwise when
                    // we try to deserialize the protocol, we can end up hanging... :-(
                    //
                    WorklistEntry protocol = LoadProtocolStream(stream);
                    // A recognised protocol gets the file path and base name; if the application
                    // strategy throws, the just-appended entry is removed and the catches below
                    // record the error.
                    if (protocol != null) {
                        protocol.FileName = stream.Name;
                        protocol.Protocol.Name = GetBaseName(stream.Name);
                        try {
                            AnalysisModel.ApplicationStrategy.WorklistEntryLoaded(stream.Name, protocol, isImportOnly);
                        } catch (Exception) {
                            _Analysis.Worklist.RemoveAt(_Analysis.Worklist.Count - 1);
                            throw;
                        }
                        return;
                    }
                    // Tried last; it returns false, leaving no entry behind, for anything that
                    // isn't a complete tab-separated table.
                    if (LoadTxtCompensation(stream)) {
                        return;
                    }
                    _Messages.Add(ModelMessages.UnrecognizedFileType(file));
                } catch (FileNotFoundException e) {
                    // Known failures become messages for this file, so the constructor continues
                    // with the remaining files.
                    _Messages.Add(ModelMessages.FileNotFound2(file, e));
                } catch (DirectoryNotFoundException e) {
                    _Messages.Add(ModelMessages.PathNotFound2(file, e));
                } catch (KaluzaException e) {
                    // Each message of a KaluzaException is recorded, wrapped as a ModelMessage
                    // when needed and given this file's path if it has none.
                    foreach (KaluzaMessage message in e.Messages) {
                        ModelMessage message2 = message as ModelMessage;
                        if (message2 == null) {
                            message2 = new ModelMessage(message);
                        }
                        if (String.IsNullOrEmpty(message2.Path)) {
                            message2.Path = file;
                        }
                        _Messages.Add(message2);
                    }
                } catch (Exception e) {
                    // The exception's HRESULT picks the message: two specific codes map to
                    // device-not-ready and sharing-violation messages, and anything else to a
                    // generic load error that carries the code.
                    Int32 error = Marshal.GetHRForException(e);
                    switch (error) {
                    case unchecked((Int32)0x80070015):
                        _Messages.Add(ModelMessages.DeviceNotReady(file, e));
                        break;
                    case unchecked((Int32)0x80070020):
                        _Messages.Add(ModelMessages.SharingViolation2(file, e));
                        break;
                    default:
                        _Messages.Add(ModelMessages.UnexpectedLoadError(file, error, e));
                        break;
                    }
                }
            } finally {
                // Loaders that succeed put the stream in _Locks, so only streams from failed or
                // non-locking loads are closed here.
                if (stream != null && (!_Locks.Contains(stream))) {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the table that SaveTxtCompensation writes. The header names the detectors from its
        /// third field on. Each following row holds an autofluorescence percentage, the row's
        /// detector name and one spillover percentage per detector. Any mismatch removes the
        /// appended entry and returns false.
        /// </summary>
        private Boolean LoadTxtCompensation(FileStream stream) {
            // Rewinds past the bytes that earlier format checks consumed.
            stream.Seek(0, SeekOrigin.Begin);
            StreamReader input = new StreamReader(stream);
            String line = "";
            String trim = "";
            // Skips leading blank lines; if the first non-blank line is also the last line, the
            // file is rejected.
            while (String.IsNullOrEmpty(trim) && (!input.EndOfStream)) {
                line = input.ReadLine();
                trim = line.Trim();
            }
            if (input.EndOfStream) {
                return false;
            }
            // A first line with fewer than two tab-separated fields can't be a header.
            String[] parts = line.Split('\t');
            if (parts.Length < 2) {
                return false;
            }
            parts[0] = parts[0].TrimStart();
            parts[parts.Length - 1] = parts[parts.Length - 1].TrimEnd();
            WorklistEntry entry = _Analysis.Worklist.AppendNew();
            // Fields from index 2 on are the detector names, e.g. a header of AF, an empty field,
            // FL1 and FL2 gives [FL1, FL2]; a header with exactly two fields gives no names.
            String[] names = new String[parts.Length - 2];
            for (Int32 i = 2; i < parts.Length; i++) {
                names[i - 2] = parts[i].Trim();
            }
            // There must be exactly one row per name, each with at least names.Length + 2 fields.
            for (Int32 i = 0; i < names.Length; i++) {
                if (input.EndOfStream) {
                    _Analysis.Worklist.RemoveAt(_Analysis.Worklist.IndexOf(entry));
                    return false;
                }
                line = input.ReadLine().Trim();
                parts = line.Split('\t');
                if (parts.Length < (names.Length + 2)) {
                    _Analysis.Worklist.RemoveAt(_Analysis.Worklist.IndexOf(entry));
                    return false;
                }
                Double autofluorescence = 0;
                // Numbers are parsed in the current culture, as SaveTxtCompensation writes them,
                // and converted from percentages with PercentToDouble.
                if (!Double.TryParse(parts[0], NumberStyles.Number, CultureInfo.CurrentCulture.NumberFormat, out autofluorescence)) {
                    _Analysis.Worklist.RemoveAt(_Analysis.Worklist.IndexOf(entry));
                    return false;
                }
                entry.Protocol.Compensation.Autofluorescence[names[i]] = UnitConverter.PercentToDouble(autofluorescence);
                // The second field must repeat the header name for this row exactly, case
                // included.
                if (parts[1] != names[i]) {
                    _Analysis.Worklist.RemoveAt(_Analysis.Worklist.IndexOf(entry));
                    return false;
                }
                // Spillover fields follow in header order and the diagonal field (j - 2 == i) is
                // skipped, e.g. with two detectors row 0 reads only field 3, into Spillover[FL1,
                // FL2].
                for (Int32 j = 2; j < parts.Length; j++) {
                    if (i != j - 2) {
                        Double spillover = 0;
                        if (!Double.TryParse(parts[j], NumberStyles.Number, CultureInfo.CurrentCulture.NumberFormat, out spillover)) {
                            _Analysis.Worklist.RemoveAt(_Analysis.Worklist.IndexOf(entry));
                            return false;
                        }
                        spillover = UnitConverter.PercentToDouble(spillover);
                        entry.Protocol.Compensation.Spillover[names[i], names[j - 2]] = spillover;
                    }
                }
            }
            // Only blank lines may follow the last row; any other content rejects the file.
            if (!input.EndOfStream) {
                line = input.ReadLine().Trim();
                while (String.IsNullOrEmpty(line) && (!input.EndOfStream)) {
                    line = input.ReadLine().Trim();
                }
                if ((!input.EndOfStream) || (!(String.IsNullOrEmpty(line)))) {
                    _Analysis.Worklist.RemoveAt(_Analysis.Worklist.IndexOf(entry));
                    return false;
                }
            }
            // Freeze receives the names in file order.
            entry.Protocol.Compensation.Freeze(names);
            entry.FileName = stream.Name;
            return true;
        }

        /// <summary>
        /// Wraps the static loader: it appends the entry, registers a whole-file handle and keeps
        /// the stream as a lock.
        /// </summary>
        private void LoadFcsFile(FileStream stream, Boolean isImportOnly) {
            try {
                WorklistEntry entry = _Analysis.Worklist.AppendNew();
                FileCacheItem item = LoadFcsFile(stream.Name, entry);
                RepositoryHandle handle = new RepositoryHandle(stream.Name);
                // A null zip entry with the file's full length tells ExecuteLoadHandle to copy the
                // whole file into the cache item.
                handle.AddEntry(null, stream.Length, item);
                _Handles.Add(handle);
                _Locks.Add(stream);
                AnalysisModel.ApplicationStrategy.WorklistEntryLoaded(stream.Name, entry, isImportOnly);
            } catch (Exception) {
                // Removes the last worklist entry, the one appended above, and rethrows so
                // LoadFile records the error.
                _Analysis.Worklist.RemoveAt(_Analysis.Worklist.Count - 1);
                throw;
            }
        }

        /// <summary>
        /// Builds the entry from an FCS file: event limit, segment, columns, metadata,
        /// compensation, then the protocol embedded in the file. Returns the cache item that
        /// ExecuteLoadHandle later fills with the file.
        /// </summary>
        private static FileCacheItem LoadFcsFile(String path, WorklistEntry entry) {
            using (FcsFile file = new FcsFile(path)) {
                Int64 events = file.EventCount;
                // Checked before anything is written to the entry.
                if (events > _MaximumEventCount) {
                    ModelMessage m = ModelMessages.TooManyEventsToLoad(events, _MaximumEventCount);
                    throw new KaluzaException(m);
                }
                entry.FileName = path;
                entry.DataSet.Name = GetBaseName(path);
                FileCacheItem result = CreateSegment(file, entry);
                using (entry.StartBatchUpdate(SyncReason.DataSetChanged)) {
                    List<FcsParameterData> parameters = file.Parameters.ToList();
                    // A ratio-type parameter named RATIO, in any case, is renamed BUILDINRATIO
                    // before columns are created; at most the first match is renamed.
                    Int32 index = parameters.FirstIndex(p => (p.Name.Equals("RATIO", StringComparison.OrdinalIgnoreCase) && p.Source == SourceType.Ratio));
                    if (index != -1) {
                        parameters[index].Name = "BUILDINRATIO";
                    }
                    LoadDataColumns(parameters, entry);
                    foreach (KeyValuePair<String, String> kvp
                    in file.Metadata) {
                        // Every metadata pair is copied except an @ key with an empty value.
                        if (kvp.Key != "@" || (!String.IsNullOrEmpty(kvp.Value))) {
                            entry.DataSet.Metadata[kvp.Key] = kvp.Value;
                        }
                    }
                    CompensationProcessor.Load(file, entry);
                    // Only enabled columns of unknown type are retyped, skipping Pulse Width and
                    // the two sort-index columns.
                    foreach (DataColumn column in entry.DataSet.Columns.Where(c => (c.IsEnabled) && (c.SourceType == SourceType.Unknown) && (c.Name != "Pulse Width") && (c.Name != Constants.XSortIndex) && (c.Name != Constants.YSortIndex))) {
                        column.SourceType = SourceType.Fluorescence; // convert reverse to channel when we load
                    }
                }
                // Metadata is rewritten from the final columns, then the embedded protocol is
                // applied and the column engine refreshed.
                UpdateMetadata(entry);
                LoadProtocolSegment(file, entry);
                entry.DataSet.Columns.UpdateEngine();
                return result;
            }
        }

        /// <summary>
        /// Applies the protocol stored inside an FCS file, if any, using the file's parameters; a
        /// file without protocol data leaves the entry unchanged.
        /// </summary>
        public static void LoadProtocolSegment(FcsFile file, WorklistEntry entry) {
            Byte[] content = file.GetProtocolData();
            if (content != null) {
                try {
                    using (MemoryStream stream = new MemoryStream(content)) {
                        entry.LoadProtocol(stream, file.Parameters);
                    }
                } catch (Exception e) {
                    //
                    // NOTE: we don't display an error here; if loading fails, then we just
                    // use an empty protocol in place of the error - the reason for this is
                    // that loading an FCS file is supposed to look identical to loading a
                    // protocol for the user - we don't want to break their workflow...
                    //
                    ExceptionLoggerUtilities.AppendExceptionToLogFile(e);
                    entry.Protocol.ClearProtocolContent();
                }
            }
        }

        /// <summary>
        /// Tries to read the stream as a serialized protocol into a new worklist entry.
        /// </summary>
        private WorklistEntry LoadProtocolStream(Stream stream) {
            try {
                WorklistEntry entry = _Analysis.Worklist.AppendNew();
                entry.LoadProtocol(stream, null);
                return entry;
            } catch (Exception) {
                // The appended entry is the last one, so removing by count undoes it, and null
                // tells LoadFile to try the next format.
                _Analysis.Worklist.RemoveAt(_Analysis.Worklist.Count - 1);
            }
            return null;
        }

        /// <summary>
        /// Creates an empty fcs cache item in the model's cache and registers it as the data set's
        /// segment, with the file's event index.
        /// </summary>
        private static FileCacheItem CreateSegment(FcsFile file, WorklistEntry entry) {
            FileCacheItem result = entry.Analysis.Model.Cache.Create(null, "fcs", null);
            entry.DataSet.Segments.Add(null, result, file.EventIndex);
            return result;
        }

        /// <summary>
        /// Display name from a path: known data and protocol extensions are stripped and other
        /// names are kept whole, e.g. ' run 1.fcs' gives 'run 1' and 'comp.txt' stays 'comp.txt'.
        /// </summary>
        private static String GetBaseName(String path) {
            String extension = Path.GetExtension(path);
            if (String.Equals(".fcs", extension, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(".lmd", extension, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(".pro", extension, StringComparison.OrdinalIgnoreCase)) {
                return Path.GetFileNameWithoutExtension(path).Trim();
            } else {
                return Path.GetFileName(path).Trim();
            }
        }

        /// <summary>
        /// Limits how many enabled columns stay visible.
        /// </summary>
        private static void HideDataColumns(DataSet ds) {
            Dictionary<SourceType, Int32> type = new Dictionary<SourceType, Int32>() {
                { SourceType.Scatter, 1 },
                { SourceType.Time, 2 },
                { SourceType.Ratio, 3 },
                { SourceType.Fluorescence, 4 },
                { SourceType.Unknown, 5 },
            };
            // Maps each signal measurement to its position in the data set's priority list, so an
            // earlier position is kept first.
            Dictionary<SignalMeasurement, Int32> signal = ds.SignalPriority.Select((a, n) => new {
                Index = n,
                Value = a,
            }).ToDictionary(a => a.Value, a => a.Index);
            // Enabled columns rank by source type (scatter, time, ratio, fluorescence, unknown),
            // then by signal priority; all past the first MaximumParameterCount are hidden, and
            // ties keep column order because OrderBy is stable.
            foreach (DataColumn column in ds.Columns.Where(a => a.IsEnabled).OrderBy(a => type[a.SourceType]).ThenBy(a => signal[a.SignalMeasurement]).Skip(Constants.MaximumParameterCount)) {
                column.State = DataColumnState.Hidden;
            }
        }

        /// <summary>
        /// Creates one column per FCS parameter, in parameter order, copying its acquisition
        /// settings.
        /// </summary>
        private static void LoadDataColumns(IEnumerable<FcsParameterData> parameters, WorklistEntry entry) {
            Int32 position = 0;
            if (parameters.Any()) {
                // Highest DataSet number among the parameters; only parameters from that data set
                // stay enabled.
                position = parameters.Max(a => a.DataSet);
            }
            foreach (FcsParameterData parameter in parameters) {
                DataColumn column = entry.DataSet.Columns.Add(parameter.Name);
                column.Description = parameter.Description;
                // A name containing a sort-index constant marks the column as that sort index; the
                // X check wins if both match.
                if (column.Name.Contains(Constants.XSortIndex)) {
                    column.SortType = SortIndexType.SortIndexX;
                } else if (column.Name.Contains(Constants.YSortIndex)) {
                    column.SortType = SortIndexType.SortIndexY;
                }
                column.Detector = parameter.Detector;
                column.SetGain(parameter.Gain);
                if (parameter.HighBits != null) {
                    column.HighBits = parameter.HighBits.Position;
                }
                // The log base is kept only for logarithmic scale and is 0 otherwise; Logicle is
                // loaded as linear.
                column.SetLogBase(parameter.Scale == Scale.Logarithmic ? parameter.LogBase : 0);
                column.SetLogDecades(parameter.LogDecades);
                column.SetOriginalName(parameter.NameText);
                column.SetRange(parameter.Range);
                column.SetScale(parameter.Scale == Scale.Logicle ? Scale.Linear : parameter.Scale);
                column.SignalMeasurement = parameter.Signal;
                column.SetSourceIndexes(parameter.DataSet, parameter.Position);
                column.SourceType = parameter.Source;
                column.SetVoltage(parameter.Voltage);
                // e.g. with parameters in data sets 1 and 2, the data set 2 columns are visible or
                // hidden per their Hidden flag and the data set 1 columns are disabled.
                if (parameter.DataSet == position) {
                    column.State = (parameter.Hidden ? DataColumnState.Hidden : DataColumnState.Visible);
                } else {
                    column.SetDisabled();
                }
            }
            // Runs after all columns exist, so the ranking sees the whole set.
            HideDataColumns(entry.DataSet);
        }

        /// <summary>
        /// Rewrites the per-parameter FCS keywords from the current columns, using the column order
        /// for numbering, and drops $DFC keys.
        /// </summary>
        private static void UpdateMetadata(WorklistEntry entry) {
            DataSet ds = entry.DataSet;
            for (Int32 i = 0; i < ds.Columns.Count; i++) {
                DataColumn column = ds.Columns[i];
                // Keywords are 1-based: column 0 writes $P1N, $P1S, $P1R, $P1V, $P1G and $P1E.
                String root = String.Format(CultureInfo.InvariantCulture, "$P{0}", i + 1);
                ds.Metadata[root + "N"] = column.Name;
                ds.Metadata[root + "S"] = column.Description;
                ds.Metadata[root + "R"] = String.Format(CultureInfo.InvariantCulture, "{0}", column.Range);
                ds.Metadata[root + "V"] = String.Format(CultureInfo.InvariantCulture, "{0}", column.Voltage);
                ds.Metadata[root + "G"] = String.Format(CultureInfo.InvariantCulture, "{0}", column.Gain);
                // Non-logarithmic scales write '0,0'; logarithmic ones write decades then base,
                // e.g. 4 and 10 give '4,10'.
                String scale = "0,0";
                if (column.Scale == Scale.Logarithmic) {
                    scale = String.Format(CultureInfo.InvariantCulture, "{0},{1}", column.LogDecades, column.LogBase);
                }
                ds.Metadata[root + "E"] = scale;
            }
            // Keys starting with $DFC are removed, case-insensitively.
            ds.Metadata.RemoveAll(k => k.StartsWith("$DFC", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Loads a saved archive. It needs exactly one .app header entry and one .xml document
        /// entry, and the other entries become cache items. The document is deserialized into the
        /// analysis, and the handle and stream lock are registered only if everything succeeds.
        /// </summary>
        private void LoadZipFile(FileStream stream, Boolean isImportOnly) {
            ListContentsSession session = new ListContentsSession();
            SELRODEX.Kaluza.Unzip.Library.ListContents(session, stream.Name);
            RepositoryHandle handle = new RepositoryHandle(stream.Name);
            using (AnalysisModel model = new AnalysisModel()) {
                List<String> appEntries = new List<String>();
                List<String> xmlEntries = new List<String>();
                // Entries are sorted by extension; everything that isn't .xml or .app is data to
                // be extracted during Execute.
                foreach (KeyValuePair<String, ZipInfo> entry in session.Entries) {
                    if (Invariant.MatchExtension(entry.Key, ".xml")) {
                        xmlEntries.Add(entry.Key);
                    } else if (Invariant.MatchExtension(entry.Key, ".app")) {
                        appEntries.Add(entry.Key);
                    } else {
                        // Data entries get cache items in the throwaway model's cache and a handle
                        // entry with their listed length.
                        FileCacheItem file = model.Cache.Create(entry.Key, null, null);
                        handle.AddEntry(entry.Key, entry.Value.Length, file);
                    }
                }
                // Exactly one .app entry is required: none means an unrecognised file and several
                // a version mismatch; the .xml entry below follows the same rule.
                if (appEntries.Count < 1) {
                    throw new KaluzaException(ModelMessages.UnrecognizedFileType(stream.Name));
                }
                if (appEntries.Count > 1) {
                    throw new KaluzaException(ModelMessages.VersionMismatch(stream.Name));
                }
                MessageSession session2 = new MessageSession();
                using (Stream input = SELRODEX.Kaluza.Unzip.Library.ReadStream(session2, stream.Name, appEntries.Single())) {
                    // The header is checked before the XML is deserialized; a non-null result
                    // aborts the load.
                    ModelMessage result = AppHeader.Check(input, stream.Name);
                    if (result != null) {
                        throw new KaluzaException(result);
                    }
                }
                if (xmlEntries.Count < 1) {
                    throw new KaluzaException(ModelMessages.UnrecognizedFileType(stream.Name));
                }
                if (xmlEntries.Count > 1) {
                    throw new KaluzaException(ModelMessages.VersionMismatch(stream.Name));
                }
                MessageSession session3 = new MessageSession();
                using (Stream input2 = SELRODEX.Kaluza.Unzip.Library.ReadStream(session3, stream.Name, xmlEntries.Single())) {
                    // The worklist size before loading marks where this file's entries start; on
                    // any failure every entry from there on is removed and the exception rethrown.
                    Int32 index = _Analysis.Worklist.Count;
                    try {
                        Serializer serializer = Serializer.Create(model, SerializerMode.File, input2);
                        serializer.Load(_Analysis);
                        // The worklist cap applies to the whole worklist after loading, not just
                        // to this file's entries.
                        if (_Analysis.Worklist.Count > Worklist.GetMaximumCount(0)) {
                            throw new KaluzaException(ModelMessages.CannotLoadWorklistFull(stream.Name));
                        }
                        // Gives this file's entries fresh link identifiers.
                        RemapLinks(_Analysis.Worklist.Skip(index));
                        for (Int32 i = index; i < _Analysis.Worklist.Count; i++) {
                            WorklistEntry entry = _Analysis.Worklist[i];
                            entry.FileName = stream.Name;
                            // LoadedVersion comes from the serializer and later selects the
                            // upgrades in Execute.
                            entry.LoadedVersion = serializer.Version;
                            entry.Protocol.UpdateMeasurements();
                            foreach (WorklistEntry child in entry.Children) {
                                child.Protocol.UpdateMeasurements();
                            }
                            entry.DataSet.Columns.UpdateEngine();
                            AnalysisModel.ApplicationStrategy.WorklistEntryLoaded(stream.Name, entry, isImportOnly);
                        }
                    } catch {
                        while (_Analysis.Worklist.Count > index) {
                            _Analysis.Worklist.RemoveAt(_Analysis.Worklist.Count - 1);
                        }
                        throw;
                    }
                }
                // Cache items are acquired by the session's model cache before the throwaway model
                // is disposed at the end of the using block.
                foreach (RepositoryHandleEntry scan in handle.Entries) {
                    _Analysis.Model.Cache.Acquire(scan.Item);
                }
                _Handles.Add(handle);
                _Locks.Add(stream);
            }
        }

        /// <summary>
        /// Returns first if no column has that name, otherwise formats next with 2, 3 and so on,
        /// e.g. with FL1 and 'FL1 (2)' taken, it returns 'FL1 (3)'.
        /// </summary>
        private static String MakeUnique(DataColumnList target, String first, String next) {
            Int32 attempt = 1;
            String match = first;
            while (target.IndexOfName(match) >= 0) {
                match = Invariant.Format(next, ++attempt);
            }
            return match;
        }

        /// <summary>
        /// Each distinct link identifier gets one new GUID string, so entries linked within the
        /// file stay linked to each other, e.g. A, A, B becomes g1, g1, g2.
        /// </summary>
        private static void RemapLinks(IEnumerable<WorklistEntry> entries) {
            Dictionary<String, String> temp = entries.Select(a => a.Protocol.LinkIdentifier).Distinct().ToDictionary(a => a, a => Invariant.CreateGuidString());
            foreach (WorklistEntry entry in entries) {
                entry.Protocol.LinkIdentifier = temp[entry.Protocol.LinkIdentifier];
            }
        }

        /// <summary>
        /// Shared setup for both directions; _Analysis stays null until a public-facing constructor
        /// assigns it.
        /// </summary>
        private RepositorySession(Boolean loading) {
            _Handles = new List<RepositoryHandle>();
            _Locks = new HashSet<FileStream>(new ReferenceComparer<FileStream>());
            _IsLoading = loading;
            _Messages = new List<ModelMessage>();
        }

        /// <summary>
        /// Loading session: validates the arguments, creates an empty analysis on the model and
        /// loads each file in turn.
        /// </summary>
        internal RepositorySession(AnalysisModel model, Boolean isImportOnly, IEnumerable<String> files) : this(true) {
            try {
                if (model == null) {
                    throw new ArgumentNullException("model");
                }
                if (files == null) {
                    throw new ArgumentNullException("files");
                }
                // Every name is checked before any file is touched.
                if (files.Any(a => (a == null))) {
                    throw new ArgumentException("one or more file names are null");
                }
                _Analysis = new Analysis(model);
                foreach (String file in files) {
                    // Files load in order; most per-file failures become messages rather than
                    // exceptions.
                    LoadFile(file, isImportOnly);
                }
            } catch (Exception) {
                // On any exception the partly built session is disposed, closing streams already
                // locked, and the exception is rethrown.
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Saving session: validates the entries, then either writes a compensation text file at
        /// once or serializes the entries into cache items that Execute later zips to path.
        /// </summary>
        internal RepositorySession(AnalysisModel model, IEnumerable<WorklistEntry> entries, String path, StorageMode mode) : this(false) {
            Analysis analysis = null;
            try {
                if (model == null) {
                    throw new ArgumentNullException("model");
                }
                if (entries == null) {
                    throw new ArgumentNullException("entries");
                }
                if (path == null) {
                    throw new ArgumentNullException("path");
                }
                if (!(Enum.IsDefined(typeof(StorageMode), mode))) {
                    throw new ArgumentOutOfRangeException("mode");
                }
                if (!(entries.Any())) {
                    throw new ArgumentException("at least one worklist entry must be provided");
                }
                // Every entry must be non-null and belong to the given model.
                if (entries.Any(a => ((a == null) || (!Object.ReferenceEquals(a.Analysis.Model, model))))) {
                    throw new ArgumentException("all entries must belong to the specified model");
                }
                // Compensation, protocol and text modes save a single entry; only Analysis mode
                // accepts several.
                if ((entries.Skip(1).Any()) && (mode != StorageMode.Analysis)) {
                    throw new ArgumentException("if multiple worklist entries are specified, then Analysis storage mode is required");
                }
                analysis = new Analysis(model);
                RepositoryHandle handle = new RepositoryHandle(path);
                // Both text modes write the target directly from the first entry's compensation.
                if (mode == StorageMode.TextCompensation || mode == StorageMode.NaviosCompensation) {
                    try {
                        using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read)) {
                            if (mode == StorageMode.TextCompensation) {
                                SaveTxtCompensation(entries.Select(e => e.Protocol.Compensation), stream);
                            } else {
                                SaveNaviosCompensation(entries, stream);
                            }
                        }
                    } catch (Exception e) {
                        // A write failure in these modes becomes a message instead of an
                        // exception, and the session is still built.
                        _Messages.Add(ModelMessages.UnableToSaveCompensation(path, e));
                    }
                    // The handle is registered with no entries; ExecuteSaveHandle returns at once
                    // for these modes.
                    _Analysis = analysis;
                    _Handles.Add(handle);
                    _StorageMode = mode;
                    return;
                }
                // The other modes serialize into an XML cache item and create a header cache item
                // that is written empty now and refilled during Execute.
                FileCacheItem temp = model.Cache.Create(null, "xml", null);
                _AppHeader = model.Cache.Create(null, "app", null);
                AppHeader header = new AppHeader();
                header.Write(_AppHeader.FullName);
                using (FileStream stream2 = new FileStream(temp.FullName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read)) {
                    Serializer serializer = Serializer.Create(model, SerializerMode.File, stream2);
                    switch (mode) {
                    case StorageMode.Analysis:
                        serializer.Dump(entries);
                        break;
                    case StorageMode.Compensation:
                        serializer.Dump(entries.Select(e => e.Protocol.Compensation));
                        break;
                    case StorageMode.Protocol:
                        serializer.Dump(entries.Select(e => e.Protocol));
                        break;
                    case StorageMode.QCP:
                        String name = Path.GetFileNameWithoutExtension(path).Trim();
                        // QCP mode dumps the protocol of the model's first worklist entry, named
                        // after the target file without its extension.
                        serializer.DumpQCP(model.Worklist[0].Protocol, name);
                        break;
                    }
                    // Extra cache items produced by the serializer become handle entries.
                    foreach (FileCacheItem item in serializer.CacheItems) {
                        handle.AddEntry(item.Name, item.Length, item);
                    }
                }
                // Handle order is serializer items, then the header, then the XML;
                // ExecuteSaveHandle zips them by bare name.
                handle.AddEntry(_AppHeader.Name, _AppHeader.Length, _AppHeader);
                handle.AddEntry(temp.Name, temp.Length, temp);
                _Analysis = analysis;
                _Handles.Add(handle);
                _StorageMode = mode;
            } catch (Exception) {
                // The local analysis is disposed separately because it reaches _Analysis only on
                // success.
                if (analysis != null) {
                    analysis.Dispose();
                }
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Writes the first entry's compensation as tab-separated text: a header row with the
        /// detector names, then for each detector its autofluorescence percentage, its name and the
        /// spillover percentages to every detector, the diagonal included.
        /// </summary>
        private static void SaveTxtCompensation(IEnumerable<DetectorCompensation> entries, FileStream stream) {
            DetectorCompensation target = entries.First();
            String[] names = target.CompensatedDetectorNames.ToArray();
            if (names.Length == 0) {
                throw new KaluzaException(ModelMessages.CannotSaveEmptyCompensation());
            }
            StreamWriter output = new StreamWriter(stream);
            String builder = Resources.AutofluorescenceHeader;
            builder += "\t\t";
            for (Int32 i = 0; i < names.Length; i++) {
                builder = (builder + names[i] + "\t");
            }
            builder = builder.TrimEnd(new Char[] { '\t' });
            output.WriteLine(builder);
            builder = "";
            for (Int32 i = 0; i < names.Length; i++) {
                // Values are scaled to percentages in the current culture, e.g. autofluorescence
                // 0.015 is written as 1.5.
                builder = (builder + (target.Autofluorescence[names[i]] * 100).ToString(CultureInfo.CurrentCulture) + "\t" + names[i] + "\t");
                for (Int32 j = 0; j < names.Length; j++) {
                    builder = (builder + (target.Spillover[names[i], names[j]] * 100).ToString(CultureInfo.CurrentCulture) + "\t");
                }
                builder = builder.TrimEnd(new Char[] { '\t' });
                output.WriteLine(builder);
                builder = "";
            }
            output.Flush();
        }

        /// <summary>
        /// Writes spillover into the CYTOSTRING section of the protocol stored with the first
        /// entry's segments. The section's matrix lines are overwritten with little-endian hex
        /// cells, and only that section is written to the stream.
        /// </summary>
        private static void SaveNaviosCompensation(IEnumerable<WorklistEntry> entries, FileStream stream) {
            WorklistEntry entry = entries.First();

            DetectorCompensation target = entry.Protocol.Compensation;
            //
            // Find the protocol:
            //
            Byte[] bytes = null;
            // The first segment with protocol data is used.
            foreach (DataSegment segment in entry.DataSet.Segments) {
                bytes = segment.GetProtocolData();
                if (bytes != null)
                    break;
            }
            if (bytes == null) {
                throw new KaluzaException(ModelMessages.CannotFindProtocol());
            }
            //
            // Find the CytString:
            //
            String text = System.Text.Encoding.Default.GetString(bytes);
            // The bytes are decoded with the system default code page, and the section is written
            // back with the same encoding at the end.
            Int32 cytoPos = text.IndexOf("[CYTOSTRING]");
            if (cytoPos == -1) {
                throw new KaluzaException(ModelMessages.CannotFindCytoString());
            }
            Int32 nextBracket = text.IndexOf("[", cytoPos + 1);
            if (nextBracket == -1) {
                nextBracket = text.Length;
            }
            // text now holds only the section from [CYTOSTRING] up to the next '[' or the end.
            text = text.Substring(cytoPos, nextBracket - cytoPos);

            cytoPos = 0;
            //
            // Find Detectors in Protocol:
            //
            Dictionary<String, String> valid = new Dictionary<String, String>();
            // A detector counts only if at least one of its measurements is valid.
            foreach (Detector det in entry.Protocol.Detectors) {
                if (det.Measurements.FirstIndex(m => m.IsValid) != -1) {
                    valid.Add(det.Name, det.Name);
                }
            }
            //
            //  Get Spillover for all detectors, so we will know where to put 0 in FMat lines:
            //
            String detMat = "FL{0}";
            // unity holds the spillover between FL1 and FL10, with zero on the diagonal and
            // wherever either detector has no valid measurement.
            Double[,] unity = new Double[10, 10];
            for (Int32 row = 0; row < 10; row++) {
                for (Int32 col = 0; col < 10; col++) {
                    String nameRow = String.Format(detMat, row + 1);
                    String nameCol = String.Format(detMat, col + 1);
                    Boolean ignore = (row == col) || (!valid.ContainsKey(nameRow)) || (!valid.ContainsKey(nameCol));
                    unity[row, col] = (ignore) ? 0 : target.Spillover[nameRow, nameCol];
                }
            }
            //
            // Change Compensation to Navios format:
            //
            Int32 nLineNum = 1;
            Int32 nCellNum = 0;
            String str_HeBuf = "Line 1=#";
            // The 16 x 16 matrix is written row by row; only rows and columns 2 to 11 carry
            // values, and all other cells are zero.
            for (Int32 i = 0; i < 16; i++)// For first 16 lines of FMat
            {
                for (Int32 j = 0; j < 16; j++)// For first 16 rows of FMat
                {
                    long spilloverByte = 0;
                    if ((i != j) && (i > 1) && (i < 12) && (j > 1) && (j < 12)) {// Not diagonal or RA or FSC or SSC (note all equal zero)
                        // Cells hold spillover times 1000, rounded, e.g. 0.0123 becomes 12,
                        // written as 0C000000.
                        spilloverByte = (Int64)Math.Round(unity[i - 2, j - 2] * 100 * 10);
                    }
                    str_HeBuf += GetLittleEndHexString(spilloverByte);
                    nCellNum++;// Increment cell charArray

                    if (nCellNum == 5)// Every Five 2-byte numbers (ncells) is a line for FMat
                    {
                        nCellNum = 0;	// Restart counters
                        str_HeBuf += "#";
                        if (nLineNum < 52) {
                            Int32 index = text.IndexOf("Line " + nLineNum + "=#", cytoPos);
                            // The built line overwrites the same number of characters starting at
                            // the existing 'Line n=#' marker, searched from the section start, so
                            // the section keeps its length.
                            text = text.Substring(0, index) + str_HeBuf + text.Substring(index + str_HeBuf.Length);
                        }
                        nLineNum++;
                        str_HeBuf = "Line " + nLineNum + "=#";// Set up to write the next line
                    }
                }
            }
            // Write output Stream	
            StreamWriter output = new StreamWriter(stream, Encoding.Default);
            output.Write(text);
            output.Flush();
            output.Close();
        }

        /// <summary>
        /// Formats a value as eight hex digits in little-endian byte order, e.g. 18 gives 12000000,
        /// 291 (0x123) gives 23010000 and 0 gives 00000000; a value needing more than eight digits
        /// comes back unchanged.
        /// </summary>
        private static String GetLittleEndHexString(Int64 value) {
            String hexString = Convert.ToString(value, 16).ToUpper();
            Int32 hexStringLen = hexString.Length;
            switch (hexStringLen) {
            case 1: {
                    hexString = "0" + hexString + "000000";
                }
                  break;
            case 2: {
                    hexString = hexString + "000000";
                }
                  break;
            case 3: {
                    hexString = hexString.Substring(1, 2) + "0" + hexString.Substring(0, 1) + "0000";
                }
                  break;
            case 4: {
                    hexString = hexString.Substring(2, 2) + hexString.Substring(0, 2) + "0000";
                }
                  break;
            case 5: {
                    hexString = hexString.Substring(3, 2) + hexString.Substring(1, 2) + "0" + hexString.Substring(0, 1) + "00";
                }
                  break;
            case 6: {
                    hexString = hexString.Substring(4, 2) + hexString.Substring(2, 2) + hexString.Substring(0, 2) + "00";
                }
                  break;
            case 7: {
                    hexString = hexString.Substring(5, 2) + hexString.Substring(3, 2) + hexString.Substring(1, 2) + "0" + hexString.Substring(0, 1);
                }
                  break;
            case 8: {
                    hexString = hexString.Substring(6, 2) + hexString.Substring(4, 2) + hexString.Substring(2, 2) + hexString.Substring(0, 2);
                }
                  break;
            default:
                break;
            }
            return hexString;
        }

        /// <summary>
        /// Raises Progress only when someone is subscribed.
        /// </summary>
        private void SetProgress(Int64 bytes, Int32 handles) {
            if (Progress != null) {
                Progress(this, new RepositorySessionProgressEventArgs(bytes, handles, this));
            }
        }

        /// <summary>
        /// Turns zip library message lines into model messages and returns whether the archive
        /// structure was reported invalid.
        /// </summary>
        private Boolean TranslateZipMessages(String path, IEnumerable<String> messages) {
            // This exact pair of messages becomes a single permission message and returns false.
            if (messages.Count() == 2 && Invariant.StartsWith(messages.ElementAt(0), "zip I/O error: Permission denied", true) && Invariant.StartsWith(messages.ElementAt(1), "zip error: Could not create output file", true)) {
                _Messages.Add(ModelMessages.CannotSavePermission(path));
                return false;
            }
            Boolean structure = false;
            Boolean noSuchFile = false;
            Boolean raiseException = false;
            foreach (String message in messages) {
                if (Invariant.StartsWith(message, "zip error: Zip file structure invalid", true)) {
                    structure = true;
                    raiseException = true;
                } else if (Invariant.StartsWith(message, "zip I/O error: No such file or directory", true)) {
                    noSuchFile = true;
                    raiseException = true;
                } else if (Invariant.StartsWith(message, "zip error: File not found or no read permission", true)) {
                    // The entry name follows the prefix and a space, with its parentheses trimmed,
                    // e.g. '... permission (a.fcs)' yields a.fcs.
                    String name = message.Substring("zip error: File not found or no read permission".Length + 1).Trim().Trim(new Char[] { '(', ')' });
                    _Messages.Add(ModelMessages.CannotReadEntry(path, name));
                    // Clears a noSuchFile flag set by an earlier message, so message order
                    // matters.
                    noSuchFile = false;
                    raiseException = true;
                } else {
                    _Messages.Add(ModelMessages.UnexpectedZipError1(path, message));
                    raiseException = true;
                }
            }
            // A No such file message that no later message cleared, or no messages at all, adds a
            // generic error; a lone structure-invalid message adds nothing.
            if (noSuchFile || (!raiseException)) {
                _Messages.Add(ModelMessages.UnexpectedZipError2(path));
            }
            // True when the structure-invalid message was seen; DeleteNonZipFile uses it to decide
            // whether to delete, and ExecuteSaveHandle ignores it.
            return structure;
        }
    }
}
