using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.AuditTrail;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using ResourcesWL = SELRODEX.Kaluza.UI.Properties.Resources;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Performs paste replace runtime actions for worklist entry child analysis, compensation or parameters.
    /// </summary>
    /// <remarks> Worklist only holds a limited number of container protocol/data set.</remarks>
    [SerializableAttribute()]
    public class PasteReplaceSelectedChildAction : BaseAction
    {
        /// <summary>
        /// Container type - FCS, CFX, Panel.
        /// </summary>
        private ContainerType ContainerType;

        /// <summary>
        /// The selected entry child index to be replaced
        /// </summary>
        private int ChildIndex;

        /// <summary>
        /// defines which worklist item unit to be pasted - analysis, compensation or parameters
        /// </summary>
        private WorklistUnit PasteOperation;

        /// <summary>
        /// Runs Paste Replace Selected Child Action.
        /// </summary>
        /// <param name="model">The analysis model.</param>
        /// <param name="childIndex">The index of the child as UI solution has 1 to 4; and internal container list has 0 to 3.</param>
        /// <param name="pasteOperation">Defines which worklist item unit to be Paste Replace Selected Child Action - analysis, compensation or parameters.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when <c>model</c> is null.</exception>
        /// <exception cref="System.InvalidOperationException">Thrown when Selection and childIndex are not valid.</exception>
        public static void Execute(AnalysisModel model, int childIndex, WorklistUnit pasteOperation)
        {
            if (model == null)
            {
                throw new System.ArgumentNullException("model");
            }
            if (pasteOperation != WorklistUnit.Analysis && pasteOperation != WorklistUnit.Compensation && pasteOperation != WorklistUnit.Parameters)
            {
                throw new System.InvalidOperationException();
            }
            // The child index must be valid for the single selected entry; the UI counts children
            // from 1 to 4, while the internal list runs from 0 to 3.
            if (!WorklistUtilities.AreSelectionAndChildIndexValid(model, childIndex))
            {
                throw new System.InvalidOperationException();
            }

            // The container type is captured now so the description stays the same even if the
            // entry changes later.
            model.Execute(new PasteReplaceSelectedChildAction(
                        new WorklistModelSelection(model.Worklist[model.Worklist.SelectedEntryIndex]),
                        model.Worklist[model.Worklist.SelectedEntryIndex].ContainerType,
                        childIndex, pasteOperation));
        }

        /// <summary>
        /// Private method to construct a <c>PasteReplaceSelectedChildAction</c>.
        /// </summary>
        /// <param name="selection">Selection providing worklist entries.</param>
        /// <param name="containerType">Container Type.</param>
        /// <param name="childIndex">The index of the child as UI solution has 1 to 4; and internal container list has 0 to 3.</param>
        /// <param name="pasteOperation">Defines which worklist item unit to be pasted - analysis, compensation or parameters.</param>
        private PasteReplaceSelectedChildAction(WorklistModelSelection selection, ContainerType containerType, int childIndex, WorklistUnit pasteOperation)
            : base(selection)
        {
            this.ContainerType = containerType;
            this.ChildIndex = childIndex;
            this.PasteOperation = pasteOperation;
        }

        /// <summary>
        /// Gets a description of the action.
        /// </summary>
        /// <remarks>
        /// The description may be an empty string.  The description must not be shadowed
        /// in derived classes because it is also used in overridden <c>Coallesce</c> methods
        /// to determine if the actions are equivalent.
        /// </remarks>
        public override string Description
        {
            get
            {
                if (PasteOperation == WorklistUnit.Analysis)
                {
                    return string.Format(CultureInfo.CurrentCulture, ResourcesWL.Worklist_ActionDescription_ReplaceSelectedChild_Analysis, ContainerType.Description());

                }
                else if (PasteOperation == WorklistUnit.Compensation)
                {
                    return string.Format(CultureInfo.CurrentCulture, ResourcesWL.Worklist_ActionDescription_ReplaceSelectedChild_Compensation, ContainerType.Description());
                }
                else if (PasteOperation == WorklistUnit.Parameters)
                {
                    return string.Format(CultureInfo.CurrentCulture, ResourcesWL.Worklist_ActionDescription_ReplaceSelectedChild_Parameters, ContainerType.Description());
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the <c>WorklistModelSelection</c> Selection.
        /// </summary>
        public new WorklistModelSelection Selection
        {
            get
            {
                return (WorklistModelSelection)base.Selection;
            }
        }

        /// <summary>
        /// Executes the action with the root <c>Model</c> of the action.
        /// </summary>
        /// <param name="model">The root <c>Model</c> of the action.</param>
        /// <exception cref="System.ArgumentException">Thrown when Clipboard doesnt contain 1 entry.</exception>
        /// <remarks>Includes paste worklist unit as indicated by <param name="PasteOperation"/>.</remarks>
        protected override void Execute(IModel model)
        {
            AnalysisModel am = WorklistUtilities.GetAnalysisModel(model);
            Analysis analysisDocumentInClipboard = WorklistClipboardUtilities.RetrieveEntries(am);

            if (analysisDocumentInClipboard == null)
            {
                this.IsCanceled = true;
                return;
            }

            try
            {
                if (analysisDocumentInClipboard.Worklist.Count != 1)
                {
                    throw new ArgumentException("Clipboard should contain 1 entry");
                }

                // Paste
                {
                    WorklistEntry entry = Selection.Entry;

                    IEnumerable<Gate> aGates = entry.Protocol.Gates.AllGates;
                    // This counts the parent protocol gates whose data set reference points at the
                    // target child.
                    int childDSRefCount = (aGates.Count(g => g.DataSetRef.Index == ChildIndex));
                    // Recommendations run only when an analysis is pasted into a composite child
                    // that is still empty: it has no data set name, no sheets and no gates
                    // referencing it. A child with any of these keeps its current setup.
                    bool shouldExecuteProtocolRecommendations = (PasteOperation == WorklistUnit.Analysis &&
                        entry.IsComposite() &&
                        string.IsNullOrEmpty(entry.Children[ChildIndex].DataSet.Name) && // no data set assigned to the selected child
                        entry.Children[ChildIndex].Protocol.Sheets.Count == 0 && // no analysis in the selected child
                        childDSRefCount == 0); // no gates applied to the selected child

                    // Replacing Child
                    WorklistUtilities.ReplaceChildWorklistUnit(analysisDocumentInClipboard.Worklist[0], entry, ChildIndex, PasteOperation, shouldExecuteProtocolRecommendations, true);
                    // The child's protocol is flagged as having a changed data set after every
                    // replace, whatever unit was pasted.
                    entry.Children[ChildIndex].Protocol.IsDatasetChanged = true;
                }
            }
            finally
            {
                analysisDocumentInClipboard.Dispose();
            }
        }

        /// <summary>
        /// Determines whether this action can coalesce with the specified <c>Action</c>.
        /// </summary>
        /// <param name="action">The <c>Action</c> that this action might coalesce with.</param>
        /// <returns><c>true</c> if this action can coalesce with <c>action</c>; <c>false</c> otherwise.</returns>
        public override bool Coalesce(IAction action)
        {
            // A following UpdateAutoGatePointsAction is merged into this action, so a single undo
            // also reverts the gate updates caused by the paste.
            UpdateAutoGatePointsAction coalesceWithAction = action as UpdateAutoGatePointsAction;
            if (coalesceWithAction != null)
            {
                return true;
            }
            else
            {
                return base.Coalesce(action);
            }
        }
    }
}
