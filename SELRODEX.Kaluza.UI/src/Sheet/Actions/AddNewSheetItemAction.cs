/*
 * Creates one sheet item of a given type, inserts it into the selected sheet and prepares it. The
 * insertion and preparation steps are also public static helpers that other sheet actions reuse.
 * Preparation places items either at explicit positions or through QuickArrangeAction on report
 * sheets, applies layer values, resets maximizing and grouping on plot sheets, and finally selects
 * the new nodes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using Sheet = SELRODEX.Kaluza.Model.Sheet;

    [Serializable]
    public class AddNewSheetItemAction : BaseAction
    {
        protected SheetItemType _Type;
        /// <summary>
        /// -1 means there is no anchor node, so AddItem appends instead of inserting relative to a
        /// node.
        /// </summary>
        protected int _PlacementNodeId;
        protected NodePlacement _PlacementDirection;
        protected NodePositionInfo _PositionInfo;
        protected bool _AddToMasterPage;

        public AddNewSheetItemAction(SheetItemType type, SheetSelection selection, bool master)
            : base(selection)
        {
            _Type = type;
            _PlacementDirection = NodePlacement.After;
            _PlacementNodeId = -1;
            _AddToMasterPage = master;
        }

        /// <summary>
        /// Leaves _AddToMasterPage false and _PositionInfo null, so the item goes next to the
        /// anchor node (or is appended when the id is -1) and is then arranged automatically.
        /// </summary>
        public AddNewSheetItemAction(SheetItemType type, SheetSelection selection, int placementNodeId, NodePlacement placementDirection)
            : base(selection)
        {
            _Type = type;
            _PlacementNodeId = placementNodeId;
            _PlacementDirection = placementDirection;
        }

        public AddNewSheetItemAction(SheetItemType type, SheetSelection selection, NodePositionInfo positionInfo, bool master)
            : base(selection)
        {
            _Type = type;
            _PlacementDirection = NodePlacement.After;
            _PlacementNodeId = -1;
            _PositionInfo = positionInfo;
            _AddToMasterPage = master;
        }

        public override string Description
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, Resources.Sheet_AddItemActionDescription, _Type.Description());
            }
        }

        public SheetSelection Selection
        {
            get
            {
                return (SheetSelection)base.Selection;
            }
        }

        protected override void Execute(IModel model)
        {
            var analysisModel = (AnalysisModel)model;
            var worklist = Selection.GetWorklistEntry(model);
            var sheet = Selection.GetSheet(model);
            var item = AddNewSheetItemHelper.CreateItem(_Type, worklist);
            var node = AddItem(sheet, item, _PlacementNodeId, _PlacementDirection, _AddToMasterPage);
            PrepareSheetItem(sheet, node, _PositionInfo, _AddToMasterPage, model);
        }

        /// <summary>
        /// Uses one of three placements: with an id other than -1, insert next to that node;
        /// otherwise, for a master item on a sheet that converts to a report sheet, append to the
        /// master; otherwise append to the sheet. For example, id 7 with Before inserts ahead of
        /// node 7.
        /// </summary>
        public static SheetItemNode AddItem(Sheet sheet, SheetItem item, int placementId, NodePlacement direction, bool master)
        {
            SheetItemNode node = null;
            var reportSheet = sheet.ConvertToReportSheet();
            if (placementId != -1)
            {
                node = sheet.SheetList.FindNode(placementId);
                node = (direction == NodePlacement.After) ? node.InsertAfter(item) : node.InsertBefore(item);
            }
            else if (master && reportSheet != null)
            {
                node = reportSheet.AppendMaster(item);
            }
            else
            {
                node = sheet.Append(item);
            }
            return node;
        }

        public static void PrepareSheetItem(Sheet sheet, SheetItemNode node, NodePositionInfo position, bool master, IModel model)
        {
            // A null position becomes a null positions list, so the node is arranged automatically
            // instead of being put at a fixed spot.
            PrepareSheetItems(sheet, new List<SheetItemNode> { node }, (position == null) ? null : new[] { position }, master, model);
        }

        public static void PrepareSheetItems(Sheet sheet, IList<SheetItemNode> nodes, IList<NodePositionInfo> positions, bool master, IModel model)
        {
            // Passes no start point, so report sheets go through SmartAdd.
            PrepareSheetItems(sheet, nodes, positions, master, null, model);
        }

        public static void PrepareSheetItems(Sheet sheet, IList<SheetItemNode> nodes, IList<NodePositionInfo> positions, bool master, Pair<Point, int> startPoint, IModel model)
        {
            var plotSheet = sheet as PlotSheet;
            var reportSheet = sheet.ConvertToReportSheet();
            AnalysisModel analysisModel = (AnalysisModel)model;

            // Positions are read in step with nodes, so the list needs at least as many entries as
            // there are nodes. Each moved item is then passed to ConstrainItemPosition.
            if (positions != null)
            {
                // We don't care if they're master, positions include page
                for (var i = 0; i < nodes.Count; i++)
                {
                    nodes[i].Item.Page = positions[i].PageNumber;
                    nodes[i].Item.Location = positions[i].Location;
                    sheet.ConstrainItemPosition(nodes[i].Item);
                }
            }
            else if (reportSheet != null)
            {
                // Without positions, only report sheets are arranged: a start point forces
                // placement at that point with its int value, otherwise SmartAdd chooses the spot.
                if (startPoint != null)
                    QuickArrangeAction.ForceAddAtPoint(reportSheet, nodes, master, startPoint.First, startPoint.Second);
                else
                    QuickArrangeAction.SmartAdd(reportSheet, nodes, master);
            }

            // Adds the corresponding "Apply Layers" action to the current action.
            var layersAction = SetSheetItemsLayerAction.CalculateLayerValues(new WorklistModelSelection(analysisModel.Worklist[analysisModel.Worklist.SelectedEntryIndex]), reportSheet, nodes);
            // Layer values are computed for the worklist's currently selected entry, and the
            // resulting action is performed immediately only when one is returned.
            if (layersAction != null)
                layersAction.Perform(model);

            // On plot sheets, any maximized node is cleared and group sorting is refreshed.
            if (plotSheet != null)
            {
                plotSheet.MaximizedNode = null;
                SetGroupingModeAction.RefreshGroupSort(plotSheet);
            }
            sheet.ReplaceSheetItemSelection(nodes);
        }
    }
}
