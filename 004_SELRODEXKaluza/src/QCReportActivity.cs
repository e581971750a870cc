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
            Factory.Link(Model, View, Presenter);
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
            get { return CommonCommands.OpenQCDataFiles; }
        }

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
            Properties.QCReportActivityState.Default.MRU = MruManager.ConvertToStringCollection();
            View.SaveState();
            Presenter.SaveState();
            Properties.QCReportActivityState.Default.Save();
        }

        public override void Activate(Window mainWindow)
        {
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
            if (disposing)
            {
                DisposeLinkedParts();
            }
            base.Dispose(disposing);
        }
    }
}
