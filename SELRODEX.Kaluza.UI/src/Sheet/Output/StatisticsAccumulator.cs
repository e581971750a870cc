/*
 * Collects tabular export rows column by column and writes them out as delimited text, using the
 * current culture's list separator. Callers pass inputs whose first row holds headers and whose
 * later rows hold values. Each value goes into a ColumnAccumulator matched by header, while a
 * parallel ColumnMetadata list keeps column order and counts of non-empty values. When the
 * in-memory row count reaches SerializeThreshold, all columns are spilled to a binary temp file
 * and cleared, and Write reads the chunks back one at a time. Blank-line markers are stored as row
 * positions counted across chunks, and Reset or Dispose deletes the temp directory.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Text;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using Microsoft.Win32.SafeHandles;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
    public class StatisticsAccumulator : IDisposable
    {
        /// <summary>
        /// During accumulation this list and ColumnAccumulators are appended to and reordered
        /// together, so index i in one matches index i in the other. After a chunk is read back,
        /// the snapshot in TempAccumulationColumnOrders maps between them instead.
        /// </summary>
        private List<ColumnMetadata> ColumnMetadataInformation = new List<ColumnMetadata>();
        private List<ColumnAccumulator> ColumnAccumulators = new List<ColumnAccumulator>();
        /// <summary>
        /// Positions before which a blank line is written, counted across all chunks:
        /// AccumulatedRowCount plus SerializeThreshold for each spilled file.
        /// </summary>
        private List<Int32> BlankLinesIndexes = new List<Int32>();

        /// <summary>
        /// Paths of spilled chunk files in write order. A non-empty list makes
        /// ContainsAccumulatedData report data without checking any column.
        /// </summary>
        private List<string> TempAccumulationFiles = new List<string>();
        /// <summary>
        /// Column order of each spilled chunk, in the same order as TempAccumulationFiles.
        /// </summary>
        private List<List<ColumnMetadata>> TempAccumulationColumnOrders = new List<List<ColumnMetadata>>();
        /// <summary>
        /// Holds the chunk files. It is created on the first spill and deleted through the
        /// TempStatisticDirectory setter.
        /// </summary>
        private LockFile _TempStatisticDirectory;

        /// <summary>
        /// Rows completed in the current in-memory chunk; it is reset to zero after every spill.
        /// </summary>
        private Int32 AccumulatedRowCount;

        /// <summary>
        /// Rows per chunk. EndSingleLineAccumulation spills when AccumulatedRowCount equals this
        /// exactly, so every file spilled there holds this many rows, which the blank-line index
        /// arithmetic assumes.
        /// </summary>
        internal int SerializeThreshold { get; set; }

        public StatisticsAccumulator()
        {
            SerializeThreshold = 25000;
        }

        /// <summary>
        /// Creates the lock-file temp directory lazily on the first call, then returns a fresh
        /// random file name inside it.
        /// </summary>
        private String BuildTempStatisticsFileName()
        {
            if (TempStatisticDirectory == null)
            {
                TempStatisticDirectory = LockFile.CreateTempCacheLockFile();
            }

            return Path.Combine(TempStatisticDirectory.DirectoryName, Path.GetRandomFileName());
        }

        /// <summary>
        /// With spilled chunks present this returns true at once. Otherwise it needs at least one
        /// completed row and, when empty columns are collapsed, at least one column with a
        /// non-empty value. For example, three rows whose values are all empty give false with
        /// collapsing and true without it.
        /// </summary>
        public bool ContainsAccumulatedData(bool collapseEmptyColumns)
        {
            bool contains = false;

            if (TempAccumulationFiles.Count > 0)
            {
                contains = true;
            }
            else if (AccumulatedRowCount > 0)
            {
                if (collapseEmptyColumns)
                {
                    foreach (ColumnMetadata metadata in ColumnMetadataInformation)
                    {
                        if (metadata.PopulatedCount > 0)
                        {
                            contains = true;
                            break;
                        }
                    }
                }
                else
                {
                    contains = true;
                }
            }

            return contains;
        }

        public void AccumulateBlankLine()
        {
            // Example: with the default threshold of 25000, one spilled file and 10 rows in
            // memory, the stored index is 25010, so the blank line is written before the eleventh
            // row of the second chunk.
            BlankLinesIndexes.Add(AccumulatedRowCount + (SerializeThreshold * TempAccumulationFiles.Count));
        }

        /// <summary>
        /// Each data row of the input becomes its own output row.
        /// </summary>
        public bool AccumulateToManyLines(StatisticsAccumulationInput accumulation)
        {
            return Accumulate(accumulation, false);
        }

        /// <summary>
        /// All data rows of the input go into the current row, which stays open across calls until
        /// EndSingleLineAccumulation. A header seen again before then adds another column with that
        /// header rather than overwriting the first.
        /// </summary>
        public bool AccumulateToSingleLine(StatisticsAccumulationInput accumulation)
        {
            return Accumulate(accumulation, true);
        }

        /// <summary>
        /// Closes the current row. It counts the row, then pads each column that got no value in it
        /// with one null, so every accumulator's RowCount equals AccumulatedRowCount;
        /// WriteColumnAccumulators relies on this when it takes the row count from the first
        /// column. Does nothing while no column exists yet.
        /// </summary>
        public void EndSingleLineAccumulation()
        {
            if (ColumnAccumulators.Count == 0) { return; }

            AccumulatedRowCount++;

            foreach (ColumnAccumulator accumulator in ColumnAccumulators)
            {
                accumulator.Normalize(AccumulatedRowCount);
            }

            // A full chunk leaves memory here.
            if (AccumulatedRowCount == SerializeThreshold)
            {
                SerializeAccumulator();
            }
        }

        /// <summary>
        /// Returns false and changes nothing for a null input or one without data. True means rows
        /// were added, which callers use to decide on a following blank line.
        /// </summary>
        private bool Accumulate(StatisticsAccumulationInput accumulation, bool createSingleLine)
        {
            if (accumulation == null) { return false; }
            if (accumulation.HasData == false) { return false; }

            int dataRows = accumulation.DataRowCount;
            int dataColumns = accumulation.DataColumnCount;

            // Single-line mode needs a header row plus at least one value row; for example, an
            // input made only of its header row throws here.
            if (createSingleLine && (dataRows < 2))
            {
                throw new InvalidOperationException("only valid accumulate to a single line, input values that have 2 rows");
            }

            // Row 0 holds the headers, so values start at row 1. Prefix pairs are added first in
            // each row, so a new prefix column is created ahead of that row's new data columns.
            for (int a = 1; a < dataRows; a++)
            {
                if (accumulation.HasPrefix)
                {
                    foreach (KeyValuePair<string, string> prefix in accumulation.Prefixes)
                    {
                        AddToAccumulationState(prefix.Key, prefix.Value);
                    }
                }

                for (int b = 0; b < dataColumns; b++)
                {
                    // The header for column b is read from row 0 and the value from row a.
                    AddToAccumulationState(accumulation.GetDataValue(0, b), accumulation.GetDataValue(a, b));
                }

                // In many-line mode each data row is closed at once; for example, an input of one
                // header row and three value rows adds three output rows.
                if (createSingleLine == false)
                {
                    EndSingleLineAccumulation();
                }
            }

            return true;
        }

        /// <summary>
        /// Looks for a column with this header that has no value yet in the current row, meaning
        /// its RowCount still equals AccumulatedRowCount. If no such column exists, a new one is
        /// appended and padded. Example: with AccumulatedRowCount 4, header X already filled in
        /// this row and seen again gets a second X column whose first 4 entries are null, followed
        /// by the value.
        /// </summary>
        private void AddToAccumulationState(string header, string value)
        {
            ColumnAccumulator accumulator = null;
            ColumnMetadata metadata = null;
            List<ColumnAccumulator> columnAccumulators = ColumnAccumulators.FindAll(delegate(ColumnAccumulator x)
            {
                return x.Header == header;
            });
            List<ColumnMetadata> columnMetaData = ColumnMetadataInformation.FindAll(delegate(ColumnMetadata x)
            {
                return x.Header == header;
            });
            
            if (columnAccumulators != null)
            {
                for (int index = 0; index < columnAccumulators.Count; index++)
                {
                    // Accumulators and metadata with the same header were appended in the same
                    // order, so the same index picks the matching metadata.
                    if (columnAccumulators[index].RowCount == AccumulatedRowCount)
                    {
                        accumulator = columnAccumulators[index];
                        metadata = columnMetaData[index];
                        // A reused logic-title column is moved, together with its metadata, to the
                        // end of both lists, so it stays the last column as others are added.
                        if (accumulator.Header == @"""" + PlotConstants.LogicColumnTitle + @"""")
                        {
                            ColumnAccumulators.Remove(accumulator);
                            ColumnMetadataInformation.Remove(metadata);
                            ColumnAccumulators.Add(accumulator);
                            ColumnMetadataInformation.Add(metadata);
                        }
                        break;
                    }
                }
            }

            if (accumulator == null)
            {
                accumulator = new ColumnAccumulator(header, AccumulatedRowCount);
                ColumnAccumulators.Add(accumulator);
                metadata = new ColumnMetadata(header);
                ColumnMetadataInformation.Add(metadata);
            }

            accumulator.AddValue(value);

            // Only non-empty values count toward PopulatedCount, which decides whether a column
            // survives collapsing.
            if (String.IsNullOrEmpty(value) == false)
            {
                metadata.PopulatedCount++;
            }
        }


        #region Temp Directory Methods

        /// <summary>
        /// Replacing the directory disposes the old lock file and deletes its folder with all chunk
        /// files, ignoring a failed delete. Assigning null therefore clears temp storage.
        /// </summary>
        internal LockFile TempStatisticDirectory
        {
            get
            {
                return _TempStatisticDirectory;
            }
            set
            {
                if (_TempStatisticDirectory != value)
                {
                    if (_TempStatisticDirectory != null)
                    {
                        String path = _TempStatisticDirectory.DirectoryName;
                        _TempStatisticDirectory.Dispose();
                        try { Directory.Delete(path, true); }
                        catch { }
                    }

                    _TempStatisticDirectory = value;
                }
            }
        }
        #endregion

        #region Serialization Methods

        /// <summary>
        /// File layout: the column count, then each column's header and values as written by
        /// ColumnAccumulator.WriteTo. The path and a copy of the metadata order are recorded only
        /// after a successful write.
        /// </summary>
        private void SerializeAccumulator()
        {
            FileStream serializeTarget = null;
            String outputPath = this.BuildTempStatisticsFileName();

            try
            {
                serializeTarget = new FileStream(outputPath, FileMode.Create);
                BinaryWriter binaryWriter = new BinaryWriter(serializeTarget, Encoding.UTF8);
                binaryWriter.Write(ColumnAccumulators.Count);
                foreach (ColumnAccumulator accumulator in ColumnAccumulators)
                {
                    accumulator.WriteTo(binaryWriter);
                }
                binaryWriter.Flush();
                TempAccumulationFiles.Add(outputPath);
                // The copy fixes this chunk's column order, which later reordering or new columns
                // would change. It holds the same ColumnMetadata objects, so IndexOf finds them by
                // reference.
                TempAccumulationColumnOrders.Add(new List<ColumnMetadata>(ColumnMetadataInformation));
            }
            catch (System.Runtime.Serialization.SerializationException ex)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(ex.Message, outputPath), ex);
            }
            catch (IOException ex)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(ex.Message, outputPath), ex);
            }
            catch (SecurityException ex)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(ex.Message, outputPath), ex);
            }
            finally
            {
                if (serializeTarget != null)
                {
                    serializeTarget.Close();
                    serializeTarget.Dispose();
                }
            }

            // Reached only when the write succeeded, so a failure leaves the rows in memory.
            // Values are cleared but columns and headers stay, and the next chunk keeps the same
            // columns.
            foreach (ColumnAccumulator accumulator in ColumnAccumulators)
            {
                accumulator.Flush();
            }

            AccumulatedRowCount = 0;
        }

        /// <summary>
        /// Replaces ColumnAccumulators with the columns stored in the given chunk, in that chunk's
        /// order. The metadata list is left as it is, and TempAccumulationColumnOrders maps between
        /// the two.
        /// </summary>
        private void DeserializeAccumulator(Int32 index)
        {
            FileStream serializeTarget = null;
            string inputPath = null;

            try
            {
                inputPath = TempAccumulationFiles[index];
                serializeTarget = new FileStream(inputPath, FileMode.Open);
                BinaryReader binaryReader = new BinaryReader(serializeTarget, Encoding.UTF8);
                Int32 count = binaryReader.ReadInt32();
                List<ColumnAccumulator> accumulators = new List<ColumnAccumulator>();
                for (Int32 a = 0; a < count; a++)
                {
                    accumulators.Add(ColumnAccumulator.ReadFrom(binaryReader));
                }
                ColumnAccumulators = accumulators;
            }
            catch (System.Runtime.Serialization.SerializationException ex)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(ex.Message, inputPath), ex);
            }
            catch (IOException ex)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(ex.Message, inputPath), ex);
            }
            catch (SecurityException ex)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(ex.Message, inputPath), ex);
            }
            finally
            {
                if (serializeTarget != null)
                {
                    serializeTarget.Close();
                    serializeTarget.Dispose();
                }
            }
        }
        #endregion

        /// <summary>
        /// Headers come from the final metadata list, so they include columns first seen in later
        /// chunks.
        /// </summary>
        private void Write(StreamWriter writer, bool collapseEmptyColumns)
        {
            this.WriteColumnHeaders(writer, collapseEmptyColumns);

            if (TempAccumulationFiles.Count > 0)
            {
                // Spills the rows still in memory, so every chunk, including the last, has a file
                // and a column-order snapshot. A chunk with zero rows writes no lines.
                SerializeAccumulator();

                for (Int32 a = 0; a < TempAccumulationFiles.Count; a++)
                {
                    DeserializeAccumulator(a);
                    WriteColumnAccumulators(writer, collapseEmptyColumns, a);
                }
            }
            else
            {
                // With no chunk snapshot, WriteColumnAccumulators maps column i to accumulator i,
                // relying on the two lists staying aligned.
                WriteColumnAccumulators(writer, collapseEmptyColumns, 0);
            }
        }

        /// <summary>
        /// Returns without creating a file when the path is empty or nothing would be written. The
        /// file is opened for exclusive read/write, replacing any existing file, and is written as
        /// UTF-8 with a byte order mark.
        /// </summary>
        public void Write(String path, bool collapseEmptyColumns)
        {
            if (string.IsNullOrEmpty(path)) { return; }
            if (ContainsAccumulatedData(collapseEmptyColumns) == false) { return; }

            SafeFileHandle outputFile;
            Int32 lastError;

            //Open the file, without opening it's existing contents for the write.
            outputFile = NativeMethods.CreateFile(path, 0xC0000000u /* GENERIC_READ | GENERIC_WRITE */, 0u, IntPtr.Zero, 2u /* CREATE_ALWAYS */, 0u, IntPtr.Zero, out lastError);
            if (outputFile.IsInvalid == true)
            {
                SheetMessage message = SheetMessages.Win32Message(lastError, path);

                // A sharing violation or a missing path or file raises a recoverable exception
                // carrying this accumulator and the path; any other error raises a plain
                // KaluzaException.
                if ((lastError == 32 /* ERROR_SHARING_VIOLATION */) ||
                    (lastError == 3 /* ERROR_PATH_NOT_FOUND */) ||
                    (lastError == 2 /* ERROR_FILE_NOT_FOUND */))
                {
                    throw new CsvBatchRecoverableKaluzaException(message, this, path);
                }
                else
                {
                    throw new KaluzaException(message);
                }
            }

            FileStream outputFileStream;
            // The stream takes over the native handle, and closing the writer below closes both.
            try { outputFileStream = new FileStream(outputFile, FileAccess.ReadWrite); }
            catch (IOException ex)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(ex.Message, path), ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(ex.Message, path), ex);
            }


            StreamWriter writer = null;
            try
            {
                writer = new StreamWriter(outputFileStream, new UTF8Encoding(true));
                Write(writer, collapseEmptyColumns);
            }
            catch (IOException ex)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(ex.Message, path), ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(ex.Message, path), ex);
            }
            finally
            {
                if (writer != null)
                {
                    try
                    {
                        writer.Close();
                        writer.Dispose();
                        writer = null;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Writes into the caller's stream without closing it; the writer is only flushed in
        /// finally. The writer uses the default UTF-8 encoding without a byte order mark, and
        /// errors are reported without a path.
        /// </summary>
        public void Write(Stream stream, bool prependBlankLine, bool collapseEmptyColumns)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            StreamWriter writer = null;

            try
            {
                writer = new StreamWriter(stream);

                if (prependBlankLine)
                {
                    writer.WriteLine();
                }

                this.Write(writer, collapseEmptyColumns);
            }
            catch (IOException ex)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(ex.Message), ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new KaluzaException(SheetMessages.ExportStatsError(ex.Message), ex);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Flush();
                }
            }
        }

        private void WriteColumnHeaders(StreamWriter writer, bool collapseEmptyColumns)
        {
            // The delimiter follows the current culture's list separator, so it differs between
            // locales, for example a comma or a semicolon.
            String listSeparator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            StringBuilder line = new StringBuilder();
            for (Int32 tagIndex = 0; tagIndex < ColumnMetadataInformation.Count; tagIndex++)
            {
                // Collapsing drops columns whose PopulatedCount is zero. The same test in
                // WriteColumnAccumulators keeps each row aligned with the header.
                if ((collapseEmptyColumns == false) || (ColumnMetadataInformation[tagIndex].PopulatedCount != 0))
                {
                    line.Append(ColumnMetadataInformation[tagIndex].Header);
                    line.Append(listSeparator);
                }
            }

            if (line.Length > 0)
            {
                // Removes the trailing separator. No header line is written when every column is
                // dropped.
                line.Remove(line.Length - listSeparator.Length, listSeparator.Length);
                writer.WriteLine(line.ToString());
            }

            // Flush writer in case the values are not ASCII and not flushed to stream.
            writer.Flush();
        }

        /// <summary>
        /// serializedFileIndex names the chunk now held in ColumnAccumulators. It offsets
        /// blank-line positions and picks that chunk's column-order snapshot.
        /// </summary>
        private void WriteColumnAccumulators(StreamWriter writer, bool collapseEmptyColumns, Int32 serializedFileIndex)
        {
            String listSeparator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;

            // The row count comes from the first column; every column holds the same count once
            // EndSingleLineAccumulation has padded them.
            for (Int32 index = 0; index < ColumnAccumulators[0].RowCount; index++)
            {
                // A marker at index i is written before row i; for example, marker 25010 with
                // threshold 25000 matches row 10 of chunk 1.
                if (BlankLinesIndexes.Contains(index + (SerializeThreshold * serializedFileIndex)))
                {
                    writer.WriteLine();
                }

                StringBuilder line = new StringBuilder();
                for (Int32 columnIndex = 0; columnIndex < ColumnMetadataInformation.Count; columnIndex++)
                {
                    if ((collapseEmptyColumns == false) || (ColumnMetadataInformation[columnIndex].PopulatedCount != 0))
                    {
                        // For a spilled chunk, the snapshot gives this column's position in that
                        // chunk, or -1 if the column first appeared later. That leaves the cell
                        // empty but keeps its separator.
                        Int32 accumulatorIndex = (serializedFileIndex < TempAccumulationColumnOrders.Count)
                            ? TempAccumulationColumnOrders[serializedFileIndex].IndexOf(ColumnMetadataInformation[columnIndex])
                            : columnIndex;
                        if ((accumulatorIndex >= 0) && (accumulatorIndex < ColumnAccumulators.Count))
                        {
                            // A null value appends nothing, giving an empty cell.
                            line.Append(ColumnAccumulators[accumulatorIndex].GetValue(index));
                        }

                        line.Append(listSeparator);
                    }
                }

                if (line.Length > 0)
                {
                    line.Remove(line.Length - listSeparator.Length, listSeparator.Length);
                    writer.WriteLine(line.ToString());
                }
            }

            // Flush writer in case the values are not ASCII and not flushed to stream.
            writer.Flush();
        }

        #region Cleanup Methods

        /// <summary>
        /// Clears all state and, by assigning null to the directory, deletes the chunk files,
        /// leaving the instance ready for a new export.
        /// </summary>
        public void Reset()
        {
            ColumnMetadataInformation.Clear();
            ColumnAccumulators.Clear();
            BlankLinesIndexes.Clear();
            TempAccumulationFiles.Clear();
            TempAccumulationColumnOrders.Clear();

            this.TempStatisticDirectory = null;

            AccumulatedRowCount = 0;
        }

        /// <summary>
        /// Dispose(false) releases nothing, so the temp directory is removed only through Dispose
        /// or Reset.
        /// </summary>
        ~StatisticsAccumulator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Acts only on explicit disposal: it nulls the lists, which makes the instance unusable
        /// afterwards, and deletes the temp directory through the property setter.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                ColumnMetadataInformation = null;
                ColumnAccumulators = null;
                BlankLinesIndexes = null;
                TempAccumulationFiles = null;
                TempStatisticDirectory = null;
            }
        }
        #endregion
    }


    /// <summary>
    /// One output column: a header and one value per row, with null where the row had no value.
    /// </summary>
    [Serializable]
    class ColumnAccumulator
    {
        private List<String> Values = new List<String>();

        public String Header { get; private set; }
        public Int32 RowCount { get; private set; }

        /// <summary>
        /// Padding with rowCount nulls lines up a column created mid-chunk with the rows already
        /// accumulated. ReadFrom passes 0 and adds the values itself.
        /// </summary>
        public ColumnAccumulator(String header, Int32 rowCount)
        {
            this.Header = header;

            for (Int32 a = 0; a < rowCount; a++)
            {
                AddValue(null);
            }
        }

        public String GetValue(Int32 rowIndex)
        {
            return Values[rowIndex];
        }

        public void AddValue(String value)
        {
            RowCount++;
            Values.Add(value);
        }

        /// <summary>
        /// Adds at most one null, which is enough because AddToAccumulationState gives a column at
        /// most one value per row.
        /// </summary>
        public void Normalize(Int32 valueCount)
        {
            if (RowCount != valueCount)
            {
                this.AddValue(null);
            }
        }

        /// <summary>
        /// Keeps the header, so the same column object carries on into the next chunk.
        /// </summary>
        public void Flush()
        {
            Values.Clear();
            RowCount = 0;
        }

        /// <summary>
        /// Each string is preceded by a presence flag, so a null header and null values survive a
        /// round trip through ReadFrom. BinaryWriter length-prefixes each string.
        /// </summary>
        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(Header != null);
            if (Header != null)
            {
                writer.Write(Header);
            }

            writer.Write(Values.Count);
            foreach (String value in Values)
            {
                writer.Write(value != null);
                if (value != null)
                {
                    writer.Write(value);
                }
            }
        }

        /// <summary>
        /// Reads exactly the layout WriteTo produces, so any change to one must be mirrored in the
        /// other.
        /// </summary>
        public static ColumnAccumulator ReadFrom(BinaryReader reader)
        {
            String header = reader.ReadBoolean() ? reader.ReadString() : null;
            ColumnAccumulator accumulator = new ColumnAccumulator(header, 0);

            Int32 count = reader.ReadInt32();
            for (Int32 a = 0; a < count; a++)
            {
                accumulator.AddValue(reader.ReadBoolean() ? reader.ReadString() : null);
            }

            return accumulator;
        }
    }


    /// <summary>
    /// Has no Equals override, so list lookups such as IndexOf compare by reference. PopulatedCount
    /// counts non-empty values over the whole export and is not reset when a chunk spills.
    /// </summary>
    class ColumnMetadata
    {
        public ColumnMetadata(String header)
        {
            this.Header = header;
        }
        public String Header { get; private set; }
        public Int32 PopulatedCount { get; set; }
    }
}
