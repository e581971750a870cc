/*
 * Writes two optional string grids to a file as delimited text. Write opens the path through a
 * native CreateFile call, wraps the handle in a FileStream and a UTF-8 StreamWriter, then writes
 * every row of RowPerfixs followed by every row of TableData. Cells are joined with the current
 * culture's list separator, so the delimiter follows the user's regional settings. I/O and access
 * failures while opening or writing are rethrown as KaluzaException, with a message built for the
 * path. A null or empty path writes nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using Microsoft.Win32;


namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    public class CsvWriter
    {
        public string[,] RowPerfixs { get; set; }

        public string[,] TableData { get; set; }

        public void Write(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return;
            }

            int error;
            // A failed open reports the Win32 error code through the out parameter, and
            // SheetMessages turns that code into the exception text.
            var handle = NativeMethods.CreateFile(path, 0xC0000000, 0, IntPtr.Zero, 2, 0, IntPtr.Zero, out error);
            if (handle.IsInvalid)
            {
                var message = SheetMessages.Win32Message(error, path);
                throw new KaluzaException(message.Message);
            }

            FileStream file;
            try
            {
                file = new FileStream(handle, FileAccess.ReadWrite);
            }
            catch (IOException ioe)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(ioe.Message, path), ioe);
            }
            catch (UnauthorizedAccessException uae)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(uae.Message, path), uae);
            }

            StreamWriter writer = null;

            try
            {
                // UTF8Encoding(true) writes a byte order mark at the start of the file. The prefix
                // rows are written first, so they appear above the table rows.
                writer = new StreamWriter(file, new UTF8Encoding(true));
                WriteRowPerfix(writer);
                WriteTableData(writer);
            }
            catch (IOException ioe)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(ioe.Message, path), ioe);
            }
            catch (UnauthorizedAccessException uae)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(uae.Message, path), uae);
            }
            finally
            {
                if (writer != null)
                {
                    try
                    {
                        // Closing the writer also closes the FileStream and its handle. Errors
                        // raised while closing are swallowed, so they don't replace an exception
                        // already thrown from the try block.
                        writer.Close();
                        writer.Dispose();
                        writer = null;
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void WriteTableData(StreamWriter writer)
        {
            if (TableData == null)
            {
                return;
            }

            var listSeparator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            var sb = new StringBuilder();
            // Each array row becomes one line. With separator "," the row {"a", "", "c"} builds
            // "a,,c,", and the trailing separator is then removed to give "a,,c". A null cell adds
            // nothing, the same as an empty one.
            for (var row = 0; row <= TableData.GetUpperBound(0); row++)
            {
                for (var col = 0; col <= TableData.GetUpperBound(1); col++)
                {
                    sb.Append(TableData[row, col]);
                    sb.Append(listSeparator);
                }
                // Only an array with zero columns leaves the builder empty, and then no line is
                // written for the row.
                if (sb.Length > 0)
                {
                    sb.Remove(sb.Length - listSeparator.Length, listSeparator.Length);
                    writer.WriteLine(sb.ToString());
                }
                sb.Clear();
            }

            writer.Flush();
        }
        

        private void WriteRowPerfix(StreamWriter writer)
        {
            if (RowPerfixs == null)
            {
                return;
            }

            var listSeparator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            var sb = new StringBuilder();
            // Uses the same row layout as WriteTableData, so prefix rows and table rows share one
            // delimiter.
            for (var row = 0; row <= RowPerfixs.GetUpperBound(0); row++)
            {
                for (var col = 0; col <= RowPerfixs.GetUpperBound(1); col++)
                {
                    sb.Append(RowPerfixs[row, col]);
                    sb.Append(listSeparator);
                }
                if (sb.Length > 0)
                {
                    sb.Remove(sb.Length - listSeparator.Length, listSeparator.Length);
                    writer.WriteLine(sb.ToString());
                }
                sb.Clear();
            }

            writer.Flush();
        }
    }
}
