/*
 * Routes the batch activity's application and batch commands to the presenter of its BatchView.
 * AddLocalBindings attaches one static list of command bindings to a UI element and gives the
 * process-batch-inputs command an F5 gesture. RemoveLocalBindings detaches the same binding
 * objects and removes the first gesture, so the two calls are meant to be paired. Every handler
 * except two CanExecute handlers finds its target through GetBatchActivity, which throws
 * InvalidOperationException unless the sender is the Mainframe and its selected activity is a
 * BatchActivity. Several execute handlers commit pending text box edits before they act, and some
 * then return focus to the main window.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Input;

using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Worklist;
using SELRODEX.Kaluza.UI.Worklist.Batch;

namespace SELRODEX.Kaluza
{
    public static class BatchActivityCommands 
    {
        /// <summary>
        /// Attach all of the commands and input-gesture bindings to the specified
        /// <c>UIElement</c>.
        /// </summary>
        /// <param name="uiElement">
        /// Any WPF UI element that is in the visual-tree of the command target.</param>
        public static void AddLocalBindings(UIElement uiElement)
        {
            // The bindings added here are the same objects on every call, because
            // _LocalCommandBindings is static and shared by all callers.
            uiElement.CommandBindings.AddRange(_LocalCommandBindings);
            // F5 processes the batch inputs; RemoveLocalBindings takes this gesture off again.
            CommonCommands.ProcessBatchInputs.InputGestures.Add(new KeyGesture(Key.F5));
        }

        /// <summary>
        /// Remove command and input-gestures bindings that were added by <c>AddLocalBindings</c>.</summary>
        /// <param name="uiElement">
        /// Any WPF UI element that is in the visual-tree of the command target.</param>
        public static void RemoveLocalBindings(UIElement uiElement)
        {
            // Remove matches bindings by reference, so only the exact instances that
            // AddLocalBindings added are taken off.
            foreach (CommandBinding cb in _LocalCommandBindings)
            {
                uiElement.CommandBindings.Remove(cb);
            }

            // The next line removes the first input gesture of the process-batch-inputs command.
            CommonCommands.ProcessBatchInputs.InputGestures.RemoveAt(0);
        }

        /// <summary>
        /// The sender is the element that holds the binding, so these handlers work only when the
        /// bindings were added to the Mainframe itself.
        /// </summary>
        static BatchActivity GetBatchActivity(Object sender)
        {
            Mainframe win = (sender as Mainframe);

            if (win == null) throw new InvalidOperationException();

            // If another activity is selected, the as cast yields null and the next check throws,
            // so these handlers need the batch activity to be current.
            BatchActivity result = (win.SelectedActivity as BatchActivity);

            if (result == null) throw new InvalidOperationException();

            return result;
        }

        private static void CanExecuteOpenAnalysisTemplate(object sender, CanExecuteRoutedEventArgs e)
        {
            BatchActivity win = GetBatchActivity(sender);

            // Whether the open-template command is enabled is decided by BatchCommands from the
            // presenter's state.
            e.CanExecute = BatchCommands.CanExecuteOpenAnalysisTemplate(win.View.BatchView.Presenter);
            e.Handled = true;
        }

        private static void ExecuteOpenAnalysisTemplate(object sender, ExecutedRoutedEventArgs e)
        {
            BatchActivity win = GetBatchActivity(sender);

            // The command parameter is passed on as a string; a parameter of any other type
            // becomes null through the as cast.
            BatchCommands.ExecuteOpenAnalysisTemplate(win.View.BatchView.Presenter, (e.Parameter as String));
            WindowUtilities.FocusMainframeWindow();
            e.Handled = true;
        }

        private static void CanExecuteOpenFilesToBatchProcess(object sender, CanExecuteRoutedEventArgs e)
        {
            BatchActivity win = GetBatchActivity(sender);

            e.CanExecute = BatchCommands.CanExecuteOpenFilesToBatchProcess(win.View.BatchView.Presenter);
            e.Handled = true;
        }

        private static void ExecuteOpenFilesToBatchProcess(object sender, ExecutedRoutedEventArgs e)
        {
            BatchActivity win = GetBatchActivity(sender);

            // Pending text box edits are committed first, so the presenter sees them before files
            // are opened.
            CommonCommands.CommitTextBoxChanges((sender as DependencyObject));
            // This passes false; ExecuteProcessMoreFiles makes the same call with true.
            BatchCommands.ExecuteOpenFilesToBatchProcess(win.View.BatchView.Presenter, false);
            WindowUtilities.FocusMainframeWindow();
            e.Handled = true;
        }

        private static void CanExecuteProcessMoreFiles(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled, and the activity is not looked up, so this check cannot throw even
            // while another activity is selected.
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Takes RoutedEventArgs rather than ExecutedRoutedEventArgs; the handler delegate still
        /// accepts it through parameter contravariance.
        /// </summary>
        private static void ExecuteProcessMoreFiles(object sender, RoutedEventArgs e)
        {
            BatchActivity win = GetBatchActivity(sender);

            // Unlike the Open handler, this one neither commits text box edits nor moves focus
            // afterwards.
            BatchCommands.ExecuteOpenFilesToBatchProcess(win.View.BatchView.Presenter, true);
            e.Handled = true;
        }

        private static void CanExecuteSetupBatch(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled without resolving the activity, like the process-more-files check.
            e.CanExecute = true;
            e.Handled = true;
        }

        private static void ExecuteSetupBatch(object sender, ExecutedRoutedEventArgs e)
        {
            BatchActivity win = GetBatchActivity(sender);

            // Calls the presenter directly rather than going through BatchCommands.
            win.View.BatchView.Presenter.SetupNextBatch();
            e.Handled = true;
        }

        private static void CanExecuteSaveAsTemplate(object sender, CanExecuteRoutedEventArgs e)
        {
            BatchActivity win = GetBatchActivity(sender);

            // Checks against the activity model, not the presenter. The parameter is cast
            // directly, so a parameter of another type throws InvalidCastException.
            e.CanExecute = BatchCommands.CanExecuteSaveAs(win.Model, (ApplicationMenuParameter)e.Parameter);
            e.Handled = true;
        }

        private static void ExecuteSaveAsTemplate(object sender, ExecutedRoutedEventArgs e)
        {
            BatchActivity win = GetBatchActivity(sender);

            CommonCommands.CommitTextBoxChanges((sender as DependencyObject));
            // Save runs on the presenter with the same cast parameter that the CanExecute check
            // received.
            BatchCommands.ExecuteSaveAs(win.View.BatchView.Presenter, (ApplicationMenuParameter)e.Parameter);
            WindowUtilities.FocusMainframeWindow();
            e.Handled = true;
        }

        private static void CanExecuteProcessBatchInputs(object sender, CanExecuteRoutedEventArgs e)
        {
            // The F5 gesture goes through this check too, so the key does nothing while the check
            // returns false.
            BatchActivity win = GetBatchActivity(sender);

            e.CanExecute = BatchCommands.CanExecuteProcessBatchInputs(win.View.BatchView.Presenter);
            e.Handled = true;
        }

        private static void ExecuteProcessBatchInputs(object sender, ExecutedRoutedEventArgs e)
        {
            BatchActivity win = GetBatchActivity(sender);

            CommonCommands.CommitTextBoxChanges(sender as DependencyObject);
            // A null parameter defaults to BatchProcessType.Live. For example, pressing F5 sends
            // no parameter and so runs a live process.
            BatchCommands.ExecuteProcessBatchInputs(win.View.BatchView.Presenter,
                                                    (e.Parameter == null
                                                     ? BatchProcessType.Live
                                                     : (BatchProcessType)e.Parameter));
            e.Handled = true;
        }

        private static void CanExecutePrint(object sender, CanExecuteRoutedEventArgs e)
        {
            BatchActivity win = GetBatchActivity(sender);

            // All three conditions must hold. With zero batch inputs, or with no further outputs,
            // printing stays disabled even when a template is configured.
            e.CanExecute = (win.View.BatchView.Presenter.IsAnalysisTemplateConfigured
                            && win.View.BatchView.Presenter.BatchInputList.Count > 0
                            && win.View.BatchView.Presenter.HasMoreOutputs);
            e.Handled = true;
        }

        private static void ExecutePrint(object sender, ExecutedRoutedEventArgs e)
        {
            BatchActivity win = GetBatchActivity(sender);

            CommonCommands.CommitTextBoxChanges((sender as DependencyObject));
            // Prints through WorklistProcessor using the activity model, covering both sheets and
            // reports.
            WorklistProcessor.PrintSheets(win.Model, PrintJobType.SheetsAndReports);
            WindowUtilities.FocusMainframeWindow();
            e.Handled = true;
        }

        /// <summary>
        /// Pairs ApplicationCommands Open, SaveAs and Print and the batch-specific commands with
        /// their execute and can-execute handlers. This one list is what both AddLocalBindings and
        /// RemoveLocalBindings use.
        /// </summary>
        private static List<CommandBinding> _LocalCommandBindings = new List<CommandBinding>() { new CommandBinding(ApplicationCommands.Open,
                                                                                                                     ExecuteOpenFilesToBatchProcess,
                                                                                                                     CanExecuteOpenFilesToBatchProcess),
                                                                                                 new CommandBinding(ApplicationCommands.SaveAs,
                                                                                                                     ExecuteSaveAsTemplate,
                                                                                                                     CanExecuteSaveAsTemplate),
                                                                                                 new CommandBinding(ApplicationCommands.Print,
                                                                                                                     ExecutePrint,
                                                                                                                     CanExecutePrint),
                                                                                                 new CommandBinding(BatchCommands.ProcessMoreFiles,
                                                                                                                    ExecuteProcessMoreFiles,
                                                                                                                    CanExecuteProcessMoreFiles),
                                                                                                 new CommandBinding(BatchCommands.SetupBatch,
                                                                                                                     ExecuteSetupBatch,
                                                                                                                     CanExecuteSetupBatch),
                                                                                                 new CommandBinding(CommonCommands.OpenBatchAnalysisTemplate,
                                                                                                                    ExecuteOpenAnalysisTemplate,
                                                                                                                    CanExecuteOpenAnalysisTemplate),
                                                                                                 new CommandBinding(CommonCommands.ProcessBatchInputs,
                                                                                                                    ExecuteProcessBatchInputs,
                                                                                                                    CanExecuteProcessBatchInputs) };
    }
}
