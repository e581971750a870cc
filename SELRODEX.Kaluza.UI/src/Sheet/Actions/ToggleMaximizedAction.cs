/*
 * Toggles maximization on a plot sheet: Execute resolves the sheet and the first selected item's
 * node against the model it is given, then clears the maximized node when it is that node, or
 * maximizes the node otherwise.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Maximizes the selected item on its plot sheet, or restores the sheet when that item is the
    /// maximized one.
    /// </summary>
    [Serializable]
    public class ToggleMaximizedAction : BaseAction
    {
        public ToggleMaximizedAction(SheetItemSelection selection)
            : base(selection)
        {
        }

        public override string Description => Properties.Resources.Sheet_ToggleMaximizedActionDescription;

        public new SheetItemSelection Selection => (SheetItemSelection)base.Selection;

        protected override void Execute(IModel model)
        {
            var analysisModel = (AnalysisModel)model;
            var sheet = Selection.GetSheet(model) as PlotSheet;
            // A sheet that is not a plot sheet, or an empty selection, leaves the model unchanged.
            if (sheet == null || Selection.Count == 0)
                return;

            // Only the first selected item counts, even when several are selected.
            SheetItemNode node = analysisModel.Worklist[Selection.WorklistEntryIndex].Protocol.Sheets.FindNode(Selection.Identifiers.First());
            // Compared by reference, so only the same node instance counts as the maximized one.
            if (ReferenceEquals(sheet.MaximizedNode, node))
                sheet.MaximizedNode = null;
            else
                sheet.SetMaximizedNode(node, null);
        }
    }
}
