/*
 * Lets the user choose an archive folder and start audit log archiving. The window binds to its
 * own AuditLogArchiveViewModel and pre-fills the path from the last directory used in a file
 * dialog. The start button hands this window and the view model to a new
 * ArchiveStatusUpdateWindow, which closes this window and shows progress modally.
 */
using System.Windows;
using System.Windows.Forms;
using SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive.ViewModel;
using SELRODEX.Kaluza.CFR.DataMaintenance.Properties;
using SELRODEX.Kaluza.UI.Common;
using DevComponents.WpfRibbon;

namespace SELRODEX.Kaluza.UI.AuditLogArchive
{
	public partial class AuditLogArchiveWindow : AdvWindow
	{
		private AuditLogArchiveViewModel ViewModel { get; set; }

		public AuditLogArchiveWindow()
		{
			this.InitializeComponent();

			this.ViewModel = new AuditLogArchiveViewModel();
			this.DataContext = this.ViewModel;

			this.ViewModel.ArchivePath = FileDialogUtilities.LastUsedOpenDirectory;
		}

		private void StartArchiveButton_Click(object sender, RoutedEventArgs e)
		{
			ArchiveStatusUpdateWindow archiveWindow = new ArchiveStatusUpdateWindow();
            archiveWindow.ExecuteAndWait(this, this.ViewModel);
		}

		private void BrowseDirectoryButton_OnClick(object sender, RoutedEventArgs e)
		{
			FolderBrowserDialog folderBrowser = new FolderBrowserDialog() { ShowNewFolderButton = true, Description = CFR.DataMaintenance.Properties.Resources.Dialog_PromptMsg_SelectArchivePath };

			var browserResult = folderBrowser.ShowDialog();
			if (browserResult == System.Windows.Forms.DialogResult.OK)
			{
				// The path changes only when the folder dialog returns OK; cancelling the dialog
				// keeps the previous value.
				this.ViewModel.ArchivePath = folderBrowser.SelectedPath;
			}
		}

		private void ExitButton_OnClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
