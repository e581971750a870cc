using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using SELRODEX.Kaluza.UI.Worklist;

namespace SELRODEX.Kaluza
{
    /// <summary>
    /// Presenter for the analysis tab: links the worklist after the panes and the sheet
    /// manager, and opens the files given on the command line. Drops anywhere on the tab are
    /// forwarded to the worklist view, as the QC report tab does.</summary>
    public class AnalysisActivityPresenter : BaseActivityPresenter, IDropTargetAdvisor
    {
        public new AnalysisActivityView View
        {
            get { return (AnalysisActivityView)base.View; }
        }

        public override void Run(BaseActivity activity)
        {
            base.Run(activity);
            Link(new ActivityUI(Model, View.WorklistView, new WorklistPresenter(activity.MruManager)));
        }

        #region IDropTargetAdvisor
        public DragDropEffects IsValidDragData(IDragDropManagerEventInfo info) { return View.WorklistView.IsValidDragData(info); }
        public void OnDropCompleted(IDragDropManagerEventInfo info) { View.WorklistView.OnDropCompleted(info); }
        public Visual DragVisualFeedback { get { return View.WorklistView.DragVisualFeedback; } }
        public Visual DropVisualFeedback { get { return View.WorklistView.DropVisualFeedback; } }
        public Point DragVisualLocation { get { return View.WorklistView.DragVisualLocation; } }
        public Point DropVisualLocation { get { return View.WorklistView.DropVisualLocation; } }
        public UIElement AdornerLayerSource { get { return View.WorklistView.AdornerLayerSource; } }
        public void OnDragEnter(IDragDropManagerEventInfo info) { View.WorklistView.OnDragEnter(info); }
        public void OnDragLeave(IDragDropManagerEventInfo info) { View.WorklistView.OnDragLeave(info); }
        public void DropTargetMessageLoop(IDragDropManagerEventInfo info) { View.WorklistView.DropTargetMessageLoop(info); }
        #endregion

        /// <summary>
        /// Opens the files into the worklist once the window has finished its startup work; a
        /// null or empty list opens nothing.</summary>
        public void ProcessCommandLineFiles(IList<string> files)
        {
            if (files != null && files.Count > 0)
            {
                View.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => WorklistCommands.ExecuteOpen(View.WorklistView, files)));
            }
        }
    }
}
