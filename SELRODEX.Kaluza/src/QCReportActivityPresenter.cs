/*
 * Drives the QC report activity. On Run it links the worklist, empty-selection and hardware
 * configuration views to their presenters. It meets the drag-and-drop target contract by
 * forwarding every call to the worklist view. It also opens a file passed on the command line,
 * deferred through the dispatcher and guarded by the shared QCReportCommands.IsOpeningFile flag,
 * so a file arriving while another is opening is reported in a message box instead of opened.
 */
namespace SELRODEX.Kaluza {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Media;
    using SELRODEX.Kaluza.UI.Common;
    using SELRODEX.Kaluza.UI.Common.DragDropUtilities;

    public class QCReportActivityPresenter : BaseActivityPresenter,IDropTargetAdvisor {
        public QCReportActivityView View { get { return (QCReportActivityView)base.View; } }

        public override void Run(SELRODEX.Kaluza.UI.Common.BaseActivity activity) {
             base.Run(activity);
                // The worklist presenter is built with the activity's MRU manager.
                Link(new ActivityUI(Model, View.WorklistView, new SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportPresenter(activity.MruManager)));
                // The assistive presenter is handed the worklist view's presenter, so the
                // empty-selection pane works from the worklist's presenter.
                Link(new ActivityUI(Model, View.EmptySelectionView, new SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportAssistiveViewPresenter(View.WorklistView.Presenter)));
                Link(new ActivityUI(Model, View.HardwareConfigurationView, new SELRODEX.Kaluza.UI.Pane.Hardware.HardwareParameterPresenter()));
        }

        #region IDropTargetAdvisor implement
        /// <summary>
        /// All drag-and-drop members delegate to the worklist view, so a drop on this activity
        /// behaves exactly like a drop on the worklist.
        /// </summary>
        public DragDropEffects IsValidDragData(IDragDropManagerEventInfo info) {
            return View.WorklistView.IsValidDragData(info);
        }

        public void OnDropCompleted(IDragDropManagerEventInfo info) {
            View.WorklistView.OnDropCompleted(info);
        }

        public Visual DragVisualFeedback { get { return View.WorklistView.DragVisualFeedback; } }
        public Visual DropVisualFeedback { get { return View.WorklistView.DropVisualFeedback; } }

        public Point DragVisualLocation { get { return View.WorklistView.DragVisualLocation; } }

        public Point DropVisualLocation { get { return View.WorklistView.DropVisualLocation; } }

        public UIElement AdornerLayerSource { get { return View.WorklistView.AdornerLayerSource; } }

        public void OnDragEnter(IDragDropManagerEventInfo info) {
            View.WorklistView.OnDragEnter(info);
        }

        public void OnDragLeave(IDragDropManagerEventInfo info) {
            View.WorklistView.OnDragLeave(info);
        }

        public void DropTargetMessageLoop(IDragDropManagerEventInfo info) {
            View.WorklistView.DropTargetMessageLoop(info);
        }
        #endregion IDropTargetAdvisor

        public void ProcessCommandLineFiles(IList<string> files) {
            // Only the first path is used, and null or an empty list does nothing. For example,
            // ["a.qcr", "b.qcr"] opens only a.qcr.
            if(files != null && files.Count > 0) {
                string fileName = files[0].ToString();
                // The open is deferred at Background priority, so it runs after pending
                // higher-priority dispatcher work.
                View.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background, (Action)(() => {
                    //If a file is opening currently, report this file instead of opening it.
                    if(SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.IsOpeningFile) {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal, (Action<string>)((f) => {
                            ShowMessage(f);
                        }), fileName);
                    } else {
                        // The flag is raised before opening, so a file arriving in the meantime
                        // takes the message branch above.
                        SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.IsOpeningFile = true;
                        Mainframe mf = System.Windows.Application.Current.MainWindow as Mainframe;
                        if(mf != null) {
                            // The selected activity is remembered so it can be reselected after
                            // the open.
                            BaseActivity previousActivity = mf.SelectedActivity;
                            if(SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.CanExecuteOpen(View.WorklistView)) {
                                SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.ExecuteOpen(View.WorklistView, fileName);
                            } else {
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.Normal, (Action<string>)((f) => {
                                    ShowMessage(f);
                                }), fileName);
                            }
                            // Restore to previous Activity.
                            View.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() => mf.SelectActivity(previousActivity)));
                            // The flag is cleared as soon as ExecuteOpen returns, before the
                            // queued restore runs.
                            SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.IsOpeningFile = false;
                        }
                    }
                }));
            }
        }

        private static void ShowMessage(string file) {
            StringBuilder message = new StringBuilder();
            message.Append(SELRODEX.Kaluza.Properties.Resources.Main_OpenMultiQCRFlieError);
            message.AppendLine();
            message.Append(file);

            // The message is the resource text, a line break, then the file path; its owner is the
            // main window, or null when no Application exists.
            ThemedMessageBox.ShowInfoMessage((System.Windows.Application.Current == null) ? null : System.Windows.Application.Current.MainWindow, message.ToString());
        }
    }
}
