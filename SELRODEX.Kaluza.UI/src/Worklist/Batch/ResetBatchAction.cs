/*
 * Resets the batch as one compound action: in order, it persists cascaded values, clears the
 * selected data set component and resets the batch. Processing then restarts with the next entry.
 * There is no cancel check, so this runs after every reset.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
	[Serializable]
	public sealed class ResetBatchAction : BaseBatchCompoundAction
	{
		public static void Execute(BatchPresenter presenter)
		{
			presenter.Model.Execute(new ResetBatchAction(presenter));
			BatchProcessor.Process(presenter, BatchProcessType.Next, false); // will wait, then plot
		}

		private ResetBatchAction(BatchPresenter presenter) :
			base(BatchResources.Batch_ActionDescription_ResetBatch)
		{
			this.Add(new PersistCascadedValuesAction(presenter));
			this.Add(new ClearSelectedComponentAction(WorklistUnit.DataSet, true));
			this.Add(new ResetAction(presenter));
		}
	}
}
