/*
 * Writes two optional rectangular string grids to a CSV file, first RowPerfixs and then TableData,
 * one line per row with cells joined by the current culture's list separator. Write opens the file
 * through a native CreateFile call, wraps the handle in a FileStream and then a UTF-8
 * StreamWriter, and passes that writer to the two private row writers in that order. Open and
 * write failures, whether Win32, IO or access errors, surface as KaluzaException with a message
 * from SheetMessages that names the path.
 */
namespace SELRODEX.Kaluza.UI.Common.Utilities
{
    using System;
    using System.IO;
    using System.Text;
    using System.Globalization;
    using Microsoft.Win32.SafeHandles;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.UI.Sheet;

    /// <summary>
    /// A utility class that writes the values in tables to a csv file.
    /// </summary>
    public class CsvWriter
    {
        /// <summary>
        /// Gets or sets the values of the row prefix.
        /// </summary>
        public string[,] RowPerfixs { get; set; }

        /// <summary>
        /// Gets or sets the values of the table.
        /// </summary>
        public string[,] TableData { get; set; }

        /// <summary>
        /// Writes the values in tables to the csv file named by the specified 'path'. 
        /// </summary>
        /// <param name="path">The path of the csv file, which be used to save the table's values.</param>
        public void Write(string path)
        {
            // A null or empty path returns without creating a file or throwing.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            int errorCode;
            // Requests read and write access with share mode 0 and the create-always disposition;
            // errorCode is only read when the returned handle is invalid.
            SafeFileHandle fileHandle = NativeMethods.CreateFile(
                path,
                NativeMethods.GENERIC_READ | NativeMethods.GENERIC_WRITE,
                0,
                System.IntPtr.Zero,
                (uint)NativeMethods.CreationDisposition.CreateAlways,
                0,
                System.IntPtr.Zero,
                out errorCode);

            // An invalid handle becomes an exception built from the Win32 error code before any
            // stream exists.
            if (fileHandle.IsInvalid)
            {
                SheetMessage message = SheetMessages.Win32Message(errorCode, path);
                throw new KaluzaException(message.Message);
            }

            FileStream fs;
            try
            {
                // The FileStream takes over the handle; its IO and access failures are rethrown
                // with the path.
                fs = new System.IO.FileStream(fileHandle, FileAccess.ReadWrite);
            }
            catch (IOException e)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(e.Message, path), e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(e.Message, path), e);
            }

            StreamWriter writer = null;
            try
            {
                // UTF8Encoding(true) emits a byte-order mark. Prefix rows are written before table
                // rows, so prefixes are the file's first lines.
                writer = new StreamWriter(fs, new UTF8Encoding(true));
                WriteRowPerfix(writer);
                WriteTableData(writer);
            }
            catch (IOException e)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(e.Message, path), e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(e.Message, path), e);
            }
            finally
            {
                // Closing the writer also closes the FileStream; errors while closing are
                // swallowed so they cannot replace an exception already leaving the try block.
                if (writer != null)
                {
                    try
                    {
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

            // The separator follows CultureInfo.CurrentCulture, so the same grid may be written
            // with commas under one culture and semicolons under another.
            string listSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            StringBuilder builder = new StringBuilder();
            for (int rowIndex = 0; rowIndex <= TableData.GetUpperBound(0); rowIndex++)
            {
                for (int columnIndex = 0; columnIndex <= TableData.GetUpperBound(1); columnIndex++)
                {
                    builder.Append(TableData[rowIndex, columnIndex]);
                    builder.Append(listSeparator);
                }

                // Every cell is followed by a separator, so the last one is cut: cells "a" and "b"
                // with "," build "a,b," and become "a,b". A grid with no columns leaves the
                // builder empty and writes no line; a row of empty strings still writes one.
                if (builder.Length > 0)
                {
                    builder.Remove(builder.Length - listSeparator.Length, listSeparator.Length);
                    writer.WriteLine(builder.ToString());
                }

                builder.Clear();
            }

            writer.Flush();
        }

        private void WriteRowPerfix(StreamWriter writer)
        {
            if (RowPerfixs == null)
            {
                return;
            }

            // Uses the same joining and trailing-separator rule as WriteTableData.
            string listSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            StringBuilder builder = new StringBuilder();
            for (int rowIndex = 0; rowIndex <= RowPerfixs.GetUpperBound(0); rowIndex++)
            {
                for (int columnIndex = 0; columnIndex <= RowPerfixs.GetUpperBound(1); columnIndex++)
                {
                    builder.Append(RowPerfixs[rowIndex, columnIndex]);
                    builder.Append(listSeparator);
                }

                if (builder.Length > 0)
                {
                    builder.Remove(builder.Length - listSeparator.Length, listSeparator.Length);
                    writer.WriteLine(builder.ToString());
                }

                builder.Clear();
            }

            writer.Flush();
        }
    }
}
