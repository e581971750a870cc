/*
 * Loads an analysis template as one compound action. In order, it clears the worklist, opens the
 * file and appends its first entry, clears cascaded values and the selected data set component,
 * selects entry 0 and resets the batch. Unless the action ends canceled, batch processing then
 * starts with the next entry.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    [Serializable]
    public sealed class OpenAnalysisTemplateAction : BaseBatchCompoundAction
    {
        public override bool ModifiesWorklistEntry
        {
            get
            {
                return false;
            }
        }

        public static void Execute(BatchPresenter presenter, string fileName, Action<Exception> displayUnloadableFiles)
        {
            if (presenter == null)
                throw new ArgumentNullException("presenter");

            var action = new OpenAnalysisTemplateAction(presenter, fileName, displayUnloadableFiles);
            presenter.Model.Execute(action);
            if (!action.IsCanceled)
                BatchProcessor.Process(presenter, BatchProcessType.Next, false); // will wait, then plot
        }

        private OpenAnalysisTemplateAction(
            BatchPresenter presenter,
            string fileName,
            Action<Exception> displayUnloadableFiles) :
            base(BatchResources.Batch_ActionDescription_OpenAnalysisTemplate)
        {
            // Clearing comes before the append so that the opened entry is at index 0, which the
            // selection step below addresses.
            this.Add(new ClearWorklistAction());
            this.Add(new OpenAndAppendFirstEntryAction(presenter, fileName, displayUnloadableFiles));
            this.Add(new ClearCascadedValuesAction(presenter));
            this.Add(new ClearSelectedComponentAction(WorklistUnit.DataSet, true));
            this.Add(new SetWorklistSelectionAction(new int[]{0}, null));
            this.Add(new ResetAction(presenter));
        }
    }
}
