/*
 * Writes a flow-cytometry file in FCS 3.1 layout: a fixed ASCII header, a tab-delimited TEXT
 * segment of keywords, a DATA segment of event values, and, on a finalizing flush, a vendor
 * segment of binary chunks. Keywords live in one case-insensitive dictionary, and the parameter
 * setters keep the $Pn keywords, the per-parameter ranges and the bit width in step. Flush
 * rebuilds the TEXT segment from that dictionary, rewrites the header and TEXT in place at the
 * start of the stream, and then moves the stream back to the end so event writes keep appending.
 * Layout settings must be made before the first event is written, because the space reserved for
 * TEXT at that moment must hold every later rebuild. A finalizing flush, run by Flush(true) or by
 * Dispose, fixes the data end, puts a SHA-1 hash of the TEXT bytes in a chunk and appends the
 * vendor segment after the data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Owns the output stream from construction until Dispose, and acts as both the keyword writer
    /// and the event writer over that one stream.
    /// </summary>
    internal sealed class FcsWriterImpl : IFcsWriter, IFcsEventWriter, IDisposable
    {
        /// <summary>
        /// Cached delegate so that every sort of the keywords uses the same CompareKeywords
        /// ordering.
        /// </summary>
        private static readonly Comparison<string> _CompareKeywords = CompareKeywords;
        /// <summary>
        /// The parameter property letters that callers may not set through SetKeywordValue; they
        /// are matched against group 2 of _ParameterRegex.
        /// </summary>
        private static readonly string[] _ParameterKeywords = new string[]{ "B", "E", "G", "N", "R", "S", "V" };
        /// <summary>
        /// The regex is not anchored, so Match finds a "$Pn" plus letter pattern anywhere in the
        /// keyword; group 1 is the parameter number and group 2 is the letter.
        /// </summary>
        private static readonly Regex _ParameterRegex = new Regex(@"[$]P(\d+)([BEGNRSV])", RegexOptions.IgnoreCase);
        /// <summary>
        /// Space padding used by WritePad: single-byte steps for the tail of a gap, and 64-byte
        /// blocks for the bulk of it.
        /// </summary>
        private static readonly byte[] _WritePad01 = Encoding.ASCII.GetBytes(new string(' ', 1));
        private static readonly byte[] _WritePad64 = Encoding.ASCII.GetBytes(new string(' ', 64));

        #region Constants

        /// <summary>
        /// Tab delimiter; when it appears inside a key or value, BuildTextSegment doubles it.
        /// </summary>
        private const char FCS_DELIMITER = '\t';          /* See [IO-2.2]. */
        /// <summary>
        /// TEXT always starts at this offset; the 58 bytes that Flush writes into the header are
        /// followed by spaces up to this point.
        /// </summary>
        private const long FCS_HEADER_LENGTH = 90L;       /* See [IO-3.2]. */
        /// <summary>
        /// The largest value that fits the 8-character header offset fields; when an offset is
        /// larger, the header holds 0 and only the TEXT keywords carry the offset.
        /// </summary>
        private const long FCS_HEADER_OFFSET_MAX = 99999999L;

        private const string KAQL_BAD_SIZE = @"The acquisition log will not be stored in the KALUZA segment. The KAQL chunk is too small.";
        private const string KAQL_IS_NULL = @"The acquisition log will not be stored in the KALUZA segment. The KAQL chunk is null.";

        private const string KPRO_BAD_SIZE = @"The runtime protocol will not be stored in the KALUZA segment. The KPRO chunk is too small.";
        private const string KPRO_IS_NULL = @"The runtime protocol will not be stored in the KALUZA segment. The KPRO chunk is null.";

        private const string KTS1_BAD_SIZE = @"The TEXT segment hash will not be stored in the KALUZA segment. The KTS1 chunk is not 20 bytes.";
        private const string KTS1_NOT_FOUND = @"The TEXT segment hash will not be stored in the KALUZA segment. The KTS1 chunk was not found.";

        /// <summary>
        /// Format arguments are the value, the zero-based parameter index and that parameter's
        /// range.
        /// </summary>
        private const string _IntegerOutOfRange = "Integer value {0} is out of range for parameter {1} (0 <= n < {2}).";

        #endregion Constants

        #region Private Fields

        /// <summary>
        /// Bits per stored value: 64 for double, 32 for float, and 8, 16 or 32 for integer
        /// depending on the largest range; RecomputeBits copies it into every $PnB keyword.
        /// </summary>
        private int _Bits;
        /// <summary>
        /// Chunks keyed by type; EmbedBuffer accepts only KAQL, KPRO and KTS1, and
        /// GenerateKaluzaSegment reads them in that fixed order.
        /// </summary>
        private Dictionary<string, byte[]> _Chunks;
        /// <summary>
        /// Set by the first finalizing flush; from then on every flush treats this offset as the
        /// last data byte, even after the vendor segment has been appended past it.
        /// </summary>
        private long? _DataEnd;
        /// <summary>
        /// Null until the first event row is written; it is also set back to null when
        /// TruncateEvents keeps zero events. All layout setters check it to refuse changes once
        /// data exists.
        /// </summary>
        private long? _DataStart;
        private bool _Disposed;
        private Dictionary<string, string> _Keywords;
        /// <summary>
        /// Extra TEXT bytes, beyond the current keyword set, that are reserved before data so that
        /// keywords added later still fit ahead of $BEGINDATA.
        /// </summary>
        private long _ReserveTextBytes;
        private Stream _Stream;
        /// <summary>
        /// Zero-based mirror of the $PnR values. Integer writes are checked against it, and it
        /// decides the integer bit width.
        /// </summary>
        private List<double> _Ranges = new List<double>();

        #endregion Private Fields

        #region FcsWriterImpl

        /// <summary>
        /// Accepts only modes that create or empty the file, since the writer lays out the whole
        /// file from byte 0.
        /// </summary>
        public FcsWriterImpl(String path, FileMode mode)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            switch (mode)
            {
                case FileMode.Open:
                case FileMode.OpenOrCreate:
                case FileMode.Append:
                    throw new NotSupportedException("The specified mode is not supported.");
                // The default label sits before the supported cases; C# switch order does not
                // matter, so only the three listed create modes reach the setup code.
                default:
                    throw new ArgumentOutOfRangeException("mode");
                case FileMode.CreateNew:
                case FileMode.Create:
                case FileMode.Truncate:
                    //
                    // Create output stream:
                    //
                    _Stream = File.Open(path, mode, FileAccess.Write, FileShare.Read);
                    //
                    // Create default keywords:
                    //
                    _Bits = 64;
                    // Seeds the mandatory keywords with placeholders that Flush overwrites with
                    // real offsets and counts. The data type starts as double, which matches the
                    // initial 64 bits.
                    _Chunks = new Dictionary<string, byte[]>();
                    // Keyword lookups ignore case, so "$par" and "$PAR" name the same entry.
                    _Keywords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    _Keywords["$PAR"] = "0";
                    _Keywords["$TOT"] = "0";
                    _Keywords["$BEGINSTEXT"] = "0";
                    _Keywords["$ENDSTEXT"] = "0";
                    _Keywords["$BEGINANALYSIS"] = "0";
                    _Keywords["$ENDANALYSIS"] = "0";
                    _Keywords["$BEGINDATA"] = "0";
                    _Keywords["$ENDDATA"] = "0";
                    _Keywords["$BYTEORD"] = "1,2,3,4"; /* little endian */
                    _Keywords["$DATATYPE"] = "D";
                    _Keywords["$MODE"] = "L";
                    _Keywords["$NEXTDATA"] = "0";
                    //
                    // Create and/or write header and text segments:
                    //
                    try
                    {
                        // The first flush writes a header and a reserved TEXT segment, so the file
                        // is valid even if no events follow. If it fails, the writer closes itself
                        // through Dispose and the exception is not rethrown.
                        Flush(false);
                    }
                    catch
                    {
                        Dispose();
                    }
                    break;
            }
        }

        #endregion FcsWriterImpl

        #region Public Properties

        /// <summary>
        /// Returns 0 while no data block has been started.
        /// </summary>
        public long DataStart
        {
            get { return _DataStart ?? 0L; }
        }

        /// <summary>
        /// Any stored $DATATYPE other than D or F reads back as Integer.
        /// </summary>
        public FcsDataType DataType
        {
            get
            {
                string value;
                if (_Keywords.TryGetValue("$DATATYPE", out value))
                {
                    switch (value)
                    {
                        case "D": return FcsDataType.Double;
                        case "F": return FcsDataType.Float;
                    }
                }
                return FcsDataType.Integer;
            }
            // Each accepted type calls RecomputeBits, so the $PnB keywords follow the new width;
            // changing the type after data exists would break the record size already on disk.
            set
            {
                if (_DataStart.HasValue)
                    throw new InvalidOperationException("Cannot set this value after one or more events have been written to the file.");
                if (value == FcsDataType.Double)
                {
                    _Keywords["$DATATYPE"] = "D";
                    RecomputeBits();
                }
                else if (value == FcsDataType.Float)
                {
                    _Keywords["$DATATYPE"] = "F";
                    RecomputeBits();
                }
                else if (value == FcsDataType.Integer)
                {
                    _Keywords["$DATATYPE"] = "I";
                    RecomputeBits();
                }
                else if (value == FcsDataType.Ascii)
                {
                    throw new NotSupportedException("The ASCII data type is not supported.");
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value");
                }
            }
        }

        /// <summary>
        /// 52 bytes is the fixed part: the 8-byte KZ01 header and 8 padding bytes, the KTS1 chunk
        /// (8 + 20) and the 8-byte KEND chunk. KAQL and KPRO add 8 plus their data length; for
        /// example, a 100-byte KPRO chunk gives 160.
        /// </summary>
        public int KaluzaSegmentLength
        {
            get
            {
                int length = 52;
                byte[] kaqlChunk = null;
                if (_Chunks.TryGetValue("KAQL", out kaqlChunk) && kaqlChunk != null)
                    length += 8 + kaqlChunk.Length;
                byte[] kproChunk = null;
                if (_Chunks.TryGetValue("KPRO", out kproChunk) && kproChunk != null)
                    length += 8 + kproChunk.Length;
                return length;
            }
        }

        public static Comparison<string> KeywordComparison
        {
            get { return _CompareKeywords; }
        }

        /// <summary>
        /// Reads $PAR. This can differ from GetParameterCount, which counts the consecutive $PnN
        /// keywords instead.
        /// </summary>
        public int ParameterCount
        {
            get
            {
                var count = 0;
                string value;
                if (_Keywords.TryGetValue("$PAR", out value))
                {
                    int parsedCount;
                    if (Invariant.TryParse(value, out parsedCount))
                        count = parsedCount;
                }
                return count;
            }
            // Setting the count creates default keywords for new parameters and removes those
            // beyond the new count.
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");
                if (_DataStart.HasValue)
                    throw new InvalidOperationException("Cannot set this value after one or more events have been written to the file.");
                _Keywords["$PAR"] = Invariant.ToString(value);
                UpdateParameterKeywords();
            }
        }

        /// <summary>
        /// Only takes effect the next time TEXT space is reserved, which is at the first event
        /// write.
        /// </summary>
        public long ReserveTextBytes
        {
            get { return _ReserveTextBytes; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");
                if (_DataStart.HasValue)
                    throw new InvalidOperationException("Cannot set this value after one or more events have been written to the file.");
                _ReserveTextBytes = value;
            }
        }

        public Stream Stream
        {
            get { return _Stream; }
        }

        public long StreamLength
        {
            get { return _Stream.Length; }
        }

        public long StreamPosition
        {
            get { return _Stream.Position; }
        }

        /// <summary>
        /// Built from the current keywords, not from the reserved size, so it can end before the
        /// space that was actually reserved.
        /// </summary>
        public long TextEnd
        {
            get { return FCS_HEADER_LENGTH + TextSegment.Length - 1L; }
        }

        public byte[] TextSegment
        {
            get { return BuildTextSegment(_Keywords); }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Runs a finalizing flush with errors ignored, appends eight ASCII characters at the end
        /// of the stream, and then closes the stream. A second call does nothing but suppress
        /// finalization.
        /// </summary>
        public void Dispose()
        {
            if (_Disposed == false)
            {
                if (_Stream != null)
                {
                    // Any failure in the finalizing flush is swallowed, so Dispose still reaches
                    // the close.
                    FlushSilent(true);

                    try
                    {
                        _Stream.Seek(0L, SeekOrigin.End);
                        var buffer = Encoding.ASCII.GetBytes("00000000");
                        _Stream.Write(buffer, 0, buffer.Length);
                    }
                    catch (Exception) { }

                    // Close the underlying file:
                    try { _Stream.Dispose(); }
                    catch (Exception) { }
                }
                _Disposed = true;
                _Stream = null;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Replaces any earlier chunk of the same type. Chunks are only serialized by a finalizing
        /// Flush.
        /// </summary>
        public void EmbedBuffer(Byte[] buffer, String type)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (type == null)
                throw new ArgumentNullException("type");
            switch (type)
            {
                case "KAQL":
                case "KPRO":
                case "KTS1":
                    break;
                default:
                    throw new ArgumentException("unsupported type");
            }
            _Chunks[type] = buffer;
        }

        /// <summary>
        /// The stream is read from its current position in a single Read call sized to its full
        /// Length. If that call returns fewer bytes, for example because the position is not 0, the
        /// method throws instead of looping.
        /// </summary>
        public void EmbedStream(Stream stream, String type)
        {
            // 25 × 1024 × 1024 = 26,214,400 bytes.
            const int MAX_LENGTH = 25 * 1024 * 1024; // 25 MB
            if (stream.Length > MAX_LENGTH)
                throw new KaluzaException(FcsMessages.ProtocolStreamTooLarge());

            var buffer = new byte[stream.Length];
            if (stream.Read(buffer, 0, buffer.Length) != buffer.Length)
                throw new KaluzaException(FcsMessages.CannotReadProtocolStream());

            EmbedBuffer(buffer, type);
        }

        /// <summary>
        /// Can be called repeatedly. A non-final flush refreshes offsets and counts; a final flush
        /// also fixes the data end and writes the vendor segment.
        /// </summary>
        public void Flush(Boolean finalize)
        {
            //
            // Compute initial segment runs:
            //
            var textBegin = FCS_HEADER_LENGTH;
            // Starts from the reserved TEXT size; textEnd is later replaced with the size actually
            // built.
            var textEnd = textBegin + ReserveTextSegment() - 1L;
            // Unless the data end was fixed earlier, everything from the data start to the end of
            // the stream counts as data.
            var dataEnd = _Stream.Length - 1L;
            //
            // Update data segment:
            //
            if (_DataEnd.HasValue)
                dataEnd = _DataEnd.Value;
            else if (_DataStart.HasValue)
            {
                // Freezing the end here keeps later flushes from counting the appended vendor
                // segment as event data.
                if (finalize == true)
                {
                    _DataEnd = dataEnd;
                }
            }
            long dataBytes = 0L;
            // Allows an empty data block, where the end is one byte before the start; with no data
            // start, both keywords are 0.
            if (_DataStart.HasValue && dataEnd + 1L >= _DataStart.Value)
            {
                _Keywords["$BEGINDATA"] = Invariant.ToString(_DataStart.Value);
                _Keywords["$ENDDATA"] = Invariant.ToString(dataEnd);
                dataBytes = (dataEnd - _DataStart.Value + 1L);
            }
            else
            {
                _Keywords["$BEGINDATA"] = "0";
                _Keywords["$ENDDATA"] = "0";
            }
            //
            // Update total events:
            //
            var parameters = GetParameterCount();
            if (parameters > 0)
            {
                var recordSize = _Bits * parameters;
                // Whole records only. For example, 3 parameters × 64 bits gives 192 bits per
                // record, so 240 data bytes hold 240 × 8 / 192 = 10 events.
                var totalEvents = (dataBytes * 8L) / recordSize;
                _Keywords["$TOT"] = Invariant.ToString(totalEvents);
            }
            else
            {
                _Keywords["$TOT"] = "0";
            }
            //
            // Gather Kaluza segments:
            //
            byte[] arrayKaluzaSegment = new byte[0];
            // Puts a 20-byte zero placeholder in KTS1 until the real hash is known; the segment
            // array is sized before any chunk is written.
            if (finalize)
            {
                EmbedBuffer(new byte[20], "KTS1");
                arrayKaluzaSegment = new byte[KaluzaSegmentLength];
            }
            //
            // Update Kaluza segment of text segment:
            //
            var kaluzaBegin = Math.Max(dataEnd + (_Bits * parameters) / 8 + 1L, textEnd + 1L);
            var kaluzaEnd = kaluzaBegin + arrayKaluzaSegment.Length - 1L;
            // With an empty array (any non-final flush), kaluzaEnd is kaluzaBegin - 1, so both
            // keywords are written as 0.
            if (kaluzaEnd >= kaluzaBegin)
            {
                _Keywords["@BEGINKALUZA"] = Invariant.ToString(kaluzaBegin);
                _Keywords["@ENDKALUZA"] = Invariant.ToString(kaluzaEnd);
            }
            else
            {
                _Keywords["@BEGINKALUZA"] = "0";
                _Keywords["@ENDKALUZA"] = "0";
            }
            //
            // Build text segment:
            //
            var bufferText = BuildTextSegment(_Keywords);
            textEnd = textBegin + bufferText.Length - 1L;
            //
            // Validate text segment size:
            //
            if (_DataStart <= textEnd)
                throw new KaluzaException(FcsMessages.TextSegmentTooLarge());
            //
            // Write hash in Kaluza segment:
            //		
            if (finalize)
            {
                // SHA-1 gives the 20 bytes that the KTS1 chunk requires, and it covers exactly the
                // TEXT bytes written below.
                var bufferHash = ComputeHash(bufferText);
                EmbedBuffer(bufferHash, "KTS1");
                using (var streamChunks = new MemoryStream(arrayKaluzaSegment))
                {
                    // Serializes into the array of fixed length, which is sized by
                    // KaluzaSegmentLength.
                    GenerateKaluzaSegment(streamChunks);
                }
            }
            //
            // Compute $BEGINDATA && $ENDDATA:
            //
            var headerDataBegin = 0L; /* Table3.pdf - Segment 16, section e */
            var headerDataEnd = 0L;
            // Both offsets must fit in 8 digits; otherwise both header fields stay 0.
            if (_DataStart <= FCS_HEADER_OFFSET_MAX && dataEnd <= FCS_HEADER_OFFSET_MAX)
            {
                headerDataBegin = _DataStart.GetValueOrDefault();
                headerDataEnd = dataEnd;
            }
            //
            // Write header:
            //
            _Stream.Seek(0L, SeekOrigin.Begin);
            // Each field is right-aligned to its width: 6 + 4 + 6 × 8 = 58 bytes. The last two
            // fields are the analysis offsets, which are always 0.
            WriteFixed("FCS3.1", 6);
            WriteFixed("", 4);
            WriteFixed(textBegin, 8);
            WriteFixed(textEnd, 8);
            WriteFixed(headerDataBegin, 8);
            WriteFixed(headerDataEnd, 8);
            WriteFixed(0, 8);
            WriteFixed(0, 8);
            //
            // Write segments:
            //
            WritePad(textBegin);
            WriteSegment(bufferText, textBegin, textEnd);
            // Rewrites the spaces between the end of TEXT and the data start; the data bytes
            // themselves are not touched.
            if (_DataStart.HasValue)
                WritePad(_DataStart.GetValueOrDefault());
            //
            // Flush and update the stream position:
            //
            _Stream.Flush();
            // Leaves the stream positioned for appending: after the fixed data end once it exists,
            // otherwise at the end of the file.
            if (_DataEnd.HasValue)
                _Stream.Seek(dataEnd + 1, SeekOrigin.Begin);
            else
                _Stream.Seek(0, SeekOrigin.End);
            //
            // Write Kaluza segments:
            //
            if (finalize == true && kaluzaEnd >= kaluzaBegin)
            {
                // From dataEnd + 1 this pads at least one record's worth of spaces before the
                // segment. Because the data end is fixed, a repeated final flush rewrites the
                // segment at the same offset.
                WritePad(kaluzaBegin);
                WriteSegment(arrayKaluzaSegment, kaluzaBegin, kaluzaEnd);
            }
        }

        /// <summary>
        /// Each chunk is a 4-byte ID and a 4-byte length, both little-endian ints from
        /// BinaryWriter, followed by the data. The sequence is KZ01, 8 zero bytes, KTS1, then KAQL
        /// and KPRO if present, then KEND. A missing or malformed chunk is logged as a warning and
        /// skipped.
        /// </summary>
        public void GenerateKaluzaSegment(MemoryStream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            // Disposing the writer also disposes the MemoryStream, but the caller's array keeps
            // the bytes.
            using (var writer = new BinaryWriter(stream))
            {
                // chunk ID: 'K' 'Z' '0' '1'
                writer.Write(0x31305a4b);
                // chunk length: 8 bytes
                writer.Write(0x08);
                // padding
                stream.Write(new byte[8], 0, 8);
                //
                // Gather Kaluza segment:
                //
                byte[] chunk = null;
                // A KTS1 chunk must be exactly 20 bytes, the SHA-1 length that KaluzaSegmentLength
                // assumes.
                if (_Chunks.TryGetValue("KTS1", out chunk) == false)
                    ExceptionLoggerUtilities.AppendWarningToLogFile(KTS1_NOT_FOUND);
                else if (chunk.Length != 20)
                    ExceptionLoggerUtilities.AppendWarningToLogFile(KTS1_BAD_SIZE);
                else
                {
                    // chunk ID: 'K' 'T' 'S' '1'
                    writer.Write(0x3153544b);
                    // chunk length: 20 bytes
                    writer.Write(0x14);
                    // chunk data
                    writer.Write(chunk, 0, chunk.Length);
                }
                // Reset so that the out value from the previous lookup is not reused.
                chunk = null;
                if (_Chunks.TryGetValue("KAQL", out chunk))
                {
                    if (chunk == null)
                        ExceptionLoggerUtilities.AppendWarningToLogFile(KAQL_IS_NULL);
                    else if (chunk.Length < 1)
                        ExceptionLoggerUtilities.AppendWarningToLogFile(KAQL_BAD_SIZE);
                    else
                    {
                        // chunk ID: 'K' 'A' 'Q' 'L'
                        writer.Write(0x4c51414b);
                        // chunk length: variable size
                        writer.Write(chunk.Length);
                        // chunk data
                        writer.Write(chunk, 0, chunk.Length);
                    }
                }
                chunk = null;
                if (_Chunks.TryGetValue("KPRO", out chunk))
                {
                    if (chunk == null)
                        ExceptionLoggerUtilities.AppendWarningToLogFile(KPRO_IS_NULL);
                    else if (chunk.Length <= 2)
                        ExceptionLoggerUtilities.AppendWarningToLogFile(KPRO_BAD_SIZE);
                    else
                    {
                        // chunk ID: 'K' 'P' 'R' 'O'
                        writer.Write(0x4f52504b);
                        // chunk length: variable size
                        writer.Write(chunk.Length);
                        // chunk data
                        writer.Write(chunk, 0, chunk.Length);
                    }
                }
                // chunk ID: 'K' 'E' 'N' 'D'
                writer.Write(0x444e454b);
                // chunk length: 0 bytes
                writer.Write(0x00);
            }
        }

        /// <summary>
        /// Returns null for an unknown keyword; the lookup ignores case.
        /// </summary>
        public String GetKeywordValue(String keyword)
        {
            return _Keywords.ContainsKey(keyword) ? _Keywords[keyword] : null;
        }

        /// <summary>
        /// Keys must be printable ASCII (space to tilde) and must not be a layout keyword or a $Pn
        /// property that a dedicated setter manages. Values may be non-ASCII; BuildTextSegment
        /// encodes them as UTF-8.
        /// </summary>
        public void SetKeywordValue(String keyword, String value)
        {
            if (keyword == null)
                throw new ArgumentNullException("keyword");

            if (keyword.Trim().Length <= 0)
                throw new ArgumentException("The specified keyword is empty or contains only white space.");
            if (keyword[0] == FCS_DELIMITER)
                throw new ArgumentException("The specified keyword begins with a delimiter.");
            if (IsRestrictedKeyword(keyword))
                throw new ArgumentException("The value of the specified keyword may not be modified.");
            foreach (var ch in keyword)
                if (ch < ' ' || ch > '~')
                    throw new ArgumentException("The specified keyword contains one or more prohibited characters.");

            if (value == null)
                throw new ArgumentNullException("value");
            if (value.Length <= 0)
                throw new ArgumentException("The specified value is empty.");
            if (value[0] == FCS_DELIMITER)
                throw new ArgumentException("The specified value begins with a delimiter.");

            _Keywords[keyword] = value;
        }

        /// <summary>
        /// 0 decades writes "0,0"; any other value writes the decade count with a fixed second
        /// field.
        /// </summary>
        public void SetParameterAmplification(int index, double decades)
        {
            if (index < 0 || index >= GetParameterCount())
                throw new ArgumentOutOfRangeException("index");
            if (decades < 0)
                throw new ArgumentOutOfRangeException("decades");

            var keyword = FcsParameter.Format(index, "$", "E");
            if (decades == 0)
                _Keywords[keyword] = "0,0";
            else
                _Keywords[keyword] = Invariant.Format("{0},{1}", decades, 0.1024); // See [1.4.8].
            return;
        }

        public void SetParameterGain(int index, decimal gain)
        {
            if (index < 0 || index >= GetParameterCount())
                throw new ArgumentOutOfRangeException("index");
            if (gain < 0)
                throw new ArgumentOutOfRangeException("gain");

            var keyword = FcsParameter.Format(index, "$", "G");
            _Keywords[keyword] = Invariant.ToString(gain);
        }

        /// <summary>
        /// A null name falls back to "P" plus the one-based index; for example, index 2 gives "P3".
        /// </summary>
        public void SetParameterLongName(int index, string name)
        {
            if (index < 0 || index >= GetParameterCount())
                throw new ArgumentOutOfRangeException("index");
            if (name != null && name.Trim().Length <= 0)
                throw new ArgumentException("The specified name is empty or contains only white space.");
            if (name == null)
                name = Invariant.Format("P{0}", index + 1); /* See [1.4.3]. */
            var keyword = FcsParameter.Format(index, "$", "S");
            _Keywords[keyword] = name;
        }

        /// <summary>
        /// Also updates the mirror range and the bit width. For example, ranges 1024 and 300 give
        /// 16-bit integers, and a range of 70000 raises every parameter to 32 bits.
        /// </summary>
        public void SetParameterRange(int index, double range)
        {
            if (index < 0 || index >= GetParameterCount())
                throw new ArgumentOutOfRangeException("index");
            if (range <= 0)
                throw new ArgumentOutOfRangeException("range");

            var keyword = FcsParameter.Format(index, "$", "R");
            _Keywords[keyword] = Invariant.ToString(range);
            _Ranges[index] = range;
            RecomputeBits();
        }

        public void SetParameterShortName(int index, string name)
        {
            var parameters = GetParameterCount();
            if (index < 0 || index >= parameters)
                throw new ArgumentOutOfRangeException("index");
            if (name == null)
                name = Invariant.Format("P{0}", index + 1); /* See [1.4.3]. */
            else if (name.IndexOf(',') >= 0)
                throw new ArgumentException("The specified name may not contain a comma.");
            else if (name.Trim().Length <= 0)
                throw new ArgumentException("The specified name is empty or contains only white space.");

            // Check uniquness here ... FCS standard doesn't really require this ...
            for (int i = 0; i < parameters; i++)
            {
                if (i != index)
                {
                    var currentKey = FcsParameter.Format(i, "$", "N");
                    if (Invariant.Equals(_Keywords[currentKey], name, true))
                        throw new ArgumentException("name is not unique");
                }
            }
            var keyword = FcsParameter.Format(index, "$", "N");
            _Keywords[keyword] = name;
        }

        public void SetParameterVoltage(int index, double voltage)
        {
            if (index < 0 || index >= GetParameterCount())
                throw new ArgumentOutOfRangeException("index");
            if (voltage < 0)
                throw new ArgumentOutOfRangeException("voltage");

            var keyword = FcsParameter.Format(index, "$", "V");
            _Keywords[keyword] = Invariant.ToString(voltage);
        }

        /// <summary>
        /// count is the number of events to keep; the newest events beyond it are cut from the end
        /// of the stream, and the method returns how many were removed.
        /// </summary>
        public long TruncateEvents(long count)
        {
            //
            // Compute number of events:
            //
            long events = 0L;
            var parameters = GetParameterCount();
            if (parameters > 0 && _DataStart.HasValue)
            {
                // Integer division ignores any trailing partial record.
                var length = Math.Max(_Stream.Length - _DataStart.Value, 0L);
                events = (length * 8L) / (_Bits * parameters);
            }
            //
            // Validate argument:
            //
            if (count < 0L || count > events)
                throw new ArgumentOutOfRangeException("count");
            //
            // Truncate recent events:
            //
            if (events > 0L)
            {
                // For example, 10 events of 3 doubles (24 bytes each) with count 4 cut 6 × 24 =
                // 144 bytes and return 6.
                var length = (events - count) * parameters * _Bits / 8;
                _Stream.SetLength(_Stream.Length - length);
            }
            //
            // Clear $BEGINDATA to indicate a discarded data block:
            //
            if (count == 0L)
                _DataStart = null;
            //
            // Return stats:
            //
            return events - count;
        }

        /// <summary>
        /// Rows are written as they are enumerated. A bad row throws after the earlier rows have
        /// already reached the stream.
        /// </summary>
        public void WriteEvents(IEnumerable<double[]> events)
        {
            //
            // Validate arguments:
            //
            if (events == null)
                throw new ArgumentNullException("events");
            //
            // Initialize writer if needed:
            //
            if (_DataStart.HasValue == false)
            {
                // Brings the file up to date before the data start is chosen; the data start
                // itself is set in WriteValues on the first row.
                Flush(false);
                RecomputeBits();
            }
            //
            // Validate object:
            //
            var parameters = GetParameterCount();
            if (parameters <= 0)
                throw new InvalidOperationException("ParameterCount must be greater than zero in order to write events.");
            //
            // Write events:
            //
            foreach (var values in events)
            {
                if (values == null)
                    throw new ArgumentNullException("events");
                if (parameters != values.Length)
                    throw new InvalidOperationException("The length of values must equal ParameterCount.");
                WriteValues(values);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Output is a tab, then each key and value each followed by a tab. For example, {$PAR: 3}
        /// gives 1 + 4 + 1 + 1 + 1 = 8 bytes.
        /// </summary>
        private static byte[] BuildTextSegment(IDictionary<string, string> map)
        {
            //
            // Obtain all keys:
            //
            var keys = new List<string>(map.Keys);
            keys.Sort(_CompareKeywords);
            //
            // Collect keywords and values:
            //
            var buffer = new List<byte[]>();
            foreach (var key in keys)
            {
                // Keys that are empty or hold characters outside printable ASCII are dropped
                // together with their values.
                var isPrintable = !String.IsNullOrEmpty(key);
                if (isPrintable == true)
                {
                    foreach (var ch in key)
                    {
                        if (ch < ' ' || ch > '~')
                        {
                            isPrintable = false;
                            break;
                        }
                    }
                }
                if (isPrintable == true)
                {
                    var value = map[key];
                    var keyBytes = key.Replace(new string(FCS_DELIMITER, 1), new string(FCS_DELIMITER, 2));
                    var valueBytes = value.Replace(new string(FCS_DELIMITER, 1), new string(FCS_DELIMITER, 2));
                    // An empty value becomes a single space, so it cannot be read as an escaped
                    // delimiter pair.
                    if (String.IsNullOrEmpty(valueBytes))
                        valueBytes = " ";
                    buffer.Add(Encoding.ASCII.GetBytes(keyBytes));
                    buffer.Add(Encoding.UTF8.GetBytes(valueBytes));
                }
            }
            //
            // Build segment:
            //
            var array = new byte[buffer.Sum(a => a.Length) + buffer.Count + 1];
            {
                var offset = 0;
                var delimiter = Encoding.ASCII.GetBytes(new string(FCS_DELIMITER, 1));
                {
                    delimiter.CopyTo(array, offset);
                    offset = offset + delimiter.Length;
                }
                foreach (var b in buffer)
                {
                    b.CopyTo(array, offset);
                    offset = offset + b.Length;
                    delimiter.CopyTo(array, offset);
                    offset = offset + delimiter.Length;
                }
                return array;
            }
        }

        private static byte[] ComputeHash(byte[] buffer)
        {
            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                return sha1.ComputeHash(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Keeps any existing value, so values set by callers survive a change of the parameter
        /// count.
        /// </summary>
        private void CreateParameterKeyword(int parameter, string keyword, string value)
        {
            string name = FcsParameter.Format(parameter, "$", keyword);
            if (_Keywords.ContainsKey(name) == false)
            {
                _Keywords[name] = value;
            }
        }

        private void FlushSilent(bool final)
        {
            try { Flush(final); }
            catch (Exception) { }
        }

        /// <summary>
        /// Counts consecutive $PnN keywords from index 0; the first gap stops the count.
        /// </summary>
        private int GetParameterCount()
        {
            int count = 0;
            for (int i = 0; ; i++)
            {
                string keyword = FcsParameter.Format(i, "$", "N");
                if (_Keywords.ContainsKey(keyword) == false)
                {
                    count = i;
                    break;
                }
            }
            return count;
        }

        /// <summary>
        /// Restricted keywords are the layout and count keywords listed here, plus any key that the
        /// parameter regex matches and whose letter is one of _ParameterKeywords.
        /// </summary>
        private static bool IsRestrictedKeyword(string keyword)
        {
            var restrictedKeywords = new List<String>(new[]{
                   "$BEGINSTEXT", "$ENDSTEXT", "$BEGINDATA", "$ENDDATA", "$BEGINANALYSIS", "$ENDANALYSIS",
             "@BEGINKALUZA", "@ENDKALUZA", "$BYTEORD", "$DATATYPE", "$MODE", "$NEXTDATA", "$PAR", "$TOT" });
            if (restrictedKeywords.Exists(a => Invariant.Equals(keyword, a, true)))
                return true;
            Match m = _ParameterRegex.Match(keyword);
            if (m.Success)
            {
                string value = m.Groups[2].ToString();
                if (_ParameterKeywords.Any(a => object.Equals(a, value)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rank 23 covers every keyword not listed, so they are ordered by the later rules in
        /// CompareKeywords.
        /// </summary>
        private static int RankKeyword(string keyword)
        {
            if (Invariant.Equals(keyword, "$BEGINSTEXT", true))
                return 1;
            if (Invariant.Equals(keyword, "$ENDSTEXT", true))
                return 2;
            if (Invariant.Equals(keyword, "$BEGINDATA", true))
                return 3;
            if (Invariant.Equals(keyword, "$ENDDATA", true))
                return 4;
            if (Invariant.Equals(keyword, "$BEGINANALYSIS", true))
                return 5;
            if (Invariant.Equals(keyword, "$ENDANALYSIS", true))
                return 6;
            if (Invariant.Equals(keyword, "@BEGINKALUZA", true))
                return 7;
            if (Invariant.Equals(keyword, "@ENDKALUZA", true))
                return 8;
            if (Invariant.Equals(keyword, "$NEXTDATA", true))
                return 9;
            if (Invariant.Equals(keyword, "$BYTEORD", true))
                return 10;
            if (Invariant.Equals(keyword, "$DATATYPE", true))
                return 11;
            if (Invariant.Equals(keyword, "$MODE", true))
                return 12;
            if (Invariant.Equals(keyword, "$FIL", true))
                return 13;
            if (Invariant.Equals(keyword, "$ORIGINALITY", true))
                return 14;
            if (Invariant.Equals(keyword, "$DATE", true))
                return 15;
            if (Invariant.Equals(keyword, "$BTIM", true))
                return 16;
            if (Invariant.Equals(keyword, "$ETIM", true))
                return 17;
            if (Invariant.Equals(keyword, "$TOT", true))
                return 18;
            if (Invariant.Equals(keyword, "$TIMESTEP", true))
                return 19;
            if (Invariant.Equals(keyword, "$SPILLOVER", true))
                return 20;
            if (Invariant.Equals(keyword, "@AUTOFLUORESCENCE", true))
                return 21;
            if (Invariant.Equals(keyword, "$PAR", true))
                return 22;
            else
            {
                return 23;//Not a specified/specific keyword
            }
        }

        /// <summary>
        /// For integers, the width is the largest need over all ranges: below 256 needs 8 bits,
        /// below 65536 needs 16, and anything else needs 32. The chosen width is written to every
        /// $PnB.
        /// </summary>
        private void RecomputeBits()
        {
            int n;

            switch (DataType)
            {
                case FcsDataType.Double:
                    _Bits = 64;
                    break;
                case FcsDataType.Float:
                    _Bits = 32;
                    break;
                default:
                    _Bits = 8;
                    for (n = 0; n < _Ranges.Count; n++)
                    {
                        int local_bits = 32;
                        if (_Ranges[n] < 256)                  local_bits = 8;
                        else if (_Ranges[n] < 65536)          local_bits = 16;
                        _Bits = Math.Max(_Bits, local_bits);           /* see Table1, Compact Mode */
                    }
                    break;
            }
            string bits = Invariant.ToString(_Bits);
            for (n = 1; n <= ParameterCount; n++)
            {
                var key = Invariant.Format("$P{0}B", n);
                _Keywords[key] = bits;
            }
        }

        /// <summary>
        /// Fills the offset and count keywords with 12-character placeholders, so the measured TEXT
        /// size still holds real values up to 12 digits. Flush overwrites the placeholders.
        /// </summary>
        private long ReserveTextSegment()
        {
            // Reserve space for offsets.
            _Keywords["$BEGINDATA"] = "000000000000";
            _Keywords["$ENDDATA"] = "000000000000";

            _Keywords["@BEGINKALUZA"] = "000000000000";
            _Keywords["@ENDKALUZA"] = "000000000000";
            _Keywords["$TOT"] = "000000000000";

            return BuildTextSegment(_Keywords).Length + _ReserveTextBytes;
        }

        /// <summary>
        /// Ordering: keys equal under Invariant.Compare, then the fixed rank list, then $Pn
        /// keywords by number and letter, then other "$" keys, then "@" keys, then the rest, with
        /// empty keys last. For example, "$P2N" sorts before "$P10B" because 2 &lt; 10.
        /// </summary>
        private static int CompareKeywords(string a, string b)
        {
            // Perform an initial comparison:
            var comparison = Invariant.Compare(a, b, true);
            if (comparison == 0)
                return 0;
            // Rank all known keywords by a predefined order:
            var rankA = RankKeyword(a);
            var rankB = RankKeyword(b);
            if (rankA != rankB)
                return Math.Sign(rankA - rankB);
            // Rank parameter keywords by a predefined order:
            var matchA = _ParameterRegex.Match(a);
            var matchB = _ParameterRegex.Match(b);
            if (matchA.Success && !matchB.Success) return -1;
            if (!matchA.Success && matchB.Success) return 1;
            if (matchA.Success && matchB.Success == true)
            {
                int numberA = Invariant.ParseInt(matchA.Groups[1].ToString());
                int numberB = Invariant.ParseInt(matchB.Groups[1].ToString());
                if (numberA != numberB)
                    return Math.Sign(numberA - numberB);
                var value1 = matchA.Groups[2].ToString();
                var value2 = matchB.Groups[2].ToString();
                return Invariant.Compare(value1, value2, true);
            }
            // Rank standard keywords before others:
            var isStandardA = a.Length > 0 && a[0] == '$';
            var isStandardB = b.Length > 0 && b[0] == '$';
            if (isStandardA && !isStandardB) return -1;
            if (!isStandardA && isStandardB) return 1;
            // Rank vendor keywords before others:
            var isVendorA = a.Length > 0 && a[0] == '@';
            var isVendorB = b.Length > 0 && b[0] == '@';
            if (isVendorA && !isVendorB) return -1;
            if (!isVendorA && isVendorB) return 1;
            // Rank empty keywords last:
            var isEmptyA = String.IsNullOrEmpty(a);
            var isEmptyB = String.IsNullOrEmpty(b);
            if (isEmptyA && !isEmptyB) return 1;
            if (!isEmptyA && isEmptyB) return -1;
            return comparison;
        }

        /// <summary>
        /// Pads _Ranges with 1024 for new parameters or trims it, creates any missing $Pn keywords,
        /// removes those numbered outside 1..$PAR, and then recomputes the widths.
        /// </summary>
        private void UpdateParameterKeywords()
        {
            //
            // Get number of parameters, auto-filling _Ranges with max values as needed:
            //
            int parameters = 0;
            string value = string.Empty;
            if (_Keywords.TryGetValue("$PAR", out value))
            {
                int param;
                if (Invariant.TryParse(value, out param))
                    parameters = param;
            }
            while (_Ranges.Count < parameters)
            {
                _Ranges.Add(1024);
            }
            // Or trim:
            _Ranges.RemoveRange(parameters, _Ranges.Count - parameters);
            //
            // Create/update parameter keywords:
            //
            for (var i = 0; i < parameters; i++)
            {
                string name = Invariant.Format("P{0}", i + 1);
                string bits = Invariant.ToString(_Bits);
                string range = Invariant.ToString(_Ranges[i]);
                CreateParameterKeyword(i, "B", bits);
                CreateParameterKeyword(i, "E", "0,0");
                CreateParameterKeyword(i, "G", "1");
                CreateParameterKeyword(i, "N", name);
                CreateParameterKeyword(i, "R", range);
                CreateParameterKeyword(i, "S", name);
                CreateParameterKeyword(i, "V", "0");
            }
            //
            // Remove any obsolete parameter keywords:
            //
            HashSet<string> keywordsToRemove = new HashSet<string>();
            foreach (KeyValuePair<string, string> entry in _Keywords)
            {
                Match m = _ParameterRegex.Match(entry.Key);
                if (m.Success)
                {
                    long parameterNumber;
                    // A number too long to parse is treated as out of range and removed.
                    if (!Invariant.TryParse(m.Groups[1].ToString(), out parameterNumber))
                        keywordsToRemove.Add(entry.Key);
                    else if (parameterNumber < 1 || parameterNumber > parameters)
                        keywordsToRemove.Add(entry.Key);
                }
            }
            foreach (string key in keywordsToRemove)
                _Keywords.Remove(key);
            //
            // Recompute $PnB based on $PnR:
            //
            RecomputeBits();
        }

        /// <summary>
        /// A positive alignment right-aligns inside the field; a value longer than the length is
        /// written in full and is not cut.
        /// </summary>
        private void WriteFixed(Object arg, Int32 length)
        {
            var format = "{0," + Invariant.ToString(length) + "}";
            var value = Invariant.Format(format, arg);
            var buffer = Encoding.ASCII.GetBytes(value);
            _Stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Only moves forward by writing spaces; it throws if the stream is already past the
        /// target. For example, padding from 90 to 300 writes three 64-byte blocks (to 282) and
        /// then 18 single spaces.
        /// </summary>
        private void WritePad(long position)
        {
            // Fill to position with white space characters:
            if (_Stream.Position > position)
            {
                throw new InvalidOperationException("Cannot write buffer because the stream is positioned after the requested starting offset.");
            }
            while (_Stream.Position < position - 64L)
            {
                _Stream.Write(_WritePad64, 0, _WritePad64.Length);
            }
            while (_Stream.Position < position)
            {
                _Stream.Write(_WritePad01, 0, _WritePad01.Length);
            }
        }

        /// <summary>
        /// The segment must fit between begin and end inclusive; the rest up to end + 1 is filled
        /// with spaces.
        /// </summary>
        private void WriteSegment(byte[] buffer, long begin, long end)
        {
            //
            // Write buffer to stream:
            //
            WritePad(begin);
            var segmentLength = end - begin + 1L;
            if (segmentLength > Int32.MaxValue)
            {
                throw new InvalidOperationException("Cannot write buffer because the requested size is too large.");
            }
            var size = (Int32)segmentLength;
            if (size < buffer.Length)
            {
                throw new InvalidOperationException("Cannot write buffer because there is not enough space available in the segment.");
            }
            _Stream.Write(buffer, 0, buffer.Length);
            WritePad(end + 1L);
        }

        /// <summary>
        /// Appends one row at the current position, which the previous Flush left at the end of the
        /// data.
        /// </summary>
        private void WriteValues(double[] values)
        {
            //
            // Initialize data segment:
            //
            if (_DataStart.HasValue == false)
            {
                // For example, a reserved TEXT of 400 bytes puts the data at 490. The flush that
                // follows records $BEGINDATA before any value is written.
                _DataStart = FCS_HEADER_LENGTH + ReserveTextSegment();
                WritePad(_DataStart.Value);
                RecomputeBits();
                Flush(false);
            }
            //
            // Write buffer to stream:
            //
            switch (DataType)
            {
                case FcsDataType.Double:
                    {
                        for (var i = 0; i < values.Length; i++)
                        {
                            // BitConverter uses the machine byte order, which matches the declared
                            // $BYTEORD of 1,2,3,4 on a little-endian machine.
                            var bytes = BitConverter.GetBytes(values[i]);
                            _Stream.Write(bytes, 0, 8);
                        }
                        break;
                    }
                case FcsDataType.Float:
                    {
                        for (var i = 0; i < values.Length; i++)
                        {
                            var bytes = BitConverter.GetBytes((float)values[i]);
                            _Stream.Write(bytes, 0, 4);
                        }
                        break;
                    }
                case FcsDataType.Integer:
                    {
                        for (var i = 0; i < values.Length; i++)
                        {
                            // Values beyond the upper range are accepted for
                            // a "Time" parameter, so don't throw an exception in 
                            // that case.
                            if (values[i] < 0 || values[i] >= _Ranges[i])
                            {
                                string keywordID = string.Format("$P{0}N", i + 1); //keywords beginning with $ have 1-based indexing
                                // Only a parameter whose $PnN is exactly "Time" may go out of
                                // range; the comparison is case-sensitive.
                                if (_Keywords.ContainsKey(keywordID) == false ||
                                    _Keywords[keywordID].Equals("Time") == false)
                                {
                                    var message = Invariant.Format(_IntegerOutOfRange, values[i], i, _Ranges[i]);
                                    throw new ArgumentOutOfRangeException("values", message);
                                }
                            }
                            // The cast truncates toward zero, and only the low bcnt bytes are
                            // written; for example, 300 at 16 bits becomes 2C 01.
                            var val = (int)values[i];
                            var bcnt = _Bits / 8;
                            if (bcnt != 1 && bcnt != 2 && bcnt != 4)
                            {
                                throw new ArgumentException("Unexpected byte size");
                            }
                            var bytes = BitConverter.GetBytes(val);
                            _Stream.Write(bytes, 0, bcnt);
                        }
                        break;
                    }
            }
        }

        #endregion Private Methods
    }
}
