/*
 * Routes the application's standard and custom WPF routed commands to the analysis activity's
 * worklist, model, export and print helpers. A static set of command and key bindings is attached
 * to a host element through AddLocalBindings and detached through RemoveLocalBindings. Most
 * handlers resolve the sender to a Mainframe whose selected activity is an AnalysisActivity,
 * delegate to WorklistCommands, WorklistProcessor or the model, and mark the event handled.
 * Execute handlers that act on data first commit pending text box edits (undo and redo cancel them
 * instead), and several refocus the main window afterwards. One static LIS export window is shared
 * by the LIS execute, can-execute and close methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using SELRODEX.Kaluza.UI.Worklist;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.LIS;
using SELRODEX.Kaluza.Plugin.UI;

namespace SELRODEX.Kaluza
{
	/// <summary>
	/// Provides commands for use with KaluzaAnalysis.
	/// </summary>
	public static class AnalysisActivityCommands
	{
		#region Static Command Bindings

        /// <summary>
        /// The <see cref="RoutedCommand"/> to open an activity.
        /// </summary>
        public static readonly RoutedCommand OpenActivity = new RoutedCommand("OpenActivity", typeof(AnalysisActivityCommands));
        /// <summary>
        /// Opens the plugin manager dialog for the first analysis activity found among the
        /// mainframe's activities.
        /// </summary>
        public static readonly RoutedCommand PluginManagerCommand = new RoutedCommand("PluginManager", typeof(AnalysisActivityCommands));

		/// <summary>
		/// The list is static, so every element these bindings are added to shares the same
		/// CommandBinding instances, and RemoveLocalBindings removes them by those same references.
		/// </summary>
		private static List<CommandBinding> _LocalCommandBindings = new List<CommandBinding>(new CommandBinding[] 
		{
			// Standard
			new CommandBinding(ApplicationCommands.Undo, ExecuteUndo, CanExecuteUndo),
			new CommandBinding(ApplicationCommands.Redo, ExecuteRedo, CanExecuteRedo),
			new CommandBinding(ApplicationCommands.New, ExecuteNew, CanExecuteNew),
			new CommandBinding(ApplicationCommands.Open, ExecuteOpen, CanExecuteOpen),
			new CommandBinding(ApplicationCommands.Save, ExecuteSave, CanExecuteSave),
			new CommandBinding(ApplicationCommands.SaveAs, ExecuteSaveAs, CanExecuteSaveAs),
			new CommandBinding(ApplicationCommands.Print, ExecutePrint, CanExecutePrint),

			// Kaluza specific 
			new CommandBinding(CommonCommands.AddSelectedToNewContainer, ExecuteAddSelectedToNewContainer, CanExecuteAddSelectedToNewContainer),
			new CommandBinding(CommonCommands.MergeSelectedDataSets, ExecuteMergeSelectedDataSets, CanExecuteMergeSelectedDataSets),
			new CommandBinding(CommonCommands.ExportStatisticsCommand, ExecuteExportStatistics, CanExecuteExportStatistics),
			new CommandBinding(CommonCommands.ExportStatisticsInCurrentSheetCommand, ExecuteExportStatisticsInCurrentSheet, CanExecuteExportStatisticsInCurrentSheet),
			new CommandBinding(CommonCommands.ExportSheetToFile, ExecuteExportSheetToFile, CanExecuteExportSheetToFile),
			new CommandBinding(CommonCommands.ExportToLIS, ExecuteExportToLIS, CanExecuteExportToLIS),

			new CommandBinding(NavigationCommands.PreviousPage, NavigateUpWorklist, CanNavigateWorklist),
			new CommandBinding(NavigationCommands.NextPage, NavigateDownWorklist, CanNavigateWorklist),

			new CommandBinding(OpenActivity, ExecuteOpenActivityTab, CanExecuteOpenActivityTab),
			new CommandBinding(PluginManagerCommand,ExecutePluginManager,CanExecutePluginManager)
		});

		/// <summary>
		/// Ctrl+N sends New with Convert as its parameter; ExecuteNew also falls back to Convert
		/// when the parameter is null, so both routes behave alike.
		/// </summary>
		private static List<InputBinding> _LocalInputBindings = new List<InputBinding>(new InputBinding[]
		{
			new InputBinding(ApplicationCommands.New, new KeyGesture(Key.N, ModifierKeys.Control)) { CommandParameter = ApplicationMenuParameter.Convert },
			// Page Up and Page Down select the previous and next worklist entry.
			new InputBinding(NavigationCommands.PreviousPage, new KeyGesture(Key.PageUp)),
			new InputBinding(NavigationCommands.NextPage, new KeyGesture(Key.PageDown)),
		});

		/// <summary>
		/// Handlers treat the sender as the element holding the binding and require it to be the
		/// Mainframe, because GetAnalysisActivityView casts it and throws otherwise.
		/// </summary>
		public static void AddLocalBindings(UIElement uiElement)
		{
			uiElement.CommandBindings.AddRange(_LocalCommandBindings);
			uiElement.InputBindings.AddRange(_LocalInputBindings);
		}

		/// <summary>
		/// Removal works by reference, which succeeds because the static lists hold the very
		/// objects AddLocalBindings added.
		/// </summary>
		public static void RemoveLocalBindings(UIElement uiElement)
		{
			foreach (CommandBinding commandBinding in _LocalCommandBindings)
			{
				uiElement.CommandBindings.Remove(commandBinding);
			}

			foreach (InputBinding inputBinding in _LocalInputBindings)
			{
				uiElement.InputBindings.Remove(inputBinding);
			}
		}

		/// <summary>
		/// Throws InvalidOperationException when the sender is not a Mainframe or its selected
		/// activity is not an AnalysisActivity, so any can-execute query raised while another
		/// activity is selected throws rather than returning false.
		/// </summary>
		private static AnalysisActivityView GetAnalysisActivityView(object sender)
		{
			Mainframe mainframe = sender as Mainframe;
			if (mainframe == null)
			{
				throw new System.InvalidOperationException();
			}

			AnalysisActivity analysisActivity = mainframe.SelectedActivity as AnalysisActivity;
			if (analysisActivity == null)
			{
				throw new System.InvalidOperationException();
			}

			return analysisActivity.View;
		}

		#endregion Standard Command Bindings

		#region New

		private static void CanExecuteNew(object sender, CanExecuteRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);

			e.CanExecute = WorklistCommands.CanExecuteNew(view.WorklistView);
			e.Handled = true;
		}

		private static void ExecuteNew(object sender, ExecutedRoutedEventArgs e)
		{
            AnalysisActivityView view = GetAnalysisActivityView(sender);
            // Pushes a text box edit still in progress into its binding before the worklist acts,
            // so the new worklist is built from the latest typed values.
            CommonCommands.CommitTextBoxChanges(sender as DependencyObject);
 
			// A null parameter means Convert; any non-null parameter must be an
			// ApplicationMenuParameter, or the unboxing cast throws.
			WorklistCommands.ExecuteNew(view.WorklistView, e.Parameter == null ? ApplicationMenuParameter.Convert : ((ApplicationMenuParameter)(e.Parameter)));
			e.Handled = true;
		}

		#endregion New

		#region Open

		private static void CanExecuteOpen(object sender, CanExecuteRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);

			e.CanExecute = WorklistCommands.CanExecuteOpen(view.WorklistView);
			e.Handled = true;
		}

		private static void ExecuteOpen(object sender, ExecutedRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
            CommonCommands.CommitTextBoxChanges(sender as DependencyObject);

			// A non-empty string parameter names one file to open, e.g. "a.lis" becomes a one-item
			// list; a missing, non-string or empty parameter passes null rather than an empty
			// list.
			string kaluzaLisFileFormatToOpen = e.Parameter as string;

			List<string> filesToOpen = string.IsNullOrEmpty(kaluzaLisFileFormatToOpen) ?
                null :
                new List<string>() { kaluzaLisFileFormatToOpen };

			WorklistCommands.ExecuteOpen(view.WorklistView, filesToOpen);

			e.Handled = true;
		}
		#endregion Open

		#region Save

		private static void CanExecuteSave(object sender, CanExecuteRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);

			e.CanExecute = WorklistCommands.CanExecuteSave(view.WorklistView);
			e.Handled = true;
		}

		private static void ExecuteSave(object sender, RoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
            CommonCommands.CommitTextBoxChanges(sender as DependencyObject);
			WorklistCommands.ExecuteSave(view.WorklistView);
            // Returns focus to the main window once the save has finished; the export and print
            // handlers do the same.
            WindowUtilities.FocusMainframeWindow();
			e.Handled = true;
		}

		#endregion Save

		#region Save As

		private static void CanExecuteSaveAs(object sender, CanExecuteRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);

			// Unlike New, there is no default here: the parameter is unboxed directly, so it must
			// be an ApplicationMenuParameter, and the check goes against the model rather than the
			// worklist view.
			e.CanExecute = WorklistCommands.CanExecuteSaveAs(view.Model, (ApplicationMenuParameter) e.Parameter);
			e.Handled = true;
		}

		private static void ExecuteSaveAs(object sender, ExecutedRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
            CommonCommands.CommitTextBoxChanges(sender as DependencyObject);
            // The save-as path takes its file interaction from the worklist presenter together
            // with the model.
            WorklistCommands.ExecuteSaveAs(view.WorklistView.Presenter.FileInteraction,view.Model, (ApplicationMenuParameter) e.Parameter);
            WindowUtilities.FocusMainframeWindow();
			e.Handled = true;
		}

		#endregion Save As

		#region Undo

		private static void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);

			e.CanExecute = view.Model.CanUndo();
			e.Handled = true;
		}

		private static void ExecuteUndo(object sender, RoutedEventArgs e)
		{
            AnalysisActivityView view = GetAnalysisActivityView(sender);
            // Discards pending text box edits rather than committing them, so the undo acts on the
            // last committed state instead of first recording the uncommitted text.
            CommonCommands.CancelTextBoxChanges(sender as DependencyObject);
            // Starts the long-operation cursor state before the model undo runs.
            MouseUtilities.BeginLongOperation();

			view.Model.Undo();
			e.Handled = true;
		}

		#endregion Undo

		#region Redo

		private static void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);

			e.CanExecute = view.Model.CanRedo();
			e.Handled = true;
		}

		private static void ExecuteRedo(object sender, RoutedEventArgs e)
		{
            AnalysisActivityView view = GetAnalysisActivityView(sender);
            // Same order as undo: discard pending edits, start the long operation, then redo on
            // the model.
            CommonCommands.CancelTextBoxChanges(sender as DependencyObject);
            MouseUtilities.BeginLongOperation();

            view.Model.Redo();
			e.Handled = true;
		}

		#endregion Redo

		#region AddSelectedToNewContainer

		private static void CanExecuteAddSelectedToNewContainer(object sender, CanExecuteRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
			// The parameter is unboxed as an ApplicationMenuParameter and passed on, so one
			// command serves every container kind the menu offers.
			e.CanExecute = WorklistCommands.CanExecuteAddSelectedToNewContainer(view.WorklistView, (ApplicationMenuParameter) e.Parameter);
			e.Handled = true;
		}

		private static void ExecuteAddSelectedToNewContainer(object sender, ExecutedRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
			WorklistCommands.ExecuteAddSelectedToNewContainer(view.WorklistView, (ApplicationMenuParameter) e.Parameter);

			e.Handled = true;
		}
		#endregion AddSelectedToNewContainer

		#region MergeSelectedDataSets

		/// <summary>
		/// Enables command if there are data sets in the worklist and no errors.
		/// </summary>
		private static void CanExecuteMergeSelectedDataSets(object sender, CanExecuteRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
			e.CanExecute = WorklistCommands.CanExecuteMergeSelectedDataSets(view.WorklistView);
			e.Handled = true;
		}

		/// <summary>
		/// Executes the MergeSelectedDataSets command.
		/// </summary>
		private static void ExecuteMergeSelectedDataSets(object sender, RoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
			WorklistCommands.ExecuteMergeSelectedDataSets(view.WorklistView);
			e.Handled = true;
		}

		#endregion MergeSelectedDataSets

		#region ExportStatistics

		private static void CanExecuteExportStatistics(object sender, CanExecuteRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);

			// Enabled whenever at least one worklist entry is selected; zero selected disables it.
			e.CanExecute = view.Model.Worklist.SelectedEntryCount == 0 ? false : true;
			e.Handled = true;
		}

		private static void ExecuteExportStatistics(object sender, ExecutedRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
            CommonCommands.CommitTextBoxChanges(sender as DependencyObject);
			WorklistProcessor.ExecuteExportStatistics(view.Model, (StatisticExportType)e.Parameter);
			WindowUtilities.FocusMainframeWindow();
			e.Handled = true;
		}

		#endregion ExportStatistics

		#region Export Stats In Current Sheet

		private static void CanExecuteExportStatisticsInCurrentSheet(object sender, CanExecuteRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
			// Three checks, each returning disabled: exactly one selected entry, a selected sheet
			// in its protocol, and that sheet not a ComparedSheet; e.g. two selected entries fail
			// the first check.
			if (view.Model.Worklist.SelectedEntryCount != 1)
			{
				e.CanExecute = false;
				e.Handled = true;
				return;
			}

			// First() cannot fail here because the count check above guarantees exactly one
			// selected entry.
			if (view.Model.Worklist.SelectedEntries.First().Protocol.Sheets.SelectedSheet == null)
			{
				e.CanExecute = false;
				e.Handled = true;
				return;
			}

			// Comparisons cannot have their stats exported even to edit file
			if (view.Model.Worklist.SelectedEntries.First().Protocol.Sheets.SelectedSheet is ComparedSheet)
			{
				e.CanExecute = false;
				e.Handled = true;
				return;
			}

			e.CanExecute = true;
			e.Handled = true;
		}

		private static void ExecuteExportStatisticsInCurrentSheet(object sender, ExecutedRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
            CommonCommands.CommitTextBoxChanges(sender as DependencyObject);

			// Calls the same processor method as ExecuteExportStatistics; the two commands differ
			// only in their enabling rules and in the parameter the caller supplies.
			WorklistProcessor.ExecuteExportStatistics(view.Model, (StatisticExportType)e.Parameter);
			WindowUtilities.FocusMainframeWindow();

			e.Handled = true;
		}

		#endregion Export Stats In Current Sheet

		#region Export Sheet

		private static void CanExecuteExportSheetToFile(object sender, CanExecuteRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
			// The parameter must be a PrintJobType; its EnableSheetOutput decides against the
			// model whether sheet output is possible.
			e.CanExecute = ((PrintJobType)e.Parameter).EnableSheetOutput(view.Model);
			e.Handled = true;
		}

		private static void ExecuteExportSheetToFile(object sender, ExecutedRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
            CommonCommands.CommitTextBoxChanges(sender as DependencyObject);

            // Only Combined writes every sheet into one file; every other job type goes through
            // ExportSheetsToFile.
            if((PrintJobType)e.Parameter == PrintJobType.Combined)
            {
                WorklistProcessor.ExportSheetsToOneFile(view.Model, (PrintJobType)e.Parameter);
            }
			else
            {
                WorklistProcessor.ExportSheetsToFile(view.Model, (PrintJobType)e.Parameter);
            }
            WindowUtilities.FocusMainframeWindow();
			e.Handled = true;
		}

		#endregion Export Sheet

		#region Export To LIS

		/// <summary>
		/// Holds the most recent LIS window; it is replaced on each export and kept after the
		/// window closes, so CanExecuteExportToLIS tests IsVisible as well as null.
		/// </summary>
		private static LISExportSelectWindow _LISWindow = null;

		private static void ExecuteExportToLIS(object sender, ExecutedRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
			// Must run first, because the following lines read the window it stores in _LISWindow.
			CreateLISWindow(view.Model, view);
			UIElement dragableElement = _LISWindow.GetPlotDropPanel();

			// Need to set up register drag and drop.
			LISDragDropTool dropTool = new LISDragDropTool(dragableElement);
			// The drop tool watches the window's plot drop panel and uses the same model the
			// window was created with.
			dropTool.Model = view.Model;

			// Registers the window as a drop target and the tool as its advisor, which enables
			// dropping onto the LIS window.
			DragDropManager.RegisterDropWindow(_LISWindow);
			DragDropManager.RegisterDropTargetAdvisor(_LISWindow, dropTool);
		}

		private static void CreateLISWindow(AnalysisModel model, AnalysisActivityView view)
		{
			_LISWindow = new LISExportSelectWindow(model);
			// Owned by the main window but not topmost, and opened with Show rather than
			// ShowDialog, so the main window stays usable while it is open.
			_LISWindow.Owner = Application.Current.MainWindow;
			_LISWindow.Topmost = false;
			_LISWindow.AllowDrop = true;
			_LISWindow.Show();
		}

		private static void CanExecuteExportToLIS(object sender, CanExecuteRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
			// Starts from the same sheet-output rule as export, then turns off while an LIS window
			// is visible, so a second one cannot be opened over the first.
			bool enableCommand = ((PrintJobType)e.Parameter).EnableSheetOutput(view.Model);
			// Will be `null` if LIS window hasn't been created yet.
			if (_LISWindow != null && _LISWindow.IsVisible)
			{
				enableCommand = false;
			}
			e.CanExecute = enableCommand;
			e.Handled = true;
		}

		public static void CloseLISWindow()
		{
			// Does nothing when no LIS window has been created yet.
			if (_LISWindow != null)
			{
				_LISWindow.Close();
			}
		}

		#endregion Export To LIS

		#region Navigation

		private static void CanNavigateWorklist(object sender, CanExecuteRoutedEventArgs e)
		{
			// Always enabled; whether the key press is consumed is decided in the execute
			// handlers.
			e.CanExecute = true;
			e.Handled = true;
		}

		private static void NavigateDownWorklist(object sender, RoutedEventArgs e)
		{

			AnalysisActivityView view = GetAnalysisActivityView(sender);
			// Handled takes the result of SelectNextEntry, so when it returns false the Page Down
			// command keeps routing to other handlers.
			e.Handled = view.WorklistView.Presenter.SelectNextEntry(FocusNavigationDirection.Next);
		}

		private static void NavigateUpWorklist(object sender, RoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
			e.Handled = view.WorklistView.Presenter.SelectNextEntry(FocusNavigationDirection.Previous);
		}

        private static void ExecutePluginManager(object sender, ExecutedRoutedEventArgs e)
        {
            // Unlike the other handlers, this one does not use GetAnalysisActivityView; it scans
            // every activity of the mainframe.
            Mainframe mainFrame = sender as Mainframe;

            // Stops at the first AnalysisActivity, even when its sheet manager or presenter is
            // missing or unlinked, in which case no dialog opens.
            foreach (var activity in mainFrame.Activities)
            {
                if (activity is AnalysisActivity)
                {
                    var view = ((AnalysisActivity)activity).View;
                    if (view.SheetManagerView != null)
                    {
                        AnalysisSheetManagerPresenter AnlPresenter = view.SheetManagerView.Presenter;
                        if(AnlPresenter != null && AnlPresenter.IsMVPLinked)
                        {
                            // The dialog receives the presenter's plugin manager, its view's
                            // plugin ribbon tab and its model.
                            var dlg = new PluginManagerUI(AnlPresenter.PluginMgr, AnlPresenter.SingleViewInstance.PluginRibbonTab, AnlPresenter.Model)
                            {
                                Owner = Window.GetWindow(view)
                            };
                            // Modal, owned by the window that hosts the analysis view.
                            dlg.ShowDialog();
                        }
                    }
                    break;
                }
            }
        }

        private static void CanExecutePluginManager(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled, even when executing would open no dialog.
            e.CanExecute = true;
            e.Handled = true;
        }

		#endregion Navigation

		#region OpenActivity

		private static void CanExecuteOpenActivityTab(object sender, CanExecuteRoutedEventArgs e)
		{
			Mainframe mainframe = sender as Mainframe;
			// The parameter is unboxed as an ActivityType, so it must be one.
			ActivityType activityTypeToOpen = (ActivityType)e.Parameter;

			e.CanExecute = true;

			// Batch and QC report are enabled only while no activity of that type exists, which
			// keeps each to one tab; Analysis and any other value throw InvalidOperationException.
			switch (activityTypeToOpen)
			{
				case ActivityType.Analysis:
					throw new System.InvalidOperationException();
				case ActivityType.Batch:
					foreach (var activity in mainframe.Activities)
					{
						if (activity is BatchActivity)
						{
							e.CanExecute = false;
							break;
						}
					}
					break;
				case ActivityType.QCReport:
					foreach (var activity in mainframe.Activities)
					{
						if (activity is QCReportActivity)
						{
							e.CanExecute = false;
							break;
						}
					}
					break;
				default:
					throw new System.InvalidOperationException();
			}

			e.Handled = true;
		}

		private static void ExecuteOpenActivityTab(object sender, ExecutedRoutedEventArgs e)
		{
			Mainframe mainframe = sender as Mainframe;
			ActivityType activityTypeToOpen = (ActivityType)e.Parameter;

			// Opens the requested activity type without repeating the can-execute check.
			mainframe.OpenActivity(activityTypeToOpen);
		}

		#endregion OpenActivity

		#region Print

		private static void CanExecutePrint(object sender, CanExecuteRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);

			// A parameter that is not a PrintJobType, including null, falls back to Single, e.g. a
			// Print command with no parameter checks single-sheet output.
			PrintJobType printType = e.Parameter is PrintJobType ? ((PrintJobType)e.Parameter) : PrintJobType.Single;
			e.CanExecute = printType.EnableSheetOutput(view.Model);
			e.Handled = true;
		}

		private static void ExecutePrint(object sender, ExecutedRoutedEventArgs e)
		{
			AnalysisActivityView view = GetAnalysisActivityView(sender);
            CommonCommands.CommitTextBoxChanges(sender as DependencyObject);

			// Uses the same fallback to Single as CanExecutePrint, so enabling and printing agree
			// on the job type.
			PrintJobType printType = e.Parameter is PrintJobType ? ((PrintJobType)e.Parameter) : PrintJobType.Single;
			WorklistProcessor.PrintSheets(view.Model, printType);
            WindowUtilities.FocusMainframeWindow();
			e.Handled = true;
		}

		#endregion Print
	}
}
