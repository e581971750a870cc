/*
 * Moves one or more sheet nodes of a worklist entry's protocol next to a destination node, then
 * refreshes group sorting. Node ids are resolved through the protocol's sheet collection when the
 * action executes, not when it is created. The first id is placed before or after the destination,
 * as the placement says. Each later id is then placed after the node handled before it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class RearrangeSheetItemsAction : BaseAction
    {
        private NodePlacement _Placement;
        private int _DestinationNodeId;
        private IList<int> _NodesToMove;

        public RearrangeSheetItemsAction(WorklistModelSelection selection, int destination, int nodeToMove, NodePlacement placement)
            : base(selection)
        {
            _Placement = placement;
            _DestinationNodeId = destination;
            _NodesToMove = new List<int> { nodeToMove };
        }

        public RearrangeSheetItemsAction(WorklistModelSelection selection, int destination, IList<int> nodesToMove, NodePlacement placement)
            : base(selection)
        {
            _Placement = placement;
            _DestinationNodeId = destination;
            _NodesToMove = nodesToMove;
        }
       
        public override string Description
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_RearrangeSheetItemsActionDescription);
            }
        }

        public new WorklistModelSelection Selection
        {
            get
            {
                return (WorklistModelSelection)base.Selection;
            }
        }

        protected override void Execute(IModel model)
        {
            var entry = Selection.Entry;
            var destinationNode = entry.Protocol.Sheets.FindNode(_DestinationNodeId);
            // At least one node id is required, because the first id is read without a count
            // check.
            var sourceNode = entry.Protocol.Sheets.FindNode(_NodesToMove[0]);

            if (_Placement == NodePlacement.After)
            {
                destinationNode.MoveAfter(sourceNode);
            }
            else
            {
                destinationNode.MoveBefore(sourceNode);
            }

            // The previously handled node becomes the anchor for MoveAfter. With ids [A, B, C], A
            // is placed against the destination, then B after A, then C after B.
            for (int i = 1; i < _NodesToMove.Count; i++)
            {
                destinationNode = sourceNode;
                sourceNode = entry.Protocol.Sheets.FindNode(_NodesToMove[i]);
                destinationNode.MoveAfter(sourceNode);
            }

            // With one id, destinationNode is still the original destination. With more ids, it is
            // the second-to-last moved node, and its Sheet is the one refreshed.
            SetGroupingModeAction.RefreshGroupSort(destinationNode.Sheet);
        }
    }
}
