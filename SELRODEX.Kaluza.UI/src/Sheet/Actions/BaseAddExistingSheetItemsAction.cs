/*
 * Pastes or links serialized sheet items into a destination sheet. Execute resolves the
 * destination entry and sheet from the selection, deserializes the source worklist entry, asks the
 * subclass which items to process, and runs a fixed pipeline over that list. Each ExistingItemData
 * record carries one item through the pipeline, so later steps read what earlier ones wrote: first
 * its destination data sets, then its new or linked node. Three nested visitors do the per-type
 * work: one adds referenced measurements and gates to the destination protocol, one adjusts the
 * deserialized items before copying, and one creates and inserts the copies. The deserialized
 * entry stays alive from Execute until Dispose, which releases it along with the serialized data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Output;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Base for actions that add existing sheet items from serialized data. The destination entry,
    /// destination sheet and deserialized entry are NonSerialized and are assigned at the start of
    /// Execute, so they hold values only during and after a run. Subclasses supply the work list
    /// through FilterItemsToProcess and cannot change the pipeline, because Execute is sealed.
    /// </summary>
    [Serializable]
    public abstract class BaseAddExistingSheetItemsAction : BaseAction, INotificationSource
    {
        /// <summary>
        /// Written by GetExternalDataType through an out parameter in Execute. It is consulted only
        /// when the source is a ChildEntry.
        /// </summary>
        private int _ChildIndex;

        /// <summary>
        /// The worklist entry that the items will be copied into.
        /// </summary>
        [NonSerialized]
        private WorklistEntry _DestinationEntry;

        /// <summary>
        /// The Sheet that the items will be copied into.
        /// </summary>
        [NonSerialized]
        private Model.Sheet _DestinationSheet;

        /// <summary>
        /// The original worklist entry that the serialized items came from.
        /// </summary>
        [NonSerialized]
        private WorklistEntry _DeserializedEntry;

        /// <summary>
        /// Backing list for the Messages property. It is created in the constructor and returned
        /// as-is.
        /// </summary>
        [NonSerialized]
        private IList<KaluzaMessage> _Messages;

        /// <summary>
        /// Maps the IDs of SheetItems copied during execution to the ID of the new copy.  This
        /// is hooked into the link update process to hook up all of the new source-target SheetItem
        /// pairs in the case that a set of SheetItems from the clipboard contains links.
        /// </summary>
        [NonSerialized]
        private Dictionary<int, int> CopiedNodeMap;

        /// <summary>
        /// The left top point used to place the new sheet items.
        /// </summary>
        protected Pair<Point, int> StartPoint { get; set; }

        /// <summary>
        /// Holds the items, the source sheet type and the serialized worklist entry. Dispose
        /// disposes it and sets it to null.
        /// </summary>
        protected SheetItemSerializedData SerializedData { get; set; }

        /// <summary>
        /// Set in Execute from the serialized data relative to the destination entry. It decides
        /// how data set references are remapped, and the visitors reset the data-set-name title
        /// flag for every value except ThisEntry.
        /// </summary>
        protected SheetItemSerializedDataSource SheetItemSource { get; set; }

        protected int ChildIndex { get { return _ChildIndex; } }

        /// <summary>
        /// When true and the destination is a report sheet, items appended without a placement
        /// target go to the master page instead of the normal page list.
        /// </summary>
        protected bool AddToMasterPage { get; set; }

        /// <summary>
        /// ID of the node that the first item is placed relative to. A value of -1 means there is
        /// no target, so the first item is appended at the end.
        /// </summary>
        protected int PlacementNodeId { get; set; }

        /// <summary>
        /// Applies only to the first item; AddSheetItemNodes places every later item After its
        /// predecessor.
        /// </summary>
        protected NodePlacement PlacementDirection { get; set; }

        /// <summary>
        /// Set only by the four-argument constructor and null otherwise; nothing in this class
        /// reads it.
        /// </summary>
        protected IList<NodePositionInfo> LocationInfo { get; private set; }

        protected WorklistEntry DestinationEntry
        {
            get { return _DestinationEntry; }
        }

        protected Model.Sheet DestinationSheet
        {
            get { return _DestinationSheet; }
        }

        /// <summary>
        /// Null until Execute has run, and null again after Dispose.
        /// </summary>
        protected WorklistEntry DeserializedEntry
        {
            get { return _DeserializedEntry; }
        }

        /// <summary>
        /// CopiedNodeMap is sized by the number of serialized node IDs, or 1 when no serialized
        /// data is given, so the map seldom has to grow while copying.
        /// </summary>
        protected BaseAddExistingSheetItemsAction(SheetItemSerializedData serializedData, SheetSelection selection, bool addToMasterPage)
            : base(selection)
        {
            SerializedData = serializedData;
            AddToMasterPage = addToMasterPage;
            _Messages = new List<KaluzaMessage>();

            CopiedNodeMap = new Dictionary<int, int>(SerializedData != null ? SerializedData.NodeIds.Count : 1);
        }

        /// <summary>
        /// Chains to the three-argument constructor and also records position information for each
        /// item.
        /// </summary>
        protected BaseAddExistingSheetItemsAction(SheetItemSerializedData serializedData, SheetSelection selection, IList<NodePositionInfo> positionInfo, bool addToMasterPage)
            : this(serializedData, selection, addToMasterPage)
        {
            LocationInfo = positionInfo;
        }

        /// <summary>
        /// Returns the DataSetRef from the destination worklist entry that is used to replace
        /// the DataSetRef from the serialized worklist entry.  Null is returned if the
        /// serialized worklist entry does not use a data set reference or there was some kind
        /// of implementation error.
        /// </summary>
        private DataSetRef IdentifyDestinationDataSet(DataSetRef serializedDataSet)
        {
            // New maps every reference to the destination's default data set, ChildEntry maps it
            // to the data set at the child index, and both entry sources keep the serialized index
            // but clamp it into range.
            switch (SheetItemSource)
            {
                case SheetItemSerializedDataSource.New:
                    return DestinationEntry.Protocol.DataSetRefs.Default;

                case SheetItemSerializedDataSource.ChildEntry:
                    return DestinationEntry.Protocol.DataSetRefs.Find(ChildIndex);

                case SheetItemSerializedDataSource.DifferentEntry:
                case SheetItemSerializedDataSource.ThisEntry:
                    // The index is clamped to 0..Count-1. With three destination data sets, a
                    // serialized index of 5 becomes 2 and -1 becomes 0. With no data sets, Min
                    // gives -1 and Max lifts it to 0, so Find(0) is still called.
                    var index = Math.Max(0, Math.Min(DestinationEntry.Protocol.DataSetRefs.Count - 1, serializedDataSet.Index));
                    return DestinationEntry.Protocol.DataSetRefs.Find(index);

                default:
                    // Any other source value ends the whole Execute with this exception.
                    throw new NotSupportedException("Unknown source type.");
            }
        }

        /// <summary>
        /// Fills each item's TargetDataSets in the order the visitors later index it: one entry for
        /// an item that displays events, and one entry per layer, in layer order, for an overlay.
        /// </summary>
        protected void DetermineDestinationDataSets(IList<ExistingItemData> items)
        {
            foreach (var item in items)
            {
                var target = item.SourceNode.Item as IDisplaysEvents;
                if (target != null)
                {
                    // The serialized reference is read from the deserialized source item, so its
                    // index is the one used in the source entry.
                    item.TargetDataSets.Add(IdentifyDestinationDataSet(target.DataSetRef));
                }

                var sourceOverlay = item.SourceNode.Item as OverlaySheetItem;
                if (sourceOverlay != null)
                {
                    // The overlay visitors read TargetDataSets[i] for layer i, so the entries here
                    // must follow the order of OverlayLayers.
                    foreach (var layer in sourceOverlay.OverlayLayers)
                    {
                        item.TargetDataSets.Add(IdentifyDestinationDataSet(layer.DataSetRef));
                    }
                }
            }
        }

        /// <summary>
        /// Performs any updates to the destination worklist entry's protocol necessitated by those parts of the SheetItems
        /// that are referenced through the protocol (e.g. measurements, gates, etc.) but not contained within the SheetItem
        /// itself.
        /// </summary>
        protected void UpdateDestinationProtocol(IList<ExistingItemData> items)
        {
            // One visitor serves all items, so its gate accumulator sees every copied gate. A gate
            // shown by several plots is therefore copied once, and the final reordering covers all
            // copies.
            var visitor = new AddMeasurementsAndGeometricGatesVisitor(DeserializedEntry, DestinationEntry);
            // Linked items are skipped because AddSheetItemLink requires their items to exist on
            // the destination sheet already.
            foreach (var data in items.Where(itemData => itemData.Operation == ExistingItemOperation.Copy))
            {
                // The visitor reads TargetDataSets during Accept, so the list must be swapped in
                // before each item is visited.
                visitor.TargetDataSets = data.TargetDataSets;
                data.SourceNode.Item.Accept(visitor);
            }

            // Must run after every item has been visited, because it walks the whole source gate
            // list and acts only on gates the accumulator recorded.
            visitor.UpdateColorPrecedenceAndInputGates();
        }

        /// <summary>
        /// Performs any updates required by the SheetItems themselves.
        /// </summary>
        protected void UpdateSheetItems(IList<ExistingItemData> items)
        {
            // Resetting the title flag is requested for every source except ThisEntry. This
            // visitor edits the deserialized source items rather than copies, so it has to run
            // before AddSheetItemNodes copies them.
            var updateVisitor = new UpdateSheetItemVisitor(DestinationEntry.Protocol, SheetItemSource != SheetItemSerializedDataSource.ThisEntry);
            foreach (var itemData in items.Where(data => data.Operation == ExistingItemOperation.Copy))
            {
                updateVisitor.TargetDataSets = itemData.TargetDataSets;
                itemData.SourceNode.Item.Accept(updateVisitor);
            }
        }

        /// <summary>
        /// Links to an item already on the destination sheet, looked up by the source node's ID; if
        /// no such node exists, an ArgumentException stops the action. Placement follows the same
        /// rules as copying: relative to the target when one is given, otherwise appended to the
        /// master page, the report page list or the plain sheet.
        /// </summary>
        private SheetItemNode AddSheetItemLink(SheetItemNode sourceNode, SheetItemNode placementTarget, NodePlacement placementDirection)
        {
            var targetNode = DestinationSheet.SheetList.FindNode(sourceNode.ID);
            if (targetNode == null)
            {
                throw new ArgumentException("protocol does not contain the source for the link");
            }

            SheetItemNode result;
            if (placementTarget != null)
            {
                if (placementDirection == NodePlacement.Before)
                {
                    result = placementTarget.InsertLinkBefore(targetNode.Item);
                }
                else
                {
                    //NodePlacement.After
                    result = placementTarget.InsertLinkAfter(targetNode.Item);
                }
            }
            else
            {
                // A null result here sends the append to the plain sheet in the last branch.
                var reportSheet = DestinationSheet.ConvertToReportSheet();

                if (AddToMasterPage && reportSheet != null)
                {
                    result = reportSheet.AppendMasterLink(targetNode.Item);
                }
                else if (reportSheet != null)
                {
                    result = reportSheet.AppendLink(targetNode.Item);
                }
                else
                {
                    result = DestinationSheet.AppendLink(targetNode.Item);
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts copies or links in list order and chains their placement. The first item goes
        /// Before or After the node named by PlacementNodeId, or is appended when that ID is -1;
        /// each later item goes After the previous result. For example, items A, B and C placed
        /// Before node 7 end up as A, B, C, 7, since B follows A and C follows B.
        /// </summary>
        protected void AddSheetItemNodes(IList<ExistingItemData> items)
        {
            // Formula data sets in copied information items are expanded only when the destination
            // is a composite or compensation entry.
            var visitor = new CopySheetItemVisitor(DestinationSheet, AddToMasterPage, DestinationEntry.IsComposite() || DestinationEntry.IsCompensation());
            var currentPlacement = PlacementDirection;

            SheetItemNode currentInsertionTarget;
            if (PlacementNodeId != -1)
            {
                // If FindNode returns null, the first item is appended as if no target had been
                // given.
                currentInsertionTarget = DestinationSheet.SheetList.FindNode(PlacementNodeId);
            }
            else
            {
                currentInsertionTarget = null;
            }

            // Placement state is carried across iterations, so reordering this list changes where
            // items land.
            foreach (var subItem in items)
            {
                switch (subItem.Operation)
                {
                    case ExistingItemOperation.Copy:
                        // Dictionary.Add throws on a repeated key, so each copied source node ID
                        // may appear only once in the list.
                        subItem.ResultNode = visitor.AddSheetItemNode(subItem, currentInsertionTarget, currentPlacement);
                        // Only copies are recorded here; UpdateSheetItemLinks reads this map to
                        // rebuild constraints between the copies.
                        CopiedNodeMap.Add(subItem.SourceNode.ID, subItem.ResultNode.ID);
                        break;

                    case ExistingItemOperation.Link:
                        subItem.ResultNode = AddSheetItemLink(subItem.SourceNode, currentInsertionTarget, currentPlacement);
                        break;

                    case ExistingItemOperation.None:
                    // None, or any operation not listed, aborts with NotSupportedException, so
                    // FilterItemsToProcess must mark every item Copy or Link.
                    default:
                        throw new NotSupportedException();
                }

                // Chaining on the result keeps the pasted items together and in list order.
                currentInsertionTarget = subItem.ResultNode;
                currentPlacement = NodePlacement.After;
            }
        }

        /// <summary>
        /// Construct new SheetItemConstraints between any SheetItemConstraints that existed between SheetItems in the
        /// seralized Worklist entry and the newly created SheetItems.
        /// </summary>
        protected void UpdateSheetItemLinks()
        {
            // Reused list that holds, for one source constraint at a time, the destination copies
            // of its members.
            IList<SheetItem> newLinkedItems = new List<SheetItem>();
            // Reads CopiedNodeMap, so it must run after AddSheetItemNodes has filled the map.
            foreach (var originalConstraint in DeserializedEntry.Protocol.SheetItemConstraints)
            {
                newLinkedItems.Clear();
                foreach (var originalItem in originalConstraint.SheetItems)
                {
                    // Members that were linked or not pasted have no entry in the map and are left
                    // out.
                    if (CopiedNodeMap.ContainsKey(originalItem.Owner.ID))
                    {
                        // The copy is looked up by its new node ID across all sheets of the
                        // destination protocol.
                        newLinkedItems.Add(DestinationEntry.Protocol.Sheets.FindNode(CopiedNodeMap[originalItem.Owner.ID]).Item);
                    }
                }
                // A constraint needs at least two members. If a source constraint has four members
                // and three were copied, the first two copies create the new constraint and the
                // third is linked to it; if only one member was copied, nothing is created.
                if (newLinkedItems.Count > 1)
                {
                    var newContraint = DestinationEntry.Protocol.SheetItemConstraints.AddLinkedSheetItemConstraint(newLinkedItems[0], newLinkedItems[1]);
                    for (int i = 2; i < newLinkedItems.Count; i++)
                    {
                        newContraint.Link(newLinkedItems[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Update the size of the SheetItems that were created, but only if they were copied
        /// from a report sheet.
        /// </summary>
        protected void UpdateSheetItemSizes(IList<ExistingItemData> items)
        {
            var destinationReportSheet = DestinationSheet.ConvertToReportSheet();
            // Both alternatives require a report source, and together they cover either kind of
            // destination, so sizes are restored whenever SourceSheetType is Report, whatever the
            // destination sheet.
            var copiedFromReportToReport = (destinationReportSheet != null && SerializedData.SourceSheetType == SheetType.Report) ||
                                           (destinationReportSheet == null && SerializedData.SourceSheetType == SheetType.Report);

            if (copiedFromReportToReport)
            {
                // Linked items are resized as well, since every item has a ResultNode by this
                // point.
                foreach (var itemData in items)
                {
                    var item = itemData.ResultNode.Item;
                    // Each dimension is clamped. With width limits of 100 to 500, a client width
                    // of 650 becomes 500 and 40 becomes 100. If the minimum exceeds the maximum,
                    // the outer Max lets the minimum win.
                    item.Size = new SizeM(
                        Math.Max(Math.Min(item.GetMaximumWidth(), itemData.ClientSize.Width), item.GetMinimumWidth()),
                        Math.Max(Math.Min(item.GetMaximumHeight(), itemData.ClientSize.Height), item.GetMinimumHeight()));
                }
            }
        }

        /// <summary>
        /// Passes all result nodes, with StartPoint and the master-page flag, to
        /// AddNewSheetItemAction.PrepareSheetItems.
        /// </summary>
        protected void UpdateSheetItemLayout(IList<ExistingItemData> items, IModel model)
        {
            var sheetItems = items.Select(data => data.ResultNode).ToList();
            IList<NodePositionInfo> locationInfo = null;

            // Reading items[0] requires a non-empty list. Position info is passed only when the
            // first item has it, and then every item's info is taken, nulls included.
            if (items[0].SourceNodeInfo != null)
            {
                locationInfo = items.Select(data => data.SourceNodeInfo).ToList();
            }

            AddNewSheetItemAction.PrepareSheetItems(DestinationSheet, sheetItems, locationInfo, AddToMasterPage, StartPoint, model);
        }

        /// <summary>
        /// Hides the base property with a typed view. The cast holds because every constructor
        /// passes a SheetSelection to the base.
        /// </summary>
        public new SheetSelection Selection
        {
            get { return (SheetSelection)base.Selection; }
        }

        /// <summary>
        /// The steps run in a required order. Data sets come first, because every visitor indexes
        /// TargetDataSets. Protocol updates come before copying, so measurements and renamed gates
        /// exist in the destination when CopyTo runs. Item updates also come before copying,
        /// because they edit the deserialized originals. Node insertion comes before links, sizes
        /// and layout, which all need ResultNode or CopiedNodeMap.
        /// </summary>
        protected sealed override void Execute(IModel model)
        {
            // The cast throws if the model is not an AnalysisModel.
            var analysisModel = (AnalysisModel)model;

            // Retrieve the destination entry - if we are executing.
            _DestinationEntry = Selection.GetWorklistEntry(model);
            _DestinationSheet = Selection.GetSheet(model);
            // This check stops the action before anything is deserialized, so nothing has to be
            // released on this path.
            if (DestinationSheet == null)
            {
                throw new InvalidOperationException("The target sheet could not be found.");
            }

            // Deserialize the worklist entry.  This will remain inactive for the lifetime of the action, and must be
            // destroyed by us before we are destroyed.
            _DeserializedEntry = SerializedData.DeserializeWorklistEntry(analysisModel);

            // Identify the serialized data's source entry type (yes, again).
            SheetItemSource = SerializedData.GetExternalDataType(DestinationEntry, out _ChildIndex);

            // The subclass chooses which serialized nodes to process and whether each is copied or
            // linked; every step below works only on this list.
            var itemsToProcess = FilterItemsToProcess();

            // Results land in each item's TargetDataSets, which the three visitors read through
            // the item record.
            DetermineDestinationDataSets(itemsToProcess);
            UpdateDestinationProtocol(itemsToProcess);
            UpdateSheetItems(itemsToProcess);
            AddSheetItemNodes(itemsToProcess);
            UpdateSheetItemLinks();
            UpdateSheetItemSizes(itemsToProcess);
            UpdateSheetItemLayout(itemsToProcess, model);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_DeserializedEntry != null)
                {
                    // The entry field is set to null after release, so the release runs only once.
                    BaseSerializedData.DisposeDeserializedWorklistEntry(_DeserializedEntry);
                    _DeserializedEntry = null;
                }

                // Disposal of the serialized data happens here, so the action owns it from
                // construction until disposal.
                SerializedData.Dispose();
                SerializedData = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Messages exposed through INotificationSource; the list is created in the constructor.
        /// </summary>
        public IList<KaluzaMessage> Messages
        {
            get { return _Messages; }
        }

        /// <summary>
        /// Implemented by each concrete action to build the work list. Every entry needs SourceNode
        /// and Operation set; ClientSize is needed when pasting from a report sheet, and
        /// SourceNodeInfo when layout should follow source positions.
        /// </summary>
        protected abstract IList<ExistingItemData> FilterItemsToProcess();

        /// <summary>
        /// Working record for one item: the subclass fills the source fields,
        /// DetermineDestinationDataSets fills TargetDataSets, and AddSheetItemNodes fills
        /// ResultNode.
        /// </summary>
        protected class ExistingItemData
        {
            public ExistingItemData()
            {
                TargetDataSets = new List<DataSetRef>();
            }

            /// <summary>
            /// Size restored onto the result by UpdateSheetItemSizes when the source is a report
            /// sheet.
            /// </summary>
            public Size ClientSize { get; set; }

            public ExistingItemOperation Operation { get; set; }

            public SheetItemNode ResultNode { get; set; }

            public SheetItemNode SourceNode { get; set; }

            /// <summary>
            /// Layout position passed to PrepareSheetItems when the first item carries one.
            /// </summary>
            public NodePositionInfo SourceNodeInfo { get; set; }

            public IList<DataSetRef> TargetDataSets { get; private set; }
        }

        /// <summary>
        /// Used to determine if the paste operation is CopyClipboardAction, LinkClipboardAction or NoPaste.
        /// </summary>
        [Serializable]
        [SuppressMessage("Microsoft.Maintainability", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Nobody cares.")]
        protected enum ExistingItemOperation
        {
            /// <summary>
            /// Rejected by AddSheetItemNodes with NotSupportedException.
            /// </summary>
            None,
            /// <summary>
            /// Creates a new item and runs it through all three visitors.
            /// </summary>
            Copy,
            /// <summary>
            /// Reuses an item already on the destination sheet and skips the protocol and item
            /// visitors.
            /// </summary>
            Link,
        }

        /// <summary>
        /// Loops through the SheetItems being copied and adds any new Measurements, BooleanGates or GeometricGates referred
        /// to by the source SheetItem (but not contained within it) into the destination worklist entry protocol.
        /// </summary>
        private class AddMeasurementsAndGeometricGatesVisitor : ISheetItemVisitor
        {
            /// <summary>
            /// Deserialized entry whose gate order UpdateColorPrecedenceAndInputGates replays in
            /// the destination.
            /// </summary>
            private WorklistEntry SourceEntry;
            private WorklistEntry DestinationEntry;

            public IList<DataSetRef> TargetDataSets { get; set; }

            /// <summary>
            /// Shared across all visited items, so a gate seen by two plots is copied only once.
            /// </summary>
            private CopiedGateAccumulator CopiedGates = new CopiedGateAccumulator();

            public AddMeasurementsAndGeometricGatesVisitor(WorklistEntry source, WorklistEntry dest)
            {
                SourceEntry = source;
                DestinationEntry = dest;
            }

            /// <summary>
            /// Matches by name. It returns the destination's measurement of that name when one
            /// exists, and otherwise the result of adding the source measurement. A null
            /// measurement gives null.
            /// </summary>
            private static Measurement AddMeasurement(Protocol destination, Measurement measurement)
            {
                if (measurement == null)
                {
                    return null;
                }

                // copy the measurement only if the name does not exist in destination.
                var existing = destination.Measurements[measurement.Name];
                // An existing destination measurement wins, so its settings, not the source's, are
                // what later steps see.
                if (existing != null)
                {
                    return existing;
                }

                existing = destination.AddMeasurement(measurement);

                return existing;
            }

            /// <summary>
            /// Unlike the other overload, this one spreads a measurement name across every data set
            /// of the destination entry, adding it by name wherever it is missing.
            /// </summary>
            private static void AddMeasurement(WorklistEntry destination, string name)
            {
                if (String.IsNullOrEmpty(name))
                {
                    return;
                }

                // Each data set is checked through its own protocol, so a name present in one data
                // set does not stop it being added to another.
                foreach (var dataSet in destination.Protocol.DataSetRefs)
                {
                    // copy the name only if the name does not exist in destination.
                    var existing = dataSet.Protocol.Measurements[name];
                    if (existing == null)
                    {
                        dataSet.Protocol.AddMeasurement(name);
                    }
                }
            }

            /// <summary>
            /// Calls MoveToEnd for each copied gate in the order of the source gate list, so the
            /// copies' final order follows the originals'. Input gates are then reconnected by name
            /// within the copy's data set; this works because AddGateCopy gave each copied source
            /// gate the name of its copy.
            /// </summary>
            public void UpdateColorPrecedenceAndInputGates()
            {
                foreach (var sourceGate in SourceEntry.Protocol.Gates.AllGates)
                {
                    // Source gates that were never copied return null and are left alone.
                    var targetGate = CopiedGates.FindCopiedGate(sourceGate);
                    if (targetGate != null)
                    {
                        DestinationEntry.Protocol.Gates.MoveToEnd(targetGate.DataSetRef, DestinationEntry.Protocol.Gates.IndexOf(targetGate));
                        if (sourceGate.InputGate != null)
                        {
                            targetGate.InputGate = DestinationEntry.Protocol.Gates.Find(targetGate.DataSetRef, sourceGate.InputGate.Name);
                        }
                    }
                }
            }

            /// <summary>
            /// Correlation measurements go to every destination data set rather than to
            /// TargetDataSets.
            /// </summary>
            public void Visit(CorrelationSheetItem item)
            {
                foreach (var series in item.CorrelationSeries)
                {
                    if (!String.IsNullOrEmpty(series.Measurement))
                    {
                        AddMeasurement(DestinationEntry, series.Measurement);
                    }
                }
            }

            public void Visit(DateTimeSheetItem item)
            {
                // intentional no-op
            }

            public void Visit(HistogramPlotSheetItem item)
            {
                // Uses the single target data set and passes no y-axis, which is what the linear
                // gate copy requires.
                AddMeasurement(TargetDataSets[0].Protocol, item.Axis.Measurement);
                foreach (var gate in item.VisibleGates)
                {
                    CopiedGates.CopyGate(gate, TargetDataSets[0], item.Axis, null);
                }
            }

            public void Visit(CellCyclePlotSheetItem item)
            {
                AddMeasurement(TargetDataSets[0].Protocol, item.Axis.Measurement);
            }

            public void Visit(ImageSheetItem item)
            {
                // intentional no-op
            }

            public void Visit(CytoSettingsSheetItem item)
            {
                // intentional no-op
            }

            public void Visit(InformationSheetItem item)
            {
                // intentional no-op
            }

            public void Visit(InformationExSheetItem item)
            {
                // intentional no-op
            }

            /// <summary>
            /// A null data set for a layer skips that layer's measurements.
            /// </summary>
            public void Visit(OverlaySheetItem item)
            {
                for (var i = 0; i < item.OverlayLayers.Count; ++i)
                {
                    var destinationDataSet = TargetDataSets[i];
                    if (destinationDataSet != null)
                    {
                        AddMeasurement(destinationDataSet.Protocol, item.OverlayLayers[i].Measurement);
                        // The X measurement goes through the null-tolerant overload, while
                        // MeasurementY is added only when the layer has one.
                        if (item.OverlayLayers[i].MeasurementY != null)
                        {
                            AddMeasurement(destinationDataSet.Protocol, item.OverlayLayers[i].MeasurementY);
                        }
                    }
                }
            }

            public void Visit(PageNumberSheetItem item)
            {
                // intentional no-op
            }

            public void Visit(QCSheetItem item)
            {
                // intentional no-op
            }

            public void Visit(RadarPlotSheetItem item)
            {
                foreach (var axis in item.Axes)
                {
                    AddMeasurement(TargetDataSets[0].Protocol, axis.Measurement);
                }

                if (item.VisibleGates.Count > 0)
                {
                    foreach (var gate in item.VisibleGates)
                    {
                        // Copied with the plot's radar axes; the bivariate Visit methods throw
                        // when they receive radar settings.
                        CopiedGates.CopyGate(gate, TargetDataSets[0], item.Axes);
                    }
                }
            }

            public void Visit(ScatterPlotSheetItem item)
            {
                // The lookup is not cleared between the axes, so the y-axis update also sees
                // whatever the x-axis step put into it.
                var coefficientLookup = new Dictionary<Scale, ScaleCoefficients>();

                // add x-measurement
                var destinationMeasurement = AddMeasurement(TargetDataSets[0].Protocol, item.XAxis.Measurement);
                if (destinationMeasurement != null)
                {
                    // Copies the destination measurement's scale coefficients onto the source
                    // item's axis measurement before the item is copied.
                    destinationMeasurement.CopyCoefficientsTo(coefficientLookup);
                    item.XAxis.Measurement.UpdateCoefficients(coefficientLookup);
                }

                // add y-measurement
                destinationMeasurement = AddMeasurement(TargetDataSets[0].Protocol, item.YAxis.Measurement);
                if (destinationMeasurement != null)
                {
                    destinationMeasurement.CopyCoefficientsTo(coefficientLookup);
                    item.YAxis.Measurement.UpdateCoefficients(coefficientLookup);
                }

                // add gates
                foreach (var gate in item.VisibleGates)
                {
                    // Both axes are passed, so a linear gate reached here fails if the y-axis is
                    // set.
                    CopiedGates.CopyGate(gate, TargetDataSets[0], item.XAxis, item.YAxis);
                }
            }

            public void Visit(StatisticsSheetItem item)
            {
                // intentional no-op
            }

            public void Visit(TextSheetItem item)
            {
                // intentional no-op
            }

            public void Visit(TreePlotSheetItem item)
            {
                // intentional no-op
            }

            /// <summary>
            /// Copies gates into one destination data set and remembers source-to-copy pairs. Each
            /// CopyGate call sets the data set and axis fields and then dispatches on the gate's
            /// type; the Visit methods read those fields, so the fields hold meaning only inside
            /// that call. Bivariate and radar axis settings exclude each other, and each Visit
            /// throws when the wrong kind is set.
            /// </summary>
            private class CopiedGateAccumulator : IGateVisitor
            {
                private DataSetRef DestinationDataSet;
                private IPlotAxis XAxis;
                private IPlotAxis YAxis;
                private IEnumerable<RadarPlotAxis> RadarAxisSettings;

                public void CopyGate(Gate sourceGate, DataSetRef destinationDataSet, IPlotAxis x, IPlotAxis y)
                {
                    if (destinationDataSet == null)
                    {
                        throw new ArgumentNullException("destinationDataSet");
                    }

                    // Gates already recorded are skipped, so repeats across plots create no
                    // duplicates. A null gate is ignored, but a null data set throws first.
                    if (sourceGate != null && !CopiedGates.ContainsKey(new GateIdentifier(sourceGate)))
                    {
                        sourceGate.IsSelected = false;

                        DestinationDataSet = destinationDataSet;
                        XAxis = x;
                        YAxis = y;
                        RadarAxisSettings = null;
                        sourceGate.Accept(this);
                    }
                }

                public void CopyGate(Gate sourceGate, DataSetRef destinationDataSet, IEnumerable<RadarPlotAxis> radarAxes)
                {
                    if (destinationDataSet == null)
                    {
                        throw new ArgumentNullException("destinationDataSet");
                    }

                    // Same rules as the bivariate overload, but the x and y fields are cleared so
                    // that only the radar Visit methods accept the gate.
                    if (sourceGate != null && !CopiedGates.ContainsKey(new GateIdentifier(sourceGate)))
                    {
                        sourceGate.IsSelected = false;

                        DestinationDataSet = destinationDataSet;
                        XAxis = null;
                        YAxis = null;
                        RadarAxisSettings = radarAxes;
                        sourceGate.Accept(this);
                    }
                }

                /// <summary>
                /// Returns null for a gate that was never copied.
                /// </summary>
                public Gate FindCopiedGate(Gate sourceGate)
                {
                    GateIdentifier sourceGateName = new GateIdentifier(sourceGate);
                    if (CopiedGates.ContainsKey(sourceGateName))
                    {
                        return CopiedGates[sourceGateName];
                    }

                    return null;
                }

                /// <summary>
                /// The source gate is renamed to its copy's name before its identifier is built.
                /// Later lookups with the renamed source gate therefore match, and name lookups in
                /// the destination find the copies; swapping these two lines would break both.
                /// </summary>
                private void AddGateCopy(Gate sourceGate, Gate newGateCopy)
                {
                    GateExtensions.ForceName(sourceGate, sourceGate.DataSetRef, newGateCopy.Name);
                    CopiedGates.Add(new GateIdentifier(sourceGate), newGateCopy);
                }

                #region IGateVisitor Members

                void IGateVisitor.Visit(BooleanGate gate)
                {
                    // Boolean gates cannot be copied through this accumulator, so any visible
                    // boolean gate aborts the paste.
                    throw new NotSupportedException();
                }

                void IGateVisitor.Visit(EllipticalGate gate)
                {
                    if (RadarAxisSettings != null)
                    {
                        throw new InvalidOperationException("Attempted to copy bivariate gate with radar axis settings.");
                    }

                    var gateCopy = gate.CreateGateCopy(DestinationDataSet, XAxis, YAxis);
                    AddGateCopy(gate, gateCopy);
                }

                void IGateVisitor.Visit(LinearGate gate)
                {
                    if (YAxis != null)
                    {
                        throw new InvalidOperationException("Attempted to specify a y-axis tranform for a linear gate.");
                    }

                    if (RadarAxisSettings != null)
                    {
                        throw new InvalidOperationException("Attempted to copy a linear gate with radar axis settings.");
                    }

                    // A vertically constrained gate is copied as its constraint pair, and both
                    // halves are recorded so that either source half finds its copy.
                    if (gate.VerticalConstraint != null)
                    {
                        var constraintCopy = gate.VerticalConstraint.CreateGateCopy(DestinationDataSet, XAxis);
                        AddGateCopy(gate.VerticalConstraint.Left, constraintCopy.Left);
                        AddGateCopy(gate.VerticalConstraint.Right, constraintCopy.Right);
                    }
                    else
                    {
                        var gateCopy = gate.CreateGateCopy(DestinationDataSet, XAxis);
                        AddGateCopy(gate, gateCopy);
                    }
                }

                void IGateVisitor.Visit(PolygonalGate gate)
                {
                    if (RadarAxisSettings != null)
                    {
                        throw new InvalidOperationException("Attempted to copy bivariate gate with radar axis settings.");
                    }

                    // Hinged and staggered constraints are copied whole and each of the four
                    // corner gates is recorded. Hinged is checked before staggered, and either one
                    // takes precedence over a plain copy.
                    if (gate.HingedGateConstraint != null)
                    {
                        var constraintCopy = gate.HingedGateConstraint.CreateGateCopy(DestinationDataSet, XAxis, YAxis);
                        AddGateCopy(gate.HingedGateConstraint.UpperLeft, constraintCopy.UpperLeft);
                        AddGateCopy(gate.HingedGateConstraint.UpperRight, constraintCopy.UpperRight);
                        AddGateCopy(gate.HingedGateConstraint.LowerLeft, constraintCopy.LowerLeft);
                        AddGateCopy(gate.HingedGateConstraint.LowerRight, constraintCopy.LowerRight);
                    }
                    else if (gate.StaggeredGateConstraint != null)
                    {
                        var constraintCopy = gate.StaggeredGateConstraint.CreateGateCopy(DestinationDataSet, XAxis, YAxis);
                        AddGateCopy(gate.StaggeredGateConstraint.UpperLeft, constraintCopy.UpperLeft);
                        AddGateCopy(gate.StaggeredGateConstraint.UpperRight, constraintCopy.UpperRight);
                        AddGateCopy(gate.StaggeredGateConstraint.LowerLeft, constraintCopy.LowerLeft);
                        AddGateCopy(gate.StaggeredGateConstraint.LowerRight, constraintCopy.LowerRight);
                    }
                    else
                    {
                        var gateCopy = gate.CreateGateCopy(DestinationDataSet, XAxis, YAxis);
                        AddGateCopy(gate, gateCopy);
                    }
                }

                void IGateVisitor.Visit(RadarEllipticalGate gate)
                {
                    // Radar gates accept only RadarAxisSettings; a call that passed bivariate axes
                    // throws here.
                    if (XAxis != null || YAxis != null)
                    {
                        throw new InvalidOperationException("Attempted to copy radar gates with bivariate axis settings.");
                    }

                    var gateCopy = gate.CreateGateCopy(DestinationDataSet, RadarAxisSettings);
                    AddGateCopy(gate, gateCopy);
                }

                void IGateVisitor.Visit(RadarPolygonalGate gate)
                {
                    if (XAxis != null || YAxis != null)
                    {
                        throw new InvalidOperationException("Attempted to copy radar gates with bivariate axis settings.");
                    }

                    var gateCopy = gate.CreateGateCopy(DestinationDataSet, RadarAxisSettings);
                    AddGateCopy(gate, gateCopy);
                }

                void IGateVisitor.Visit(RadarRectangularGate gate)
                {
                    if (XAxis != null || YAxis != null)
                    {
                        throw new InvalidOperationException("Attempted to copy radar gates with bivariate axis settings.");
                    }

                    var gateCopy = gate.CreateGateCopy(DestinationDataSet, RadarAxisSettings);
                    AddGateCopy(gate, gateCopy);
                }

                void IGateVisitor.Visit(RectangularGate gate)
                {
                    if (RadarAxisSettings != null)
                    {
                        throw new InvalidOperationException("Attempted to copy bivariate gate with radar axis settings.");
                    }

                    // A quadrant constraint is copied whole and all four quadrants are recorded,
                    // so CopyGate skips the other quadrants of the same set when they arrive
                    // later.
                    if (gate.QuadrantGateConstraint != null)
                    {
                        var constraintCopy = gate.QuadrantGateConstraint.CreateGateCopy(DestinationDataSet, XAxis, YAxis);
                        AddGateCopy(gate.QuadrantGateConstraint.UpperLeft, constraintCopy.UpperLeft);
                        AddGateCopy(gate.QuadrantGateConstraint.UpperRight, constraintCopy.UpperRight);
                        AddGateCopy(gate.QuadrantGateConstraint.LowerLeft, constraintCopy.LowerLeft);
                        AddGateCopy(gate.QuadrantGateConstraint.LowerRight, constraintCopy.LowerRight);
                    }
                    else
                    {
                        var gateCopy = gate.CreateGateCopy(DestinationDataSet, XAxis, YAxis);
                        AddGateCopy(gate, gateCopy);
                    }
                }

                #endregion

                /// <summary>
                /// Keyed by the identifier of the renamed source gate; see AddGateCopy.
                /// </summary>
                private Dictionary<GateIdentifier, Gate> CopiedGates = new Dictionary<GateIdentifier, Gate>();
            }
        }

        /// <summary>
        /// Performs any SheetItem-specific updates that need to occur after anything from the old worklist entry has been transferred
        /// to the new worklist entry.  This includes updating dataset index references and collection indices.
        /// </summary>
        private class UpdateSheetItemVisitor : ISheetItemVisitor
        {
            /// <summary>
            /// The protocol of the worklist entry that the SheetItem is being copied to.
            /// </summary>
            private Protocol DestinationProtocol;

            /// <summary>
            /// True if the destination entry is a compensation or composite entry, otherwise false.
            /// </summary>
            private bool DefaultDataSetNameInTitle;

            /// <summary>
            /// Specifies whether the items being added should have the DataSet name in the title set to
            /// DefaultDataSetNameInTitle.
            /// </summary>
            private bool ResetDataSetNameInTitle;

            /// <summary>
            /// DefaultDataSetNameInTitle depends on whether the destination protocol's owning entry
            /// is a compensation or composite entry.
            /// </summary>
            public UpdateSheetItemVisitor(Protocol destinationProtocol, bool resetDataSetInTitle)
            {
                DestinationProtocol = destinationProtocol;
                ResetDataSetNameInTitle = resetDataSetInTitle;
                DefaultDataSetNameInTitle = destinationProtocol.Owner.IsCompensation() || destinationProtocol.Owner.IsComposite();
            }

            public IList<DataSetRef> TargetDataSets { get; set; }

            /// <summary>
            /// Never turns the flag off. An item already showing the data set name keeps it, and an
            /// item not showing it takes the default, which may still be off.
            /// </summary>
            private void CheckDataSetNameInTitle(IDisplaysEvents item)
            {
                if (ResetDataSetNameInTitle && !item.ShowDataSetNameInTitle)
                {
                    item.ShowDataSetNameInTitle = DefaultDataSetNameInTitle;
                }
            }

            /// <summary>
            /// Removes gates whose name has no match in the target data set of the destination
            /// protocol. It loops over a snapshot because the list is changed inside the loop.
            /// </summary>
            private void CheckGateList(DataSetRef targetDataSet, IPlotGateList gateList)
            {
                var gates = gateList.ToList();
                foreach (var gate in gates)
                {
                    if (DestinationProtocol.Gates.Find(targetDataSet, gate.Name) == null)
                    {
                        gateList.Remove(gate);
                    }
                }
            }

            private void CheckInputGate(DataSetRef targetDataSet, IDisplaysGatedEvents item)
            {
                // When the input gate has no counterpart in the destination, the item and every
                // visible gate it defines lose their input gate, so none of them points at a gate
                // missing from the destination.
                if (item.InputGate != null && DestinationProtocol.Gates.Find(targetDataSet, item.InputGate.Name) == null)
                {
                    item.InputGate = null;
                    var definesGates = item as IDefinesGates;
                    if (definesGates != null)
                    {
                        foreach (var gate in definesGates.VisibleGates)
                        {
                            gate.InputGate = null;
                        }
                    }
                }
            }

            #region ISheetItemVisitor Members

            void ISheetItemVisitor.Visit(CorrelationSheetItem item)
            {
                // intentional no-op
            }

            void ISheetItemVisitor.Visit(DateTimeSheetItem item)
            {
                // intentional no-op
            }

            void ISheetItemVisitor.Visit(QCSheetItem item)
            {
                // intentional no-op
            }

            void ISheetItemVisitor.Visit(HistogramPlotSheetItem item)
            {
                CheckDataSetNameInTitle(item);

                // Runs on the deserialized item after the protocol step has added and renamed
                // gates, so the names line up with the destination's gates.
                CheckInputGate(TargetDataSets[0], item);

                // Annotations are kept only when running as the cytometer application.
                if (AnalysisModel.ApplicationType != ApplicationType.Cytometer)
                {
                    item.Annotations.Clear();
                }
            }

            void ISheetItemVisitor.Visit(CytoSettingsSheetItem item)
            {
                // intentional no-op
            }

            void ISheetItemVisitor.Visit(ImageSheetItem item)
            {
                // intentional no-op
            }

            void ISheetItemVisitor.Visit(InformationSheetItem item)
            {
                // intentional no-op
            }

            public void Visit(InformationExSheetItem item)
            {
                // intentional no-op
            }

            void ISheetItemVisitor.Visit(OverlaySheetItem item)
            {
                // Each layer is checked against its own data set at the same index.
                for (var i = 0; i < item.OverlayLayers.Count; ++i)
                {
                    CheckDataSetNameInTitle(item.OverlayLayers[i]);
                    CheckInputGate(TargetDataSets[i], item.OverlayLayers[i]);
                }
            }

            void ISheetItemVisitor.Visit(PageNumberSheetItem item)
            {
                // intentional no-op
            }

            void ISheetItemVisitor.Visit(RadarPlotSheetItem item)
            {
                CheckDataSetNameInTitle(item);
                CheckInputGate(TargetDataSets[0], item);
            }

            void ISheetItemVisitor.Visit(ScatterPlotSheetItem item)
            {
                CheckDataSetNameInTitle(item);
                CheckInputGate(TargetDataSets[0], item);

                if (AnalysisModel.ApplicationType != ApplicationType.Cytometer)
                {
                    item.Annotations.Clear();
                }
            }

            void ISheetItemVisitor.Visit(StatisticsSheetItem item)
            {
                CheckDataSetNameInTitle(item);
                // Statistics keep only the gates that resolve in the destination data set.
                CheckGateList(TargetDataSets[0], item.Gates);
            }

            void ISheetItemVisitor.Visit(TextSheetItem item)
            {
                // intentional no-op
            }

            void ISheetItemVisitor.Visit(TreePlotSheetItem item)
            {
                CheckDataSetNameInTitle(item);
                // Branch and leaf gate lists are pruned separately against the same data set.
                CheckGateList(TargetDataSets[0], item.BranchGates);
                CheckGateList(TargetDataSets[0], item.LeafGates);
            }

            void ISheetItemVisitor.Visit(CellCyclePlotSheetItem item)
            {
                CheckDataSetNameInTitle(item);
                CheckInputGate(TargetDataSets[0], item);
            }

            #endregion
        }

        /// <summary>
        /// Performs the actual SheetItem copying, including adding the newly created
        /// SheetItem to the destination SheetItem structure.
        /// </summary>
        private class CopySheetItemVisitor : ISheetItemVisitor
        {
            /// <summary>
            /// Chooses the master page for appends when the destination is a report sheet.
            /// </summary>
            private bool AddToMasterPage;

            /// <summary>
            /// True if non-Worklist Data measurements in formulae should be renumbered to the current data set.  False
            /// if the old reference should be maintained and a link to the other data set exists.  This flag is only
            /// applicable for information and overlay SheetItems.
            /// </summary>
            private bool ExpandFormulaDataSets;

            /// <summary>
            /// The Sheet we are adding the new items to.
            /// </summary>
            private Model.Sheet DestinationSheet;

            /// <summary>
            /// Determines where relative to PlacementTarget we should insert the SheetItem.
            /// </summary>
            private NodePlacement PlacementDirection;

            /// <summary>
            /// SheetItemNode relative to which we will insert the node.  Will be null/Nothing if
            /// the SheetItem should be placed after all existing SheetItems.  Be sure to update
            /// this reference whenever a new sheet item is inserted so that node order is
            /// maintained.
            /// </summary>
            private SheetItemNode PlacementTarget;

            /// <summary>
            /// When visiting a SheetItem to copy, it will be placed here.
            /// </summary>
            private SheetItemNode Result;

            /// <summary>
            /// Data sets of the item being copied. Most types use index 0, while overlays take the
            /// whole list.
            /// </summary>
            private IList<DataSetRef> TargetDataSets;

            public CopySheetItemVisitor(Model.Sheet destination, bool addToMasterPage, bool expandFormulaDataSets)
            {
                DestinationSheet = destination;
                AddToMasterPage = addToMasterPage;
                ExpandFormulaDataSets = expandFormulaDataSets;
            }

            /// <summary>
            /// Adds the SheetItem to the destination SheetItemList.
            /// </summary>
            private SheetItemNode AddSheetItemNode(SheetItem item)
            {
                // Same placement rules as AddSheetItemLink, using insert and append calls for new
                // items instead of links.
                SheetItemNode result;

                if (PlacementTarget != null)
                {
                    if (PlacementDirection == NodePlacement.Before)
                    {
                        result = PlacementTarget.InsertBefore(item);
                    }
                    else
                    {
                        //NodePlacement.After
                        result = PlacementTarget.InsertAfter(item);
                    }
                }
                else
                {
                    var reportSheet = DestinationSheet.ConvertToReportSheet();

                    if (AddToMasterPage && reportSheet != null)
                    {
                        result = reportSheet.AppendMaster(item);
                    }
                    else if (reportSheet != null)
                    {
                        result = reportSheet.Append(item);
                    }
                    else
                    {
                        result = DestinationSheet.Append(item);
                    }
                }

                return result;
            }

            /// <summary>
            /// Stores the placement and data sets in fields because the Visit methods take no extra
            /// arguments. It then returns the node that the dispatched Visit left in Result.
            /// </summary>
            public SheetItemNode AddSheetItemNode(ExistingItemData itemData, SheetItemNode placementTarget, NodePlacement placementDirection)
            {
                TargetDataSets = itemData.TargetDataSets;
                PlacementDirection = placementDirection;
                PlacementTarget = placementTarget;

                itemData.SourceNode.Item.Accept(this);

                return Result;
            }

            #region ISheetItemVisitor Members

            void ISheetItemVisitor.Visit(CorrelationSheetItem item)
            {
                // Every Visit here inserts a new default-constructed item first and then fills it
                // with CopyTo, so the copy already belongs to the sheet when its content is set.
                Result = AddSheetItemNode(new CorrelationSheetItem());
                item.CopyTo(Result.Item as CorrelationSheetItem);
            }

            void ISheetItemVisitor.Visit(DateTimeSheetItem item)
            {
                Result = AddSheetItemNode(new DateTimeSheetItem());
                item.CopyTo(Result.Item as DateTimeSheetItem);
            }

            void ISheetItemVisitor.Visit(HistogramPlotSheetItem item)
            {
                Result = AddSheetItemNode(new HistogramPlotSheetItem());
                item.CopyTo((HistogramPlotSheetItem)Result.Item, TargetDataSets[0]);
            }

            void ISheetItemVisitor.Visit(ImageSheetItem item)
            {
                Result = AddSheetItemNode(new ImageSheetItem());
                item.CopyTo((ImageSheetItem)Result.Item);
            }

            void ISheetItemVisitor.Visit(CytoSettingsSheetItem item)
            {
                Result = AddSheetItemNode(new CytoSettingsSheetItem());
                item.CopyTo((CytoSettingsSheetItem)Result.Item, TargetDataSets[0]);
            }

            void ISheetItemVisitor.Visit(QCSheetItem item)
            {
                Result = AddSheetItemNode(new QCSheetItem());
                var qcSheetItem = Result.Item as QCSheetItem;
                item.CopyTo(qcSheetItem);
            }

            void ISheetItemVisitor.Visit(InformationSheetItem item)
            {
                Result = AddSheetItemNode(new InformationSheetItem());
                var destinationItem = Result.Item as InformationSheetItem;

                item.CopyTo(destinationItem);
                // Only the first two columns of each row are rewritten through the item's
                // interpreter context.
                if (ExpandFormulaDataSets)
                {
                    foreach (InformationSheetItemRow row in destinationItem)
                    {
                        row[0] = destinationItem.InterpreterContext.RenumberDataSet(row[0], 0, 0);
                        row[1] = destinationItem.InterpreterContext.RenumberDataSet(row[1], 0, 0);
                    }
                }
            }

            public void Visit(InformationExSheetItem item)
            {
                Result = AddSheetItemNode(new InformationExSheetItem());
                var destinationItem = Result.Item as InformationExSheetItem;

                item.CopyTo(destinationItem);
                if (ExpandFormulaDataSets && destinationItem != null)
                {
                    // Rows are read into new dictionaries first, and the item's rows are then
                    // cleared and re-added, so no row is changed while it is being enumerated.
                    var newCollection = new List<Dictionary<Guid, string>>();
                    foreach (var row in destinationItem.RowDataList)
                    {
                        var newRow = new Dictionary<Guid, string>();
                        foreach (var cell in row.Keys)
                        {
                            var cellValue = destinationItem.InterpreterContext.RenumberDataSet(row[cell], 0, 0);
                            newRow.Add(cell, cellValue);
                        }
                        newCollection.Add(newRow);
                    }

                    // Row order is kept, because the new rows are added back in the order they
                    // were read.
                    destinationItem.ClearRowsData();
                    foreach (var row in newCollection)
                    {
                        destinationItem.AddRow(row);
                    }
                }
            }

            void ISheetItemVisitor.Visit(OverlaySheetItem item)
            {
                Result = AddSheetItemNode(new OverlaySheetItem());
                // Overlays receive the full data set list, one entry per layer.
                item.CopyTo((OverlaySheetItem)Result.Item, TargetDataSets);
            }

            void ISheetItemVisitor.Visit(PageNumberSheetItem item)
            {
                Result = AddSheetItemNode(new PageNumberSheetItem());
                item.CopyTo((PageNumberSheetItem)Result.Item);
            }

            void ISheetItemVisitor.Visit(RadarPlotSheetItem item)
            {
                Result = AddSheetItemNode(new RadarPlotSheetItem());
                item.CopyTo((RadarPlotSheetItem)Result.Item, TargetDataSets[0]);
            }

            void ISheetItemVisitor.Visit(ScatterPlotSheetItem item)
            {
                Result = AddSheetItemNode(new ScatterPlotSheetItem());
                item.CopyTo((ScatterPlotSheetItem)Result.Item, TargetDataSets[0]);
            }

            void ISheetItemVisitor.Visit(StatisticsSheetItem item)
            {
                Result = AddSheetItemNode(new StatisticsSheetItem());
                item.CopyTo((StatisticsSheetItem)Result.Item, TargetDataSets[0]);
            }

            void ISheetItemVisitor.Visit(TextSheetItem item)
            {
                Result = AddSheetItemNode(new TextSheetItem());
                item.CopyTo((TextSheetItem)Result.Item);
            }

            void ISheetItemVisitor.Visit(TreePlotSheetItem item)
            {
                Result = AddSheetItemNode(new TreePlotSheetItem());
                item.CopyTo((TreePlotSheetItem)Result.Item, TargetDataSets[0]);
            }

            void ISheetItemVisitor.Visit(CellCyclePlotSheetItem item)
            {
                Result = AddSheetItemNode(new CellCyclePlotSheetItem());
                item.CopyTo((CellCyclePlotSheetItem)Result.Item, TargetDataSets[0]);
            }

            #endregion
        }
    }
}
