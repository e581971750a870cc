/*
 * Hosts the batch analysis activity: the constructor builds an AnalysisModel, a compute-engine
 * notifier proxy over it, the view and the presenter, links them through Factory and sets up the
 * MRU list before starting the presenter. LoadState and SaveState move the MRU list and the view
 * and presenter state to and from per-user settings. CloseConcerns reports unprocessed batch
 * outputs and an unsaved single worklist input, offering save callbacks that go through the batch
 * view's file interaction. Activate and Deactivate add and remove main-window command bindings and
 * drag-drop registration, and Dispose unlinks before releasing view, proxy and model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Worklist;
using SELRODEX.Kaluza.UI.Worklist.Batch;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza
{
    public class BatchActivity : BaseActivity
    {
        public BatchActivity()
        {
            Model = new AnalysisModel(false);
            // The proxy is tied to this activity's model and is disposed before the model in
            // Dispose.
            ComputeEngineNotifierProxy = new ComputeEngineNotifierProxy(Model);
            View = new BatchActivityView();
            Presenter = new BatchActivityPresenter();
            Factory.Link(Model, View, Presenter);
            MruManager.MruDescription = Properties.Resources.Main_Batch_MruDescription;
            MruManager.StorageModesToAccept.Add(StorageMode.Database);
            // Run comes last because the presenter passes this activity's MruManager, configured
            // just above, into its BatchPresenter.
            Presenter.Run(this);
        }

        /// <summary>
        /// Hides the base Model with a typed view of the same slot; the cast assumes base.Model
        /// holds an AnalysisModel, and a null value reads back as null, which the checks in Dispose
        /// depend on.
        /// </summary>
        public new AnalysisModel Model
        {
            get { return (AnalysisModel)base.Model; }
            private set { base.Model = value; }
        }

        public new BatchActivityView View
        {
            get { return (BatchActivityView)base.View; }
            private set { base.View = value; }
        }

        public new BatchActivityPresenter Presenter
        {
            get { return (BatchActivityPresenter)base.Presenter; }
            private set { base.Presenter = value; }
        }

        public override string DisplayName
        {
            get { return Properties.Resources.Main_Batch_ActivityName; }
        }

        public override IEnumerable<object> ApplicationMenuItems
        {
            get { return this.View.AppMenuItems; }
        }

        public override IEnumerable<object> QatMenuItems
        {
            // Null means this activity adds no quick-access items.
            get { return null; }
        }

        public override ICommand MruCommand
        {
            get { return CommonCommands.OpenBatchAnalysisTemplate; }
        }

        /// <summary>
        /// Restores member variables from user config for state restoration
        /// </summary>
        public override void LoadState()
        {
            MruManager.InitializeFromStringCollection(Properties.BatchActivityState.Default.MRU);
            View.LoadState();
            Presenter.LoadState();
        }

        /// <summary>
        /// Saves member variables to user config for state restoration
        /// </summary>
        public override void SaveState()
        {
            // The MRU list is written back first so the final Save persists it along with the rest
            // of this settings object.
            Properties.BatchActivityState.Default.MRU = MruManager.ConvertToStringCollection();
            View.SaveState();
            Presenter.SaveState();
            // Save runs after the view and presenter have stored their state.
            Properties.BatchActivityState.Default.Save();
        }

        /// <summary>
        /// An iterator: none of these checks runs until the caller enumerates, so they reflect the
        /// state at that moment; no concern is yielded when nothing is pending.
        /// </summary>
        public override IEnumerable<ActivityCloseConcern> CloseConcerns()
        {
            //Ensure Batch Output Files in Complete tab are saved before closing the activity.
            if (View.BatchView.Presenter.HasMoreOutputs)
            {
                // A warning only: no dialog title and no save action are supplied.
                yield return new ActivityCloseConcern(UI.Properties.BatchResources.Batch_ConfirmClose_UnprocessedDataSets, null, null);
            }

            //Ensure the inputs are saved before closing.
            if (Model.Worklist.Count == 1 && Model.Worklist[0].IsModified)
            {
                // Composite is tested before protocol, so an item that is both is offered the
                // composite save.
                if (Model.Worklist[0].IsComposite())
                {
                    // The callback's bool result is the outcome of the save dialog invoked through
                    // the batch view's file interaction.
                    yield return new ActivityCloseConcern(UI.Properties.BatchResources.Batch_ConfirmClose_UnsavedComposite, UI.Properties.Resources.Worklist_DialogTitle_SaveComposite, () => SaveCompositeActionForCloseConcern());
                }
                else if (Model.Worklist[0].IsProtocol())
                {
                    yield return new ActivityCloseConcern(UI.Properties.BatchResources.Batch_ConfirmClose_UnsavedProtocol, UI.Properties.Resources.Worklist_DialogTitle_SaveProtocol, () => SaveProtocolActionForCloseConcern());
                }
            }
        }

        public override bool AllowsActivityClose
        {
            get { return true; }
        }

        public override void Activate(Window mainWindow)
        {
            // Bindings and drop registration are added before base.Activate and removed before
            // base.Deactivate, keeping the two methods mirrored.
            BatchActivityCommands.AddLocalBindings(mainWindow);
            DragDropManager.RegisterDropTargetAdvisor(View, Presenter);
            base.Activate(mainWindow);
        }

        public override void Deactivate(Window mainWindow)
        {
            // Focus moves to the view, then pending gate changes are committed and sheet items
            // flushed, all while the view is still registered and bound.
            Keyboard.Focus(View);
            View.SheetManagerView.Presenter.CommitBooleanGateChangesAndCloseView();
            View.SheetManagerView.Presenter.FlushSheetItems();
            BatchActivityCommands.RemoveLocalBindings(mainWindow);
            DragDropManager.UnregisterDropTargetAdvisor(View);
            base.Deactivate(mainWindow);
        }

        public override void HandleActivitySelectionError(KaluzaException ex)
        {
            //Error while computing an output happens, resets the color/gate selection in Batch View.
            BatchProcessor.Process(this.View.BatchView.Presenter, BatchProcessType.LoadFirstCompInput, false);
            base.HandleActivitySelectionError(ex);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unlink runs first, while View and Presenter are still set, since both are
                // cleared below.
                Factory.Unlink(View, Presenter);

                if (View != null)
                {
                    View.Dispose();
                    View = null;
                }

                if (ComputeEngineNotifierProxy != null)
                {
                    ComputeEngineNotifierProxy.Dispose();
                    ComputeEngineNotifierProxy = null;
                }

                if (Model != null)
                {
                    Model.Dispose();
                    Model = null;
                }

                // The presenter is only dropped, not disposed, here.
                Presenter = null;
            }
            base.Dispose(disposing);
        }

        private Boolean SaveCompositeActionForCloseConcern()
        {
            // Returns the result of the composite save so the close concern can act on it.
            return (View.BatchView.Presenter.FileInteraction.SaveAsComposite(this.Model, true));
        }

        private Boolean SaveProtocolActionForCloseConcern()
        {
            return (View.BatchView.Presenter.FileInteraction.SaveAsProtocol(this.Model, true));
        }
    }
}
