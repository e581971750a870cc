/*
 * Adds a cell cycle plot based on the single selected histogram plot. Execute does nothing unless
 * exactly one item is selected and that item is a HistogramPlotSheetItem. It then creates and
 * places an item of the configured type the same way the base class does, and copies the
 * histogram's axis, input gate and data set reference onto it.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class AddCellCycleAnalysisPlotAction : AddNewSheetItemAction
    {
        public AddCellCycleAnalysisPlotAction(SheetItemType type, SheetSelection selection, int placementNodeId, NodePlacement placementDirection)
            : base(type, selection, placementNodeId, placementDirection)
        {
        }

        public AddCellCycleAnalysisPlotAction(SheetItemType type, SheetSelection selection, bool master)
            : base(type, selection, master)
        {
        }

        protected override void Execute(IModel model)
        {
            var analysisModel = (AnalysisModel)model;
            var worklist = Selection.GetWorklistEntry(model);
            var sheet = Selection.GetSheet(model);
            var items = sheet.GetSelectedItems();
            // With zero or several selected items, the action returns before creating anything.
            if (items.Count != 1)
                return;

            HistogramPlotSheetItem selectedHistogramPlotSheetItem = items[0].Item as HistogramPlotSheetItem;
            if (selectedHistogramPlotSheetItem == null)
                return;

            var item = AddNewSheetItemHelper.CreateItem(_Type, worklist);
            var node = AddNewSheetItemAction.AddItem(sheet, item, _PlacementNodeId, _PlacementDirection, _AddToMasterPage);
            AddNewSheetItemAction.PrepareSheetItem(sheet, node, _PositionInfo, _AddToMasterPage, model);

            // If the configured type does not produce a CellCyclePlotSheetItem, the new item stays
            // on the sheet but receives none of the histogram settings.
            var newNode = node.Item as CellCyclePlotSheetItem;
            if (newNode == null)
                return;

            // The axis goes through CopyTo, while InputGate and DataSetRef are assigned directly
            // from the histogram.
            selectedHistogramPlotSheetItem.Axis.CopyTo(newNode.Axis);
            newNode.InputGate = selectedHistogramPlotSheetItem.InputGate;
            newNode.DataSetRef = selectedHistogramPlotSheetItem.DataSetRef;
        }
    }
}
