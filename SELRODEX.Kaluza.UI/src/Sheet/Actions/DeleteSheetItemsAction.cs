/*
 * Deletes a list of sheet item nodes, given by id, from the protocol of the selected worklist
 * entry. It may first ask the user to confirm when QC items on locked data are affected. After the
 * removal it moves the sheet item selection to the node that followed the last listed node, and
 * then refreshes the sheet's layer values.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.Entities;
using SELRODEX.Kaluza.UI.Common.Utilities;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class DeleteSheetItemsAction : BaseAction
    {
        /// <summary>
        /// Ids of the nodes to delete. The last id decides where the selection goes after the
        /// removal.
        /// </summary>
        private IList<int> _NodeIds;
        /// <summary>
        /// When true, Execute skips the QC confirmation.
        /// </summary>
        private bool _skipPromp;
        public DeleteSheetItemsAction(WorklistModelSelection selection, IList<int> nodeIds, bool skipPromp = false)
            : base(selection)
        {        
            _NodeIds = nodeIds;
            _skipPromp = skipPromp;
        }

        public override string Description
        {
            get { return Resources.Sheet_DeleteSheetItemsActionDescription; }
        }

        public WorklistModelSelection Selection
        {
            get { return (WorklistModelSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            if (!_skipPromp)
            {
                // If the user declines, the action returns before anything is removed.
                bool confirmDelete = ShowQCHintMessage(model);
                if (!confirmDelete)
                    return;
            }

            // With no ids there is nothing to delete or reselect. This check comes after the
            // prompt, which simply finds no QC item in an empty list.
            if (_NodeIds.Count == 0) return;

            // Get protocol off the selection
            WorklistEntry entry = Selection.Entry;

            // Get the last sheet item node off the selection
            SheetItemNode lastSelectedNode = entry.Protocol.Sheets.FindNode(_NodeIds[_NodeIds.Count - 1]);
            // The sheet is captured before the removal so that the selection and layers can still
            // be updated on it afterwards.
            Model.Sheet lastSelectedSheetItemSheet = lastSelectedNode.Sheet;
           
            // The node following the last listed one is taken before the removals, while the links
            // between nodes are still in place.
            lastSelectedNode = lastSelectedNode.NextNode;

            // Remove them all from the protocol
            foreach (int nodeId in _NodeIds)
                entry.Protocol.Sheets.RemoveNodeByID(nodeId, true);

            // Report sheets get a null selection instead of a neighbouring node.
            if (lastSelectedSheetItemSheet is ReportSheet) // avoid reseting selection when it is a report sheet item
            {
                lastSelectedNode = null;
            }
            else if (lastSelectedNode == null)
            {
                // When the last listed node was at the end of the sheet, the selection falls back
                // to the sheet's last remaining node.
                lastSelectedNode = lastSelectedSheetItemSheet.LastNode;
            }

            // Replace the selection with the new last node
            lastSelectedSheetItemSheet.ReplaceSheetItemSelection(lastSelectedNode);
            // Layer values are recomputed for the sheet that lost the items.
            SetSheetItemsLayerAction.UpdateLayerValues(lastSelectedSheetItemSheet, model);
        }

        /// <summary>
        /// Returns false only when the model is an AnalysisModel with a locked data set, at least
        /// one listed node holds a QCSheetItem, the model is in QC mode, and the user declines the
        /// message box. In every other case it returns true.
        /// </summary>
        private bool ShowQCHintMessage(IModel model)
        {
            var analysisModel = model as AnalysisModel;
            if (analysisModel != null)
            {
                // Without a locked data set, no confirmation is needed.
                if (!QCUtilities.ExistedLockedDataSet(analysisModel))
                    return true;

                WorklistEntry entry = Selection.Entry;
                bool existLJItem = false;

                foreach (int nodeId in _NodeIds)
                {
                    SheetItemNode selectedNode = entry.Protocol.Sheets.FindNode(nodeId);
                    if (selectedNode.Item is QCSheetItem)
                    {
                        existLJItem = true;
                        // One QC item is enough to require the prompt, so the search stops at the
                        // first one.
                        break;
                    }
                }

                if (!existLJItem) return true;

                bool confirmDelete = true;
                // Outside QC mode the deletion goes ahead without asking.
                if (analysisModel.IsQCMode)
                    confirmDelete = QCUtilities.ShowQCLJChangeHintMessageBox(Resources.QC_DeleteLJ_Hint);

                return confirmDelete;
            }
            return true;
        }
    }
}
