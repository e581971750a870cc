using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.AuditTrail;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Replaces currently selected Worklist entry with items in this order of precedence:
    /// when worklist entries are selected, Replace Selected Protocol will replace selected protocol leaving <c>DataSet</c> intact;
    /// when data set or compensation is selected, Replace Selected Data set and  Replace Selected Compensation will replace selected data set preserving selected entry protocol items
    /// and without executing <c>Protocol Recommendations</c>.
    /// </summary>
    /// <remarks> Worklist only holds a limited number of container protocol/data set.</remarks>
    [SerializableAttribute()]
    public class PasteReplaceSelectedAction : BaseAction
    {
        /// <summary>
        /// defines which worklist item unit to be pasted - analysis, protocol or data set
        /// </summary>
        private WorklistUnit PasteOperation;

        /// <summary>
        /// Run Paste Replace Selected Action
        /// </summary>
        /// <param name="model">The Analysis Model</param>
        /// <param name="pasteOperation">Defines which worklist item unit to be paste replaced - protocol or data set</param>
        public static void Execute(AnalysisModel model, WorklistUnit pasteOperation)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (model.Worklist.SelectedEntryCount == 0)
            {
                throw new InvalidOperationException();
            }
            // Parameters and Compensation are allowed here, but Analysis is not.
            if (pasteOperation != WorklistUnit.Protocol && pasteOperation != WorklistUnit.DataSet && pasteOperation != WorklistUnit.Compensation && pasteOperation != WorklistUnit.Parameters)
            {
                throw new InvalidOperationException();
            }
            model.Execute(new PasteReplaceSelectedAction(new WorklistModelSelection(model.Worklist.SelectedEntries), pasteOperation));
        }

        /// <summary>
        /// Private method to construct a <c>PasteReplaceSelectedAction</c>.
        /// </summary>
        /// <param name="selection">Selection providing entries to be updated."/>
        private PasteReplaceSelectedAction(WorklistModelSelection selection, WorklistUnit pasteOperation)
            : base(selection)
        {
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
                if (PasteOperation == WorklistUnit.Protocol)
                {
                    return Resources.Worklist_ActionDescription_ReplaceSelected_Protocol;
                }
                else if (PasteOperation == WorklistUnit.DataSet)
                {
                    return Resources.Worklist_ActionDescription_ReplaceSelected_DataSet;
                }
                else if (PasteOperation == WorklistUnit.Compensation)
                {
                    return Resources.Worklist_ActionDescription_ReplaceSelected_Compensation;
                }
                else if (PasteOperation == WorklistUnit.Parameters)
                {
                    return Resources.Worklist_ActionDescription_ReplaceSelected_Parameters;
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
        /// Pastes the <c>AnalysisDocument</c> in the Repository to the Worklist, incrementing the Repository's generationcount.
        /// </summary>
        /// <param name="model">The <c>GateModel</c>.</param>
        /// <remarks>Includes paste worklist unit as indicated by <param name="PasteOperation"/>.</remarks>
        protected override void Execute(IModel model)
        {
            AnalysisModel am = WorklistUtilities.GetAnalysisModel(model);

            // Indexes are computed before the clipboard is read, from the selection captured when
            // the action was created.
            IList<int> selectedEntryIndices = Selection.Entries.Select(we => am.Worklist.IndexOf(we)).ToList();

            Analysis analysisDocumentInClipboard = WorklistClipboardUtilities.RetrieveEntries(am);

            if (analysisDocumentInClipboard == null)
            {
                this.IsCanceled = true;
                return;
            }

            try
            {
                // Replace works from exactly one copied entry; more than one, or none, is treated
                // as an error and the selection is left unchanged.
                if (analysisDocumentInClipboard.Worklist.Count != 1)
                {
                    throw new ArgumentException("Clipboard should contain 1 entry");
                }

                // Replace for single entry
                WorklistUtilities.ReplaceWorklistUnit(am, analysisDocumentInClipboard.Worklist[0], selectedEntryIndices, PasteOperation);

            }
            finally
            {
                analysisDocumentInClipboard.Dispose();
            }
        }
    }
}
