/*
 * Marks sheets of the single worklist entry's protocol as QC template plot sheets. The change runs
 * through the model as an action built from a QC report selection on the QCReport ribbon tab.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    /// <summary>
    /// Action that updates the computation setting in worklist protocol to change which QCPlotsheet will be computed.
    /// </summary>
    [Serializable]
    public class CreateQCContainerFromSelectedAction : BaseAction
    {
        private ContainerType ContainerType;

        public static void Execute(AnalysisModel model, QCReportPresenter presenter)
        {
            if (model == null)
                throw new ArgumentNullException("model");
            if (presenter == null)
                throw new ArgumentNullException("presenter");

            // Each call builds a new selection tied to the given presenter.
            var selection = new QCReportSelection(presenter, RibbonTabType.QCReport);
            model.Execute(new CreateQCContainerFromSelectedAction(selection));
        }

        public CreateQCContainerFromSelectedAction(QCReportSelection selection) : base(selection)
        { }

        public override string Description
        {
            get
            {
                return String.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    Properties.Resources.Worklist_ActionDescription_CreateContainerFromSelected,
                    ContainerType.Description());
            }
        }

        public override bool ModifyWorklistEntryIgnoresActionSelection
        {
            get
            {
                return true;
            }
        }

        protected override void Execute(IModel model)
        {
            this.Execute(WorklistUtilities.GetAnalysisModel(model));
        }
        /// <summary>
        /// Both Execute overloads resolve the analysis model through WorklistUtilities. With no
        /// worklist entries, or with more than one, the action changes nothing.
        /// </summary>
        private void Execute(AnalysisModel model)
        {
            var analysisModel = WorklistUtilities.GetAnalysisModel(model);

            // Work only for one worklist item case
            if (analysisModel.Worklist.Count == 1)
            {
                // The lone entry is marked selected before its sheets are changed.
                var worklistEntry = analysisModel.Worklist[0];
                worklistEntry.IsSelected = true;

                // Every sheet that is not already a QC plot sheet becomes a QC template plot
                // sheet. QC plot sheets keep their flags, and this action never clears the flag on
                // any sheet.
                foreach (var sheet in worklistEntry.Protocol.Sheets)
                {
                    if (!sheet.IsQCPlotSheet)
                    {
                        sheet.IsQCTemplatePlotSheet = true;
                    }
                }
            }
        }
    }
}
