/*
 * Reads spreadsheet data that the clipboard offers in the "XML Spreadsheet" format. The validity
 * check parses the clipboard stream and keeps the parsed result. The title, caption and table
 * properties read that stored result, so the check must run and return true before they are used.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common
{
    internal class SpreadSheetDataSource : ISpreadSheetDataSource
    {
        private SpreadSheetDataAccess _DataAccess;
        private const string ClipboardFormat = "XML Spreadsheet";

        public bool ClipboardContainsValidSpreadsheetData
		{
			get
			{
				try
				{
					var containsData = Clipboard.ContainsData(ClipboardFormat);
					if (!containsData) return false;
					var retrievedObject = Clipboard.GetData(ClipboardFormat);
					var retrievedStream = retrievedObject as MemoryStream;
					// Replaced on every check, even when parsing then fails. A payload that is not
					// a MemoryStream is passed on as null.
					_DataAccess = new SpreadSheetDataAccess(retrievedStream);
					string errorMessage;
					// The error message is discarded; only the success flag is returned.
					var contentIsValid = _DataAccess.ParseData(out errorMessage);
					return contentIsValid;
				}
				catch (System.Exception exception)
				{
					// Any failure is logged and reported as no valid data.
					KaluzaExceptionLogger.AppendExceptionToLogFile(exception);
					return false;
				}
			}
		}

		public string PlotTitle
        {
            get { return _DataAccess.TableInfo.Title; }
        }

        public IReadOnlyList<string> ColumnCaptionsList
        {
            get { return _DataAccess.CaptionList; }
        }
        
        public DataTable Table
        {
            get { return _DataAccess.TableInfo.Table; }
        }
    }
}
