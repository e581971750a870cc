/*
 * Connects the QC Report commands to WPF routed command handling. Two static lists hold one
 * CommandBinding per command and a Ctrl+S input binding; AddLocalBindings attaches them to an
 * element and RemoveLocalBindings detaches them. Each handler resolves the sender to the main
 * window's selected QC report activity. It then passes that activity's worklist view, worklist
 * presenter or model to the matching QCReportCommands method. Execute handlers return focus to the
 * main window, and every handler marks the event handled so routing stops at the element holding
 * these bindings.
 */
namespace SELRODEX.Kaluza {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using SELRODEX.Kaluza.UI.Common;
    using SELRODEX.Kaluza.UI.Worklist.QCReport;
    using System.Windows.Controls;

    /// <summary>
    /// This class provides support command bindings for the QC Report activity.
    /// </summary>
    public static class QCReportActivityCommands {
        #region Public methods

        /// <summary>
        /// Provides a way to include the QC Report commands with any user control that he
        /// wants them to work with.
        /// </summary>
        /// <param name="uiElement">
        /// Target user control which the QC Report commands should apply to.
        /// </param>
        public static void AddLocalBindings(UIElement uiElement) {
            // The same static binding instances are shared by every element passed in; no
            // per-element copies are created.
            uiElement.CommandBindings.AddRange(_LocalCommandBindings);
            uiElement.InputBindings.AddRange(_LocalInputBindings);
        }

        /// <summary>
        /// Reciprocal of AddLocalBindings; removes commands when this user control is no longer
        /// needed.
        /// </summary>
        /// <param name="uiElement">
        /// Target user control from which commands should be removed.
        /// </param>
        public static void RemoveLocalBindings(UIElement uiElement) {
            // Removal matches by reference against the shared instances in the static lists, so it
            // only undoes bindings that came from these same lists.
            foreach(CommandBinding commandBinding in _LocalCommandBindings) uiElement.CommandBindings.Remove(commandBinding);
            foreach(InputBinding input in _LocalInputBindings) uiElement.InputBindings.Remove(input);
        }
        #endregion Public methods

        /// <summary>
        /// Every handler starts here, CanExecute handlers included. The sender must be the
        /// Mainframe itself and its selected activity a QCReportActivity, otherwise
        /// InvalidOperationException is thrown instead of the command simply being disabled.
        /// </summary>
        private static QCReportActivity GetQCReportActivity(object sender) {
            Mainframe mainWindow = sender as Mainframe;
            if(mainWindow == null) throw new InvalidOperationException();

            QCReportActivity qActivity = mainWindow.SelectedActivity as QCReportActivity;
            if(qActivity == null) throw new InvalidOperationException();
            return qActivity;
        }

        #region Command CanExecute/Execute/Bindings -- OpenQCProtocolTemplate

        private static void CanExecuteOpenQCProtocolTemplate(object sender, CanExecuteRoutedEventArgs e) {
            QCReportActivity qActivity = GetQCReportActivity(sender);
            // Enabled state comes from the worklist presenter rather than from the model.
            e.CanExecute = SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.CanExecuteOpenQCProtocolTemplate(qActivity.View.WorklistView.Presenter);
            e.Handled = true;
        }

        private static void CanExecuteOpenQCDataFiles(object sender, CanExecuteRoutedEventArgs e) {
            QCReportActivity qActivity = GetQCReportActivity(sender);
            // Reuses the open-files check; this handler backs ApplicationCommands.Open in the
            // binding list below.
            e.CanExecute = SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.CanExecuteOpenFilesToQCReportProcess(qActivity.View.WorklistView.Presenter);
            e.Handled = true;
        }

        private static void CanExecuteOpen(object sender, CanExecuteRoutedEventArgs e) {
            QCReportActivity qActivity = GetQCReportActivity(sender);
            // Unlike the presenter-based checks, this one is given the whole worklist view.
            e.CanExecute = SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.CanExecuteOpen(qActivity.View.WorklistView);
            e.Handled = true;
        }

        private static void ExecuteOpenQCProtocolTemplate(object sender, ExecutedRoutedEventArgs e) {
            QCReportActivity qActivity = GetQCReportActivity(sender);
            // A command parameter that is not a string reaches the open call as null.
            SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.ExecuteOpenQCProtocolTemplate(qActivity.View.WorklistView.Presenter, e.Parameter as string);
            // Focus goes back to the main window after the open call returns.
            WindowUtilities.FocusMainframeWindow();
            e.Handled = true;
        }
        #endregion Command CanExecute/Execute/Bindings -- OpenQCProtocolTemplate

