namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Properties;
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Represents a change to the location or size of one or more sheet items.
    /// </summary>
    [Serializable]
    public class PositionSheetItemsAction : BaseAction
    {
        /// <summary>
        /// The new location and size.
        /// The caller assumes the values in the object will not be modified.
        /// </summary>
        private IEnumerable<NodePositionInfo> _NewInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="PositionSheetItemsAction"/> class.
        /// </summary>
        /// <param name="selection">The worklist entry of the sheet containing the sheet items.</param>
        /// <param name="newInfo">The new location and size.
        /// The caller assumes the values in the object will not be modified.</param>
        public PositionSheetItemsAction(
            WorklistModelSelection selection,
            IEnumerable<NodePositionInfo> newInfo)
            : base(selection)
        {
            _NewInfo = newInfo;
        }

        /// <summary>
        /// Gets a description of the edit that can be displayed in a user interface.
        /// </summary>
        /// <value>A description of the edit that can be displayed in a user interface.</value>
        public override string Description
        {
            get { return string.Format(CultureInfo.CurrentCulture, Resources.Sheet_PositionSheetItemsDescription); }
        }

        /// <summary>
        /// Gets the selection.
        /// </summary>
        /// <value>The selection.</value>
        public WorklistModelSelection Selection
        {
            get
            {
                return (WorklistModelSelection)base.Selection;
            }
        }

        /// <summary>
        /// Performs the specified action.
        /// </summary>
        /// <param name="model">The model.</param>
        protected override void Execute(IModel model)
        {
            WorklistEntry worklistEntry = this.Selection.Entry;
            SheetItemNode node = null;
            List<SheetItemNode> items = new List<SheetItemNode>();
            foreach (NodePositionInfo info in _NewInfo)
            {
                // Each id must resolve to a node; a missing id fails on the next line.
                node = worklistEntry.Protocol.Sheets.FindNode(info.Id);
                if (node.CanBeResized())
                {
                    // The size is applied only to resizable items, and only after the item's own
                    // constraints; the location is always set.
                    node.Item.Size = node.Item.ConstrainSize(info.Size);
                }
                node.Item.Location = info.Location;
                node.Item.Page = info.PageNumber;
                // The position is constrained after the size and page are set, so the final size
                // and page govern the clamping.
                node.Sheet.ConstrainItemPosition(node.Item);
                items.Add(node);
            }

            // Layer values are recalculated against the sheet of the last node processed, which
            // assumes every node lies on one sheet; with no nodes, null is passed.
            var layerAction = SetSheetItemsLayerAction.CalculateLayerValues(
                new WorklistModelSelection(worklistEntry), 
                node == null ? null : node.Sheet,
                items);
            if (layerAction != null)
            {
                layerAction.Perform(model);
            }
        }
    }
}
