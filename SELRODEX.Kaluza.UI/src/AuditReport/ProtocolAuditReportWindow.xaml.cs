/*
 * Hosts the protocol audit report. The window binds to a ProtocolAuditReportViewModel that is
 * given an AuditReportViewInteraction owned by this window, and it loads the user list once the
 * window has loaded.
 */
using System.Windows;
using SELRODEX.Kaluza.CFR.AuditReport.View;
using SELRODEX.Kaluza.CFR.AuditReport.ViewModel;
using SELRODEX.Kaluza.UI.Common;
using DevComponents.WpfRibbon;
using DevExpress.Xpf.Grid;

namespace SELRODEX.Kaluza.UI.AuditReport
{
	public partial class ProtocolAuditReportWindow : AdvWindow
	{
		private ProtocolAuditReportViewModel ViewModel { get; set; }

		public ProtocolAuditReportWindow()
		{
			this.InitializeComponent();
            IAuditReportViewInteraction interaction = new AuditReportViewInteraction(this);
            this.ViewModel = new ProtocolAuditReportViewModel(interaction);
			this.DataContext = this.ViewModel;
		}

		private void AdvWindow_Loaded(object sender, RoutedEventArgs e)
		{
            this.ViewModel.LoadUserList();
		}

		private void TableView_ShowGridMenu(object sender, GridMenuEventArgs e)
		{
			TableView tableView = sender as TableView;
			// The grid context menu is suppressed by marking the event handled whenever the table
			// view does not allow editing.
			e.Handled = !tableView.AllowEditing;
		}

		private void PrintExportButton_OnClick(object sender, RoutedEventArgs e)
		{
			MouseUtilities.BeginLongOperation();
		}
	}
}
