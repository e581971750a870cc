/*
 * Defines two compound actions that run through the model. ComputeAndLockDatasetAction adds a
 * NotifyComputeDatasetByTemplateAction for the given report entries and then a
 * SetQCLockSatusAction with true, so the entries are flagged for computation and then locked.
 * OnlyComputeDatasetAction adds only the notification step. Each static Execute builds its action
 * and passes it to model.Execute.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Worklist.QCReport;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.LeveyJennings.Actions
{
    [Serializable]
    public class ComputeAndLockDatasetAction:CompoundAction
    {
        /// <summary>
        /// Empty text, passed to the base constructor as the action description.
        /// </summary>
        public static string Description
        {
            get { return  ""; }
        }

        public static void Execute(IModel model, List<QCReportEntryWrapper> entry)
        {
            model.Execute(new ComputeAndLockDatasetAction(model, entry));
        }

        public ComputeAndLockDatasetAction(IModel model, List<QCReportEntryWrapper> entry)
            : base(Description)
        {
            Add(new NotifyComputeDatasetByTemplateAction(entry));
            Add(new Worklist.QCReport.SetQCLockSatusAction(model as AnalysisModel, entry, true));
        }
    }

    [Serializable]
    public class OnlyComputeDatasetAction : CompoundAction
    {
        public static string Description
        {
            get { return ""; }
        }

        public static void Execute(IModel model, List<QCReportEntryWrapper> entry)
        {
            model.Execute(new OnlyComputeDatasetAction(model, entry));
        }

        public OnlyComputeDatasetAction(IModel model, List<QCReportEntryWrapper> entry)
            : base(Description)
        {
            Add(new NotifyComputeDatasetByTemplateAction(entry));
        }
    }

}
