/*
 * Copies existing sheet item nodes, named by the node ids in serialized data, onto a destination
 * sheet. The base class does the copying, and this subclass only decides which nodes go through.
 * The constructors set where the copies land: node id -1 with After unless a node and direction
 * are given, plus an optional start point and page. FilterItemsToProcess looks up each id in the
 * deserialized protocol and asks an AddToSheetMessageAccumulator whether that item may be added.
 * It builds Copy records for the items that pass and hands the accumulated message to Messages
 * once, after the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class AddExistingSheetItemsAction : BaseAddExistingSheetItemsAction
    {
        /// <summary>
        /// Plain add with default placement; the master flag is passed on to the base.
        /// </summary>
        internal AddExistingSheetItemsAction(SheetItemSerializedData externalData,
                                             SheetSelection selection, bool master)
            : base(externalData, selection, master)
        {
            PlacementDirection = NodePlacement.After;
            PlacementNodeId = -1;
        }

        /// <summary>
        /// Places the copies before or after a given node; master is always false on this path.
        /// </summary>
        internal AddExistingSheetItemsAction(
            SheetItemSerializedData externalData, SheetSelection selection, int placementNodeId, NodePlacement placementDirection)
            : base(externalData, selection, false)
        {
            PlacementNodeId = placementNodeId;
            PlacementDirection = placementDirection;
        }

        /// <summary>
        /// Passes per-node position info to the base and uses the same -1/After placement defaults
        /// as the plain constructor.
        /// </summary>
        internal AddExistingSheetItemsAction(
            SheetItemSerializedData externalData, SheetSelection selection, IList<NodePositionInfo> positionInfo, bool master)
            : base(externalData, selection, positionInfo, master)
        {
            PlacementDirection = NodePlacement.After;
            PlacementNodeId = -1;
        }

        internal AddExistingSheetItemsAction(
            SheetItemSerializedData externalData, SheetSelection selection, Point startPoint, Int32 startPage, bool master)
            : base(externalData, selection, master)
        {
            PlacementDirection = NodePlacement.After;
            PlacementNodeId = -1;
            // Keeps the drop point together with its page number, for example point (120, 40) on
            // page 2.
            StartPoint = new Pair<Point, int>(startPoint, startPage);
        }

        public override string Description
        {
            get { return Resources.Sheet_AddExistingSheetItemsActionDescription; }
        }

        /// <summary>
        /// Returns one Copy record per serialized id whose node still exists, has an item and
        /// passes the visitor check. Ids that fail are dropped without error, so an empty list is a
        /// valid result.
        /// </summary>
        protected override IList<ExistingItemData> FilterItemsToProcess()
        {
            IList<ExistingItemData> itemDataToProcess = new List<ExistingItemData>(SerializedData.NodeIds.Count);
            var visitor = new AddToSheetMessageAccumulator(DestinationSheet);
            if (visitor == null)
            {
                return itemDataToProcess;
            }

            // The loop runs by index so that NodeIds, LocationInfo and ClientSizes stay in step.
            // When LocationInfo or ClientSizes is non-null it must hold at least as many entries
            // as NodeIds.
            for (int entry = 0; entry < SerializedData.NodeIds.Count; ++entry)
            {
                // The lookup goes through the deserialized protocol, so ids that no longer resolve
                // come back null and are skipped.
                SheetItemNode node = DeserializedEntry.Protocol.Sheets.FindNode(SerializedData.NodeIds[entry]);
                if (node == null || node.Item == null)
                {
                    continue;
                }

                // One visitor is reused for all items, so CanAddToSheet is read straight after
                // Accept to get this item's verdict, while its message builds up across the loop.
                node.Item.Accept(visitor);
                if (!visitor.CanAddToSheet)
                {
                    continue;
                }

                var itemData = new ExistingItemData()
                    {
                        Operation = ExistingItemOperation.Copy,
                        SourceNode = node,
                        SourceNodeInfo = LocationInfo != null ? LocationInfo[entry] : null,
                    };
                if (itemData != null)
                {
                    if (SerializedData.ClientSizes != null)
                    {
                        itemData.ClientSize = SerializedData.ClientSizes[entry];
                    }

                    itemDataToProcess.Add(itemData);
                }
            }

            // The message is added once for the whole batch, not once per rejected item.
            if (visitor.Message != null)
            {
                Messages.Add(visitor.Message);
            }

            return itemDataToProcess;
        }
    }
}
