/*
 * Sets up the QC report tab. The constructor builds an analysis model, a notifier proxy on that
 * model, the QC view and the presenter, links the three, and only then runs the presenter with
 * this activity. LoadState and SaveState move the MRU list between the MruManager and the QC
 * report settings before the view and presenter handle their own state; the settings are saved
 * last. Activate and Deactivate add and remove the command bindings and the view's drop-target
 * registration around the base calls. CloseConcerns builds at most one prompt to save unsaved QC
 * work before the tab closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;

namespace SELRODEX.Kaluza
{
    /// <summary>
    /// Activity tab for QC reports, which owns its own analysis model, view and presenter; the
    /// Mainframe keeps at most one.
    /// </summary>
    public class QCReportActivity : BaseActivity
    {
        public QCReportActivity()
        {
            Model = new AnalysisModel(false, true);
            ComputeEngineNotifierProxy = new ComputeEngineNotifierProxy(Model);
            View = new QCReportActivityView();
            Presenter = new QCReportActivityPresenter();
            // Presenter.Run comes after the link and the MRU description are set, so it sees a
            // fully built activity.
            Factory.Link(Model, View, Presenter);
            // Unlike the analysis tab, no storage modes are added to StorageModesToAccept here.
            MruManager.MruDescription = Properties.Resources.Main_QCReport_MruDescription;
            Presenter.Run(this);
        }

        public new AnalysisModel Model
        {
            get { return (AnalysisModel)base.Model; }
            private set { base.Model = value; }
        }

        public new QCReportActivityView View
        {
            get { return (QCReportActivityView)base.View; }
            private set { base.View = value; }
        }

        public new QCReportActivityPresenter Presenter
        {
            get { return (QCReportActivityPresenter)base.Presenter; }
            private set { base.Presenter = value; }
        }

        public override string DisplayName
        {
            get { return Properties.Resources.Main_QCReport_ActivityName; }
        }

        public override IEnumerable<object> ApplicationMenuItems
        {
            get { return View.AppMenuItems; }
        }

        public override ICommand MruCommand
        {
            // Choosing a recent file runs OpenQCDataFiles rather than ApplicationCommands.Open.
            get { return CommonCommands.OpenQCDataFiles; }
        }

        /// <summary>
        /// As the batch tab does: a single modified QC report or QC template is offered its save;
        /// modified entries otherwise save the whole QC report.
        /// </summary>
        public override IEnumerable<ActivityCloseConcern> CloseConcerns()
        {
            // Being inside an iterator, this line runs on the first MoveNext and not when
            // CloseConcerns is called; the captured object is what the save lambdas use later.
            UI.Worklist.FileInteraction fileInteraction = View.WorklistView.Presenter.FileInteraction;
            // The single-entry cases are tested before the general one so that a lone modified
            // entry gets its own message. For example, one modified composite leads to SaveQCR,
            // one modified protocol leads to SaveAsProtocol, and two entries with one modified
            // fall to the last branch. One unmodified entry yields nothing.
            if (Model.Worklist.Count == 1 && Model.Worklist[0].IsModified && Model.Worklist[0].IsComposite())
            {
                // QCInputList is read when the save action runs, not when the concern is built.
                yield return new ActivityCloseConcern(UI.Properties.QCReportResources.QCReport_ConfirmClose_UnsavedComposite, UI.Properties.Resources.Worklist_DialogTitle_SaveQCReport, () => fileInteraction.SaveQCR(Model, View.WorklistView.Presenter.QCInputList));
            }
            else if (Model.Worklist.Count == 1 && Model.Worklist[0].IsModified && Model.Worklist[0].IsProtocol())
            {
                yield return new ActivityCloseConcern(UI.Properties.QCReportResources.QCReport_ConfirmClose_UnsavedProtocol, UI.Properties.Resources.Worklist_DialogTitle_SaveProtocol, () => fileInteraction.SaveAsProtocol(Model, true));
            }
            else if (UI.Worklist.WorklistUtilities.ContainsModifiedEntries(Model))
            {
                // Any other modified worklist saves the whole QC report through the same SaveQCR
                // call as a lone composite does.
                yield return new ActivityCloseConcern(UI.Properties.QCReportResources.QCReport_ConfirmClose_UnsavedQC, UI.Properties.Resources.Worklist_DialogTitle_SaveQCReport, () => fileInteraction.SaveQCR(Model, View.WorklistView.Presenter.QCInputList));
            }
        }

        /// <summary>
        /// This is true whatever the worklist holds.
        /// </summary>
        public override bool AllowsActivityClose
        {
            get { return true; }
        }

        /// <summary>
        /// Restores the MRU list from the QC report settings, then the view and presenter state.
        /// </summary>
        public override void LoadState()
        {
            MruManager.InitializeFromStringCollection(Properties.QCReportActivityState.Default.MRU);
            View.LoadState();
            Presenter.LoadState();
        }

        public override void SaveState()
        {
            // The MRU list is stored first so that the Save call at the end writes it with the
            // rest.
            Properties.QCReportActivityState.Default.MRU = MruManager.ConvertToStringCollection();
            View.SaveState();
            Presenter.SaveState();
            Properties.QCReportActivityState.Default.Save();
        }

        public override void Activate(Window mainWindow)
        {
            // The bindings and the drop-target registration are added before base.Activate;
            // Deactivate removes them in the same order.
            QCReportActivityCommands.AddLocalBindings(mainWindow);
            DragDropManager.RegisterDropTargetAdvisor(View, Presenter);
            base.Activate(mainWindow);
        }

        public override void Deactivate(Window mainWindow)
        {
            QCReportActivityCommands.RemoveLocalBindings(mainWindow);
            DragDropManager.UnregisterDropTargetAdvisor(View);
            base.Deactivate(mainWindow);
        }

        protected override void Dispose(bool disposing)
        {
            // DisposeLinkedParts runs only on an explicit Dispose and not on the finalizer path.
            if (disposing)
            {
                DisposeLinkedParts();
            }
            base.Dispose(disposing);
        }
    }
}
