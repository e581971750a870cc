using System.Collections.Generic;
using System.Data;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Spreadsheet data taken from the clipboard for an information table.
    /// </summary>
    public interface ISpreadSheetDataSource
    {
        bool ClipboardContainsValidSpreadsheetData { get; }

        string PlotTitle { get; }

        IReadOnlyList<string> ColumnCaptionsList { get; }

        DataTable Table { get; }
    }
}
