using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Pane;
using SELRODEX.Kaluza.UI.Worklist;
using SELRODEX.Kaluza.UI.Worklist.Batch;

namespace SELRODEX.Kaluza
{
    /// <summary>
    /// The batch tab: the batch list in the left pane and, in the output column, the sheets
    /// while a batch is processing, or the assistive view of an unconfigured or completed
    /// batch.</summary>
    public class BatchActivityView : BaseActivityView
    {
        public BatchActivityView()
        {
            PaneLeft.SetElements(new Element(Properties.Resources.Main_Batch_BatchView, new Size(235, 190), new Size(235, 400), BatchView));
            AddToOutputColumn(UnconfiguredBatchAssistiveView);
            AddToOutputColumn(BatchErrorView);
            AddToOutputColumn(CompletedBatchAssistiveView);

            // The application menu opens data sets into the batch list (Open, which the empty
            // list's prompt calls Browse), opens and saves the batch template (its protocol or
            // composite, as the save handler reads the Protocol parameter), and prints the
            // processed sheets.
            _AppMenuItems.Add(CreateMenuItem(UI.Properties.Resources.Common_Open, ApplicationCommands.Open, null));
            _AppMenuItems.Add(CreateMenuItem(Properties.Resources.Main_Batch_OpenTemplate, CommonCommands.OpenBatchAnalysisTemplate, null));
            _AppMenuItems.Add(CreateMenuItem(Properties.Resources.Main_Batch_Save_Template, ApplicationCommands.SaveAs, ApplicationMenuParameter.Protocol));
            _AppMenuItems.Add(CreateMenuItem(Properties.Resources.Main_PrintHeader, ApplicationCommands.Print, null));
        }

        public IEnumerable<object> AppMenuItems
        {
            get { return _AppMenuItems; }
        }

        public BatchView BatchView
        {
            get { return _BatchView; }
        }

        public UnconfiguredBatchAssistiveView UnconfiguredBatchAssistiveView
        {
            get { return _UnconfiguredBatchAssistiveView; }
        }

        public BatchErrorView BatchErrorView
        {
            get { return _BatchErrorView; }
        }

        public CompletedBatchAssistiveView CompletedBatchAssistiveView
        {
            get { return _CompletedBatchAssistiveView; }
        }

        /// <summary>
        /// The batch presenter is linked after this view, so until then the batch counts as
        /// unconfigured.</summary>
        protected override void UpdateVisibilitiesAndSizes()
        {
            base.UpdateVisibilitiesAndSizes();

            var state = !BatchView.IsMVPLinked ? BatchActivityState.Unconfigured : BatchView.Presenter.BatchActivityState;
            ShowInOutputColumn(state == BatchActivityState.Unconfigured ? UnconfiguredBatchAssistiveView
                             : state == BatchActivityState.Complete ? CompletedBatchAssistiveView
                             : (UIElement)SheetManagerView);
            // The errors of the batch show at the foot of the output column; their text is hidden
            // while the batch has none.
            BatchErrorView.Visibility = Visibility.Visible;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _BatchView.Dispose();
                _UnconfiguredBatchAssistiveView.Dispose();
                _BatchErrorView.Dispose();
                _CompletedBatchAssistiveView.Dispose();
            }

            base.Dispose(disposing);
        }

        private readonly List<object> _AppMenuItems = new List<object>();
        private readonly BatchView _BatchView = new BatchView();
        private readonly UnconfiguredBatchAssistiveView _UnconfiguredBatchAssistiveView = new UnconfiguredBatchAssistiveView();
        private readonly BatchErrorView _BatchErrorView = new BatchErrorView();
        private readonly CompletedBatchAssistiveView _CompletedBatchAssistiveView = new CompletedBatchAssistiveView();
    }
}
