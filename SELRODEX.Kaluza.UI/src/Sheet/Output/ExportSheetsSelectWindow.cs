/*
 * Hosts the export selection dialog, whose tree view is bound to the presenter's ExportEntries.
 * The four move buttons pass the selected tree item to the matching presenter Sort overload, first
 * trying it as an ExportEntry and then as an ExportSheet, and return focus to the tree after the
 * move. The export button runs the presenter's Export and closes the dialog with a true result.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
    public partial class ExportSheetsSelectWindow : DevComponents.WpfRibbon.AdvWindow
    {
        internal ExportSheetsSelectPresenter Presenter
        {
            get { return _presenter; }
            set { _presenter = value;}
        }
        private ExportSheetsSelectPresenter _presenter;
        /// <summary>
        /// A presenter may be supplied; otherwise one is built from selectEntries. Setting View
        /// gives the presenter the back-reference that DataSetCheckChanged uses to reach the export
        /// button.
        /// </summary>
        public ExportSheetsSelectWindow(List<WorklistEntry> selectEntries,ExportSheetsSelectPresenter presenter)
        {
            InitializeComponent();
            this._presenter = presenter;
            if (_presenter == null)
            {
                this._presenter = new ExportSheetsSelectPresenter(selectEntries);
            }
            this._presenter.View = this;
            this._ExportEntriesTreeView.ItemsSource = this._presenter.ExportEntries;
            this.Title = Properties.Resources.ExportPDF_WindowTitle;
        }

        /// <summary>
        /// Sets the owner and turns the nullable dialog result into a plain bool, treating null as
        /// false.
        /// </summary>
        public bool ShowDialog(Window owner)
        {
            this.Owner = owner;
            bool? result = this.ShowDialog();
            if (result == null)
                return false;
            else
                return (bool)result;
        }

        private void _BtnUpToFirst_Click(object sender, RoutedEventArgs e)
        {
            ExportEntry exportEntry = this._ExportEntriesTreeView.SelectedValue as ExportEntry;
            if (exportEntry != null)
            {
                this._presenter.SortUpToFirst(exportEntry);
                // Focus goes back to the tree so keyboard navigation continues from the moved
                // item.
                this._ExportEntriesTreeView.Focus();
                exportEntry.IsSelected = true;
                return;
            }

            // Reached only when the selection is not an entry; a null selection matches neither
            // type, and the click does nothing.
            ExportSheet exportSheet = this._ExportEntriesTreeView.SelectedValue as ExportSheet;
            if (exportSheet != null)
            {
                this._presenter.SortUpToFirst(exportSheet);
                this._ExportEntriesTreeView.Focus();
                exportSheet.IsSelected = true;
            }
        }

        private void _BtnUp_Click(object sender, RoutedEventArgs e)
        {
            ExportEntry exportEntry = this._ExportEntriesTreeView.SelectedValue as ExportEntry;
            if (exportEntry != null)
            {
                this._presenter.SortUp(exportEntry);
                this._ExportEntriesTreeView.Focus();
                return;
            }

            ExportSheet exportSheet = this._ExportEntriesTreeView.SelectedValue as ExportSheet;
            if (exportSheet != null)
            {
                this._presenter.SortUp(exportSheet);
                this._ExportEntriesTreeView.Focus();
            }
        }

        private void _BtnDown_Click(object sender, RoutedEventArgs e)
        {
            ExportEntry exportEntry = this._ExportEntriesTreeView.SelectedValue as ExportEntry;
            if (exportEntry != null)
            {
                this._presenter.SortDown(exportEntry);
                this._ExportEntriesTreeView.Focus();
                return;
            }

            ExportSheet exportSheet = this._ExportEntriesTreeView.SelectedValue as ExportSheet;
            if (exportSheet != null)
            {
                this._presenter.SortDown(exportSheet);
                this._ExportEntriesTreeView.Focus();
            }
        }

        private void _BtnDownToLast_Click(object sender, RoutedEventArgs e)
        {
            ExportEntry exportEntry = this._ExportEntriesTreeView.SelectedValue as ExportEntry;
            if (exportEntry != null)
            {
                this._presenter.SortDownToLast(exportEntry);
                this._ExportEntriesTreeView.Focus();
                return;
            }

            ExportSheet exportSheet = this._ExportEntriesTreeView.SelectedValue as ExportSheet;
            if (exportSheet != null)
            {
                this._presenter.SortDownToLast(exportSheet);
                this._ExportEntriesTreeView.Focus();
            }
        }

        private void _BtnExport_Click(object sender, RoutedEventArgs e)
        {
            this._presenter.Export();
            // Setting DialogResult to true makes ShowDialog(owner) return true.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Marking the request handled stops it from reaching the enclosing ScrollViewer, so
        /// selecting or focusing an item does not scroll the tree.
        /// </summary>
        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }
    }
}