        #region Command CanExecute/Execute/Bindings -- Print
        private static void ExecutePrint(object sender, ExecutedRoutedEventArgs e) {
            QCReportActivity currActivity = GetQCReportActivity(sender);
            // Pending text box edits on the sender are committed before the model is printed.
            CommonCommands.CommitTextBoxChanges(sender as System.Windows.DependencyObject);
            // The parameter picks the print job; null or anything that is not a PrintJobType falls
            // back to Report. For example, a Print command sent with no parameter prints
            // PrintJobType.Report.
            PrintJobType printOut = e.Parameter is PrintJobType ? (PrintJobType)e.Parameter : PrintJobType.Report;
            SELRODEX.Kaluza.UI.Worklist.WorklistProcessor.PrintSheets(currActivity.View.Model, printOut);
            WindowUtilities.FocusMainframeWindow();
            e.Handled = true;
        }


        private static void CanExecutePrint(object sender, CanExecuteRoutedEventArgs e) {
            QCReportActivity analysisActivity = GetQCReportActivity(sender);
            // Uses the same defaulting as ExecutePrint, so enablement and execution agree on the
            // job type; the job type then decides whether the model has sheet output to enable.
            PrintJobType printOut = e.Parameter is PrintJobType ? (PrintJobType)e.Parameter : PrintJobType.Report;
            e.CanExecute = printOut.EnableSheetOutput(analysisActivity.View.Model);
            e.Handled = true;
        }
        #endregion Command CanExecute/Execute/Bindings -- Print


        #region Command CanExecute/Execute/Bindings -- OpenQCDataFile
        private static void ExecuteOpenQCDataFiles(object sender, ExecutedRoutedEventArgs e) {
            QCReportActivity activity = GetQCReportActivity(sender);
            // Bound to ApplicationCommands.Open; passes the parameter as a file path string, or
            // null when it is not a string.
            SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.ExecuteOpenFilesToQCReportProcess(activity.View.WorklistView.Presenter, e.Parameter as string);
            WindowUtilities.FocusMainframeWindow();
            e.Handled = true;
        }
        private static void ExecuteOpen(object sender, ExecutedRoutedEventArgs e) {
            QCReportActivity activity = GetQCReportActivity(sender);
            // Bound to CommonCommands.OpenQCDataFiles; works on the worklist view rather than on
            // its presenter.
            SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.ExecuteOpen(activity.View.WorklistView, e.Parameter as string);
            WindowUtilities.FocusMainframeWindow();
            e.Handled = true;
        }
        #endregion

        #region Command CanExecute/Execute/Bindings -- OpenQCDataFile
        private static void CanExecuteOpenFilesToQCReportProcess(object sender, CanExecuteRoutedEventArgs e) {
            QCReportActivity activity = GetQCReportActivity(sender);
            // Same presenter-based check as CanExecuteOpenQCDataFiles.
            e.CanExecute = SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.CanExecuteOpenFilesToQCReportProcess(activity.View.WorklistView.Presenter);
            e.Handled = true;
        }

        private static void ExecuteOpenFilesToQCReportProcess(object sender, ExecutedRoutedEventArgs e) {
            QCReportActivity activity = GetQCReportActivity(sender);
            SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.ExecuteOpenFilesToQCReportProcess(activity.View.WorklistView.Presenter, e.Parameter as string);
            WindowUtilities.FocusMainframeWindow();
            e.Handled = true;
        }
        #endregion

        #region Command CanExecute/Execute/Bindings -- ValidationSaveAsQCR

        private static void CanExecuteSaveAsQCR(object sender, CanExecuteRoutedEventArgs e) {
            QCReportActivity qActivity = GetQCReportActivity(sender);
            // Save As is enabled from the model alone.
            e.CanExecute = SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.CanExecuteSaveAs(qActivity.View.Model);
            e.Handled = true;
        }

        private static void CanExecuteSaveQCR(object sender, CanExecuteRoutedEventArgs e) {
            QCReportActivity qActivity = GetQCReportActivity(sender);
            // Save shares the Save As check, so Save and Save As are enabled or disabled together.
            e.CanExecute = SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.CanExecuteSaveAs(qActivity.View.Model);
            e.Handled = true;
        }

        private static void CanExecuteSaveAsQCProtocol(object sender, CanExecuteRoutedEventArgs e) {
            QCReportActivity qActivity = GetQCReportActivity(sender);
            // Protocol export also needs the presenter's currently selected QC input list.
            e.CanExecute = SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.CanExecuteSaveAsProtocol(qActivity.View.Model, qActivity.View.WorklistView.Presenter.QCInputList.SelectedList);
            e.Handled = true;
        }

