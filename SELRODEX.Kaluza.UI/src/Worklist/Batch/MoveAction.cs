/*
 * Moves batch input entries to a new position as a model action. The constructor decides, before
 * anything changes, whether the move disturbs the entry being processed. Execute then rolls that
 * processing back and performs the move, and the static Execute restarts processing with the next
 * entry when needed. The fields are not serialized.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
	[Serializable]
	public class MoveAction : BaseBatchAction
	{
		[NonSerialized]
		private IList<int> IndexesToMove;
		[NonSerialized]
		private int InsertAt;
		[NonSerialized]
		private bool _CurrentEntryIndexMoved;

		/// <summary>
		/// The arguments are checked before the action is built, because the constructor already
		/// indexes BatchInputList with every value in indexesToMove.
		/// </summary>
		public static void Execute(BatchPresenter presenter, IList<int> indexesToMove, int insertAtIndex)
		{
			if (presenter == null)
				throw new ArgumentNullException("presenter");
			if (indexesToMove == null)
				throw new ArgumentNullException("indexesToMove");

			var action = new MoveAction(presenter, indexesToMove, insertAtIndex);
			presenter.Model.Execute(action);
			if (action.CurrentEntryIndexMoved)
				BatchProcessor.Process(presenter, BatchProcessType.Next, false); // move waits and plots
		}

		private MoveAction(BatchPresenter presenter, IList<int> indexesToMove, int insertAtIndex) :
			base(presenter)
		{
			this.InsertAt = insertAtIndex;
			IndexesToMove = indexesToMove;

			// The flag is set if any moved entry is in the Processing state, or if the insertion
			// point is before or within the entry being processed.
			foreach (var i in IndexesToMove)
			{
				if (presenter.BatchInputList[i].ProcessedState == ProcessedState.Processing)
				{
					this._CurrentEntryIndexMoved = true;
				}
			}

			if (presenter.IsBeforeOrWithinProcessingEntry(this.InsertAt))
			{
				this._CurrentEntryIndexMoved = true;
			}
		}

		public bool CurrentEntryIndexMoved
		{
			get { return this._CurrentEntryIndexMoved; }
		}

		public override string Description
		{
			get { return BatchResources.Batch_ActionDescription_MoveBatchInputEntries; }
		}

		public new BatchSelection Selection
		{
			get { return (BatchSelection)base.Selection; }
		}

		protected override void Execute(IModel model)
		{
			var presenter = this.Selection.Presenter;

			presenter.PersistCascadedValues();

			if (this.CurrentEntryIndexMoved)
			{
				// Resets the contiguous run of Processing entries starting at
				// StartCurrentEntryIndex, stopping at the first entry in another state. It then
				// resets every moved entry and steps the current index back, so the following Next
				// pass processes again from there.
				for (int i = presenter.StartCurrentEntryIndex;
					i < presenter.BatchInputList.Count &&
					presenter.BatchInputList[i].ProcessedState == ProcessedState.Processing;
					++i)
				{
					presenter.BatchInputList[i].ProcessedState = ProcessedState.NotProcessed;
				}
				foreach (var i in this.IndexesToMove)
					presenter.BatchInputList[i].ProcessedState = ProcessedState.NotProcessed;

				presenter.SetCurrentEntryIndexToPrevious();
			}

			// Cascaded values were persisted above, before any entry changes place.
			presenter.BatchInputList.MoveBefore(this.InsertAt, this.IndexesToMove);
			presenter.UpdateGroupHighlight();
		}
	}
}
