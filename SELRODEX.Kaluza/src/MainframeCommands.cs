/*
 * Supplies four shared command bindings for the main window: closing the current activity tab,
 * importing and exporting compensation, and opening the options dialog. Handlers expect the sender
 * to be the Mainframe and act on its selected activity; GetActivity throws
 * InvalidOperationException when the sender is not a Mainframe or has no selected activity.
 * Compensation commands are enabled only when that activity's model is an AnalysisModel, and each
 * handler marks its event handled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Worklist;
using System.Windows.Controls.Primitives;

namespace SELRODEX.Kaluza
{
    public static class MainframeCommands
    {
        public static void AddLocalBindings(UIElement uiElement)
        {
            // Adds the same static CommandBinding instances to every element, so
            // RemoveLocalBindings can remove exactly those instances.
            uiElement.CommandBindings.AddRange(_LocalCommandBindings);
        }

        public static void RemoveLocalBindings(UIElement uiElement)
        {
            foreach (CommandBinding item in _LocalCommandBindings)
            {
                uiElement.CommandBindings.Remove(item);
            }
        }

        /// <summary>
        /// One static list shared by every caller; its handlers are static and take all context
        /// from the sender.
        /// </summary>
        static List<CommandBinding> _LocalCommandBindings = new List<CommandBinding>
        {
            new CommandBinding(CommonCommands.CloseActivity, ExecuteCloseActivityTab, CanExecuteCloseActivityTab),
            new CommandBinding(CommonCommands.ImportCompensation, ExecuteImportCompensation, CanExecuteImportCompensation),
            new CommandBinding(CommonCommands.ExportCompensation, ExecuteExportCompensation, CanExecuteExportCompensation),
            new CommandBinding(CommonCommands.LaunchOptionsDialog, ExecuteLaunchOptionsDialog, CanExecuteLaunchOptionsDialog),
        };

        /// <summary>
        /// For example, a sender that is a Mainframe with a selected tab returns that tab's
        /// activity; a null selection throws instead.
        /// </summary>
        internal static BaseActivity GetActivity(object sender)
        {
            var mainframe = sender as Mainframe;
            if (mainframe == null) throw new InvalidOperationException();
            var activity = mainframe.SelectedActivity;
            if (activity == null) throw new InvalidOperationException();
            return activity;
        }

        private static void CanExecuteExportCompensation(object sender, CanExecuteRoutedEventArgs e)
        {
            BaseActivity activity = GetActivity(sender);

            // Defaults to false, so any model that is not an AnalysisModel leaves the export
            // disabled.
            e.CanExecute = false;
            if (activity.Model is Model.AnalysisModel)
            {
                e.CanExecute = WorklistCommands.CanExecuteSaveAs((Model.AnalysisModel)activity.Model, ApplicationMenuParameter.Compensation);
            }
            e.Handled = true;
        }

        private static void ExecuteExportCompensation(object sender, ExecutedRoutedEventArgs e)
        {
            BaseActivity activity = GetActivity(sender);

            // A new FileInteraction is built for each export, bound to the selected activity's MRU
            // list.
            var fileInteraction = new FileInteraction(activity.MruManager);
            WorklistCommands.ExecuteSaveAs(fileInteraction, activity.Model as Model.AnalysisModel, ApplicationMenuParameter.Compensation);
            WindowUtilities.FocusMainframeWindow();
            e.Handled = true;
        }

        private static void CanExecuteImportCompensation(object sender, CanExecuteRoutedEventArgs e)
        {
            BaseActivity activity = GetActivity(sender);

            e.CanExecute = false;
            if (activity.Model is Model.AnalysisModel)
            {
                e.CanExecute = WorklistCommands.CanExecuteImportCompensation((Model.AnalysisModel)activity.Model);
            }
            e.Handled = true;
        }

        private static void ExecuteImportCompensation(object sender, RoutedEventArgs e)
        {
            BaseActivity activity = GetActivity(sender);

            if (activity.Model is Model.AnalysisModel)
            {
                // Pending text-box edits are committed before the import runs.
                CommonCommands.CommitTextBoxChanges(sender as DependencyObject);
                WorklistCommands.ExecuteImportCompensation((Model.AnalysisModel)activity.Model, activity.MruManager);
                WindowUtilities.FocusMainframeWindow();
            }

            e.Handled = true;
        }

        private static void CanExecuteLaunchOptionsDialog(object sender, CanExecuteRoutedEventArgs e)
        {
            // The options dialog is always available.
            e.CanExecute = true;
            e.Handled = true;
        }

        private static void ExecuteLaunchOptionsDialog(object sender, RoutedEventArgs e)
        {
            BaseActivity activity = GetActivity(sender);

            OptionsViewWindow.LaunchOptionsDialog(activity.Model);
            e.Handled = true;
        }

        private static void CanExecuteCloseActivityTab (object sender, CanExecuteRoutedEventArgs e)
        {
            Mainframe mainframe = sender as Mainframe;

            // Enabled only with at least two activities open, so the last tab cannot be closed,
            // and only when the selected activity allows it.
            e.CanExecute = mainframe.Activities.Count > 1 && mainframe.SelectedActivity.AllowsActivityClose;
            e.Handled = true;
        }

        private static void ExecuteCloseActivityTab (object sender, ExecutedRoutedEventArgs e)
        {
            Mainframe mainframe = sender as Mainframe;

            // Closes by position: the selected activity's index in the Activities list.
            mainframe.CloseActivity(mainframe.Activities.IndexOf(mainframe.SelectedActivity));
            e.Handled = true;
        }
    }
}