        private static void ExecuteSaveAsQCR(object sender, ExecutedRoutedEventArgs e) {
            QCReportActivity qActivity = GetQCReportActivity(sender);
            // Pending text box edits are committed before the save reads the model.
            CommonCommands.CommitTextBoxChanges(sender as System.Windows.DependencyObject);
            // The save receives the presenter's file interaction object, the model and the full QC
            // input list, whereas the protocol export below gets only the selected list.
            SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.ExecuteSaveAs(qActivity.View.WorklistView.Presenter.FileInteraction, qActivity.View.Model, qActivity.View.WorklistView.Presenter.QCInputList);
            WindowUtilities.FocusMainframeWindow();
            e.Handled = true;
        }

        private static void ExecuteSaveAsQCProtocol(object sender, ExecutedRoutedEventArgs e) {
            QCReportActivity qActivity = GetQCReportActivity(sender);
            CommonCommands.CommitTextBoxChanges(sender as System.Windows.DependencyObject);
            SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.ExecuteSaveAsQCProtocol(qActivity.View.WorklistView.Presenter.FileInteraction, qActivity.View.Model, qActivity.View.WorklistView.Presenter.QCInputList.SelectedList);
            WindowUtilities.FocusMainframeWindow();
            e.Handled = true;
        }

        private static void ExecuteSaveQCR(object sender, ExecutedRoutedEventArgs e) {
            QCReportActivity qActivity = GetQCReportActivity(sender);
            CommonCommands.CommitTextBoxChanges(sender as System.Windows.DependencyObject);
            // Plain save works from the worklist view only; it is also what the Ctrl+S input
            // binding triggers.
            SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.ExecuteSave(qActivity.View.WorklistView);
            WindowUtilities.FocusMainframeWindow();
            e.Handled = true;
        }

        #endregion Command CanExecute/Execute/Bindings -- ValidationSaveAsQCR
        #region New
        private static void CanExecuteNewQCReport(object sender, CanExecuteRoutedEventArgs e) {
            QCReportActivity activity = GetQCReportActivity(sender);
            // Creating a new report is gated by the same check as opening files.
            e.CanExecute = SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.CanExecuteOpenFilesToQCReportProcess(activity.View.WorklistView.Presenter);            
            e.Handled = true;
        }
        /// <summary>
        /// The activity lookup still throws when the sender or selected activity is not a QC
        /// report.
        /// </summary>
        private static void ExecuteNewQCReport(object sender, ExecutedRoutedEventArgs e) {
            QCReportActivity activity = GetQCReportActivity(sender); ;
            // The command parameter is ignored; the fixed ApplicationMenuParameter.Convert value
            // is passed every time.
            SELRODEX.Kaluza.UI.Worklist.QCReport.QCReportCommands.ExecuteNew(activity.View.WorklistView, SELRODEX.Kaluza.UI.Worklist.ApplicationMenuParameter.Convert);
            WindowUtilities.FocusMainframeWindow();
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// One binding per command. ApplicationCommands.Open and CommonCommands.OpenQCDataFiles go
        /// to different handlers (ExecuteOpenQCDataFiles and ExecuteOpen respectively).
        /// </summary>
        private static List<CommandBinding> _LocalCommandBindings = new List<CommandBinding>() {
            new CommandBinding(CommonCommands.OpenQCDataFiles, ExecuteOpen, CanExecuteOpen),
            new CommandBinding(CommonCommands.SaveAsQCR, ExecuteSaveAsQCR, CanExecuteSaveAsQCR),
            new CommandBinding(CommonCommands.SaveAsQCProtocol, ExecuteSaveAsQCProtocol, CanExecuteSaveAsQCProtocol),
            new CommandBinding(CommonCommands.SaveQCR, ExecuteSaveQCR, CanExecuteSaveQCR),
            new CommandBinding(ApplicationCommands.Print, ExecutePrint, CanExecutePrint),
            new CommandBinding(CommonCommands.OpenQCProtocolTemplate, ExecuteOpenQCProtocolTemplate, CanExecuteOpenQCProtocolTemplate),
            new CommandBinding(ApplicationCommands.Open, ExecuteOpenQCDataFiles, CanExecuteOpenQCDataFiles),
            new CommandBinding(CommonCommands.NewQCReport, ExecuteNewQCReport, CanExecuteNewQCReport),
        };

        /// <summary>
        /// Ctrl+S raises SaveQCR on any element these bindings are added to; because SaveQCR also
        /// has a CommandBinding above, the shortcut routes to ExecuteSaveQCR.
        /// </summary>
        private static List<InputBinding> _LocalInputBindings = new List<InputBinding>() {
            new InputBinding(CommonCommands.SaveQCR, new KeyGesture(Key.S, ModifierKeys.Control)),
        };
    }
}
