/*
 * Builds the export tree from the selected worklist entries and, on export, writes the user's
 * choices back onto the model sheets. The constructor clears PdfNumber and IsOutputToPdf on every
 * sheet, then creates a checked ExportEntry per worklist entry with a checked ExportSheet per
 * non-compared sheet. The Sort methods reorder entries or sheets in the observable collections the
 * window binds to. Export drops unchecked entries and sheets, numbers the remaining sheets in tree
 * order and collects their worklist entries into ExportSelectEntries. DataSetCheckChanged keeps
 * the export button in step and needs View set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
    public class ExportSheetsSelectPresenter
    {
        /// <summary>
        /// The caller's list; exported tree items are matched back to it by UniqueId and sheet ID.
        /// </summary>
        private List<WorklistEntry> _SelectEntries;
        private ObservableCollection<ExportEntry> _ExportEntries = new ObservableCollection<ExportEntry>();
        /// <summary>
        /// Filled by Export, in the order ExportEntries has at that time.
        /// </summary>
        private List<WorklistEntry> _ExportSelectEntries = new List<WorklistEntry>();

        internal ObservableCollection<ExportEntry> ExportEntries
        {
            get { return _ExportEntries; }
            set { _ExportEntries = value; }
        }

        private ExportSheetsSelectWindow _View;
        public ExportSheetsSelectWindow View
        {
            get { return _View; }
            set { _View = value;}
        }


        public List<WorklistEntry> ExportSelectEntries
        {
            get { return _ExportSelectEntries; }
        }
        public ExportSheetsSelectPresenter(List<WorklistEntry> selectEntries)
        {
            this._SelectEntries = selectEntries;
            // Runs before the tree is built, so any sheet not chosen later keeps IsOutputToPdf
            // false and PdfNumber 0.
            ReSetWorklistEntryPdfProperties();
            this.LoadWorklistEntry();
        }

        private void ReSetWorklistEntryPdfProperties()
        {
            foreach (WorklistEntry worklistEntry in this._SelectEntries)
            {
                SheetList sheets = worklistEntry.Protocol.Sheets;
                foreach (Model.Sheet sheet in sheets)
                {
                    sheet.PdfNumber = 0;
                    sheet.IsOutputToPdf = false;
                }
            }
        }

        private void LoadWorklistEntry()
        {
            if (this._SelectEntries == null)
            {
                return;
            }
            // Counts entries so that only the first one starts expanded.
            int i = 0;
            foreach (WorklistEntry worklistEntry in this._SelectEntries)
            {
                ExportEntry exportEntry = new ExportEntry();
                exportEntry.DisplayName = worklistEntry.ExportName;
                // Equal to the default, so the setter does nothing here and no event is raised;
                // the handler is attached only afterwards.
                exportEntry.IsDataSetChecked = true;
                if (i == 0)
                {
                    exportEntry.IsExpanded = true;
                }
                i++;
                exportEntry.WorklistEntryId = worklistEntry.UniqueId;
                exportEntry.DataSetChecked += DataSetCheckChanged;
                foreach (Model.Sheet sheet in worklistEntry.Protocol.Sheets)
                {
                    // Compared sheets are not offered for export, so this presenter never sets
                    // IsOutputToPdf on them.
                    if (sheet is ComparedSheet)
                        continue;
                    ExportSheet exportSheet = new ExportSheet();
                    exportSheet.DisplayName = sheet.Name;
                    // Always true here, since the entry was just set to true; because that matches
                    // the sheet's default, the setter does not reach the still-unset Parent.
                    exportSheet.IsSheetChecked = exportEntry.IsDataSetChecked??false;
                    exportSheet.SheetID = sheet.ID;
                    exportSheet.Parent = exportEntry;
                    exportEntry.Children.Add(exportSheet);
                }
                this.ExportEntries.Add(exportEntry);
            }
        }

        public Boolean SortUp(ExportEntry exportEntry)
        {
            // Removes, then inserts one slot earlier: for [A, B, C], moving C finds index 2,
            // leaves [A, B] after removal, then gives [A, C, B]. The first item, or one not in the
            // list (index -1), stays put, and the result is true either way.
            int index = this._ExportEntries.IndexOf(exportEntry);
            if (index > 0)
            {
                this._ExportEntries.Remove(exportEntry);
                this._ExportEntries.Insert(index - 1, exportEntry);
            }
            return true;
        }

        public Boolean SortDown(ExportEntry exportEntry)
        {
            int index = this._ExportEntries.IndexOf(exportEntry);
            // totalcount is the last index, so the last item and items not found are left alone;
            // for [A, B, C], moving A leaves [B, C] and inserts at 1, giving [B, A, C].
            int totalcount = this._ExportEntries.Count - 1;
            if (index >= 0 && index < totalcount)
            {
                this._ExportEntries.Remove(exportEntry);
                this._ExportEntries.Insert(index+1, exportEntry);
            }
            return true;
        }

        public Boolean SortUpToFirst(ExportEntry exportEntry)
        {
            int index = this._ExportEntries.IndexOf(exportEntry);
            if (index > 0)
            {
                this._ExportEntries.Remove(exportEntry);
                this._ExportEntries.Insert(0, exportEntry);
            }
            return true;
        }

        public Boolean SortDownToLast(ExportEntry exportEntry)
        {
            int index = this._ExportEntries.IndexOf(exportEntry);
            // totalcount is taken before removal, so it equals the shortened list's count and the
            // insert appends: for [A, B, C], moving A gives [B, C], then [B, C, A].
            int totalcount = this._ExportEntries.Count - 1;
            if (index >= 0 && index < totalcount)
            {
                this._ExportEntries.Remove(exportEntry);
                this._ExportEntries.Insert(totalcount, exportEntry);
            }
            return true;
        }
        /// <summary>
        /// Makes the same moves as the entry overloads but within the sheet's parent Children, so a
        /// sheet never moves to another entry; it returns false only when the sheet or its Parent
        /// is null.
        /// </summary>
        public Boolean SortUp(ExportSheet exportSheet)
        {
            if (exportSheet == null)
                return false;
            ExportEntry exportEntry = exportSheet.Parent;
            if (exportEntry == null)
                return false;
            ObservableCollection<ExportSheet> exportsheets = exportEntry.Children;
            int index = exportsheets.IndexOf(exportSheet);
            if (index > 0)
            {
                exportsheets.Remove(exportSheet);
                exportsheets.Insert(index - 1, exportSheet);
            }
            return true;
        }

        public Boolean SortUpToFirst(ExportSheet exportSheet)
        {
            if (exportSheet == null)
                return false;
            ExportEntry exportEntry = exportSheet.Parent;
            if (exportEntry == null)
                return false;
            ObservableCollection<ExportSheet> exportsheets = exportEntry.Children;
            int index = exportsheets.IndexOf(exportSheet);
            if (index > 0)
            {
                exportsheets.Remove(exportSheet);
                exportsheets.Insert(0, exportSheet);
            }
            return true;
        }

        public Boolean SortDown(ExportSheet exportSheet)
        {
            if (exportSheet == null)
                return false;
            ExportEntry exportEntry = exportSheet.Parent;
            if (exportEntry == null)
                return false;
            ObservableCollection<ExportSheet> exportsheets = exportEntry.Children;
            int totalcount = exportsheets.Count - 1;
            int index = exportsheets.IndexOf(exportSheet);
            if (index >= 0 && index < totalcount)
            {
                exportsheets.Remove(exportSheet);
                exportsheets.Insert(index+1, exportSheet);
            }
            return true;
        }

        public Boolean SortDownToLast(ExportSheet exportSheet)
        {
            if (exportSheet == null)
                return false;
            ExportEntry exportEntry = exportSheet.Parent;
            if (exportEntry == null)
                return false;
            ObservableCollection<ExportSheet> exportsheets = exportEntry.Children;
            int totalcount = exportsheets.Count - 1;
            int index = exportsheets.IndexOf(exportSheet);
            if (index >= 0 && index < totalcount)
            {
                exportsheets.Remove(exportSheet);
                exportsheets.Insert(totalcount, exportSheet);
            }
            return true;
        }
        public void Export()
        {
            // Order matters: unchecked items are removed first so the numbering pass sees only
            // what will be exported, in the order the user arranged.
            RemoveUnchecked();
            SynchSelectedEntriesToExport();

        }
        public void DataSetCheckChanged(object sender, EventArgs e)
        {
            // The button is enabled as soon as any entry is checked or partly checked (null), and
            // disabled when all are unchecked or the list is empty.
            foreach (ExportEntry exportEntry in this.ExportEntries)
            {
                if (exportEntry.IsDataSetChecked == false)
                {
                    continue;
                }
                else
                {
                    this.View._BtnExport.IsEnabled = true;
                    return;
                }
            }
            this.View._BtnExport.IsEnabled = false;
        }

        private void SynchSelectedEntriesToExport()
        {
            // One counter runs across all entries, so PDF numbers continue from entry to entry:
            // entry A with two sheets and entry B with one give 0, 1 and 2.
            int pdfnumber = 0;
            foreach (ExportEntry exportEntry in this.ExportEntries)
            {
                WorklistEntry worklistEntry = GetWorklistEntry(exportEntry);
                this.SychUserSelectedSheets(ref worklistEntry, exportEntry, ref pdfnumber);
                this._ExportSelectEntries.Add(worklistEntry);
            }
        }

        /// <summary>
        /// Linear search by UniqueId; returns null when there is no list or no match.
        /// </summary>
        private WorklistEntry GetWorklistEntry(ExportEntry ee)
        {
            if (_SelectEntries == null)
                return null;

            foreach (WorklistEntry we in _SelectEntries)
            {
                if (we.UniqueId == ee.WorklistEntryId)
                    return we;
            }
            return null;
        }

        /// <summary>
        /// Linear search by SheetID; returns null when the list has no sheet with that ID.
        /// </summary>
        private Model.Sheet GetSheet(SheetList sl, ExportSheet sheet)
        {
            foreach (Model.Sheet sh in sl)
            {
                if (sh.ID == sheet.SheetID)
                {
                    return sh;
                }
            }
            return null;
            
        }

        private void SychUserSelectedSheets(ref WorklistEntry we, ExportEntry ee, ref int pdfnumber)
        {
            ObservableCollection<ExportSheet> exportSheets = ee.Children;
            SheetList sheetlist = we.Protocol.Sheets;
            for (int i = 0; i < exportSheets.Count; i++)
            {
                ExportSheet es = exportSheets[i];
                Model.Sheet sheet = GetSheet(sheetlist, es);
                // Tree sheets with no matching model sheet are skipped and use up no number.
                if (sheet != null)
                {
                    sheet.IsOutputToPdf = true;
                    sheet.PdfNumber = pdfnumber;
                    pdfnumber++;
                }
            }
        }

        private void RemoveUnchecked()
        {
            // Walks backwards so removing an item does not shift the indexes still to be visited;
            // partly checked (null) entries are kept, and only their unchecked sheets are removed.
            for (int i = this.ExportEntries.Count - 1; i >= 0; i--)
            {
                ExportEntry exportEntry = this.ExportEntries[i];
                if (exportEntry.IsDataSetChecked==false)
                {
                    this.ExportEntries.Remove(exportEntry);
                }
                else
                {
                    for (int j = exportEntry.Children.Count - 1; j >= 0; j--)
                    {
                        ExportSheet exportSheet = exportEntry.Children[j];
                        if (exportSheet.IsSheetChecked==false)
                        {
                           exportEntry.Children.Remove(exportSheet);
                        }
                    }
                }


            }
        }
    }
}
