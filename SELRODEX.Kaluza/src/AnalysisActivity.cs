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
    /// Activity tab for analysis, which owns its own undoable analysis model, view and
    /// presenter.
    /// </summary>
    public class AnalysisActivity : BaseActivity
    {
        public AnalysisActivity()
        {
            Model = new AnalysisModel();
            ComputeEngineNotifierProxy = new ComputeEngineNotifierProxy(Model);
            View = new AnalysisActivityView();
            Presenter = new AnalysisActivityPresenter();
            Factory.Link(Model, View, Presenter);
            MruManager.MruDescription = Properties.Resources.Main_NewAnalysisListDescription;
            // The analysis tab's saved analyses, protocols and compensations join its recent files.
            MruManager.StorageModesToAccept.Add(StorageMode.Analysis);
            MruManager.StorageModesToAccept.Add(StorageMode.Protocol);
            MruManager.StorageModesToAccept.Add(StorageMode.Compensation);
            Presenter.Run(this);
        }

        public new AnalysisModel Model
        {
            get { return (AnalysisModel)base.Model; }
            private set { base.Model = value; }
        }

        public new AnalysisActivityView View
        {
            get { return (AnalysisActivityView)base.View; }
            private set { base.View = value; }
        }

        public new AnalysisActivityPresenter Presenter
        {
            get { return (AnalysisActivityPresenter)base.Presenter; }
            private set { base.Presenter = value; }
        }

        public override string DisplayName
        {
            get { return Properties.Resources.Main_Analysis_ActivityName; }
        }

        public override IEnumerable<object> ApplicationMenuItems
        {
            get { return View.AppMenuItems; }
        }

        public override ICommand MruCommand
        {
            get { return ApplicationCommands.Open; }
        }

        public override void LoadState()
        {
            MruManager.InitializeFromStringCollection(Properties.AnalysisActivityState.Default.MRU);
            View.LoadState();
            Presenter.LoadState();
        }

        public override void SaveState()
        {
            Properties.AnalysisActivityState.Default.MRU = MruManager.ConvertToStringCollection();
            View.SaveState();
            Presenter.SaveState();
            Properties.AnalysisActivityState.Default.Save();
        }

        /// <summary>
        /// Yields one concern while an entry of the worklist is modified; its save action saves
        /// the worklist as the Clear Worklist prompt's Save does.
        /// </summary>
        public override IEnumerable<ActivityCloseConcern> CloseConcerns()
        {
            if (UI.Worklist.WorklistUtilities.ContainsModifiedEntries(Model))
            {
                yield return new ActivityCloseConcern(UI.Properties.Resources.Worklist_Confirm_Header, null, () => View.WorklistView.Presenter.FileInteraction.Save(Model));
            }
        }

        public override void Activate(Window mainWindow)
        {
            AnalysisActivityCommands.AddLocalBindings(mainWindow);
            DragDropManager.RegisterDropTargetAdvisor(View, Presenter);
            base.Activate(mainWindow);
        }

        public override void Deactivate(Window mainWindow)
        {
            // Pending edits are committed and the sheet changes flushed before the bindings go.
            Keyboard.Focus(View);
            View.SheetManagerView.Presenter.CommitBooleanGateChangesAndCloseView();
            View.SheetManagerView.Presenter.FlushSheetItems();
            // The LIS export window belongs to this tab; it does not stay open over the others.
            AnalysisActivityCommands.CloseLISWindow();
            AnalysisActivityCommands.RemoveLocalBindings(mainWindow);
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
