/*
 * Batch action that drops the presenter's cascaded values by setting its store to null; its
 * description comes from the batch resources.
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
    internal class ClearCascadedValuesAction : BaseBatchAction
    {
        public ClearCascadedValuesAction(BatchPresenter presenter)
            : base(presenter)
        {
        }

        public BatchSelection Selection
        {
            get { return (BatchSelection)base.Selection; }
        }

        public override string Description
        {
            get { return BatchResources.Batch_ActionDescription_ClearCascaded; }
        }

        protected override void Execute(IModel model)
        {
            // The store lives on the presenter reached through the selection, so nothing in the
            // analysis model is touched here.
            Selection.Presenter.CascadedValuesStore = null;
        }
    }
}
