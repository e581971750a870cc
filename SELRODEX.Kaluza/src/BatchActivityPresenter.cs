/*
 * Connects the batch activity's sub-views to their presenters and answers drag-and-drop queries
 * for the activity. Run links four view/presenter pairs and then calls base.Run; every
 * IDropTargetAdvisor member simply forwards to the batch view.
 */
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using SELRODEX.Kaluza.UI.Worklist.Batch;

namespace SELRODEX.Kaluza
{
    public class BatchActivityPresenter : BaseActivityPresenter, IDropTargetAdvisor
    {
        public new BatchActivityView View
        {
            get { return (BatchActivityView)base.View; }
        }

        public override void Run(BaseActivity activity)
        {
            // The BatchView link is made first; the three assistive presenters below are given
            // View.BatchView.Presenter, read after this call.
            Link(new ActivityUI(Model, View.BatchView, new BatchPresenter(activity.MruManager)));
            Link(new ActivityUI(Model, View.UnconfiguredBatchAssistiveView, new BatchAssistiveViewPresenter(View.BatchView.Presenter)));
            Link(new ActivityUI(Model, View.BatchErrorView, new UI.Worklist.Batch.BatchAssistiveViewPresenter(View.BatchView.Presenter)));
            Link(new ActivityUI(Model, View.CompletedBatchAssistiveView, new BatchAssistiveViewPresenter(View.BatchView.Presenter)));
            // Base Run runs only after all four sub-UIs are linked.
            base.Run(activity);
        }

        #region IDropTargetAdvisor Interface Implementation
        /// <summary>
        /// BatchActivity registers its view with this presenter as the drop advisor, so each
        /// drag-drop query here is delegated to the batch view.
        /// </summary>
        public System.Windows.DragDropEffects IsValidDragData(IDragDropManagerEventInfo info) { return View.BatchView.IsValidDragData(info); }
        public void OnDropCompleted(IDragDropManagerEventInfo info) { View.BatchView.OnDropCompleted(info); }
        public System.Windows.Media.Visual DragVisualFeedback { get { return View.BatchView.DragVisualFeedback; } }
        public System.Windows.Media.Visual DropVisualFeedback { get { return View.BatchView.DropVisualFeedback; } }
        public System.Windows.Point DragVisualLocation { get { return View.BatchView.DragVisualLocation; } }
        public System.Windows.Point DropVisualLocation { get { return View.BatchView.DropVisualLocation; } }
        public System.Windows.UIElement AdornerLayerSource { get { return View.BatchView.AdornerLayerSource; } }
        public void OnDragEnter(IDragDropManagerEventInfo info) { View.BatchView.OnDragEnter(info); }
        public void OnDragLeave(IDragDropManagerEventInfo info) { View.BatchView.OnDragLeave(info); }
        public void DropTargetMessageLoop(IDragDropManagerEventInfo info) { View.BatchView.DropTargetMessageLoop(info); }
        #endregion
    }
}
