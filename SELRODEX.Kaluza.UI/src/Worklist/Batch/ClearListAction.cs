/*
 * Batch action that empties the presenter's batch input list. When the presenter has more outputs,
 * it first asks for confirmation through a callback the caller supplies.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.LIS;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    [Serializable()]
    internal class ClearListAction : BaseBatchAction
    {
        /// <summary>
        /// The callback is not serialized with the action, so only instances built through the
        /// constructor carry it.
        /// </summary>
        [NonSerialized]
        private Func<bool> ConfirmClearBatchList;

        public ClearListAction(BatchPresenter presenter, Func<bool> confirmClearBatchList)
            : base(presenter)
        {
            if (confirmClearBatchList == null)
            {
                throw new ArgumentNullException(nameof(confirmClearBatchList));
            }

            ConfirmClearBatchList = confirmClearBatchList;
        }

        public BatchSelection Selection
        {
            get { return (BatchSelection)base.Selection; }
        }

        public override string Description
        {
            get { return BatchResources.Batch_ActionDescription_ClearBatchInputList; }
        }

        protected override void Execute(IModel model)
        {
            // The callback runs only when HasMoreOutputs is true. A false answer cancels the
            // action and leaves the list as it was.
            if (Selection.Presenter.HasMoreOutputs && !ConfirmClearBatchList.Invoke())
            {
                this.IsCanceled = true;
                return;
            }

            Selection.Presenter.BatchInputList.Clear();
        }
    }
}
