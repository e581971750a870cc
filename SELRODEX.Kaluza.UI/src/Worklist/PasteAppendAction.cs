using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.AuditTrail;
using SELRODEX.Kaluza.UI.Common;
using Resources = SELRODEX.Kaluza.UI.Properties.Resources;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Adds paste worklist items units - the clipboard content will be inserted at the end of the worklist as new Entries.
    /// </summary>
    /// <remarks>Worklist only holds a limited number of container protocol/data set.</remarks>
    [SerializableAttribute()]
    public class PasteAppendAction : BaseAction
    {
        /// <summary>
        /// defines which worklist item unit to be pasted - analysis, protocol or data set
        /// </summary>
        private WorklistUnit PasteOperation;

        /// <summary>
        /// Handles overflow in pasting.
        /// </summary>
        private Func<bool> ContinuePasteOnOverflow;

        /// <summary>
        /// Whether the worklist selection should be cleared before paste or not. True by default.
        /// </summary>
        private SelectionSideEffect SelectionSideEffect;

        /// <summary>
        /// Execute paste append action.
        /// </summary>
        /// <param name="model">The analysis model.</param>
        /// <param name="pasteOperation">Defines which worklist item unit to be pasted - analysis, protocol or data set.</param>
        /// <exception cref="System.InvalidOperationException">Thrown when number of worklist entries reached the limit.</exception>
        /// <exception cref="System.InvalidOperationException">Thrown when the defined would not fit the worklist.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown when model is <c>null</c></exception>
        /// <exception cref="System.ArgumentNullException">Thrown when continuePasteOnOverflow is <c>null</c>.</exception>
        public static List<WorklistEntry> Execute(AnalysisModel model, WorklistUnit pasteOperation, Func<bool> continuePasteOnOverflow, SelectionSideEffect selectionSideEffect)
        {
            if (model == null)
            {
                throw new System.ArgumentNullException("model");
            }
            if (continuePasteOnOverflow == null)
            {
                throw new ArgumentNullException("continuePasteOnOverflow");
            }
            // Like the other commands, this stops only at exactly the maximum; overflow during the
            // paste is handled per entry by HitWorklistCountLimit.
            if (model.Worklist.Count == Model.Worklist.GetMaximumCount(0))
            {
                throw new System.InvalidOperationException();
            }
            // Only Analysis, DataSet and Protocol can be appended; any other unit is refused here
            // rather than ignored during execution.
            if (pasteOperation != WorklistUnit.Analysis && pasteOperation != WorklistUnit.DataSet && pasteOperation != WorklistUnit.Protocol)
            {
                throw new System.InvalidOperationException();
            }

            PasteAppendAction action = new PasteAppendAction(pasteOperation, continuePasteOnOverflow, selectionSideEffect);
            model.Execute(action);

            // Entries holds the inserted worklist entries, not the clipboard copies, so callers
            // can work with what was actually added.
            return action.Entries;
        }


        /// <summary>
        /// Entries is not serialized and refers to live worklist objects, so it is only meaningful
        /// right after execution.
        /// </summary>
        [NonSerialized]
        private List<WorklistEntry> Entries = new List<WorklistEntry>();

        /// <summary>
        /// Private method to construct a Paste Append Action.
        /// </summary>
        private PasteAppendAction(WorklistUnit pasteType, Func<bool> continuePasteOnOverflow, SelectionSideEffect selectionSideEffect)
        {
            this.PasteOperation = pasteType;
            this.ContinuePasteOnOverflow = continuePasteOnOverflow;
            this.SelectionSideEffect = selectionSideEffect;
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
                    return Resources.Worklist_ActionDescription_PasteAppend_Analysis;
                }
                else if (PasteOperation == WorklistUnit.Protocol)
                {
                    return Resources.Worklist_ActionDescription_PasteAppend_Protocol;
                }
                else if (PasteOperation == WorklistUnit.DataSet)
                {
                    return Resources.Worklist_ActionDescription_PasteAppend_DataSet;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether action has to sync latest protocol changes.
        /// </summary>
        public override bool ModifiesWorklistEntry
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Pastes the <c>AnalysisDocument</c> in the Repository to the Worklist, incrementing the Repository's generationcount.
        /// </summary>
        /// <param name="model">The <c>GateModel</c>.</param>
        /// <remarks>Includes paste protocol, analysis document and data sets.</remarks>
        protected override void Execute(IModel model)
        {
            AnalysisModel am = WorklistUtilities.GetAnalysisModel(model);

            if (this.SelectionSideEffect != SelectionSideEffect.NoSelection)
            {
                // Clear Worklist selection before Paste Append
                WorklistUtilities.ClearWorklistSelection(am);
            }

            Analysis analysisDocumentInClipboard = WorklistClipboardUtilities.RetrieveEntries(am);

            if (analysisDocumentInClipboard == null)
            {
                // When the clipboard holds nothing, the action is canceled.
                this.IsCanceled = true;
                return;
            }

            try
            {
                foreach (WorklistEntry entry in analysisDocumentInClipboard.Worklist)
                {
                    bool hitWorklistCountLimit = false;
                    // The limit is checked before every clipboard entry. At the maximum, the paste
                    // stops either way, and the action is canceled only if the user declines to
                    // continue.
                    if (HitWorklistCountLimit(am, out hitWorklistCountLimit))
                    {
                        this.IsCanceled = hitWorklistCountLimit;
                        return;
                    }

                    if (PasteOperation == WorklistUnit.Analysis)
                    {
                        // Replaced selected
                        if (entry.Children.Count > 0)
                        {
                            // The first child is selected before the insert so the pasted
                            // container opens with a child selected.
                            entry.Children[0].IsSelected = true;
                        }

                        int index = WorklistUtilities.DoInsert(am, entry, am.Worklist.Count, SelectionSideEffect == SelectionSideEffect.All);
                        Entries.Add(am.Worklist[index]);
                    }


                    else if (PasteOperation == WorklistUnit.Protocol)
                    {
                        // The component type, control detector and file name are reset so the
                        // pasted entry does not carry identity from its source.
                        entry.ComponentType = ComponentType.None;
                        entry.ControlDetector = string.Empty;
                        entry.FileName = ""; //0025219: [Conversion]Incorrect string was applied as the file name after executing Paste-Append.

                        // Compensation entries keep their data set when only the protocol is
                        // pasted.
                        if (!entry.IsCompensation())
                        {
                            entry.DataSet.Clear();
                        }

                        // Need to clear the children data set and analysis document,
                        // then all 3 levels of Analysis.
                        for (int i = 0; i < entry.Children.Count; i++)
                        {
                            // Select the only/first child
                            if (i == 0)
                            {
                                entry.Children[0].IsSelected = true;
                            }

                            WorklistUtilities.ClearContainerChild(am, entry, i);
                        }

                        // Entries are always appended at the current end, so the paste keeps the
                        // clipboard order.
                        int index = WorklistUtilities.DoInsert(am, entry, am.Worklist.Count, SelectionSideEffect == SelectionSideEffect.All);
                        Entries.Add(am.Worklist[index]);
                    }


                    else if (PasteOperation == WorklistUnit.DataSet &&
                         entry.IsProtocol())
                    {
                        entry.ComponentType = ComponentType.None;
                        entry.ControlDetector = string.Empty;
                        entry.FileName = ""; //0025219: [Conversion]Incorrect string was applied as the file name after executing Paste-Append.

                        // Keep the protocol to obtain necessary parameters, analysis document, but not the data set.
                        WorklistUtilities.ApplyEmptyProtocolSettings(am, entry);

                        int index = WorklistUtilities.DoInsert(am, entry, am.Worklist.Count, SelectionSideEffect == SelectionSideEffect.All);
                        Entries.Add(am.Worklist[index]);
                    }


                    else if (PasteOperation == WorklistUnit.DataSet)
                    {
                        // For composite or compensation containers, each child becomes its own
                        // worklist entry, and the limit is checked again before each one.
                        if (entry.IsComposite() || entry.IsCompensation())
                        {
                            foreach (WorklistEntry childEntry in entry.Children)
                            {
                                hitWorklistCountLimit = false;
                                if (HitWorklistCountLimit(am, out hitWorklistCountLimit))
                                {
                                    this.IsCanceled = hitWorklistCountLimit;
                                    return;
                                }

                                childEntry.ComponentType = ComponentType.None;
                                childEntry.ControlDetector = string.Empty;
                                childEntry.FileName = ""; //0025219: [Conversion]Incorrect string was applied as the file name after executing Paste-Append.

                                // Keep the protocol to obtain necessary parameters, analysis document, but not the data set.
                                WorklistUtilities.ApplyEmptyProtocolSettings(am, childEntry);

                                int index = WorklistUtilities.DoInsert(am, childEntry, am.Worklist.Count, SelectionSideEffect == SelectionSideEffect.All);
                                Entries.Add(am.Worklist[index]);
                            }
                        }
                    }

                    // Update LastModifiedBy (user name) & LastModifiedDate (date time) of the entries in Entries list to current
                    foreach (WorklistEntry currentEntry in Entries)
                    {
                        // Entries accumulates across the outer loop, so earlier entries are marked
                        // again on each pass; setting the flag again does no harm.
                        currentEntry.IsModified = true;
                    }

                    // With SelectionSideEffect.First, only the first pasted entry is selected, and
                    // that stays true as more entries are added.
                    if (Entries.Any() && SelectionSideEffect == SelectionSideEffect.First)
                    {
                        Entries.First().IsSelected = true;
                    }
                }
            }
            finally
            {
                // The clipboard document is disposed on every path after it has been retrieved,
                // including early returns and exceptions.
                analysisDocumentInClipboard.Dispose();
            }
        }

        /// <summary>
        /// Checks whether the paste operation in concern requires <c>worklist limit</c> checks. If required,
        /// then also performs the checking of whether the limit has reached, and if it has reached,
        /// then checks whether further action is required to to continue or to cancel the operation.
        /// </summary>
        /// <param name="model">The analysis model.</param>
        /// <param name="cancelAction">When out, window-closed on the message box denotes <c>true</c>, otherwise <c>false</c>.</param>
        /// <returns><c>true</c> if need to check for worklist count; <c>false</c> otherwise.</returns>
        private bool HitWorklistCountLimit(AnalysisModel model, out bool cancelAction)
        {
            if (model.Worklist.Count < Model.Worklist.GetMaximumCount(0))
            {
                cancelAction = false;
                return false;
            }

            // Returning true always ends the paste; cancelAction only decides whether the action
            // counts as canceled (the user declined) or keeps what was pasted so far.
            cancelAction = !ContinuePasteOnOverflow();
            return true;
        }
    }
}
