/*
 * Actions that change the batch input list, each run through the presenter's model so it goes
 * through the model's action pipeline. The persist action tells the presenter to write the
 * cascaded input values into the entries. The reset action marks every entry NotProcessed, then
 * resets the presenter's processing state. Clearing is a compound action: persist, clear the list,
 * clear the selected DataSet component, then reset. Deleting removes rows by index; its static
 * entry point then either clears the whole batch, when no rows are left, or moves processing on,
 * when the row being processed was deleted.
 */
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    /// <summary>
    /// Persists the cascading worklist input values to the <see cref="BatchPresenter.BatchInputList" /> entries.
    /// </summary>
    [Serializable]
    class PersistCascadedValuesAction : BaseBatchAction
    {
        public PersistCascadedValuesAction(BatchPresenter presenter)
            : base(presenter)
        {
        }

        /// <inheritdoc/>
        public override string Description
        {
            get
            {
                return Properties.BatchResources.Batch_ActionDescription_PersistCascadedValues;
            }
        }

        /// <inheritdoc/>
        public new BatchSelection Selection
        {
            get
            {
                // Hides the base Selection with the typed one; the cast throws
                // InvalidCastException if the base selection is of any other type.
                return (BatchSelection)base.Selection;
            }
        }

        /// <inheritdoc/>
        protected override void Execute(IModel model)
        {
            // All the work is in the presenter; the model argument is not used.
            this.Selection.Presenter.PersistCascadedValues();
        }
    }

    /// <summary>
    /// Resets the batch state to an "unprocessed" state.
    /// </summary>
    [Serializable]
    class ResetAction : BaseBatchAction
    {
        public ResetAction(BatchPresenter presenter)
            : base(presenter)
        {
        }

        /// <inheritdoc/>
        public override string Description
        {
            get
            {
                return Properties.BatchResources.Batch_ActionDescription_ResetBatch;
            }
        }

        /// <inheritdoc/>
        public new BatchSelection Selection
        {
            get
            {
                return (BatchSelection)base.Selection;
            }
        }

        /// <inheritdoc/>
        protected override void Execute(IModel model)
        {
            // Each entry is set to NotProcessed one by one; only after that is the presenter's own
            // processing state reset.
            foreach (BatchEntryWrapper bw in Selection.Presenter.BatchInputList)
            {
                bw.ProcessedState = ProcessedState.NotProcessed;
            }
            Selection.Presenter.ResetBatchProcessingState();
        }
    }

    /// <summary>
    /// Follows the sequences for clearing batch.
    /// </summary>
    [Serializable]
    public class ClearBatchInputListAction : BaseBatchCompoundAction
    {
        /// <summary>
        /// Builds the compound and passes it to presenter.Model.Execute, so its child actions run
        /// as one action.
        /// </summary>
        public static void Execute(BatchPresenter presenter, Func<bool> confirmClearBatchList)
        {
            presenter.Model.Execute(new ClearBatchInputListAction(presenter, confirmClearBatchList));
        }

        public ClearBatchInputListAction(BatchPresenter presenter, Func<bool> confirmClearBatchList)
            : base(Properties.BatchResources.Batch_ActionDescription_ClearBatchInputList)
        {
            // Child actions are added in this order: cascaded values are persisted before the list
            // is cleared, and the reset comes last, after the list and the selected DataSet
            // component are cleared.
            this.Add(new PersistCascadedValuesAction(presenter));
            this.Add(new ClearListAction(presenter, confirmClearBatchList));
            this.Add(new ClearSelectedComponentAction(WorklistUnit.DataSet, true));
            this.Add(new ResetAction(presenter));
        }
    }

    /// <summary>
    /// Delete Sample ID (from batch input file list)
    /// </summary>
    [Serializable]
    public class DeleteFromBatchInputListAction : BaseBatchAction
    {
        /// <summary>
        /// Neither field is serialized, so a deserialized instance has no indexes and a false flag.
        /// </summary>
        [NonSerialized]
        private IList<int> DeleteIndexes;
        [NonSerialized]
        private bool _DeletingProcessingEntry;

        /// <summary>
        /// Runs the deletion, then inspects the list it left behind. If it is empty, the whole
        /// batch is cleared, with BatchView's confirmation prompt. Otherwise, if a deleted row was
        /// the one being processed, processing moves to the next entry.
        /// </summary>
        public static void Execute(BatchPresenter presenter, IList<int> deleteIndexes)
        {
            if (presenter == null)
            {
                throw new ArgumentNullException("presenter");
            }

            DeleteFromBatchInputListAction action = new DeleteFromBatchInputListAction(presenter, deleteIndexes);

            // Execute the action.
            presenter.Model.Execute(action);

            if (presenter.BatchInputList.Count == 0)
            {
                ClearBatchInputListAction.Execute(presenter, BatchView.ConfirmBatchInputListClear);
            }
            else
            {
                // If deleted item is the current entry that is being processed
                // select the previously processed item and proceed to next
                if (action.DeletingProcessingEntry)
                {
                    // Execute has already moved the current index back to the previous entry, so
                    // processing Next continues from there.
                    BatchProcessor.Process(presenter, BatchProcessType.Next, false);
                }
            }
        }

        /// <summary>
        /// Throws ArgumentNullException on null indexes. Each index must be valid for
        /// BatchInputList, because it is read here before anything is removed.
        /// </summary>
        private DeleteFromBatchInputListAction(BatchPresenter presenter, IList<int> deleteIndexes)
            : base(presenter)
        {
            if (deleteIndexes == null)
            {
                throw new ArgumentNullException("deleteIndexes");
            }

            this.DeleteIndexes = deleteIndexes;

            // The flag is set if any one of the indexes points at an entry whose state is
            // Processing.
            foreach (int deleteIndex in this.DeleteIndexes)
            {
                if (presenter.BatchInputList[deleteIndex].ProcessedState == ProcessedState.Processing)
                {
                    this._DeletingProcessingEntry = true;
                }
            }
        }

        public bool DeletingProcessingEntry
        {
            get
            {
                return this._DeletingProcessingEntry;
            }
        }

        public override string Description
        {
            get
            {
                return Properties.BatchResources.Batch_ActionDescription_DeleteFromBatchInputAction;
            }
        }

        public new BatchSelection Selection
        {
            get
            {
                return (BatchSelection)base.Selection;
            }
        }

        protected override void Execute(IModel model)
        {
            BatchPresenter presenter = this.Selection.Presenter;

            // Cascaded values are persisted before any row is removed.
            presenter.PersistCascadedValues();

            if (this.DeletingProcessingEntry)
            {
                // The current index is moved back before removal, while the indexes still match
                // the rows they point at.
                presenter.SetCurrentEntryIndexToPrevious();
            }

            // Indexes are sorted ascending and removed from the highest down, so each removal
            // leaves the lower indexes still to come unshifted. Example: indexes {3, 1} on five
            // rows become {1, 3}; row 3 goes first, then row 1.
            List<int> deleteIndexes = this.DeleteIndexes.OrderBy(v => v).ToList();

            for (int i = deleteIndexes.Count - 1; i >= 0; i--)
            {
                presenter.BatchInputList.RemoveAt(deleteIndexes[i]);
            }

            // Group highlighting is recalculated only after every removal.
            presenter.UpdateGroupHighlight();
        }
    }
}
