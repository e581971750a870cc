using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Merge selected data sets into a single data set with the same type.
    /// </summary>
    /// <remarks>Users can select more than one pure data set, but they need all come from the same type, otherwise, merging will fail.
    /// The merged list data set will have the same display property than those merged list data sets. Original merged data sets will be
    /// deleted in this action.</remarks>
    [Serializable]
    public class MergeSelectedDataSetsAction : BaseAction
    {
        IList<int> MergeFromIndexes;    //Stores indexes of items to be merged, in the ascending order

        public static void Execute(AnalysisModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (model.Worklist.SelectedEntryCount == 0)
            {
                throw new InvalidOperationException();   //Action is not available when no entry is selected
            }
            if (WorklistUtilities.FindSelectionType(model.Worklist.SelectedEntries) != ListContent.ProtocolOnly)
            {
                throw new InvalidOperationException();   //Action is available only when protocol only entries are selected
            }


            //1. Whether can be merged. Make sure all data sets can be merged, otherwise throw exception
            WorklistEntry mainEntry = model.Worklist[model.Worklist.SelectedEntryIndex];
            // Indexes are read from the selection before the main entry's own index is removed, so
            // the main entry is never appended to itself or deleted with the others.
            IList<int> mergeFromIndexes = WorklistUtilities.GetSelectedIndexes(model.Worklist);
            mergeFromIndexes.Remove(model.Worklist.SelectedEntryIndex);

            List<KaluzaMessage> messages = new List<KaluzaMessage>();
            // Every candidate is checked before any change is made, so one incompatible data set
            // aborts the whole merge and all errors are reported together.
            foreach (int index in mergeFromIndexes)
            {
                KaluzaMessage error = mainEntry.DataSet.CanAppend(model.Worklist[index].DataSet);
                if (error != null)
                {
                    // The message names the rejected data set, falling back to the empty data set
                    // text when its name is null or empty.
                    messages.Add(new KaluzaMessage(error.MessageType,
                        error.ErrorCode,
                        Resources.Worklist_Exception_MergeFormat,
                        String.IsNullOrEmpty(model.Worklist[index].DataSet.Name) ?
                            Model.Properties.Resources.EmptyDataSet : model.Worklist[index].DataSet.DisplayName,
                            error.Message));
                }
            }

            if (messages.Count > 0)
            {
                throw new KaluzaException(messages);
            }

            // The action keeps the main entry by reference but the others by index; the indexes
            // stay valid only because nothing changes the worklist between this check and
            // execution.
            model.Execute(new MergeSelectedDataSetsAction(new WorklistModelSelection(mainEntry), mergeFromIndexes));
        }

        /// <summary>
        /// Private method to construct a <c>MergeSelectedDataSetsAction</c>.
        /// </summary>
        /// <param name="selection">Selection providing a list of data sets which can be merged."/>
        /// <param name="mergeFromIndexes">Indexes of items to be merged, in the ascending order."/>
        /// <exception cref="System.ArgumentNullException">"Thrown when selection is null."/>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "False positive")]
        private MergeSelectedDataSetsAction(WorklistModelSelection selection, IList<int> mergeFromIndexes)
            : base(selection)
        {
            if (mergeFromIndexes == null)
            {
                throw new ArgumentNullException("mergeFromIndexes");
            }
            MergeFromIndexes = mergeFromIndexes;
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
                return Resources.Worklist_ActionDescription_MergeDataSets;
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
        protected override void Execute(IModel model)
        {
            AnalysisModel am = WorklistUtilities.GetAnalysisModel(model);
            WorklistEntry mainEntry = Selection.Entry;
            // Appending runs before the delete, because deleting first would shift the stored
            // indexes and leave them pointing at the wrong entries.
            foreach (int index in MergeFromIndexes)
            {
                mainEntry.DataSet.Append(am.Worklist[index].DataSet);
            }
            // The merged-from entries are deleted only after their data has been copied into the
            // main entry.
            WorklistUtilities.DoDelete(am, MergeFromIndexes);
            // Only the surviving main entry ends up selected, so the selection no longer points at
            // deleted rows.
            WorklistUtilities.ClearWorklistSelection(am);
            mainEntry.IsSelected = true;
        }
    }
}
