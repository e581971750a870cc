/*
 * Runs an audit log archive job behind a modal progress window and reports how it ended.
 * ExecuteAndWait builds an AuditLogArchiver from the view model's end time and path, gives it this
 * window as its IArchiveStatusUpdater, starts it, closes the owner window and then blocks in
 * ShowDialog. The archiver drives the window through the interface methods. SetCurrentTask and the
 * progress methods update the status text, the cancel button and two progress bars, mostly through
 * Dispatcher.Invoke. Closing is refused until Completed, Cancelled or ErrorOccurred force the
 * window shut, and each then shows its own result message box.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive;
using SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive.View;
using SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive.ViewModel;
using SELRODEX.Kaluza.CFR.DataMaintenance.Properties;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.UI.Common;
using DevComponents.WpfRibbon;

namespace SELRODEX.Kaluza.UI.AuditLogArchive
{
	public partial class ArchiveStatusUpdateWindow : AdvWindow, IArchiveStatusUpdater
	{
		/// <summary>
		/// Created in ExecuteAndWait, and OnCancel calls Cancel on it, so cancelling depends on
		/// ExecuteAndWait having run first.
		/// </summary>
		private AuditLogArchiver _Archiver;

		public ArchiveStatusUpdateWindow()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Stays false while the archive runs, so AdvWindow_Closing cancels every close request;
		/// only ForceCloseWindow sets it to true.
		/// </summary>
		private bool IsForceCloseTheWindow { get; set; }

		#region UISpecific Functions

		private new bool? ShowDialog()
		{
			return base.ShowDialog();
		}

		/// <summary>
		/// Empty, so calls to Show made inside this class do nothing and the window is only
		/// displayed modally through ShowDialog.
		/// </summary>
		private new void Show()
		{
		}

		public void ExecuteAndWait(Window ownerWindow, AuditLogArchiveViewModel viewModel)
		{
			// The window passes itself as the status updater, so the archiver's callbacks arrive
			// at the IArchiveStatusUpdater methods below.
			this._Archiver = new AuditLogArchiver(viewModel.ArchiveEndTime, viewModel.ArchivePath, this);
			this._Archiver.StartArchive();

			// The owner is closed first, and ShowDialog then blocks here until one of the result
			// callbacks force-closes this window.
			ownerWindow.Close();
			this.ShowDialog();
		}

		private void TaskStarted()
		{
		}

		private void SetTaskDescription(string taskDescription)
		{
			base.Dispatcher.Invoke(() => this.UpdateStatusDescription(taskDescription));
		}

		private void UpdateStatusDescription(string taskDescription)
		{
			this.CurrentStatusTextBlock.Text = taskDescription;
		}

		private void IsCancelSupported(bool isSupported)
		{
			// The current running task can be changed after cancellation request (see SetCurrentTask of this IArchiveStatusUpdater interface)
			// Therefore, to make sure the "Cancel" button is enabled/disabled correctly, this GUI change is done in the GUI thread explicitly.
			base.Dispatcher.Invoke(() => this.CancelButton.IsEnabled = isSupported);
		}

		private void UpdateProgressBarState(bool isIndeterminate)
		{
			base.Dispatcher.Invoke(() => this.CurrentTaskProgressBar.IsIndeterminate = isIndeterminate);
		}

		/// <summary>
		/// Sets the bar directly, so it must run on the GUI thread; ReportProgressForCurrentTask
		/// makes sure it does.
		/// </summary>
		private void OnReportProgress(int currentTaskProgressPercentage)
		{
			this.CurrentTaskProgressBar.Value = currentTaskProgressPercentage;
		}

		#endregion

		#region UI Event Handling Functions

		private void AdvWindow_Closing(object sender, CancelEventArgs e)
		{
			// A close attempt by the user is cancelled while IsForceCloseTheWindow is false. If
			// the cancel button is still enabled, the attempt becomes a cancellation request
			// instead, and the window stays open until a result callback force-closes it.
			e.Cancel = !this.IsForceCloseTheWindow;
			if (this.CancelButton.IsEnabled)
			{
				// It is still executing
				this.OnCancel();
			}
		}

		private void ForceCloseWindow()
		{
			this.IsForceCloseTheWindow = true;
			base.Close();
		}

		private void CancelButton_OnClick(object sender, RoutedEventArgs e)
		{
			this.OnCancel();
		}

		private void OnCancel()
		{
			this.CurrentStatusTextBlock.Text = CFR.DataMaintenance.Properties.Resources.Dialog_PromptMsg_Cancelling;
			// Disabling the button also stops AdvWindow_Closing from requesting cancellation a
			// second time.
			this.CancelButton.IsEnabled = false;
			this._Archiver.Cancel();
		}

		#endregion

		#region IArchiveStatusUpdater interface implementation

		public void SetCurrentTask(IAuditLogArchiveTask currentTask)
		{
			// Tasks without exact progress get an indeterminate bar; for example, HasExactProgress
			// false sets IsIndeterminate to true.
			this.UpdateProgressBarState(!currentTask.HasExactProgress);
			this.IsCancelSupported(currentTask.IsCancelSupported);
			this.SetTaskDescription(currentTask.TaskDescription);
		}

		/// <summary>
		/// SynchronizationContext.Current is non-null here only on the GUI thread. Send then runs
		/// the update synchronously; otherwise the update is marshalled through the Dispatcher.
		/// </summary>
		public void ReportProgressForCurrentTask(int progressPercentage)
		{
			SynchronizationContext sc = SynchronizationContext.Current;

			if (sc != null)
			{
				// if SynchronizationContext.Current is NOT null, this is on GUI thread already
				sc.Send(arg => this.OnReportProgress(progressPercentage), null);
			}
			else
			{
				base.Dispatcher.Invoke(() => this.OnReportProgress(progressPercentage));
			}
		}

		public void ReportTotalProgress(int progressPercentage)
		{
			base.Dispatcher.Invoke(() => this.TotalProgressBar.Value = progressPercentage);
		}

		public void Started()
		{
			base.Dispatcher.Invoke(this.TaskStarted);
		}

		public void Completed(AuditLogArchiveCompletedArgs completedArgs)
		{
			this.ForceCloseWindow();

			DateTime archivedUntilDate = completedArgs.ArchiveUntilTime;

			// When nothing was archived, a plain OK message shows the cut-off time formatted as
			// yyyy-MM-dd HH:mm:ss. Otherwise the message also lists the archive files and offers
			// one button to open the archive location.
			if (completedArgs.NothingIsArchived)
			{
				string message = string.Format(CFR.DataMaintenance.Properties.Resources.Dialog_DetailedMsg_NoLogNeedsToBeArchived_1Arg, completedArgs.ArchiveUntilTime.ToString("yyyy-MM-dd HH:mm:ss"));

				ThemedMessageBox.Show(null, false, CFR.DataMaintenance.Properties.Resources.Dialog_HeaderMsg_ArchiveCompleted, message, CFR.DataMaintenance.Properties.Resources.Caption_AuditLogArchiveWindowTitle,
					MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
			}
			else
			{
				string zippedFilesListString = completedArgs.ArchiveFilesList;
				string detailedMessage = string.Format(CFR.DataMaintenance.Properties.Resources.Dialog_DetailedMsg_ArchiveCompleted_2Args, archivedUntilDate.ToString("yyyy-MM-dd HH:mm:ss"), zippedFilesListString);

				var buttonCaptions = new[] { CFR.DataMaintenance.Properties.Resources.Caption_OpenArchivePath };

				int response = ThemedMessageBox.Show(null, false, CFR.DataMaintenance.Properties.Resources.Dialog_HeaderMsg_ArchiveCompleted, detailedMessage, 
					CFR.DataMaintenance.Properties.Resources.Caption_AuditLogArchiveWindowTitle, buttonCaptions, MessageBoxImage.Information, 0);

				// A response of 0 is taken as the open-archive-path choice. The folder opens with
				// the user management archive file selected if that log was archived, and with the
				// protocol archive file selected otherwise.
				if (response == 0)
				{
					//Open the Archived zip file Path, if the button "Open Archived Zip File" is clicked.

					string detailedLogFilePath = completedArgs.IsUserManagementLogArchived ? completedArgs.UserManagementLogArchiveFileFullPath : completedArgs.ProtocolLogArchiveFileFullPath;
					ExplorerUtilities.OpenFolderAndSelectFile(detailedLogFilePath);
				}
			}
		}

		public void Cancelled()
		{
			// Closed before the message box is shown, in the same order as Completed and
			// ErrorOccurred.
			this.ForceCloseWindow();

			ThemedMessageBox.Show(null, false, CFR.DataMaintenance.Properties.Resources.Dialog_HeaderMsg_ArchiveCancelled, CFR.DataMaintenance.Properties.Resources.Dialog_DetailedMsg_ArchiveCancelled, CFR.DataMaintenance.Properties.Resources.Caption_AuditLogArchiveWindowTitle,
				MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
		}

		public void ErrorOccurred(Exception error)
		{
			// Before showing any error message, we need to make the window closed
			this.ForceCloseWindow();

			// Only the exception's Message is shown, inserted into the failed-archive text.
			ThemedMessageBox.Show(null, false, CFR.DataMaintenance.Properties.Resources.Dialog_HeaderMsg_ArchiveFailed, string.Format(CFR.DataMaintenance.Properties.Resources.Dialog_DetailedMsg_ArchiveFailed_1Arg, error.Message),
				CFR.DataMaintenance.Properties.Resources.Caption_AuditLogArchiveWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
		}

		#endregion
	}
}
