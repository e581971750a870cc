/*
 * Defines the routed commands of the QC report page and the handlers that enable and run them. The
 * handler pairs in _LocalCommandBindings are attached to an element by AddLocalBindings, and each
 * handler gets its QCReportView back from the routed-event sender through GetView. The public
 * CanExecute and Execute methods take a view, presenter or model directly and are called by other
 * code. Most handlers share two pieces of state: the presenter's QCInputList of
 * QCReportEntryWrapper rows with its SelectedList, and the model's worklist, where entry 0 is the
 * QC container whose Children hold the data sets. A wrapper's IndexString is a 1-based position
 * that maps to a DataSetRef. Unlocking data sets and adding files end by running
 * ComputeLJSatatisticsDataAction on the affected DataSetRefs.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
	/// <summary>
	/// Work list command set access.
	/// </summary>
	public sealed class QCReportCommands
	{
		#region public static properties
		/// <summary>
		/// Clear selected component command.
		/// </summary>
		public static readonly RoutedCommand ClearSelectedComponent = new RoutedCommand("ClearSelectedComponent", typeof(WorklistCommands));

		/// <summary>
		/// Clear worklist command, clears all the entries from the worklist.
		/// </summary>
		public static readonly RoutedCommand ClearWorklist = new RoutedCommand("ClearWorklist", typeof(WorklistCommands));

		/// <summary>
		/// Toggles or sets the QC lock of the selected data sets; its parameter is "Btn", "Lock",
		/// or any other value, which means unlock.
		/// </summary>
		public static readonly RoutedCommand SetQCLockSatus = new RoutedCommand("SetQCLockSatus", typeof(WorklistCommands));

		/// <summary>
		/// Paste from clipboard, appending to the end of the work list.
		/// </summary>
		public static readonly RoutedCommand PasteAppend = new RoutedCommand("PasteAppend", typeof(WorklistCommands));

		/// <summary>
		/// Paste from clipboard, replacing the selected entries.
		/// </summary>
		public static readonly RoutedCommand PasteReplaceSelected = new RoutedCommand("PasteReplaceSelected", typeof(WorklistCommands));

		/// <summary>
		/// Save compensation for selected composite.
		/// </summary>
		public static readonly RoutedCommand SaveCompensationFromSelectedChild = new RoutedCommand("SaveCompensationFromSelectedChild", typeof(WorklistCommands));

		/// <summary>
		/// Edit auto-label formula for selected data set.
		/// </summary>
		public static readonly RoutedCommand EditSelectedDataSetLabelFormula = new RoutedCommand("EditSelectedDataSetLabelFormula", typeof(WorklistCommands));
		/// <summary>
		/// The command parameter must be a ScaleModeType; any other parameter leaves the command
		/// disabled.
		/// </summary>
		public static readonly RoutedCommand SetScaleMode = new RoutedCommand("SetScaleMode", typeof (WorklistCommands));
		/// <summary>
		/// Edit the comment of QC DataSet
		/// </summary>
		public static readonly RoutedCommand SetQCDataSetComment = new RoutedCommand("SetQCDataSetComment", typeof(WorklistCommands));

		#endregion

		#region public static methods
		/// <summary>
		/// Add local bindings.
		/// </summary>
		public static void AddLocalBindings(UIElement uiElement)
		{
			// The same static binding objects are added to every element, so each handler receives
			// that element as sender and GetView requires it to be a QCReportView.
			uiElement.CommandBindings.AddRange(_LocalCommandBindings);
			uiElement.InputBindings.AddRange(_LocalInputBindings);
		}

		/// <summary>
		/// Remove local bindings.
		/// </summary>
		public static void RemoveLocalBindings(UIElement uiElement)
		{
			// Removes the same binding instances that AddLocalBindings added, command bindings
			// first and then input bindings.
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
		/// The handlers are static and shared by every element, so the view has to come from the
		/// sender; any other sender type throws ArgumentException instead of returning null, which
		/// is why callers never test for null.
		/// </summary>
		private static QCReportView GetView(object sender)
		{
			var view = sender as QCReportView;
			if (view == null)
			{
				throw new ArgumentException("Invalid parameter");
			}
			return view;
		}

		/// <summary>
		/// Returns true if the work list currently contains one or more selected entries.
		/// </summary>
		private static Boolean HasSelectedItems(AnalysisModel model)
		{
			return model.Worklist.SelectedEntryCount > 0;
		}

		/// <summary>
		/// Returns true if the work list is full.
		/// </summary>
		private static Boolean IsWorklistFull(AnalysisModel model)
		{
			// Full means the count equals the value of Worklist.GetMaximumCount(0); paste and New
			// both use this test for enablement.
			return model.Worklist.Count == SELRODEX.Kaluza.Model.Worklist.GetMaximumCount(0);
		}

		/// <summary>
		/// Returns true if the selected entry has a composite child selected and it is a composite or compensation.
		/// </summary>
		private static Boolean IsContainersChildSelected(QCReportView wv)
		{
			var selecteEntry = wv.Model.Worklist[wv.Model.Worklist.SelectedEntryIndex];
			// All four conditions must hold: exactly one entry is selected, the presenter's
			// CompositeChildIndex is between 0 and the child count minus one, and the entry is a
			// composite or a compensation. For example, index 2 with three children passes, and
			// index 2 with two children fails.
			return wv.Model.Worklist.SelectedEntryCount == 1 && wv.Presenter.CompositeChildIndex != -1 && wv.Presenter.CompositeChildIndex < selecteEntry.Children.Count && (selecteEntry.IsComposite() || selecteEntry.IsCompensation());
		}

        /// <summary>
        /// The comment dialog edits a single data set, so the command is enabled only when exactly
        /// one wrapper is selected in the QC input list.
        /// </summary>
        static void CanExecuteSetQCDataSetComment(object sender, CanExecuteRoutedEventArgs e)
        {
            var wv = GetView(sender);

            if (wv.Presenter.QCInputList.SelectedList.Count() == 1)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }
        static void ExecuteSetQCDataSetComment(object sender, ExecutedRoutedEventArgs e)
        {
            var wv = GetView(sender);
            var model = wv.Presenter.Model;
            var presenter = wv.Presenter;
            // The data set is taken from the first selected child of worklist entry 0, and the
            // wrapper is looked up at that child's index in QCInputList, so this depends on both
            // lists keeping the same order.
            var worklistSelectedEntry = model.Worklist[0].Children.SelectedEntries.FirstOrDefault();
            var index = model.Worklist[0].Children.SelectedEntryIndex;
            var entrywrapper = presenter.QCInputList[index];
            var pre = new QCDataSetCommentPresenter(worklistSelectedEntry.DataSet, model, entrywrapper);
            // The dialog is modal and owned by the main window, so this handler returns only after
            // the dialog closes.
            var win = new QCDataSetComment(pre) { Owner = Application.Current.MainWindow };
            win.ShowDialog();
        }

        /// <summary>
        /// Set Lock or unlock button state
        /// Lock button can work sigle or multi selcted entry
        /// </summary>
        static void CanExecuteSetQCLockSatus(object sender, CanExecuteRoutedEventArgs e)
        {
            var wv = GetView(sender);
            // Locking and unlocking both work on any number of selected rows, so one selected
            // wrapper is enough to enable the command.
            if (wv.Presenter.QCInputList.SelectedList.Count > 0)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }
        /// <summary>
        /// Execute set Lock of unlock acction for set DataSet Params of QCReport page
        /// </summary>
        static void ExecuteSetQCLockSatus(object sender, ExecutedRoutedEventArgs e)
        {
            var wv = GetView(sender);
            var selectedList = wv.Presenter.QCInputList.SelectedList;
            Boolean isLock;
            // "Btn" toggles the lock of the row under the grid's current cell; "Lock" forces
            // locking; any other parameter unlocks.
            if (e.Parameter.Equals("Btn"))//is triggered from selected data set QCReport page
            {
                // If the current cell's item is not a wrapper, the command returns without
                // changing anything.
                var currentCell = wv.AnalysisListGrid.CurrentCell.Item as QCReportEntryWrapper;
                if (currentCell == null) return;
                isLock = !currentCell.Entry.DataSet.IsQCLocked;
                // selectedList refers to QCInputList.SelectedList, so these steps reset the grid
                // selection and the presenter selection to the current row alone, and
                // SetWorklistSelectedItem then carries that selection over to the worklist.
                selectedList.Clear();
                selectedList.Add(currentCell);
                wv.AnalysisListGrid.UnselectAll();
                wv.Presenter.QCInputList.SelectedList.Clear();
                wv.Presenter.QCInputList.AddSelectedList(currentCell);
                wv.Presenter.SetWorklistSelectedItem();

            }
            else if (e.Parameter.Equals("Lock"))//is triggered from menu "Lock" datasets
            {
                isLock = true;
            }
            else//is triggered from menu "UnLock" datasets
            {
                isLock = false;
            }
            // Outside Analysis mode, one selected row with CanUnLock false makes the whole command
            // refuse with a message and change nothing, whether it is locking or unlocking; in
            // Analysis mode this check is skipped.
            if (ApplicationMode.CurrentMode != KaluzaModes.Analysis)
            {
                if (wv.Presenter.QCInputList.SelectedList.FindIndex(d => !d.CanUnLock) >= 0)
                {
                    ThemedMessageBox.Show(null, false, "", Properties.Resources.QC_Cannot_Unlock_Prompt, Properties.Resources.Confirm_Dialog_Title, MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    return;
                }
            }
            // For an unlock, the DataSetRefs of selected rows that are still locked are collected
            // first. This has to happen before SetQCLockSatusAction runs, because afterwards every
            // row would already read as unlocked and nothing would be collected.
            var cacheList = new List<DataSetRef>();
            if (!isLock)
            {
                foreach (QCReportEntryWrapper entryWrapper in selectedList)
                {
                    // IndexString is 1-based, so "3" becomes sequence 2 and maps to
                    // DataSetRefs.Find(2); a value of "0" gives -1 and that row is skipped.
                    var sequence = Convert.ToInt32(entryWrapper.IndexString) - 1;
                    if (sequence >= 0)
                    {
                        DataSetRef dataRef = wv.Model.Worklist[0].Protocol.DataSetRefs.Find(sequence);
                        if (dataRef.DataSet.IsQCLocked != isLock)
                        {
                            cacheList.Add(dataRef);
                        }
                    }
                }
            }
            SetQCLockSatusAction.Execute(wv.Model, selectedList, isLock);
            if (!isLock)
            {
                // Only the data sets that actually changed from locked to unlocked are recomputed;
                // locking recomputes nothing.
                var computeWhenUnLockAction = new Kaluza.UI.LeveyJennings.Actions.ComputeLJSatatisticsDataAction(cacheList);
                wv.Model.Execute(computeWhenUnLockAction);
            }
            // Handled is left false, so the routed event keeps bubbling to other bindings of the
            // same command.
            e.Handled = false;
        }

		/// <summary>
		/// Clear the worklist, deleting all items in the list.
		/// </summary>
		static void CanExecuteClearWorklist(object sender, CanExecuteRoutedEventArgs e)
		{
			// Clearing is always enabled, even when the list is empty; confirmation is left to
			// ClearQCInputListAction.
			e.CanExecute = true;
			e.Handled = true;
		}

		/// <summary>
		/// Clear the worklist, deleting all items in the list.
		/// </summary>
		static void ExecuteClearWorklist(object sender, RoutedEventArgs e)
		{
			QCReportView wv = GetView(sender);
			// Takes a copy of every wrapper in the QC input list, not only the selected ones;
			// outside Analysis mode a single entry that cannot be unlocked blocks the whole clear.
			var selectedList = wv.Presenter.QCInputList.List.ToList();
			if (ApplicationMode.CurrentMode != KaluzaModes.Analysis)
			{
				if (selectedList.FindIndex(d => !d.CanUnLock) >= 0)
				{
					ThemedMessageBox.Show(null, false, "", Properties.Resources.QC_Cannot_Delete_Prompt, Properties.Resources.Confirm_Dialog_Title, MessageBoxButton.OK,
					MessageBoxImage.Exclamation, MessageBoxResult.OK);
					return;
				}
			}
			// QCReportView.ConfirmQCInputListClear is passed in as the confirmation callback; when
			// the user cancels, IsCanceled is set and both the model change notification and the
			// audit-trail clearing are skipped.
			ClearQCInputListAction action = new ClearQCInputListAction(wv.Presenter, QCReportView.ConfirmQCInputListClear);
			action.Perform(wv.Presenter.Model);
            if(!action.IsCanceled)
            {
                wv.Presenter.Model.PerformChange();
			    SetQCLockSatusAction.ClearAuditTrailForDataSet();
		    }
			e.Handled = true;
		}

		/// <summary>
		/// Builds a three-button prompt (the given clear caption, Save and Cancel) and returns
		/// ThemedMessageBox's integer result; ClearWorklistPromptFunc holds this method as a
		/// delegate.
		/// </summary>
		private static int ClearWorklistPrompt(string dialogTitle, string clearButtonCaption)
		{
			var messageBoxButtons = new List<String>();
			messageBoxButtons.Add(clearButtonCaption);
			messageBoxButtons.Add(Resources.Worklist_Confirm_Button_Save);
			messageBoxButtons.Add(Resources.Common_Cancel);
			return ThemedMessageBox.Show(Application.Current.MainWindow, false, null, Resources.Worklist_Confirm_Header, dialogTitle, messageBoxButtons, MessageBoxImage.Question, 2);
		}

		internal static void CanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
		{
			var wv = GetView(sender);
			// Delete needs at least one selected wrapper.
			e.CanExecute = wv.Presenter.QCInputList.SelectedList.Count > 0;
			e.Handled = true;
		}

		internal static void ExecuteDelete(object sender, RoutedEventArgs e)
		{
			var wv = GetView(sender);
			if (ApplicationMode.CurrentMode != KaluzaModes.Analysis)
			{
				if (wv.Presenter.QCInputList.SelectedList.FindIndex(d => !d.CanUnLock) >= 0)
				{
					ThemedMessageBox.Show(null, false, "", Properties.Resources.QC_Cannot_Delete_Prompt, Properties.Resources.Confirm_Dialog_Title, MessageBoxButton.OK,
					MessageBoxImage.Exclamation, MessageBoxResult.OK);
					return;
				}
			}
			// Deleting every child of the container goes through ClearWorklist instead, so it gets
			// that command's confirmation and audit-trail clearing; for example, five selected
			// rows out of five children.
			if (wv.Model.Worklist.Count > 0 && wv.Presenter.QCInputList.SelectedList.Count == wv.Model.Worklist[0].Children.Count)
			{
				ExecuteClearWorklist(sender, e);
				return;
			}
			// Each 1-based IndexString is turned into a 0-based index, and the indexes are sorted
			// so that the removal loop below can work from the highest one down.
			List<Int32> indexes = new List<Int32>();
			foreach (QCReportEntryWrapper entryWrapper in wv.Presenter.QCInputList.SelectedList)
			{
				var index = Convert.ToInt32(entryWrapper.IndexString) - 1;
				indexes.Add(index);
			}
			List<Int32> selectedIndexes = indexes.OrderBy(v => v).ToList();
			if (selectedIndexes.Count == 0)
			{
				return;
			}

			// if we deleted the last index, prefer to select the one above it, instead of going off the end
			Int32 indexNext = selectedIndexes.Last() + 1;
			// After the rows are removed, the row that came right after the last selected one
			// moves up by the number of removed rows. For example, with {2,3,4} selected out of 10
			// rows, indexNext is 5 and indexCurrent is 2; with {1,4}, indexNext is 5 and
			// indexCurrent is 3.
			Int32 indexCurrent = indexNext - selectedIndexes.Count;
			// When the final row is among those deleted, the row above the block is chosen
			// instead. With {8,9} out of 10 rows, rows 7 and 7 are used. If the first selected
			// index is 0, as in {0,9}, the first unselected index is used for indexNext (1) and
			// indexCurrent becomes 0, which is where row 1 ends up after the removal.
			if (selectedIndexes.Last() == wv.Presenter.QCInputList.Count - 1)
			{
				indexNext = selectedIndexes.First() - 1;
				indexCurrent = indexNext;
				if (indexNext < 0 || selectedIndexes.Contains(indexNext))
				{
					indexCurrent = 0;
					indexNext = 0;
					while (selectedIndexes.Contains(indexNext))
					{
						indexNext++;
					}
				}
			}


			// The flag, named as it stands, is true whenever the worklist has entries; only then
			// is the new data set selected on the presenter and each removed row also deleted from
			// the model.
			Boolean isAddingToEmptyList = false;
			QCReportEntryWrapper newSelectedDataSet;
			if (wv.Model.Worklist.Count > 0)
			{
				// indexNext is read before anything is removed, so it uses the indexes as they are
				// before deletion.
				newSelectedDataSet = wv.Presenter.QCInputList[indexNext];
				wv.Presenter.SelectDataSet(wv.Presenter.SelectedDataSet, newSelectedDataSet);
				isAddingToEmptyList = true;
			}

			// Removing from the highest index down keeps the lower indexes valid; for {2,5}, row 5
			// goes first and then row 2. The presenter row and the model child are removed at the
			// same index so that the two lists stay aligned.
			for (Int32 i = selectedIndexes.Count - 1; i >= 0; i--)
			{
				wv.Presenter.QCInputList.List.RemoveAt(selectedIndexes[i]);
				if (isAddingToEmptyList)
				{
					DeleteSelectedChildAction.Execute(wv.Model, selectedIndexes[i]);
				}
			}
			// The row that takes over the deleted rows' place becomes the only selection and is
			// scrolled into view, but only if that index still exists.
			if (indexCurrent < wv.Presenter.QCInputList.Count)
			{
				wv.Presenter.QCInputList.SelectedList.Clear();
				wv.Presenter.QCInputList.AddSelectedList(wv.Presenter.QCInputList[indexCurrent]);
				if (wv.Presenter.QCInputList.Count > 0)
				{
					wv.AnalysisListGrid.SelectItem(wv.Presenter.QCInputList[indexCurrent]);
					wv.AnalysisListGrid.ScrollIntoView(wv.Presenter.QCInputList[indexCurrent]);
				}
			}
			e.Handled = true;
		}

		/// <summary>
		/// Select all the entries in the list.
		/// </summary>
		static void CanExecuteSelectAll(object sender, CanExecuteRoutedEventArgs e)
		{
			QCReportView wv = GetView(sender);
			// Enabled whenever the model's worklist has at least one entry.
			e.CanExecute = wv.Model.Worklist.Count > 0;
			e.Handled = true;
		}

		/// <summary>
		/// Select all the entries in the list.
		/// </summary>
		static void ExecuteSelectAll(object sender, RoutedEventArgs e)
		{
			QCReportView wv = GetView(sender);
			// Selection is applied to the entries of the model's worklist, not to the QC input
			// list wrappers.
			wv.Model.Worklist.SelectEntries(null, wv.Model.Worklist, false);
			e.Handled = true;
		}

		/// <summary>
		/// Cut is enabled if there are any selected items.
		/// </summary>
		internal static void CanExecuteCut(object sender, CanExecuteRoutedEventArgs e)
		{
			// same condition as CanExecuteCopy
			CanExecuteCopy(sender, e);
		}

		/// <summary>
		/// Do a Cut command on selected work list items.
		/// </summary>
		internal static void ExecuteCut(object sender, RoutedEventArgs e)
		{
			QCReportView wv = GetView(sender);
			// The copy runs first so that the clipboard holds the entries before
			// DeleteSelectedAction removes them from the model.
			ExecuteCopy(sender, e);
			DeleteSelectedAction.Execute(wv.Model);
			e.Handled = true;
		}

		/// <summary>
		/// Copy is enabled if there are any selected items.
		/// </summary>
		internal static void CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
		{
			// Uses the model worklist's selection count, not the QC input list selection.
			e.CanExecute = HasSelectedItems(GetView(sender).Model);
			e.Handled = true;
		}

		/// <summary>
		/// Do a Copy command on selected work list items.
		/// </summary>
		internal static void ExecuteCopy(object sender, RoutedEventArgs e)
		{
			QCReportView wv = GetView(sender);
			// Puts the model's selected worklist entries on the clipboard.
			WorklistClipboardUtilities.SetEntries(wv.Model, wv.Model.Worklist.SelectedEntries);
			e.Handled = true;
		}

		/// <summary>
		/// Paste From the clipboard is always enabled provided there are items and
		/// there is room for the unit in the target list. (Paste will overwrite if the target
		/// has not enough room to paste all the items in the clipboard.)
		/// </summary>
		internal static void CanExecutePasteAppend(object sender, CanExecuteRoutedEventArgs e)
		{
			// Every condition must hold: the parameter is a WorklistUnit of Analysis, DataSet or
			// Protocol, the clipboard holds entries, and the worklist is not full.
			if (e.Parameter is WorklistUnit)
			{
				WorklistUnit unit = (WorklistUnit)e.Parameter;
				e.CanExecute = (
					(unit == WorklistUnit.Analysis ||
					unit == WorklistUnit.DataSet ||
					unit == WorklistUnit.Protocol) &&
					WorklistClipboardUtilities.ContainsEntries() &&
					!IsWorklistFull(GetView(sender).Model));
			}
			else
			{
				e.CanExecute = false;
			}
			e.Handled = true;
		}

		/// <summary>
		/// Do a Paste From command on work list items from the clipboard to the work list.
		/// </summary>
		internal static void ExecutePasteAppend(object sender, ExecutedRoutedEventArgs e)
		{
			// Any parameter that is not a WorklistUnit is ignored without an error; for a valid
			// one, the long-operation cursor starts before the paste, and
			// QCReportView.ContinuePasteOnOverflow decides what happens when the paste would
			// overflow.
			if (!(e.Parameter is WorklistUnit))
			{
				return;
			}
			MouseUtilities.BeginLongOperation();
			QCReportView wv = GetView(sender);
			PasteAppendAction.Execute(wv.Model, (WorklistUnit)e.Parameter,
				QCReportView.ContinuePasteOnOverflow, SelectionSideEffect.All);
			e.Handled = true;
		}

		/// <summary>
		/// CanExecute handler for the <see cref="WorklistCommands.Open"/> command.
		/// </summary>
		public static Boolean CanExecuteOpen(QCReportView wv)
		{
            // Open is disabled only when a protocol template is configured and QC inputs already
            // exist.
            return !wv.Presenter.IsProtocolTemplateConfigured || !wv.Presenter.HasQCInputs;
		}

		/// <summary>
		/// Check if the system is opening file,this property is used
		/// to ignore the message when add anlysis from menus.
		/// </summary>
		public static Boolean IsOpeningFile
		{
			get
			{
				// The getter and the setter both lock _Lock, so the flag can be read and written
				// from different threads.
				lock (_Lock)
				{
					return _IsOpeningFile;
				}
			}
			set
			{
				lock (_Lock)
				{
					_IsOpeningFile = value;
				}
			}
		}

		/// <summary>
		/// Execute handler for the <see cref="WorklistCommands.Open"/> command.
		/// </summary>
		public static void ExecuteOpen(QCReportView wv, string mruFileName)
		{
			// Licence gate: in acquisition state Dongle.Query must succeed, otherwise the
			// application licence status must have a value; if the gate fails, the method returns
			// with nothing changed and without the final focus move.
			if (ApplicationState.CurrentState.IsAcquisition)
			{
				if (!Dongle.Query())
				{
					return;
				}
			}
			else
			{
				if (!AnalysisLicense.LicensesProvider.AppLicense.QueryStatus(true).HasValue)
				{
					return;
				}
			}

			// A null MRU name opens the file dialog; otherwise the name is wrapped in a
			// one-element array. Only exactly one file goes on, so a cancelled dialog or a
			// multiple selection reaches only the final focus check.
			IList<string> fileNames = (mruFileName == null) ? FileInteraction.SelectQCRFileToOpen() : new string[] { mruFileName };
			if (fileNames != null && fileNames.Count == 1)
			{
				// The extension is compared case-insensitively. A .protocol file is loaded as a
				// template with CreateQCContainer set, a .qcr file replaces the report, and any
				// other extension does nothing.
				if (fileNames[0].EndsWith(".protocol", StringComparison.CurrentCultureIgnoreCase))
				{
					wv.Presenter.CreateQCContainer = true;
					OpenProtocolTemplateAction.Execute(wv.Presenter, fileNames[0], QCReportView.DisplayFileOpenErrors);
				}
				else if (fileNames[0].EndsWith(".qcr", StringComparison.CurrentCultureIgnoreCase))
				{
					// The worklist is cleared first so that the .qcr contents replace whatever was
					// loaded instead of being added to it.
					ClearWorklistAction action = new ClearWorklistAction();
					action.Perform(wv.Model);
					OpenFileAction.Execute(wv.Presenter.MruManager, wv.Model, fileNames,
							QCReportView.ContinueOpenOnOverflow, QCReportView.DisplayFileOpenErrors,
							SelectionSideEffect.All, null, false);
					wv.Presenter.CreateQCContainer = false;
					if (wv.Model.Worklist.Count > 0)
					{
						wv.Presenter.QCInputList.SelectedList.Clear();
						int index = 0;
                        
                        // The row to select comes from the first sheet node whose item is
                        // IDisplaysEvents and has a DataSetRef with Index 0 or more; without one,
                        // row 0 is used. For example, Index 3 selects the fourth child.
                        var firstNodeIEventDisplay = wv.Model.Worklist[0].Protocol.Sheets.AllNodes.FirstOrDefault(n => n.Item is IDisplaysEvents);
						if (firstNodeIEventDisplay != null && firstNodeIEventDisplay.Item.GetDataSetRef() != null && firstNodeIEventDisplay.Item.GetDataSetRef().Index >= 0)
						{
							index = firstNodeIEventDisplay.Item.GetDataSetRef().Index;
						}
                        int seq = 0;
						// Rebuilds QCInputList from the container's children in order, with seq
						// counting from 0; only the child whose seq equals the chosen index is
						// marked selected, in both the model and the presenter.
						foreach (WorklistEntry entry in wv.Model.Worklist[0].Children)
						{
							wv.Presenter.QCInputList.Insert(entry, seq);
						    if (index == seq)
						    {
						        entry.IsSelected = true;
						        wv.Presenter.QCInputList.AddSelectedList(wv.Presenter.QCInputList[seq]);
						    }
						    else
						    {
						        entry.IsSelected = false;
						    }
						    seq++;
						}
					    // Carries the presenter's selection over to the worklist selection.
					    wv.Presenter.SetWorklistSelectedItem();
					}
				}
			}
			if (wv.Model.Worklist.Count == 0)
			{
				// if we didn't import anything, move focus back to main window
				WindowUtilities.FocusMainframeWindow();
			}
		}

		/// <summary>
		/// CanExecute handler for the <see cref="QCReportCommands.OpenQCProtocolTemplate"/> command.
		/// </summary>
		public static Boolean CanExecuteOpenQCProtocolTemplate(QCReportPresenter presenter)
		{
			// The presenter is checked only for null; otherwise the command is always enabled.
			if (presenter == null)
			{
				throw new ArgumentNullException("presenter");
			}
			return true;
		}

		/// <summary>
		/// Execute handler for the <see cref="WorklistCommands.OpenProtocolTemplate"/> command.
		/// </summary>
		public static void ExecuteOpenQCProtocolTemplate(QCReportPresenter presenter, string mruFileName)
		{
			if (presenter == null)
			{
				throw new ArgumentNullException("presenter");
			}

			// A null or empty MRU name opens the file dialog, and a cancelled or empty result
			// returns without any change.
			String fileName = mruFileName;
			if (String.IsNullOrEmpty(fileName))
			{
				String[] files = FileInteraction.SelectFileToOpenAsProtocolTemplate();
				if (files == null || files.Length == 0)
				{
					return;
				}
				fileName = files[0];
			}

		    bool isValidFile = false;
		    // Only .protocol and .qcp files are accepted here, and the check is case-sensitive,
		    // unlike the checks in ExecuteOpen.
		    if (fileName.EndsWith(@".protocol") || fileName.EndsWith(@".qcp"))
		    {
                isValidFile = true;
		    } 

			if (!isValidFile)
			{
				// An unrecognised file type is reported through WorklistView.DisplayFileOpenErrors
				// and nothing is loaded.
				WorklistView.DisplayFileOpenErrors(new KaluzaException(ModelMessages.UnrecognizedFileType(fileName)));
				return;
			}

			presenter.CreateQCContainer = true;
			OpenProtocolTemplateAction.Execute(presenter, fileName, QCReportView.DisplayFileOpenErrors);
			// After a successful load, the list is sorted by index and its first entry is
			// selected.
			if (presenter.Model.Worklist.Count > 0)
			{
                presenter.View.CurrentSortStatus = SortStatus.SortedByIndex;
			    presenter.SortWorkListAndSelectFirst();
			}
		}

		/// <summary>
		/// CanExecute handler for the <see cref="QCReportCommands.OpenFilesToBatchProcess"/> command.
		/// </summary>
		public static Boolean CanExecuteOpenFilesToQCReportProcess(QCReportPresenter presenter)
		{
			if (presenter == null)
			{
				throw new ArgumentNullException("presenter");
			}
			// Adding files needs a configured template and is disabled once the QC input list
			// reaches Constants.MaximumQCReportListCount.
			if (!presenter.IsProtocolTemplateConfigured || presenter.QCInputList.Count == Constants.MaximumQCReportListCount)
			{
			    return false;
			}

		    return true;
		}

		/// <summary>
		/// Execute handler for the <see cref="QCReportCommands.OpenFilesToBatchProcess"/> command.
		/// </summary>
		public static void ExecuteOpenFilesToQCReportProcess(QCReportPresenter presenter, String param)
		{
			if (presenter == null)
			{
				throw new ArgumentNullException("presenter");
			}

		    // Files are chosen before the mode parameter is looked at, so a cancelled dialog ends
		    // the command whatever the parameter is.
		    String[] filesToOpen = FileInteraction.SelectFilesToOpenForBatchProcessing();
		    if (filesToOpen == null || filesToOpen.Length == 0)
		    {
		        return;
		    }
            // Unrecognised files are reported and dropped; if none are left, the command stops.
            String[] list = filterInvalidFile(filesToOpen);
            if (list.Length == 0)
		    {
		        return;
		    }
		    // With no parameter, an empty list means "Add" and a list with rows means "Insert".
		    if (param == null)
            {
                if(presenter.QCInputList.Count==0)
                {
                    param = "Add";
                }
                else
                {
                    param = "Insert";
                }
            }
            // An empty list always takes the Add path; with a non-empty list, a parameter other
            // than "Add" or "Insert" does nothing.
            if (param.Equals("Add") || presenter.QCInputList.Count == 0)
            {
                presenter.CreateQCContainer = true;
                // Appends the files to the end of the list;
                // QCReportView.DisplayQCReportLimitReached handles the case where the list limit
                // is reached.
                OpenDataSetsForQCProcessingAction.ExecuteAppendToQCReportProcessList(presenter, list,
                        QCReportView.DisplayFileOpenErrors, QCReportView.DisplayQCReportLimitReached);
                if (presenter.Model.Worklist.Count > 0)
                {
                    presenter.View.CurrentSortStatus = SortStatus.SortedByIndex;
                    presenter.SortWorkListAndSelectFirst();
                    // After an append, every row in the list is unlocked and its statistics are
                    // recomputed, not only the new rows.
                    SetAllUnLockAndComputeData(presenter);
                }
            }
            else if (param.Equals("Insert"))
            {
                // Snapshot of the wrappers taken before the insert; any wrapper that is not in
                // this snapshot afterwards is new and becomes selected.
                List<QCReportEntryWrapper> cachelist = new List<QCReportEntryWrapper>(presenter.QCInputList);
                presenter.View.AnalysisListGrid.UnselectAll();
                presenter.QCInputList.SelectedList.Clear();
                presenter.SelectedDataSet = null;
                InsertMoreFilesToQCAction.Execute(presenter, list,
                        QCReportView.DisplayFileOpenErrors, QCReportView.DisplayQCReportLimitReached);
                foreach (QCReportEntryWrapper entryWapper in presenter.QCInputList)
                {
                    if (!cachelist.Contains(entryWapper))
                    {
                        presenter.QCInputList.AddSelectedList(entryWapper);
                    }
                }
                presenter.SetWorklistSelectedItem();
                // Only the newly inserted rows, which are now the selection, are unlocked and
                // recomputed.
                SetSelectedItemUnLockAndComputeData(presenter, presenter.QCInputList.SelectedList);
            }
		}

        /// <summary>
        /// Filter files and return the valid ones according to the file type
        /// </summary>
        /// <param name="fileNames">file's fullname</param>
        /// <returns>the valid files</returns>
        private static string[] filterInvalidFile(string[] fileNames)
        {
            // Keeps .lmd, .fcs and .analysis files (matched case-insensitively) in their input
            // order; all the other files are reported together in one KaluzaException.
            var tempList = new List<string>();
            var messageList = new List<ModelMessage>();
            foreach (string filename in fileNames)
            {
                if (filename.EndsWith(".lmd", true, CultureInfo.CurrentCulture) || filename.EndsWith(".fcs", true, CultureInfo.CurrentCulture)
                    || filename.EndsWith(".analysis", true, CultureInfo.CurrentCulture))
                {
                    tempList.Add(filename);
                }
                else
                {
                    messageList.Add(ModelMessages.UnrecognizedFileType(filename));
                }
            }
            if (messageList.Count != 0)
            { WorklistView.DisplayFileOpenErrors(new KaluzaException(messageList)); }
            return tempList.ToArray();
        }


        /// <summary>
        /// Unlocks the given wrappers, copies the container protocol's CurrentMode to every child
        /// protocol so that all of them share one scale mode, and then recomputes the statistics
        /// for each wrapper's DataSetRef, found from its 1-based IndexString. Unlike the lock
        /// command, it does not check whether the data sets were locked beforehand.
        /// </summary>
        private static void SetSelectedItemUnLockAndComputeData(QCReportPresenter presenter, List<QCReportEntryWrapper> list)
        {
            SetQCLockSatusAction.Execute(presenter.Model, list, false);
            foreach (var entry in presenter.Model.Worklist[0].Children)
            {
                entry.Protocol.CurrentMode = presenter.Model.Worklist[0].Protocol.CurrentMode;
            }
            var newlist = new List<DataSetRef>();
            foreach (QCReportEntryWrapper entryWrapper in list)
            {
                var sequence = Convert.ToInt32(entryWrapper.IndexString) - 1;
                if (sequence >= 0)
                {
                    DataSetRef dataRef = presenter.Model.Worklist[0].Protocol.DataSetRefs.Find(sequence);
                    newlist.Add(dataRef);
                }
            }
            var computeAction = new Kaluza.UI.LeveyJennings.Actions.ComputeLJSatatisticsDataAction(newlist);
            presenter.Model.Execute(computeAction);
        }

        /// <summary>
        /// Does the same as SetSelectedItemUnLockAndComputeData, but for every row in the QC input
        /// list; a copy of the list is passed to the unlock action.
        /// </summary>
        private static void SetAllUnLockAndComputeData(QCReportPresenter presenter)
        {
            SetQCLockSatusAction.Execute(presenter.Model, presenter.QCInputList.ToList(), false);
            foreach (var entry in presenter.Model.Worklist[0].Children)
            {
                entry.Protocol.CurrentMode = presenter.Model.Worklist[0].Protocol.CurrentMode;
            }
            var newlist = new List<DataSetRef>();
            foreach (QCReportEntryWrapper entryWrapper in presenter.QCInputList)
            {
                var sequence = Convert.ToInt32(entryWrapper.IndexString) - 1;
                if (sequence >= 0)
                {
                    DataSetRef dataRef = presenter.Model.Worklist[0].Protocol.DataSetRefs.Find(sequence);
                    newlist.Add(dataRef);
                }
            }
            var computeAction = new Kaluza.UI.LeveyJennings.Actions.ComputeLJSatatisticsDataAction(newlist);
            presenter.Model.Execute(computeAction);
        }

		/// <summary>
		/// CanExecute handler for the <see cref="QCReportCommands.New"/> command.
		/// </summary>
		public static Boolean CanExecuteNew(QCReportView wv)
		{
			// New is enabled whenever the worklist is not full.
			return !IsWorklistFull(wv.Model);
		}

        /// <summary>
        /// Execute handler for the <see cref="QCReportCommands.New"/> command.
        /// </summary>
        public static void ExecuteNew(QCReportView wv, ApplicationMenuParameter amp)
        {
            // The QC report goes back to its factory setting: the QC list is cleared as
            // ClearWorklist clears it and, once it is empty, the template goes with the worklist.
            ExecuteClearWorklist(wv, new RoutedEventArgs());
            // The worklist and template are cleared only when the clear left the list empty; a
            // cancelled or blocked clear keeps them.
            if (wv.Presenter.QCInputList.Count == 0)
            {
                new ClearWorklistAction().Perform(wv.Model);
                wv.Model.PerformChange();
            }
        }

		/// <summary>
		/// CanExecute handler for the <see cref="QCReportCommands.Save"/> command.
		/// </summary>
		public static Boolean CanExecuteSave(QCReportView wv)
		{
			// Saving needs at least one worklist entry.
			return wv.Model.Worklist.Count > 0;
		}

		/// <summary>
		/// Execute handler for the <see cref="QCReportCommands.Save"/> command.
		/// </summary>
		public static Boolean ExecuteSave(QCReportView wv)
		{
			// Returns SaveQCR's result unchanged, so the caller can tell whether the save
			// succeeded.
			var successfullySaved = wv.Presenter.FileInteraction.SaveQCR(wv.Model, wv.Presenter.QCInputList);
			return successfullySaved;
		}

		/// <summary>
		/// CanExecute handler for the <see cref="QCReportCommands.SaveAs"/> command.
		/// </summary>
		public static Boolean CanExecuteSaveAs(AnalysisModel model)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model");
			} 
			// Save As needs exactly one worklist entry that has at least one child.
			return model.Worklist.Count == 1 && model.Worklist[0].Children.Count > 0;
		}

		/// <summary>
		/// CanExecute handler for the <see cref="QCReportCommands.SaveAsQCProtocol"/> command.
		/// </summary>
		public static Boolean CanExecuteSaveAsProtocol(AnalysisModel model, List<QCReportEntryWrapper> qcSelectedList)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model");
			}
			// Saving as a protocol has the same conditions as Save As and also needs exactly one
			// selected wrapper.
			return model.Worklist.Count == 1 && model.Worklist[0].Children.Count > 0 && qcSelectedList.Count == 1;
		}

		/// <summary>
		/// Execute handler for the <see cref="QCReportCommands.SaveAs"/> command.
		/// </summary>
		public static void ExecuteSaveAs(FileInteraction fileInteraction, AnalysisModel model, QCReportEntryWrapperCollection qcInputList)
		{
			if (fileInteraction == null)
			{
				throw new ArgumentNullException("fileInteraction");
			}
			if (model == null)
			{
				throw new ArgumentNullException("model");
			}
			// Only the model and the QC input list are passed on; the file dialog and writing are
			// left to FileInteraction.
			fileInteraction.SaveAsQCFile(model, true, qcInputList);
		}

		/// <summary>
		/// Execute handler for the <see cref="QCReportCommands.SaveAsQCProtocol"/> command.
		/// </summary>
		public static void ExecuteSaveAsQCProtocol(FileInteraction fileInteraction, AnalysisModel model, List<QCReportEntryWrapper> qcSelectedList)
		{
			if (fileInteraction == null)
			{
				throw new ArgumentNullException("fileInteraction");
			}
			if (model == null)
			{
				throw new ArgumentNullException("model");
			}
			// Exactly one wrapper has to be selected, but the list itself is not passed on to
			// SaveAsQCProtocolFile.
			if (qcSelectedList.Count != 1)
			{
				throw new ArgumentException("selected entry must be equal to 1.");
			}
			fileInteraction.SaveAsQCProtocolFile(model, true);
		}

		/// <summary>
		/// Routed-command form of the check: importing is enabled whenever the model worklist has a
		/// selected entry.
		/// </summary>
		private static void CanExecuteImportCompensation(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = HasSelectedItems(GetView(sender).Model);
			e.Handled = true;
		}

		private static void ExecuteImportCompensation(object sender, RoutedEventArgs e)
		{
			var wv = GetView(sender);

			// check to see if a child of a container is selected
			if (IsContainersChildSelected(wv))
			{
				PerformExecuteImportCompensation(wv.Model, wv.Presenter.MruManager, wv.Presenter.CompositeChildIndex);
			}
			else
			{
				PerformExecuteImportCompensation(wv.Model, wv.Presenter.MruManager, -1);
			}

			e.Handled = true;
		}

		/// <summary>
		/// CanExecute handler for the <see cref="QCReportCommands.ImportCompensation"/> command.
		/// </summary>
		public static Boolean CanExecuteImportCompensation(AnalysisModel model)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model");
			}

			// Exactly one entry must be selected, and its container type must be Analysis or
			// Protocol.
			return (model.Worklist.SelectedEntryCount == 1 &&
				((model.Worklist[model.Worklist.SelectedEntryIndex].ContainerType == ContainerType.Analysis) ||
				(model.Worklist[model.Worklist.SelectedEntryIndex].ContainerType == ContainerType.Protocol)));
		}

		/// <summary>
		/// Execute handler for the <see cref="QCReportCommands.ImportCompensation"/> command.
		/// </summary>
		public static void ExecuteImportCompensation(AnalysisModel model, MruManager mruManager)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model");
			}
			if (mruManager == null)
			{
				throw new ArgumentNullException("mruManager");
			}

			// Stays -1 unless the selected entry is a composite with a selected child, in which
			// case the first selected child is used.
			var childIndex = -1;

			// maybe import into a child of a composite then
			if (model.Worklist[model.Worklist.SelectedEntryIndex].IsComposite())
			{
				var worklistEntry = model.Worklist[model.Worklist.SelectedEntryIndex];
				for (int i = 0; i < worklistEntry.Children.Count; i++)
				{
					if (worklistEntry.Children[i].IsSelected)
					{
						childIndex = i;
						break;
					}
				}
			}
			
			PerformExecuteImportCompensation(model, mruManager, childIndex);
		}

		private static void PerformExecuteImportCompensation(AnalysisModel model, MruManager mruManager, Int32 childIndex)
		{
			// A null or empty file name from the dialog means the user cancelled, and nothing is
			// imported.
			String fileName = FileInteraction.SelectCompensationFileToOpen();
			if (!String.IsNullOrEmpty(fileName))
			{
				ImportCompensationIntoSelectedAction.Execute(model, mruManager, fileName, childIndex);
			}
		}

		/// <summary>
		/// Returns true if the command is enabled.
		/// </summary>
		public static Boolean CanExecuteAddSelectedToNewContainer(QCReportView wv, ApplicationMenuParameter amp)
		{
			if (wv == null)
			{
				throw new ArgumentNullException("wv");
			}
			// Every condition must hold: some entries are selected, no more than
			// Worklist.GetMaximumCount(1) of them, the selection type is ProtocolOnly, and the
			// menu parameter is Compensation or Composite.
			return HasSelectedItems(wv.Model) &&
				wv.Model.Worklist.SelectedEntryCount <= SELRODEX.Kaluza.Model.Worklist.GetMaximumCount(1) &&
				WorklistUtilities.FindSelectionType(wv.Model.Worklist.SelectedEntries) == ListContent.ProtocolOnly &&
				(amp == ApplicationMenuParameter.Compensation ||
				 amp == ApplicationMenuParameter.Composite);
		}

		/// <summary>
		/// Execute handler for the <see cref="QCReportCommands.AddSelectedToNewContainer"/> command.
		/// </summary>
		public static void ExecuteAddSelectedToNewContainer(QCReportView wv, ApplicationMenuParameter amp)
		{
			if (wv == null)
			{
				throw new ArgumentNullException("wv");
			}

			// Any menu parameter other than Compensation or Composite throws
			// InvalidOperationException.
			if (amp != ApplicationMenuParameter.Compensation && amp != ApplicationMenuParameter.Composite)
			{
				throw new InvalidOperationException();
			}

			MouseUtilities.BeginLongOperation();
		}

		/// <summary>
		/// Returns true if the command is enabled.
		/// </summary>
		public static Boolean CanExecuteMergeSelectedDataSets(QCReportView wv)
		{
			// Merging needs at least two selected entries whose segment counts together stay
			// within DataSegmentList.MaximumCount; for example, entries with 2, 3 and 1 segments
			// add up to 6.
			if (wv.Model.Worklist.SelectedEntryCount <= 1)
			{
				return false;
			}
			int count = 0;
			foreach (WorklistEntry entry in wv.Model.Worklist.SelectedEntries)
			{
				count += entry.DataSet.Segments.Count;
			}			
			return count <= DataSegmentList.MaximumCount && WorklistUtilities.FindSelectionType(wv.Model.Worklist.SelectedEntries) == ListContent.ProtocolOnly;
		}

		/// <summary>
		/// Execute handler for the <see cref="QCReportCommands.MergeSelectedDataSets"/> command.
		/// </summary>
		public static void ExecuteMergeSelectedDataSets(QCReportView wv)
		{
			// Runs the merge under the long-operation cursor, then moves focus to the first
			// selected entry.
			MouseUtilities.BeginLongOperation();
			MergeSelectedDataSetsAction.Execute(wv.Model);
			wv.FocusFirstSelected();
		}

		#endregion

		#region private static methods
		/// <summary>
		/// CanExecute handler for the <see cref="QCReportCommands.EditSelectedDataSetLabelFormula"/> command.
		/// </summary>
		static void CanExecuteEditSelectedDataSetLabelFormula(object sender, CanExecuteRoutedEventArgs e)
		{
			// The same helper decides both enablement and execution, so a stale enabled state
			// cannot run the edit; Handled is set only when the edit actually runs.
			e.CanExecute = CanExecuteEditSelectedDataSetLabelFormula(GetView(sender), e.Parameter);
			e.Handled = true;
		}

		/// <summary>
		/// Execute handler for the <see cref="QCReportCommands.EditSelectedDataSetLabelFormula"/> command.
		/// </summary>
		static void ExecuteEditSelectedDataSetLabelFormula(object sender, ExecutedRoutedEventArgs e)
		{
			QCReportView wv = GetView(sender);
			if (CanExecuteEditSelectedDataSetLabelFormula(wv, e.Parameter))
			{
				wv.EditSelectedDataSetLabelFormula();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Common implementation for determining whether command is enabled.
		/// </summary>
		static bool CanExecuteEditSelectedDataSetLabelFormula(QCReportView view, object parameter)
		{
			// Needs the WorklistUnit.DataSet parameter and the view's own
			// CanEditSelectedDataSetLabelFormula.
			return (parameter is WorklistUnit) &&
				((WorklistUnit)parameter == WorklistUnit.DataSet) &&
				(view.CanEditSelectedDataSetLabelFormula);
		}

		#endregion

		/// <summary>
		/// Besides deciding enablement, this handler also updates the check marks of the
		/// "ScaleMode" menu: Items[0] is checked for any mode other than Legacy, and Items[1] for
		/// Legacy.
		/// </summary>
		internal static void CanExecuteSetScaleMode(object sender, CanExecuteRoutedEventArgs e)
		{
			if (e.Parameter is ScaleModeType)
			{
				var wv = GetView(sender);
				var mode = (ScaleModeType) e.Parameter;

				if (wv.Model.Worklist.SelectedEntryCount == 0)
				{
					e.CanExecute = false;
				}
				else if (wv.Model.Worklist.SelectedEntryCount > 1)
				{
					// Compares Protocol.CurrentMode across the first SelectedEntryCount worklist
					// entries by position. If they all match, the marks show that mode; if any
					// differ, both marks are cleared.
					var sameValue = true;
					var temp = ScaleModeType.Legacy;
					for (var i = 0; i < wv.Model.Worklist.SelectedEntryCount; i++)
					{
						if (i == 0) temp = wv.Model.Worklist[i].Protocol.CurrentMode;
						else if (temp != wv.Model.Worklist[i].Protocol.CurrentMode)
						{
							sameValue = false;
							break;
						}
					}
					var item = wv.FindName("ScaleMode") as MenuItem;
					if (sameValue)
					{
						var mounItem = item.Items[0] as MenuItem;
						mounItem.IsChecked = (temp == ScaleModeType.Legacy) ? false : true;
						mounItem = item.Items[1] as MenuItem;
						mounItem.IsChecked = (temp == ScaleModeType.Legacy) ? true : false;
					}
					else
					{
						var mounItem = item.Items[0] as MenuItem;
						mounItem.IsChecked = false;
						mounItem = item.Items[1] as MenuItem;
						mounItem.IsChecked = false;
					}
				}
				else
				{
					var entry = wv.Model.Worklist.SelectedEntries.First();
					var item = wv.FindName("ScaleMode") as MenuItem;
					var mounItem = item.Items[0] as MenuItem;
					mounItem.IsChecked = (entry.Protocol.CurrentMode == ScaleModeType.Legacy)?false: true;
					mounItem = item.Items[1] as MenuItem;
					mounItem.IsChecked = (entry.Protocol.CurrentMode == ScaleModeType.Legacy) ? true : false;

					// With one entry selected, only the Legacy and FullRange parameters enable the
					// command.
					e.CanExecute = mode == ScaleModeType.Legacy || mode == ScaleModeType.FullRange;
				}
			}
			else
			{
				e.CanExecute = false;
			}
			e.Handled = true;
		}

		internal static void ExecuteSetScaleMode(object sender, ExecutedRoutedEventArgs e)
		{
			// Any parameter that is not a ScaleModeType is ignored.
			if (!(e.Parameter is ScaleModeType)) return;

			var wv = GetView(sender);
			var mode = (ScaleModeType) e.Parameter;
			// Unchecks "ScaleLegacyMode" when Legacy is chosen and "ScaleFullMode" otherwise, then
			// applies the mode through SetProtocolModeAction; CanExecuteSetScaleMode sets the
			// marks from the protocol's mode whenever it runs.
			if (mode == ScaleModeType.Legacy)
			{
				var itemed = wv.FindName("ScaleLegacyMode") as MenuItem;
				itemed.IsChecked = false;
			}
			else
			{
				var itemed = wv.FindName("ScaleFullMode") as MenuItem;
				itemed.IsChecked = false;
			}
			wv.Model.Execute(new SetProtocolModeAction((ScaleModeType) e.Parameter));
			e.Handled = true;
		}

		#region private static fields
		/// <summary>
		/// Handler pairs that AddLocalBindings attaches and RemoveLocalBindings detaches; these are
		/// static instances shared by every element they are added to.
		/// </summary>
		private static readonly List<CommandBinding> _LocalCommandBindings = new List<CommandBinding>() {
			new CommandBinding(ClearWorklist, ExecuteClearWorklist, CanExecuteClearWorklist),
			new CommandBinding(SetQCLockSatus, ExecuteSetQCLockSatus, CanExecuteSetQCLockSatus),
			new CommandBinding(CommonCommands.ImportCompensation, ExecuteImportCompensation, CanExecuteImportCompensation),
			new CommandBinding(ApplicationCommands.SelectAll, ExecuteSelectAll, CanExecuteSelectAll), 
			new CommandBinding(EditSelectedDataSetLabelFormula, ExecuteEditSelectedDataSetLabelFormula, CanExecuteEditSelectedDataSetLabelFormula),
			new CommandBinding(SetScaleMode, ExecuteSetScaleMode, CanExecuteSetScaleMode),
            new CommandBinding(SetQCDataSetComment,ExecuteSetQCDataSetComment,CanExecuteSetQCDataSetComment)
          };

		/// <summary>
		/// Ctrl+A triggers SelectAll on the element.
		/// </summary>
		private static readonly List<InputBinding> _LocalInputBindings = new List<InputBinding>() { 
			new InputBinding(ApplicationCommands.SelectAll, new KeyGesture(Key.A, ModifierKeys.Control)), 
		};

		/// <summary>
		/// Holds ClearWorklistPrompt as a delegate that takes a title and a button caption and
		/// returns the prompt's integer result.
		/// </summary>
		private static Func<String, String, Int32> ClearWorklistPromptFunc = ClearWorklistPrompt;
		private readonly static Object _Lock = new Object();
		/// <summary>
		/// Backing field of IsOpeningFile; it is read and written only under _Lock.
		/// </summary>
		private static Boolean _IsOpeningFile = false;
		#endregion

		/// <summary>
		/// The private constructor prevents instances; every member is static.
		/// </summary>
		private QCReportCommands()
		{
		}
	}
}
