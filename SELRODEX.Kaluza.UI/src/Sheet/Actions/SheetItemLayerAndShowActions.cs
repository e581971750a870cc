/*
 * Computes and applies stacking layers for report-sheet items, and toggles the statistics
 * ShowTheAllItem flag and axis grid lines and tick marks. CalculateLayerValues copies each item's
 * rectangle and layer into LayerHelp records grouped per page, with master nodes as their own
 * group. It then raises items flagged to the front above everything they overlap. Finally it
 * compacts each group so that an item sits one layer above the highest already-placed item it
 * overlaps. Items whose computed layer differs from their stored one become NodeLayerInfo entries
 * in a SetSheetItemsLayerAction, whose Execute writes them back by node ID. UpdateLayerValues runs
 * this for the selected worklist entry and executes the result at once.
 */
using System;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;

    [Serializable]
    public class NodeLayerInfo
    {
        #region Construction
        public NodeLayerInfo(int id, int layer)
        {
            Id = id;
            // Negative layers are clamped to 0, so -3 is stored as 0.
            Layer = Math.Max(layer, 0);
        }
        #endregion Construction

        #region Public Properties/Methods
        public int Id { get; private set; }

        public int Layer { get; private set; }
        #endregion Public Properties/Methods
    }

    [Serializable]
    public class SetSheetItemsLayerAction : BaseAction
    {
        #region Variables

        /// <summary>
        /// When built by CalculateLayerValues, this holds only the nodes whose layer changed.
        /// </summary>
        private readonly IEnumerable<NodeLayerInfo> _NewInfo;

        #endregion Variables

        #region Construction

        public SetSheetItemsLayerAction(WorklistModelSelection selection, IEnumerable<NodeLayerInfo> newInfo)
            : base(selection)
        {
            _NewInfo = newInfo;
        }

        #endregion Construction

        #region Public Properties/Methods

        public override string Description => UI.Properties.Resources.Sheet_SetSheetItemsLayerActionDescription;

        public new WorklistModelSelection Selection => (WorklistModelSelection)base.Selection;

        #endregion Public Properties/Methods

        #region Protected Properties/Methods

        protected override void Execute(IModel model)
        {
            var entry = Selection.Entry;

            foreach (var item in _NewInfo)
            {
                // Nodes are resolved by ID through the protocol sheets of the selection's worklist
                // entry; the model argument is not used for the lookup.
                var node = entry.Protocol.Sheets.FindNode(item.Id);
                node.Item.Layer = item.Layer;
            }
        }

        #endregion Protected Properties/Methods

        #region Public Static Properties/Methods

        public static void UpdateLayerValues(Sheet sheet, IModel model)
        {
            var analysisModel = (AnalysisModel)model;
            // The selection is built from the currently selected worklist entry. The empty
            // bring-to-front list means only compaction takes place.
            var action = CalculateLayerValues(new WorklistModelSelection(analysisModel.Worklist[analysisModel.Worklist.SelectedEntryIndex]), sheet, new List<SheetItemNode>());
            if (action != null)
            {
                // The action is executed directly on the model. A null result means every layer
                // already matches, so nothing is written.
                action.Execute(model);
            }
        }

        public static SetSheetItemsLayerAction CalculateLayerValues(WorklistModelSelection selection, Sheet sheet, SheetItemNode bringToFront)
        {
            return CalculateLayerValues(selection, sheet, new List<SheetItemNode>(new[] { bringToFront }));
        }

        /// <summary>
        /// Returns null for non-report sheets, and also when every computed layer equals the stored
        /// one.
        /// </summary>
        public static SetSheetItemsLayerAction CalculateLayerValues(WorklistModelSelection selection, Sheet sheet, IList<SheetItemNode> bringToFront)
        {
            if (sheet is not ReportSheet reportSheet)
            {
                return null;
            }

            // Set up page structure.
            var pageSet = new List<List<LayerHelp>>();
            var frontedPage = new List<LayerHelp>();
            var masterNodes = new List<LayerHelp>();
            var frontedMaster = new List<LayerHelp>();

            // Copy node layer data into helper classes
            foreach (var node in reportSheet)
            {
                // Page groups are created on demand so the item's page index is valid. For
                // example, the first item on page 2 creates groups 0, 1 and 2, and groups 0 and 1
                // may stay empty.
                while (node.Item.Page >= pageSet.Count)
                {
                    pageSet.Add(new List<LayerHelp>());
                }

                var helper = new LayerHelp(node);

                pageSet[node.Item.Page].Add(helper);
                // The same LayerHelp instance is placed in both lists, so raising it in
                // frontedPage changes the page group too.
                if (bringToFront.Contains(node))
                {
                    frontedPage.Add(helper);
                }
            }

            foreach (var node in reportSheet.MasterNodes)
            {
                var helper = new LayerHelp(node);

                masterNodes.Add(helper);
                if (bringToFront.Contains(node))
                {
                    frontedMaster.Add(helper);
                }
            }

            // Bring the nodes flagged for forwarding to the front.
            foreach (var node in frontedPage)
            {
                // Items are raised only within their own page group, so items on other pages never
                // count as overlapping.
                BringToFront(pageSet[node.Node.Item.Page], node);
            }

            foreach (var node in frontedMaster)
            {
                BringToFront(masterNodes, node);
            }

            // The master group is appended only after fronting, as the last group, so Reduce
            // compacts master nodes independently of every page.
            pageSet.Add(masterNodes);

            // Change all nodes with empty space behind them into lower layers.
            foreach (var page in pageSet)
            {
                Reduce(page);
            }

            // Compare with actual page layer data, and resolve any differences
            {
                var differences = new List<NodeLayerInfo>();
                foreach (var page in pageSet)
                {
                    foreach (var item in page)
                    {
                        // Only items whose compacted layer differs from the stored layer are
                        // reported.
                        if (item.Layer != item.Node.Item.Layer)
                        {
                            differences.Add(new NodeLayerInfo(item.Node.ID, item.Layer));
                        }
                    }
                }

                if (differences.Count == 0)
                {
                    return null;
                }

                return new SetSheetItemsLayerAction(selection, differences);
            }
        }

        /// <summary>
        /// Runs a single pass in list order, and front.Layer only ever rises. Example: front at 1
        /// overlapping nodes at 1 and then 3 moves to 2 and then 4. In reverse order it moves to 4
        /// and then skips 1. Either way it ends above every overlapping node.
        /// </summary>
        private static void BringToFront(List<LayerHelp> page, LayerHelp front)
        {
            foreach (var node in page)
            {
                // Skip checking against ourself.
                if (ReferenceEquals(front, node))
                {
                    continue;
                }

                // Move in front of any overlapping node that is not lower than us
                if (node.Layer >= front.Layer &&
                    node.Rect.IntersectsWith(front.Rect))
                {
                    front.Layer = node.Layer + 1;
                }
            }
        }

        /// <summary>
        /// Visits items in rising order of their current layer value and reassigns each one
        /// CorrectLayer against the items already placed. Example: A at 0, C at 3 overlapping
        /// nothing, and B at 5 overlapping A become A 0, C 0 and B 1.
        /// </summary>
        private static void Reduce(List<LayerHelp> input)
        {
            var unprocessed = new List<LayerHelp>(input);
            var processed = new List<LayerHelp>(input.Count);
            var layer = 0;

            while (unprocessed.Count != 0)
            {
                for (var i = 0; i < unprocessed.Count; ++i)
                {
                    if (unprocessed[i].Layer == layer)
                    {
                        var corrected = CorrectLayer(unprocessed[i], processed);
                        // An item that can drop or stay is fixed in place. Two overlapping items
                        // on the same layer are ordered by list position: the second gets
                        // corrected one higher and waits for a later pass.
                        if (corrected <= unprocessed[i].Layer)
                        {
                            unprocessed[i].Layer = corrected;
                            processed.Add(unprocessed[i]);
                            unprocessed.RemoveAt(i);
                            --i;
                        }
                        else
                        {
                            // The item is raised to its corrected layer and handled again when the
                            // counter reaches that value.
                            unprocessed[i].Layer = corrected;
                        }
                    }
                }

                // Each pass of the while loop handles one layer value, and the loop ends once
                // every item has been placed.
                ++layer;
            }
        }

        /// <summary>
        /// Returns one more than the highest layer among placed items that overlap current, or 0
        /// when none overlap.
        /// </summary>
        private static int CorrectLayer(LayerHelp current, List<LayerHelp> checkAgainst)
        {
            var layer = -1;
            foreach (var node in checkAgainst)
            {
                if (node.Layer > layer &&
                    current.Rect.IntersectsWith(node.Rect))
                {
                    layer = node.Layer;
                }
            }

            return layer + 1;
        }

        #endregion Public Static Properties/Methods

        #region Help Classes
        /// <summary>
        /// Holds a working copy of one node's layer and its bounds, so the calculation can change
        /// layers without touching the sheet items.
        /// </summary>
        class LayerHelp
        {
            #region Construction
            public LayerHelp(SheetItemNode node)
            {
                Node = node;
                Layer = node.Item.Layer;
                // The bounds are taken from the item's location and size as they are when this
                // snapshot is made.
                Rect = new Rect(node.Item.Location.X, node.Item.Location.Y, node.Item.Size.Width, node.Item.Size.Height);
            }
            #endregion Construction

            #region Public Properties/Methods
            public SheetItemNode Node { get; private set; }

            public Rect Rect { get; private set; }

            /// <summary>
            /// The working layer starts at the item's stored layer and is compared against it at
            /// the end.
            /// </summary>
            public int Layer { get; set; }
            #endregion Public Properties/Methods

        }
        #endregion Help Classes
    }

    [Serializable]
    public class SetShowAllGateAction : BaseAction
    {
        #region Variables
        private readonly bool _ShowAllGate;
        #endregion Variables

        #region Construction

        public SetShowAllGateAction(SheetItemSelection selection, bool showAllGate) : base(selection)
        {
            _ShowAllGate = showAllGate;
        }
        #endregion Construction

        #region Public Properties/Methods

        public override string Description => UI.Properties.Resources.Sheet_SetShowAllGateActionDescription;

        public new SheetItemSelection Selection => (SheetItemSelection)base.Selection;
        #endregion Public Properties/Methods

        #region Protected Properties/Methods
        protected override void Execute(IModel model)
        {
            IEnumerable<SheetItem> items = Selection.GetSheetItems((AnalysisModel)model);
            // Only statistics items in the selection receive the flag; all other item types are
            // ignored.
            foreach (var sheetItem in items.OfType<StatisticsSheetItem>())
            {
                sheetItem.ShowTheAllItem = _ShowAllGate;
            }
        }

        #endregion Protected Properties/Methods
    }

    [Serializable]
    public class SetShowAxisGridLinesAction : BaseSheetItemAction
    {
        #region Variables
        /// <summary>
        /// Correlation, tree and overlay items take the flag on the item itself. Histograms set
        /// both their axis and the item, and scatter plots set both axes. The other Visit overloads
        /// do nothing.
        /// </summary>
        private readonly bool ShowGrid;
        #endregion Variables

        #region Construction

        public SetShowAxisGridLinesAction(SheetItemSelection selection, bool show)
            : base(selection)
        {
            ShowGrid = show;
        }
        #endregion Construction

        #region Public Properties/Methods

        public override string Description => UI.Properties.Resources.Sheet_SetShowAxisGridLinesActionDescription;

        public override void Visit(CorrelationSheetItem item)
        {
            item.ShowGrid = ShowGrid;
        }

        public override void Visit(DateTimeSheetItem item)
        {
        }

        public override void Visit(CytoSettingsSheetItem item)
        {
        }

        public override void Visit(HistogramPlotSheetItem item)
        {
            // A histogram has a single axis flag and an item-level flag, and both are kept equal.
            item.Axis.ShowGrid = ShowGrid;
            item.ShowGrid = ShowGrid;
        }

        public override void Visit(TreePlotSheetItem item)
        {
            item.ShowGrid = ShowGrid;
        }

        public override void Visit(ScatterPlotSheetItem item)
        {
            // Scatter plots set the flag only on their X and Y axes, not on the item.
            item.XAxis.ShowGrid = ShowGrid;
            item.YAxis.ShowGrid = ShowGrid;
        }

        public override void Visit(OverlaySheetItem item)
        {
            item.ShowGrid = ShowGrid;
        }

        public override void Visit(ImageSheetItem item)
        {
        }

        public override void Visit(QCSheetItem item)
        {
        }

        public override void Visit(InformationSheetItem item)
        {
        }

        public override void Visit(InformationExSheetItem item)
        {
        }

        public override void Visit(PageNumberSheetItem item)
        {
        }

        public override void Visit(RadarPlotSheetItem item)
        {
        }

        public override void Visit(StatisticsSheetItem item)
        {
        }

        public override void Visit(TextSheetItem item)
        {
        }

        #endregion Public Properties/Methods
    }

    [Serializable]
    public class SetShowAxisTickMarksAction : BaseSheetItemAction
    {
        #region Variables
        /// <summary>
        /// Follows the same per-type split as the grid-line action: item-level flags for
        /// correlation, tree and overlay items, both axis and item for histograms, and both axes
        /// for scatter plots.
        /// </summary>
        private readonly bool ShowTickMarks;
        #endregion Variables

        #region Construction
        /// <summary>
        /// Construct a Set show axis tick marks command that triggers a model change event when executed.
        /// </summary>
        /// <param name="selection">The Worklist selection where the Command will be executed.</param>
        /// <param name="show">Show Axis tick marks.</param>
        public SetShowAxisTickMarksAction(SheetItemSelection selection, bool show)
            : base(selection)
        {
            ShowTickMarks = show;
        }
        #endregion Construction

        #region Public Properties/Methods
        public override string Description => UI.Properties.Resources.Sheet_SetShowAxisTickMarksActionDescription;

        public override void Visit(CorrelationSheetItem item)
        {
            item.ShowTickMarks = ShowTickMarks;
        }

        public override void Visit(DateTimeSheetItem item)
        {
        }

        public override void Visit(CytoSettingsSheetItem item)
        {
        }

        public override void Visit(TreePlotSheetItem item)
        {
            item.ShowTickMarks = ShowTickMarks;
        }

        public override void Visit(HistogramPlotSheetItem item)
        {
            item.Axis.ShowTicks = ShowTickMarks;
            item.ShowTickMarks = ShowTickMarks;
        }

        public override void Visit(ScatterPlotSheetItem item)
        {
            // Scatter plots set ShowTicks only on their X and Y axes, not on the item.
            item.XAxis.ShowTicks = ShowTickMarks;
            item.YAxis.ShowTicks = ShowTickMarks;
        }

        public override void Visit(OverlaySheetItem item)
        {
            item.ShowTickMarks = ShowTickMarks;
        }

        public override void Visit(ImageSheetItem item)
        {
        }

        public override void Visit(QCSheetItem item)
        {
        }

        public override void Visit(InformationSheetItem item)
        {
        }

        public override void Visit(InformationExSheetItem item)
        {
        }

        public override void Visit(PageNumberSheetItem item)
        {
        }

        public override void Visit(RadarPlotSheetItem item)
        {
        }

        public override void Visit(StatisticsSheetItem item)
        {
        }

        public override void Visit(TextSheetItem item)
        {
        }

        #endregion Public Properties/Methods
    }
}
