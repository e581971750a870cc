/*
 * Writes selected parts of an analysis to an XML stream, and reads whole analyses back by picking
 * a loader class from the file's Version attribute. A serializer comes from Create, which binds it
 * to one stream, mode and model cache. Each Dump overload copies the chosen worklist entries,
 * sheet items, gates, compensations or protocols with CopyTo into a temporary Analysis on the same
 * model, trims that copy, and passes it to Dump(Analysis), which writes it through the Dump class.
 * Load hands the open reader to a Load### class. The _Writer and _Reader fields are open only
 * during one Dump(Analysis) or Load call, and the internal read and write helpers are the
 * callbacks used during that call.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Fields that the implicit constructor leaves unset stay null, so Dump and Load need an
    /// instance built by Create.
    /// </summary>
    public class Serializer
    {
        /// <summary>
        /// Create starts every serializer at this version, and Load rejects any higher file version
        /// with VersionFuture.
        /// </summary>
        public const int CurrentVersion = 201;
        /// <summary>
        /// Collects the cache items passed to AddCacheItem during a dump or load, using
        /// ReferenceComparer as the set's equality comparer.
        /// </summary>
        private HashSet<FileCacheItem> _CacheItems;
        private SerializerMode _Mode;
        /// <summary>
        /// Assigned only inside Load and disposed when its using block ends, so the read helpers
        /// work only while a loader is running.
        /// </summary>
        private XmlReader _Reader;
        private Stream _Stream;
        /// <summary>
        /// Starts at CurrentVersion and is overwritten in Load with the file's Version attribute
        /// before the loader runs.
        /// </summary>
        private int _Version;
        /// <summary>
        /// Assigned only inside Dump(Analysis) and disposed when that call ends, so the write
        /// helpers work only while the Dump class is writing.
        /// </summary>
        private XmlWriter _Writer;
        internal FileCache Cache
        {
            get;
            set;
        }
        internal IEnumerable<FileCacheItem> CacheItems
        {
            get
            {
                return this._CacheItems;
            }
        }
        /// <summary>
        /// True only in Undo mode, and false in every other mode.
        /// </summary>
        public bool IncludeAppState
        {
            get
            {
                return this._Mode == SerializerMode.Undo;
            }
        }
        public SerializerMode Mode
        {
            get
            {
                return this._Mode;
            }
        }
        public int Version
        {
            get
            {
                return this._Version;
            }
            internal set
            {
                this._Version = value;
            }
        }
        /// <summary>
        /// Mode must name a defined SerializerMode member, so an integer cast to the enum that
        /// names no member throws ArgumentOutOfRangeException. The cache is taken from the model,
        /// and the version starts at CurrentVersion.
        /// </summary>
        public static Serializer Create(AnalysisModel model, SerializerMode mode, Stream stream)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (!Enum.IsDefined(typeof(SerializerMode), mode))
            {
                throw new ArgumentOutOfRangeException("mode");
            }
            return new Serializer
            {
                Cache = model.Cache,
                _CacheItems = new HashSet<FileCacheItem>(new ReferenceComparer<FileCacheItem>()),
                _Mode = mode,
                _Stream = stream,
                _Version = CurrentVersion
            };
        }
        public void Dump(Analysis analysis)
        {
            // With CheckCharacters off, text holding characters outside the XML range is written
            // without an exception, and Load also turns the check off so it can read them back.
            // Entitize writes line breaks as character references so a reader's normalization
            // cannot change them.
            XmlWriterSettings settings = new XmlWriterSettings
            {
                CheckCharacters = false,
                NewLineHandling = NewLineHandling.Entitize
            };
            // CloseOutput keeps its default of false, so disposing the writer flushes it but
            // leaves _Stream open for the caller.
            using (this._Writer = XmlWriter.Create(this._Stream, settings))
            {
                // The Dump class receives this serializer and writes the whole analysis through
                // its Write helpers.
                Dump dump = new Dump(this);
                dump.Analysis(analysis);
            }
        }
        public void Dump(params WorklistEntry[] entries)
        {
            // The cast selects the IEnumerable overload; without it, the array would bind back to
            // this params overload and recurse.
            this.Dump((IEnumerable<WorklistEntry>)entries);
        }
        /// <summary>
        /// FindCommonAnalysis throws if entries is null, empty, contains null or spans more than
        /// one analysis. The sequence is enumerated several times, so a lazy sequence is evaluated
        /// again each time.
        /// </summary>
        public void Dump(IEnumerable<WorklistEntry> entries)
        {
            Analysis analysis = Serializer.FindCommonAnalysis(entries);
            using (Analysis localAnalysis = new Analysis(analysis.Model))
            {
                foreach (WorklistEntry current in entries)
                {
                    // Each entry is copied into a new entry appended in input order, so passing
                    // the same entry twice writes it twice.
                    current.CopyTo(localAnalysis.Worklist.AppendNew(), true);
                }
                // The worklist-level bit field and sort order are taken from the source worklist
                // so the written worklist keeps them.
                localAnalysis.Worklist.BitField.Value = analysis.Worklist.BitField.Value;
                localAnalysis.Worklist.WorkListSort = analysis.Worklist.WorkListSort;
                this.Dump(localAnalysis);
            }
        }
        /// <summary>
        /// Writes one entry that holds only the given sheet items, plus the nodes that display
        /// gates those items depend on. A null argument throws ArgumentNullException. An empty
        /// sequence passes the sheet check, because zero distinct IDs is not more than one, and
        /// then First throws InvalidOperationException.
        /// </summary>
        public void Dump(IEnumerable<SheetItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            // For example, items on sheets with IDs 3 and 3 give one distinct ID and pass, while
            // IDs 3 and 4 throw.
            if (items.Select(i => i.Owner.Sheet.ID).Distinct().Count() > 1)
            {
                throw new ArgumentException("all items must belong to the same sheet");
            }
            Sheet sheet = items.First().Owner.Sheet;
            // The temporary analysis shares the model of the analysis that owns the items' sheet.
            AnalysisModel model = sheet._Owner.Analysis.Model;
            using (Analysis localAnalysis = new Analysis(model))
            {
                WorklistEntry localEntry = localAnalysis.Worklist.AppendNew();
                // Only the entry reached through the sheet's owner chain is copied, and the source
                // worklist's other entries are left out.
                WorklistEntry entry = sheet._Owner._Owner.Owner;
                entry.CopyTo(localEntry, true);
                // The copied children are unlinked from the parent's compensation and settings,
                // then stripped of data and protocol content, so only the parent's protocol
                // carries the selection.
                localEntry.Children.LinkCompensation = false;
                localEntry.Children.LinkSettings = false;
                for (int i = 0; i < localEntry.Children.Count; i++)
                {
                    WorklistEntry child = localEntry.Children[i];
                    child.DataSet.Clear();
                    child.Protocol.ClearProtocolContent();
                }
                // The file name, output state, selection and modified flag are reset on the copy.
                // The default event color becomes mid gray (128,128,128) and the protocol name
                // becomes empty.
                localEntry.DataSet.Clear();
                localEntry.FileName = string.Empty;
                localEntry.IsModified = false;
                localEntry.IsOutputOpenedInKaluza = false;
                localEntry.IsSelected = false;
                localEntry.OutputEventCount = 0;
                localEntry.OutputFileName = string.Empty;
                localEntry.Protocol.DefaultEventColor = new ColorPattern(128, 128, 128);
                localEntry.Protocol.Name = string.Empty;
                // Each selected item reports through the visitor the gates it depends on. That set
                // decides both which gates survive and which unselected gate-displaying nodes
                // survive.
                var visitor = new DependentsSheetItemVisitor();
                foreach (SheetItem current in items)
                {
                    current.Accept(visitor);
                }
                IEnumerable<Gate> keep = visitor.Gates;
                List<int> delete = new List<int>();
                // IDs are collected first and removed after the loop because AllNodes walks the
                // live Sheets lazily, and removing nodes during that walk would change the
                // collection under it.
                foreach (SheetItemNode current2 in Serializer.AllNodes(localEntry.Protocol))
                {
                    if (!items.Contains(current2.Item))
                    {
                        IDefinesGates render = current2.Item as IDefinesGates;
                        // An unselected node survives only if it defines gates and at least one of
                        // its visible gates is in keep. For example, a plot showing gates A and B
                        // stays when keep holds B, while a plot showing only C is deleted, as is
                        // any unselected node that defines no gates.
                        if (render != null && !render.VisibleGates.All(c => !keep.Contains(c)))
                        {
                            continue;
                        }
                        delete.Add(current2.ID);
                    }
                }
                foreach (int current3 in delete)
                {
                    localEntry.Protocol.Sheets.RemoveNodeByID(current3, false);
                }
                // Walking backwards means RemoveAt never shifts sheets not yet visited. Sheets
                // left empty by the node removal are dropped.
                for (int j = localEntry.Protocol.Sheets.Count - 1; j >= 0; j--)
                {
                    Sheet curSheet = localEntry.Protocol.Sheets[j];
                    if (curSheet.IsEmpty)
                    {
                        localEntry.Protocol.Sheets.RemoveAt(j);
                    }
                }
                // Gates outside keep are removed before constraints are pruned, because
                // RemoveUnrelatedConstraints tests membership in the remaining AllGates. Unused
                // measurements are then dropped from the parent and from each child.
                localEntry.Protocol.Gates.Remove(localEntry.Protocol.Gates.AllGates.Except(keep));
                Serializer.RemoveUnrelatedConstraints(localEntry);
                localEntry.Protocol.RemoveUnusedMeasurements();
                foreach (WorklistEntry current4 in localEntry.Children)
                {
                    current4.Protocol.RemoveUnusedMeasurements();
                }
                this.Dump(localAnalysis);
            }
        }
        /// <summary>
        /// Keeps a quadrant, hinged or staggered constraint only when all four of its gates remain,
        /// and a vertical constraint only when both Left and Right remain. Every other constraint
        /// is removed, including constraints of any other type, since they never enter the kept
        /// union. For example, a quadrant constraint whose UpperRight gate was removed drops out of
        /// the union and is deleted.
        /// </summary>
        private static void RemoveUnrelatedConstraints(WorklistEntry workListEntry)
        {
            IEnumerable<QuadrantGateConstraint> enumerable = from c in workListEntry.Protocol.GateConstraints.OfType<QuadrantGateConstraint>()
                                                             where workListEntry.Protocol.Gates.AllGates.Contains(c.LowerLeft) && workListEntry.Protocol.Gates.AllGates.Contains(c.LowerRight) && workListEntry.Protocol.Gates.AllGates.Contains(c.UpperLeft) && workListEntry.Protocol.Gates.AllGates.Contains(c.UpperRight)
                                                             select c;
            IEnumerable<HingedGateConstraint> enumerable2 = from c in workListEntry.Protocol.GateConstraints.OfType<HingedGateConstraint>()
                                                            where workListEntry.Protocol.Gates.AllGates.Contains(c.LowerLeft) && workListEntry.Protocol.Gates.AllGates.Contains(c.LowerRight) && workListEntry.Protocol.Gates.AllGates.Contains(c.UpperLeft) && workListEntry.Protocol.Gates.AllGates.Contains(c.UpperRight)
                                                            select c;
            IEnumerable<StaggeredGateConstraint> enumerable3 = from c in workListEntry.Protocol.GateConstraints.OfType<StaggeredGateConstraint>()
                                                               where workListEntry.Protocol.Gates.AllGates.Contains(c.LowerLeft) && workListEntry.Protocol.Gates.AllGates.Contains(c.LowerRight) && workListEntry.Protocol.Gates.AllGates.Contains(c.UpperLeft) && workListEntry.Protocol.Gates.AllGates.Contains(c.UpperRight)
                                                               select c;
            IEnumerable<VerticalGateConstraint> enumerable4 = from c in workListEntry.Protocol.GateConstraints.OfType<VerticalGateConstraint>()
                                                              where workListEntry.Protocol.Gates.AllGates.Contains(c.Left) && workListEntry.Protocol.Gates.AllGates.Contains(c.Right)
                                                              select c;
            IEnumerable<GateConstraint> gc = enumerable.Cast<GateConstraint>().Union(enumerable2.Cast<GateConstraint>().Union(enumerable3.Cast<GateConstraint>().Union(enumerable4.Cast<GateConstraint>())));
            // Remove receives every constraint outside the union, so that is the single point
            // where pruning happens.
            workListEntry.Protocol.GateConstraints.Remove(workListEntry.Protocol.GateConstraints.Except(gc));
        }
        public void Dump(IEnumerable<Gate> gates)
        {
            // These overloads pass empty arrays for the kinds they omit, so FindCommonProtocol's
            // null checks pass and the omitted kinds select nothing.
            this.Dump(gates, new Annotation[0]);
        }
        public void Dump(IEnumerable<Gate> gates, IEnumerable<Annotation> annotations)
        {
            this.Dump(gates, annotations, new OverlayMarker[0], new LineItem[0]);
        }
        /// <summary>
        /// Writes one entry whose protocol keeps only the given gates with their descendants, the
        /// given annotations, markers and lines, and the sheet nodes still showing any of them. The
        /// protocol is the one FindCommonProtocol finds, and all four sequences must be non-null
        /// and belong to it.
        /// </summary>
        public void Dump(IEnumerable<Gate> gates, IEnumerable<Annotation> annotations, IEnumerable<OverlayMarker> markers, IEnumerable<LineItem> lines)
        {
            Protocol commonProtocol = Serializer.FindCommonProtocol(gates, annotations, markers, lines);
            WorklistEntry com = commonProtocol.Owner;
            using (Analysis analysis = new Analysis(commonProtocol.Analysis.Model))
            {
                WorklistEntry localEntry = analysis.Worklist.AppendNew();
                com.CopyTo(localEntry, true);
                localEntry.Children.LinkCompensation = false;
                localEntry.Children.LinkSettings = false;
                for (int i = 0; i < localEntry.Children.Count; i++)
                {
                    WorklistEntry child = localEntry.Children[i];
                    child.DataSet.Clear();
                    child.Protocol.ClearProtocolContent();
                }
                localEntry.DataSet.Clear();
                localEntry.FileName = string.Empty;
                localEntry.IsModified = false;
                localEntry.IsOutputOpenedInKaluza = false;
                localEntry.IsSelected = false;
                localEntry.OutputEventCount = 0;
                localEntry.OutputFileName = string.Empty;
                localEntry.Protocol.DefaultEventColor = new ColorPattern(128, 128, 128);
                localEntry.Protocol.Name = string.Empty;
                // These descendants decide both which gates remain and which gate-rendering nodes
                // count as still showing something.
                IEnumerable<Gate> descendants = Gate.FindDescendants(gates);
                List<int> delete = new List<int>();
                foreach (SheetItemNode current in Serializer.AllNodes(localEntry.Protocol))
                {
                    IDefinesAnnotations annotate = current.Item as IDefinesAnnotations;
                    IDefinesGates render = current.Item as IDefinesGates;
                    OverlaySheetItem markerSheet = current.Item as OverlaySheetItem;
                    IDefinesLines linesSheet = current.Item as IDefinesLines;
                    if (annotate != null)
                    {
                        Annotation annotation;
                        // The code repeatedly removes the first annotation that is not selected,
                        // instead of iterating and removing, so Annotations is never changed
                        // during its own enumeration. The loop ends when every remaining
                        // annotation is selected, and markers and lines are filtered the same way.
                        while ((annotation = annotate.Annotations.FirstOrDefault(a => !annotations.Contains(a))) != null)
                        {
                            annotate.Annotations.Remove(annotation);
                        }
                    }
                    if (markerSheet != null)
                    {
                        OverlayMarker marker;
                        while ((marker = markerSheet.Markers.FirstOrDefault(a => !markers.Contains(a))) != null)
                        {
                            markerSheet.Markers.Remove(marker);
                        }
                    }
                    if (linesSheet != null)
                    {
                        LineItem line;
                        while ((line = linesSheet.Lines.FirstOrDefault(a => !lines.Contains(a))) != null)
                        {
                            linesSheet.Lines.Remove(line);
                        }
                    }
                    // A node is deleted only when nothing selected remains on it: no annotations,
                    // no visible gate among the descendants, no markers and no lines. For example,
                    // a plot whose annotations were all removed and which shows none of the gates
                    // is deleted, while a plot keeping one selected marker stays.
                    if ((annotate == null || annotate.Annotations.Count <= 0) && (render == null || render.VisibleGates.All(c => !descendants.Contains(c))) && (markerSheet == null || markerSheet.Markers.Count <= 0) && (linesSheet == null || linesSheet.Lines.Count <= 0))
                    {
                        delete.Add(current.ID);
                    }
                }
                foreach (int current2 in delete)
                {
                    localEntry.Protocol.Sheets.RemoveNodeByID(current2, false);
                }
                for (int j = localEntry.Protocol.Sheets.Count - 1; j >= 0; j--)
                {
                    Sheet curSheet = localEntry.Protocol.Sheets[j];
                    if (curSheet.IsEmpty)
                    {
                        localEntry.Protocol.Sheets.RemoveAt(j);
                    }
                }
                // Gates are removed before constraint pruning, because RemoveUnrelatedConstraints
                // checks the remaining AllGates.
                localEntry.Protocol.Gates.Remove(localEntry.Protocol.Gates.AllGates.Except(descendants));
                Serializer.RemoveUnrelatedConstraints(localEntry);
                localEntry.Protocol.RemoveUnusedMeasurements();
                // Unlike the sheet-item overload, this one also calls UpdateMeasurements on the
                // parent after unused measurements are removed.
                localEntry.Protocol.UpdateMeasurements();
                foreach (WorklistEntry current3 in localEntry.Children)
                {
                    current3.Protocol.RemoveUnusedMeasurements();
                }
                this.Dump(analysis);
            }
        }
        /// <summary>
        /// Copies the owning entry once per compensation, so two compensations from one protocol
        /// produce two entries. FindCommonAnalysis first requires a non-empty sequence with no
        /// nulls, all from one analysis.
        /// </summary>
        public void Dump(IEnumerable<DetectorCompensation> compensations)
        {
            Analysis analysis = Serializer.FindCommonAnalysis(compensations);
            using (Analysis localAnalysis = new Analysis(analysis.Model))
            {
                foreach (var entry in from c in compensations
                                      select c.Protocol.Owner)
                {
                    var localEntry = localAnalysis.Worklist.AppendNew();
                    entry.CopyTo(localEntry, true);
                    // Unused values are flushed and the compensation is frozen on the copy before
                    // pruning strips everything else from the entry.
                    localEntry.Protocol.Compensation.FlushUnusedValues();
                    localEntry.Protocol.Compensation.Freeze();
                    Serializer.PruneForCompensationOutput(localEntry);
                }
                this.Dump(localAnalysis);
            }
        }
        /// <summary>
        /// Reduces the entry to little more than its compensation. It clears the protocol name and
        /// content, children, measurements and data set, resets acquisition settings when they
        /// exist, and sets Location to 0.
        /// </summary>
        private static void PruneForCompensationOutput(WorklistEntry target)
        {
            target.Protocol.Name = string.Empty;
            target.Protocol.ClearProtocolContent();
            target.Children.Clear();
            if (target.Protocol.AcquisitionSettings != null)
            {
                target.Protocol.AcquisitionSettings.Reset();
            }
            // Names are copied into an array first, so RemoveMeasurement never changes
            // Measurements while it is being enumerated.
            string[] names = target.Protocol.Measurements.Select(m => m.Name).ToArray();
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                target.Protocol.RemoveMeasurement(name);
            }
            target.DataSet.Clear();
            target.Location = 0;
        }
        /// <summary>
        /// Copies each protocol's owning entry with its children and protocol untrimmed, clearing
        /// the data sets of the entry and its children and setting Location to 0. Two protocols
        /// with the same owner write that entry twice.
        /// </summary>
        public void Dump(IEnumerable<Protocol> protocols)
        {
            Analysis analysis = Serializer.FindCommonAnalysis(protocols);
            using (Analysis localAnalysis = new Analysis(analysis.Model))
            {
                foreach (var entry in from c in protocols
                                      select c.Owner)
                {
                    WorklistEntry localEntry = localAnalysis.Worklist.AppendNew();
                    entry.CopyTo(localEntry, true);
                    localEntry.Location = 0;
                    localEntry.DataSet.Clear();
                    foreach (WorklistEntry child in localEntry.Children)
                    {
                        child.DataSet.Clear();
                    }
                }
                this.Dump(localAnalysis);
            }
        }
        /// <summary>
        /// Builds a single entry of type ContainerType.Protocol by copying chosen fields from the
        /// protocol's owner. Its protocol becomes a copy of the one CreateProtocolWithQCSheet
        /// builds from the owner's protocol and the DataSetRefs result for 0. FindCommonAnalysis on
        /// the one-item list throws ArgumentException when _CurProtocol is null.
        /// </summary>
        public void DumpQCP(Protocol _CurProtocol, string protocolName)
        {
            var _CurProtocols = new List<Protocol>();
            _CurProtocols.Add(_CurProtocol);
            Analysis analysis = Serializer.FindCommonAnalysis(_CurProtocols);
            using (Analysis localAnalysis = new Analysis(analysis.Model))
            {
                WorklistEntry localEntry = localAnalysis.Worklist.AppendNew();
                WorklistEntry templateEntry = _CurProtocol.Owner;
                templateEntry.BitField.CopyTo(localEntry.BitField);
                templateEntry.Children.CopyTo(localEntry.Children);
                localEntry.CompensationAlgorithm = templateEntry.CompensationAlgorithm;
                localEntry.ComponentType = templateEntry.ComponentType;
                localEntry.ContainerType = ContainerType.Protocol;
                localEntry.ControlDetector = templateEntry.ControlDetector;
                templateEntry.DataSet.CopyTo(localEntry.DataSet, false);
                localEntry.FileName = templateEntry.FileName;
                localEntry.LoadedVersion = null;
                localEntry.Location = 0;
                localEntry.OutputEventCount = templateEntry.OutputEventCount;
                localEntry.OutputFileName = templateEntry.OutputFileName;
                Protocol p = templateEntry.CreateProtocolWithQCSheet(templateEntry.Protocol, templateEntry.Protocol.DataSetRefs.Find(0));
                p.CopyTo(localEntry.Protocol);

                // The children and data set are emptied before writing, so the entry carries only
                // its protocol and the copied scalar fields.
                localEntry.Children.Clear();
                localEntry.DataSet.Clear();
                foreach (WorklistEntry child in localEntry.Children)
                {
                    child.DataSet.Clear();
                }
                localEntry.IsModified = false;

                // When the source model's worklist has entries, the first entry's selected child
                // drives SetupQcpMeasurement, and SelectedEntryIndex must then be a valid index
                // into its Children. With an empty worklist the setup is skipped.
                if (analysis.Model.Worklist.Count > 0)
                {
                    int srIndex = analysis.Model.Worklist[0].Children.SelectedEntryIndex;
                    WorklistEntry srEntry = analysis.Model.Worklist[0].Children[srIndex];
                    localEntry.Protocol.SetupQcpMeasurement(srEntry);
                }
                // The name is set after measurement setup, replacing the name carried by the
                // copied protocol.
                localEntry.Protocol.Name = protocolName;
                this.Dump(localAnalysis);
            }
        }
        /// <summary>
        /// Reads the root's Version attribute and dispatches to the matching loader. Versions
        /// 164–174 and 192–201 load. Versions below 164 throw VersionDevelopment with "1.0",
        /// 175–191 each throw a prototype, alpha, beta or development exception with "1.2", and
        /// anything above 201 throws VersionFuture.
        /// </summary>
        public void Load(Analysis analysis)
        {
            XmlReaderSettings settings = new XmlReaderSettings
            {
                CheckCharacters = false
            };
            // CloseInput keeps its default of false, so disposing the reader leaves _Stream open.
            // MoveToContent skips the declaration and whitespace so the attribute is read from the
            // root element.
            using (this._Reader = XmlReader.Create(this._Stream, settings))
            {
                this._Reader.MoveToContent();
                // The stored version is replaced before dispatch, so the loader sees the file's
                // number. Attribute text that is not an integer makes XmlConvert throw.
                this._Version = this.GetIntAttribute("Version");
                FileStream fileStream = this._Stream as FileStream;
                // The path appears only in error messages, and it is empty when the stream is not
                // a FileStream.
                string path = (fileStream != null) ? fileStream.Name : string.Empty;
                if (this._Version < 164)
                {
                    throw Serializer.VersionDevelopment(path, "1.0");
                }
                switch (this._Version)
                {
                    case 164:
                        {
                            this.Load<Load164>(analysis);
                            return;
                        }
                    case 165:
                        {
                            this.Load<Load165>(analysis);
                            return;
                        }
                    case 166:
                        {
                            this.Load<Load166>(analysis);
                            return;
                        }
                    case 167:
                        {
                            this.Load<Load167>(analysis);
                            return;
                        }
                    case 168:
                        {
                            this.Load<Load168>(analysis);
                            return;
                        }
                    case 169:
                        {
                            this.Load<Load169>(analysis);
                            return;
                        }
                    case 170:
                        {
                            this.Load<Load170>(analysis);
                            return;
                        }
                    case 171:
                        {
                            this.Load<Load171>(analysis);
                            return;
                        }
                    case 172:
                        {
                            this.Load<Load172>(analysis);
                            return;
                        }
                    case 173:
                        {
                            this.Load<Load173>(analysis);
                            return;
                        }
                    case 174:
                        {
                            this.Load<Load174>(analysis);
                            return;
                        }
                    // Versions 175 to 191 are recognized but cannot be loaded, and each throws the
                    // exception variant chosen for it.
                    case 175:
                        throw Serializer.VersionPrototype(path, "1.2");
                    case 176:
                        throw Serializer.VersionPrototype(path, "1.2");
                    case 177:
                        throw Serializer.VersionPrototype(path, "1.2");
                    case 178:
                        throw Serializer.VersionDevelopment(path, "1.2");
                    case 179:
                        throw Serializer.VersionAlpha(path, "1.2");
                    case 180:
                        throw Serializer.VersionDevelopment(path, "1.2");
                    case 181:
                        throw Serializer.VersionDevelopment(path, "1.2");
                    case 182:
                        throw Serializer.VersionDevelopment(path, "1.2");
                    case 183:
                        throw Serializer.VersionBeta(path, "1.2");
                    case 184:
                        throw Serializer.VersionDevelopment(path, "1.2");
                    case 185:
                        throw Serializer.VersionDevelopment(path, "1.2");
                    case 186:
                        throw Serializer.VersionDevelopment(path, "1.2");
                    case 187:
                        throw Serializer.VersionBeta(path, "1.2");
                    case 188:
                        throw Serializer.VersionDevelopment(path, "1.2");
                    case 189:
                        throw Serializer.VersionBeta(path, "1.2");
                    case 190:
                        throw Serializer.VersionDevelopment(path, "1.2");
                    case 191:
                        throw Serializer.VersionDevelopment(path, "1.2");
                    case 192:
                        {
                            this.Load<Load192>(analysis);
                            return;
                        }
                    case 193:
                        {
                            this.Load<Load193>(analysis);
                            return;
                        }
                    case 194:
                        {
                            this.Load<Load194>(analysis);
                            return;
                        }
                    case 195:
                        {
                            this.Load<Load195>(analysis);
                            return;
                        }
                    case 196:
                        {
                            this.Load<Load196>(analysis);
                            return;
                        }
                    case 197:
                        {
                            this.Load<Load197>(analysis);
                            return;
                        }
                    case 198:
                        {
                            this.Load<Load198>(analysis);
                            return;
                        }
                    case 199:
                        {
                            this.Load<Load199>(analysis);
                            return;
                        }
                    case 200:
                        {
                            this.Load<Load200>(analysis);
                            return;
                        }
                    case 201:
                        {
                            this.Load<Load201>(analysis);
                            return;
                        }
                }
                // Reached only for versions above 201, since every case from 164 to 201 returns or
                // throws and lower values already threw.
                throw Serializer.VersionFuture(path);
            }
        }
        /// <summary>
        /// Called by the writer and loader classes. The set's comparer decides whether adding an
        /// item again adds a second entry.
        /// </summary>
        internal void AddCacheItem(FileCacheItem item)
        {
            this._CacheItems.Add(item);
        }
        /// <summary>
        /// Encodes a pattern letter followed by Color formatted with the X specifier under the
        /// invariant culture. For example, Dot with a Color of 255 gives "DFF". A null value, or a
        /// pattern other than the four listed, gives an empty string.
        /// </summary>
        internal static string ColorPattern(ColorPattern? value)
        {
            if (!value.HasValue)
            {
                return string.Empty;
            }
            char patternChar;
            switch (value.Value.Pattern)
            {
                case Pattern.Crosshatch:
                    patternChar = 'C';
                    break;
                case Pattern.Dot:
                    patternChar = 'D';
                    break;
                case Pattern.Hatch:
                    patternChar = 'H';
                    break;
                case Pattern.Solid:
                    patternChar = 'S';
                    break;
                default:
                    return string.Empty;
            }
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1:X}", patternChar, value.Value.Color);
        }
        /// <summary>
        /// Encodes the type letter, Count and Percentage separated by commas under the invariant
        /// culture. For example, FixNumber with Count 5000 and Percentage 10 gives "F,5000,10". A
        /// null value or an unlisted type gives an empty string.
        /// </summary>
        internal static string DisplayEventInfo(DisplayEventInfo value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            char displayEventTypeChar;
            switch (value.Type)
            {
                case DisplayEventType.All:
                    displayEventTypeChar = 'A';
                    break;
                case DisplayEventType.FixNumber:
                    displayEventTypeChar = 'F';
                    break;
                case DisplayEventType.Percentage:
                    displayEventTypeChar = 'P';
                    break;
                default:
                    return string.Empty;
            }
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", displayEventTypeChar, value.Count, value.Percentage);
        }
        /// <summary>
        /// Returns null when the current element lacks the attribute, and HasAttribute relies on
        /// that.
        /// </summary>
        internal string GetAttribute(string name)
        {
            return this._Reader.GetAttribute(name);
        }
        /// <summary>
        /// XmlConvert parses with XML number rules rather than the machine's culture.
        /// </summary>
        internal int GetIntAttribute(string name)
        {
            return XmlConvert.ToInt32(this.GetAttribute(name));
        }
        internal bool HasAttribute(string name)
        {
            return !(this._Reader.GetAttribute(name) == null);
        }
        /// <summary>
        /// XmlReader.IsStartElement first moves to content, skipping whitespace and comments, then
        /// tests for a start tag with this name.
        /// </summary>
        internal bool IsStartElement(string name)
        {
            return this._Reader.IsStartElement(name);
        }
        /// <summary>
        /// True for a self-closing element, which has no end tag for ReadEndElement to consume.
        /// </summary>
        internal bool IsEmptyElement
        {
            get
            {
                return this._Reader.IsEmptyElement;
            }
        }
        internal void ReadEndElement()
        {
            this._Reader.ReadEndElement();
        }
        internal void ReadStartElement(string name)
        {
            this._Reader.ReadStartElement(name);
        }
        /// <summary>
        /// Returns the text content at the reader's position as one string.
        /// </summary>
        internal string ReadString()
        {
            return this._Reader.ReadString();
        }
        internal void SkipAttribute(string tag)
        {
            this._Reader.GetAttribute(tag);
        }
        /// <summary>
        /// Skip moves the reader past the current element, including all of its children.
        /// </summary>
        internal void SkipElement(string tag)
        {
            this._Reader.Skip();
        }
        internal void WriteString(string value)
        {
            this._Writer.WriteString(value);
        }
        /// <summary>
        /// Writes the bit field's Value as uppercase hexadecimal with no prefix; for example, 255
        /// becomes "FF".
        /// </summary>
        internal void WriteAttribute(string tag, BitField value)
        {
            this._Writer.WriteAttributeString(tag, value.Value.ToString("X", System.Globalization.CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// The R format keeps enough digits to parse back the same double, so a value like 0.1
        /// reads back unchanged, and the invariant culture always uses a period.
        /// </summary>
        internal void WriteAttribute(string tag, double value)
        {
            this._Writer.WriteAttributeString(tag, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// The D format writes 32 hex digits in hyphenated groups, without braces.
        /// </summary>
        internal void WriteAttribute(string tag, Guid value)
        {
            this._Writer.WriteAttributeString(tag, value.ToString("D", System.Globalization.CultureInfo.InvariantCulture));
        }
        internal void WriteAttribute(string tag, int value)
        {
            this._Writer.WriteAttributeString(tag, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        internal void WriteAttribute(string tag, string value)
        {
            this._Writer.WriteAttributeString(tag, value);
        }
        /// <summary>
        /// The caller's converter decides the attribute text, so the reading side must parse
        /// whatever format that converter produces.
        /// </summary>
        internal void WriteAttribute<T>(string tag, T value, Func<T, string> toString)
        {
            this._Writer.WriteAttributeString(tag, toString(value));
        }
        internal void WriteAttribute(string tag, ColorPattern value)
        {
            this._Writer.WriteAttributeString(tag, Serializer.ColorPattern(value));
        }
        internal void WriteAttribute(string tag, DisplayEventInfo value)
        {
            this._Writer.WriteAttributeString(tag, Serializer.DisplayEventInfo(value));
        }
        /// <summary>
        /// Writes the bands as comma-separated threshold:color pairs, with the threshold in
        /// hexadecimal and the color encoded by ColorPattern. For example, threshold 16 with a
        /// solid color of 255 gives "10:SFF", and an empty list writes an empty attribute value.
        /// </summary>
        internal void WriteAttribute(string tag, ColorBandList value)
        {
            this._Writer.WriteStartAttribute(tag);
            StringBuilder stringBuilder = new StringBuilder();
            int count = value.Count;
            if (count > 0)
            {
                ReadOnlyCollection<ColorBand> bands = value.AsReadOnly();
                for (int i = 0; i < count; i++)
                {
                    var band = bands[i];
                    // A comma goes before every band except the first, and each band's threshold
                    // text keeps the builder non-empty afterwards.
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append(',');
                    }
                    stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0:X}:{1}", band.Threshold, Serializer.ColorPattern(new ColorPattern?(band.Color)));
                }
            }
            this._Writer.WriteString(stringBuilder.ToString());
            this._Writer.WriteEndAttribute();
        }
        /// <summary>
        /// Invariant formatting writes "True" or "False".
        /// </summary>
        internal void WriteElement(string tag, bool value)
        {
            this._Writer.WriteElementString(tag, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        internal void WriteElement(string tag, byte value)
        {
            this._Writer.WriteElementString(tag, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Uses the invariant culture's general date format, so the text does not depend on the
        /// machine's culture.
        /// </summary>
        internal void WriteElement(string tag, DateTime value)
        {
            this._Writer.WriteElementString(tag, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// The precision becomes a fixed-point format string. For example, precision 2 turns "F2",
        /// and 3.14159 is written as "3.14"; precision 0 writes no decimal part.
        /// </summary>
        internal void WriteElement(string tag, decimal value, int precision)
        {
            string format = string.Format(System.Globalization.CultureInfo.InvariantCulture, "F{0}", precision);
            this._Writer.WriteElementString(tag, value.ToString(format, System.Globalization.CultureInfo.InvariantCulture));
        }
        internal void WriteElement(string tag, double value)
        {
            this._Writer.WriteElementString(tag, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }
        internal void WriteElement(string tag, Guid value)
        {
            this._Writer.WriteElementString(tag, value.ToString("D", System.Globalization.CultureInfo.InvariantCulture));
        }
        internal void WriteElement(string tag, int value)
        {
            this._Writer.WriteElementString(tag, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        internal void WriteElement(string tag, string value)
        {
            this._Writer.WriteElementString(tag, value);
        }
        /// <summary>
        /// The callback writes the element's content between the start and end tags, so it must
        /// write any attributes before child elements.
        /// </summary>
        internal void WriteElement<T>(string tag, T value, Action<T> action)
        {
            this._Writer.WriteStartElement(tag);
            action(value);
            this._Writer.WriteEndElement();
        }
        /// <summary>
        /// The outer element is written even for an empty collection, producing an empty element.
        /// Each double is written R-formatted in its own inner element.
        /// </summary>
        internal void WriteElement(string tag, IReadOnlyCollectionSource<double> value, string inner)
        {
            this._Writer.WriteStartElement(tag);
            int count = value.Count;
            if (count > 0)
            {
                ReadOnlyCollection<double> values = value.AsReadOnly();
                for (int i = 0; i < count; i++)
                {
                    this._Writer.WriteElementString(inner, values[i].ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            this._Writer.WriteEndElement();
        }
        /// <summary>
        /// Each item gets its own inner element whose content the callback writes, and an empty
        /// collection still writes the outer element.
        /// </summary>
        internal void WriteElement<T>(string tag, IReadOnlyCollectionSource<T> value, string inner, Action<T> action)
        {
            this._Writer.WriteStartElement(tag);
            int count = value.Count;
            if (count > 0)
            {
                ReadOnlyCollection<T> values = value.AsReadOnly();
                for (int i = 0; i < count; i++)
                {
                    this._Writer.WriteStartElement(inner);
                    action(values[i]);
                    this._Writer.WriteEndElement();
                }
            }
            this._Writer.WriteEndElement();
        }
        /// <summary>
        /// Works like the overload above but indexes the list directly, without calling AsReadOnly.
        /// </summary>
        internal void WriteElement<T>(string tag, IReadOnlyList<T> value, string inner, Action<T> action)
        {
            this._Writer.WriteStartElement(tag);
            int count = value.Count;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    this._Writer.WriteStartElement(inner);
                    action(value[i]);
                    this._Writer.WriteEndElement();
                }
            }
            this._Writer.WriteEndElement();
        }
        /// <summary>
        /// Lazily yields every node of every sheet, and for a report sheet adds its MasterNodes
        /// through Union, which drops nodes appearing in both. Because it is lazy, callers must not
        /// change Sheets while enumerating it.
        /// </summary>
        private static IEnumerable<SheetItemNode> AllNodes(Protocol protocol)
        {
            Protocol protocol2 = protocol;
            foreach (Sheet current in protocol2.Sheets)
            {
                IEnumerable<SheetItemNode> nodes = current;
                ReportSheet report = current as ReportSheet;
                if (report != null)
                {
                    nodes = report.Union(report.MasterNodes);
                }
                foreach (var node in nodes)
                {
                    yield return node;
                }
            }
        }
        /// <summary>
        /// Throws ArgumentNullException for a null sequence and ArgumentException when an item is
        /// null, the sequence is empty, or items belong to different analyses. For example, three
        /// protocols from analysis X return X, while two from X and one from Y throw.
        /// </summary>
        private static Analysis FindCommonAnalysis<T>(IEnumerable<T> items, Func<T, Analysis> getAnalysis)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            if (items.Any(a => a == null))
            {
                throw new ArgumentException("one or more items are null");
            }
            T first = items.FirstOrDefault<T>();
            if (first == null)
            {
                throw new ArgumentException("no compensations are provided");
            }
            Analysis analysis = getAnalysis(first);
            // Analyses are compared by reference, so distinct Analysis objects count as different
            // even if they would compare equal.
            if (!items.All(item => object.ReferenceEquals(analysis, getAnalysis(item))))
            {
                throw new ArgumentException("all items must belong to the same analysis");
            }
            return analysis;
        }
        private static Analysis FindCommonAnalysis(IEnumerable<DetectorCompensation> compensations)
        {
            return Serializer.FindCommonAnalysis(compensations, (DetectorCompensation comp) => comp.Protocol.Analysis);
        }
        private static Analysis FindCommonAnalysis(IEnumerable<Protocol> protocols)
        {
            return Serializer.FindCommonAnalysis(protocols, (Protocol protocol) => protocol.Analysis);
        }
        private static Analysis FindCommonAnalysis(IEnumerable<WorklistEntry> entries)
        {
            return Serializer.FindCommonAnalysis(entries, (WorklistEntry entry) => entry.Analysis);
        }
        /// <summary>
        /// Validates that no sequence is null, then finds the single protocol that owns every gate,
        /// annotation, marker and line, throwing ArgumentException if all four are empty.
        /// </summary>
        private static Protocol FindCommonProtocol(IEnumerable<Gate> gates, IEnumerable<Annotation> annotations, IEnumerable<OverlayMarker> markers, IEnumerable<LineItem> lines)
        {
            if (gates == null)
            {
                throw new ArgumentNullException("gates");
            }
            if (annotations == null)
            {
                throw new ArgumentNullException("annotations");
            }
            if (markers == null)
            {
                throw new ArgumentNullException("markers");
            }
            if (lines == null)
            {
                throw new ArgumentNullException("lines");
            }
            // The protocol comes from the first non-empty sequence, in the order gates,
            // annotations, markers, lines. Annotations and lines reach it through Owner.Owner cast
            // to SheetItem, and markers through Owner.Owner directly.
            Protocol protocol = null;
            if (gates != null && gates.Any<Gate>())
            {
                protocol = gates.First<Gate>().Protocol;
            }
            else if (annotations != null && annotations.Any<Annotation>())
            {
                IDefinesAnnotations sheetitem = annotations.First<Annotation>().Owner.Owner;
                protocol = ((SheetItem)sheetitem).Protocol;
            }
            else if (markers != null && markers.Any<OverlayMarker>())
            {
                protocol = markers.First<OverlayMarker>().Owner.Owner.Protocol;
            }
            else if (lines != null && lines.Any<LineItem>())
            {
                protocol = ((SheetItem)lines.First<LineItem>().Owner.Owner).Protocol;
            }
            if (protocol == null)
            {
                throw new ArgumentException("no gates, annotations, markers or lines were specified");
            }
            // Every item of every kind must then belong to that protocol: gates through OwnsGate,
            // the rest by reference comparison of their sheet item's protocol. For example, gates
            // from protocol P plus one annotation on a sheet of protocol Q throws.
            if (gates.Any(g => !protocol.OwnsGate(g)) || annotations.Any(g => !object.ReferenceEquals(((SheetItem)g.Owner.Owner).Protocol, protocol))||
                markers.Any(m => !object.ReferenceEquals(m.Owner.Owner.Protocol, protocol)) || lines.Any(l => !object.ReferenceEquals(((SheetItem)l.Owner.Owner).Protocol, protocol)))
            {
                throw new ArgumentException("all gates, annotations, markers and lines must belong to the same protocol");
            }
            return protocol;
        }
        /// <summary>
        /// Creates a fresh loader for each call, which the new() constraint allows. The loader
        /// reads through this serializer's _Reader, which Load has already opened and positioned on
        /// the root.
        /// </summary>
        private void Load<T>(Analysis analysis) where T : ISerializerLoad, new()
        {
            T load = Activator.CreateInstance<T>();
            load.Analysis(this, analysis);
        }
        /// <summary>
        /// These helpers return the exception instead of throwing it, so each call site in Load
        /// uses throw and its switch case ends there.
        /// </summary>
        private static KaluzaException VersionAlpha(string path, string version)
        {
            return new KaluzaException(ModelMessages.VersionAlpha(path, version));
        }
        private static KaluzaException VersionBeta(string path, string version)
        {
            return new KaluzaException(ModelMessages.VersionBeta(path, version));
        }
        private static KaluzaException VersionDevelopment(string path, string version)
        {
            return new KaluzaException(ModelMessages.VersionDevelopment(path, version));
        }
        private static KaluzaException VersionFuture(string path)
        {
            return new KaluzaException(ModelMessages.VersionFuture(path));
        }
        private static KaluzaException VersionPrototype(string path, string version)
        {
            return new KaluzaException(ModelMessages.VersionPrototype(path, version));
        }
    }
}
