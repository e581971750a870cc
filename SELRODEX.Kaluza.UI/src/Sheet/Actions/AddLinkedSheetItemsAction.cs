using System;
using System.Collections.Generic;
using System.Windows;
using SELRODEX.MicroMvvm;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
  /// <summary>
  /// Action to add linked analyzed items to the worklist.
  /// </summary>
  [Serializable]
  public class AddLinkedSheetItemsAction : BaseAddExistingSheetItemsAction, INotificationSource
  {
    /// <summary>
    /// Places the linked items after no particular node (-1), on the master page when master is
    /// true.
    /// </summary>
    internal AddLinkedSheetItemsAction(SheetItemSerializedData externalData, SheetSelection selection, bool master)
      : base(externalData, selection, master)
    {
      PlacementDirection = NodePlacement.After;
      PlacementNodeId = -1;
      AddToMasterPage = master;
    }

    /// <summary>
    /// Places the items next to the given node; these items never go on the master page.
    /// </summary>
    internal AddLinkedSheetItemsAction(SheetItemSerializedData externalData, SheetSelection selection, int placementNodeId, NodePlacement placementDirection)
      : base(externalData, selection, false)
    {
      PlacementNodeId = placementNodeId;
      PlacementDirection = placementDirection;
    }

    /// <summary>
    /// Lays the items out from a point on a given page rather than next to a node.
    /// </summary>
    internal AddLinkedSheetItemsAction(SheetItemSerializedData externalData, SheetSelection selection, Point startPoint, int startPage, bool master)
      : base(externalData, selection, master)
    {
      PlacementDirection = NodePlacement.After;
      PlacementNodeId = -1;
      StartPoint = new Pair<Point, int>(startPoint, startPage);
    }

    /// <summary>
    /// The description.
    /// </summary>
    public override string Description
    {
      get
      {
        return UI.Properties.Resources.Sheet_AddLinkedSheetItemsActionDescription;
      }
    }

    /// <summary>
    /// Analyzes the items for linkability.
    /// </summary>
    /// <returns>
    /// Linkability analysis.
    /// </returns>
    protected override IList<ExistingItemData> FilterItemsToProcess()
    {
      // Each accumulator gathers one kind of problem across all nodes, so that each kind yields at
      // most one message.
      var addToSheetAccumulator = new AddToSheetMessageAccumulator(DestinationSheet);
      var notLinkableAccumulator = new NotLinkableMessageAccumulator();
      var linkSourceMissingAccumulator = new LinkSourceMissingMessageAccumulator();
      var data = new List<ExistingItemData>(SerializedData.NodeIds.Count);
      for (var index = 0; index < SerializedData.NodeIds.Count; index++)
      {
        var id = SerializedData.NodeIds[index];

        // The source node is looked up by its id in the protocol the data was serialized from.
        var origNode = DeserializedEntry.Protocol.Sheets.FindNode(id);
        origNode.Item.Accept(addToSheetAccumulator);
        // Items that cannot be added to the destination sheet are dropped, and addToSheetAccumulator records why.
        if (addToSheetAccumulator.CanAddToSheet)
        {
          var item = new ExistingItemData { Operation = ExistingItemOperation.Copy, SourceNode = origNode };
          // ClientSizes, when present, is indexed in step with NodeIds, so both lists must keep
          // the same order and length.
          if (SerializedData.ClientSizes != null)
          {
            item.ClientSize = SerializedData.ClientSizes[index];
          }
          
          // Stat plots does only copy - skip other tests
          if (LinkedSheetItemConstraint.IsItemTypeLinkable(origNode.Item))
          {
            // if the same item (with the same id) is already on the sheet, then this is a link; otherwise plain copy
            var node = DestinationEntry.Protocol.Sheets.FindNode(id);
            // An item is linked only when a node with the same id already exists in the
            // destination; otherwise it stays a copy and linkSourceMissingAccumulator reports the missing link source.
            if (node != null)
            {
              item.Operation = ExistingItemOperation.Link;
            }
            else
            {
              origNode.Item.Accept(linkSourceMissingAccumulator);
            }
          } else
          {
            // Item types that cannot be linked are still copied, but notLinkableAccumulator reports them.
            origNode.Item.Accept(notLinkableAccumulator);
          }
          data.Add(item);
        }
      }

      // The messages are added only after the loop, so each kind appears once however many items
      // triggered it.
      if (addToSheetAccumulator.Message != null)
      {
        Messages.Add(addToSheetAccumulator.Message);
      }

      if (notLinkableAccumulator.Message != null)
      {
        Messages.Add(notLinkableAccumulator.Message);
      }

      if (linkSourceMissingAccumulator.Message != null)
      {
        Messages.Add(linkSourceMissingAccumulator.Message);
      }

      return data;
    }
  }
}
