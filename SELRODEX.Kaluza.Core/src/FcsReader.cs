/*
 * Reads flow-cytometry FCS data from a seekable stream, or from a file opened read-only with read
 * sharing. Initialize reads the fixed-size header and finds the version, trying offset 128 as well
 * when the first bytes match a fixed prefix. Open then parses the primary and supplemental TEXT
 * segments into one keyword block, finds the data segment, builds the parameter list and loads
 * protocol and log bytes. Events are read lazily: the first Read calls Rewind, which seeks to the
 * data offset and picks an IFcsEventReader, and later Reads move on through the shared stream.
 * Disposal nulls _Info and _Stream, which every public instance member checks first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security;
using System.Text;

namespace SELRODEX.Kaluza.Core
{
  public sealed class FcsReader : IDisposable
  {
    #region Fields

    /// <summary>
    /// Raw bytes of the log chunk from the custom segment; stays null when that segment or chunk is
    /// absent.
    /// </summary>
    private byte[] _AcquisitionLog;
    /// <summary>
    /// Data segment length, first taken from the header and possibly replaced by
    /// ExtractDataSegmentPosition.
    /// </summary>
    private long _DataLength;
    /// <summary>
    /// Absolute stream offset of the event data; Rewind seeks here.
    /// </summary>
    private long _DataOffset;
    /// <summary>
    /// Null until the first Read or Rewind, and reset by Open so a new data set picks a fresh
    /// reader.
    /// </summary>
    private IFcsEventReader _EventReader;
    private FcsInfo _Info;
    private int _ParameterCount;
    private List<FcsParameter> _Parameters;
    private byte[] _Protocol;
    private Stream _Stream;
    private FcsTextBlock _TextBlock;
    /// <summary>
    /// SHA-1 of the primary TEXT bytes exactly as read from the stream, computed before parsing.
    /// </summary>
    private byte[] _TextBlockHash;
    /// <summary>
    /// Hash stored in the custom segment; TextModificationState compares it with _TextBlockHash.
    /// </summary>
    private byte[] _TextHash;

    #endregion Fields

    #region Properties

    /// <summary>
    /// Splits the log bytes on NUL after dropping up to two trailing zero bytes; for example
    /// "a\0b\0\0" gives ["a", "b"]. It returns an empty array when the log is null, empty or all
    /// zeros.
    /// </summary>
    public IEnumerable<string> AcquisitionLog
    {
      get
      {
        CheckNotDisposed();

        string[] output = new string[0];
        if (_AcquisitionLog != null && _AcquisitionLog.Length > 0L) {
          int count = _AcquisitionLog.Length;
          if (count > 0 && _AcquisitionLog[count - 1] == 0) count--;
          if (count > 0 && _AcquisitionLog[count - 1] == 0) count--;

          if (count > 0) {
            string text = Encoding.UTF8.GetString(_AcquisitionLog, 0, count);
            output = text.Split(new char[] { '\0' });
          }
        }
        return output;
      }
    }

    public long EventCount
    {
      get
      {
        CheckNotDisposed();

        return _Info.EventCount;
      }
    }

    /// <summary>
    /// True for a present but zero-length chunk too, while AcquisitionLog is then empty.
    /// </summary>
    public bool HasAcquisitionLog
    {
      get
      {
        CheckNotDisposed();

        return _AcquisitionLog != null;
      }
    }

    /// <summary>
    /// A positive $NEXTDATA value means MoveNextDataSet can move to another data set.
    /// </summary>
    public bool HasNextDataSet
    {
      get
      {
        CheckNotDisposed();

        return _Info.NextData > 0L;
      }
    }

    public bool HasProtocol
    {
      get
      {
        CheckNotDisposed();

        return _Protocol != null;
      }
    }

    public FcsInfo Info
    {
      get
      {
        CheckNotDisposed();

        return _Info;
      }
    }

    public int KeywordCount
    {
      get
      {
        CheckNotDisposed();

        return _TextBlock.Count;
      }
    }

    public IEnumerable<KeyValuePair<string, string>> Keywords
    {
      get
      {
        CheckNotDisposed();

        return _TextBlock.Dictionary;
      }
    }

    public int ParameterCount
    {
      get
      {
        CheckNotDisposed();

        return _ParameterCount;
      }
    }

    public int ProtocolLength
    {
      get
      {
        CheckNotDisposed();

        if (_Protocol != null)
          return _Protocol.Length;
        else
          return 0;
      }
    }

    /// <summary>
    /// Unknown when either hash is missing or the lengths differ; otherwise a byte-by-byte
    /// comparison decides between Modified and Unmodified.
    /// </summary>
    public FcsModificationState TextModificationState
    {
      get
      {
        CheckNotDisposed();

        if (_TextHash == null || _TextBlockHash == null || _TextHash.Length != _TextBlockHash.Length) {
          return FcsModificationState.Unknown;
        }
        for (int i = 0; i < _TextHash.Length; i++) {
          if (_TextHash[i] != _TextBlockHash[i])
            return FcsModificationState.Modified;
        }
        return FcsModificationState.Unmodified;
      }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Opens and at once disposes a reader, so any failure while parsing the header or TEXT
    /// segments returns false instead of throwing.
    /// </summary>
    public static bool CanRead(string path)
    {
      try {
        using (new FcsReader(path)) {
        }
        return true;
      }
      catch (Exception) {
        return false;
      }
    }

    /// <summary>
    /// Unlike Dispose, this does not suppress finalization.
    /// </summary>
    public void Close()
    {
      Dispose(true);
    }

    public bool ContainsKeyword(string keyword)
    {
      CheckNotDisposed();

      return _TextBlock.ContainsKeyword(keyword);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The reader takes ownership of the stream: it is disposed with the reader, and also when
    /// construction fails. Exceptions other than KaluzaException are wrapped as unexpected.
    /// </summary>
    public FcsReader(Stream stream)
    {
      if (stream == null) throw new ArgumentNullException("stream");
      if (!stream.CanRead) throw new KaluzaException(FcsMessages.CannotReadStream());
      if (!stream.CanSeek) throw new KaluzaException(FcsMessages.CannotSeekStream());

      try {
        _Stream = stream;
        Initialize();
      }
      catch (KaluzaException) {
        Dispose(true);
        throw;
      }
      catch (Exception ex) {
        Dispose(true);
        throw new KaluzaException(FcsMessages.Unexpected(ex));
      }
    }

    /// <summary>
    /// A whitespace-only path is rejected. The catch order matters: KaluzaException and
    /// ArgumentException pass through unchanged, the named file-system exceptions get their own
    /// messages, and anything else is wrapped generically.
    /// </summary>
    public FcsReader(string path)
    {
      if (path == null) throw new ArgumentNullException("path");
      if (string.IsNullOrEmpty(path.Trim())) throw new ArgumentException("path is empty");

      try {
        _Stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        Initialize();
      }
      catch (KaluzaException) {
        Dispose(true);
        throw;
      }
      catch (ArgumentException) {
        Dispose(true);
        throw;
      }
      catch (FileNotFoundException ex) {
        Dispose(true);
        throw new KaluzaException(FcsMessages.FileNotFound(ex));
      }
      catch (DirectoryNotFoundException ex) {
        Dispose(true);
        throw new KaluzaException(FcsMessages.DirectoryNotFound(ex));
      }
      catch (PathTooLongException ex) {
        Dispose(true);
        throw new KaluzaException(FcsMessages.PathTooLong(ex));
      }
      catch (SecurityException ex) {
        Dispose(true);
        throw new KaluzaException(FcsMessages.Security(ex));
      }
      catch (Exception ex) {
        Dispose(true);
        throw new KaluzaException(FcsMessages.Unexpected(ex));
      }
    }

    /// <summary>
    /// Runs only without an explicit Dispose; it nulls the fields but does not dispose the stream.
    /// </summary>
    ~FcsReader()
    {
      Dispose(false);
    }

    public string GetKeywordValue(string keyword)
    {
      CheckNotDisposed();

      return _TextBlock[keyword];
    }

    /// <summary>
    /// Parameter getters do not check the index themselves; the list indexer throws for values
    /// outside 0 to ParameterCount - 1.
    /// </summary>
    public double GetParameterAmpBase(int index)
    {
      CheckNotDisposed();

      return _Parameters[index].Base;
    }

    public double GetParameterAmpDecades(int index)
    {
      CheckNotDisposed();

      return _Parameters[index].Decades;
    }

    /// <summary>
    /// A nonzero decade count counts as logarithmic; zero means linear.
    /// </summary>
    public Amplification GetParameterAmplification(int index)
    {
      CheckNotDisposed();

      if (_Parameters[index].Decades != 0.0)
        return Amplification.Logarithmic;
      else
        return Amplification.Linear;
    }

    public string GetParameterDescription(int index)
    {
      CheckNotDisposed();

      return _Parameters[index].Description;
    }

    public double GetParameterGain(int index)
    {
      CheckNotDisposed();

      return _Parameters[index].Gain;
    }

    public string GetParameterName(int index)
    {
      CheckNotDisposed();

      return _Parameters[index].Name;
    }

    public double GetParameterRange(int index)
    {
      CheckNotDisposed();

      return _Parameters[index].Range;
    }

    public double GetParameterVoltage(int index)
    {
      CheckNotDisposed();

      return _Parameters[index].Voltage;
    }

    public byte[] GetProtocol()
    {
      CheckNotDisposed();

      return _Protocol;
    }

    /// <summary>
    /// Returns a value of the event most recently loaded by Read.
    /// </summary>
    public double GetValue(int index)
    {
      CheckNotDisposed();

      if (index < 0 || index >= _ParameterCount) throw new ArgumentOutOfRangeException("index");
      return _EventReader.GetValue(index);
    }

    /// <summary>
    /// Asks the event reader to fill the whole array starting at position 0.
    /// </summary>
    public void GetValues(double[] values)
    {
      CheckNotDisposed();

      if (values == null) throw new ArgumentNullException("values");
      _EventReader.GetValues(values, 0, values.Length);
    }

    /// <summary>
    /// Accepts an optional '$' or '@', then 'P' or 'p', then one or more digits and at least one
    /// more character. For example "$P3N" gives true, while "$P3" and "$PN" give false. A keyword
    /// that is empty after trimming throws.
    /// </summary>
    public static bool IsParameterKeyword(string keyword)
    {
      bool result;
      int i;
      int numberCount;

      if (keyword == null) throw new ArgumentNullException("keyword");

      keyword = keyword.Trim();

      i = 0;
      if (keyword.Length <= i) throw new ArgumentException("keyword is empty");

      var c = keyword[i];
      switch (c) {
      case '$':
      case '@':
        i++;
        break;
      }

      if (keyword.Length <= i) return false;

      c = keyword[i];
      switch (c) {
      case 'P':
      case 'p':
        i++;
        break;
      default:
        return false;
      }

      for (numberCount = 0; keyword.Length > i && char.IsDigit(keyword[i]); i++)
        numberCount++;
      if (numberCount <= 0) return false;

      if (keyword.Length <= i) return false;

      result = true;

      return result;
    }

    /// <summary>
    /// Moves the base offset to $NEXTDATA and reparses everything. Open clears _EventReader, so the
    /// next Read rewinds to the new data segment.
    /// </summary>
    public bool MoveNextDataSet()
    {
      CheckNotDisposed();

      if (_Info.NextData > 0L) {
        _Info.BaseOffset = _Info.NextData;
        Open();
        return true;
      }
      return false;
    }

    public bool Read()
    {
      CheckNotDisposed();

      // A lazy rewind, so that callers need not call Rewind before the first Read.
      if (_EventReader == null) Rewind();
      return _EventReader.Read(_Stream);
    }

    /// <summary>
    /// A fresh event reader is created after the seek, so event counting starts again from the
    /// first event.
    /// </summary>
    public void Rewind()
    {
      CheckNotDisposed();

      Seek(_DataOffset, FcsMessages.CannotRewind);
      _EventReader = FindEventReader();
    }

    public bool TryGetKeywordValue(string key, out string value)
    {
      CheckNotDisposed();

      return _TextBlock.TryGetValue(key, out value);
    }

    /// <summary>
    /// All returns true for an empty set, so with zero parameters every width test here matches.
    /// </summary>
    private static bool AllValuesEqual<T>(IEnumerable<T> set, T value) where T : IEquatable<T>
    {
      return set.All(e => e.Equals(value));
    }

    private static bool AllValuesAreOneOf<T>(IEnumerable<T> set, params T[] values) where T : IEquatable<T>
    {
      return set.All(e => values.Contains(e));
    }

    private void CheckNotDisposed()
    {
      if (_Info == null || _Stream == null)
        throw new ObjectDisposedException(GetType().Name);
    }

    /// <summary>
    /// Only the disposing path touches the stream, since a finalizer must not use other managed
    /// objects. Nulling the fields makes repeated calls harmless and makes CheckNotDisposed throw.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (disposing && _Stream != null) {
        _Stream.Dispose();
      }

      _Info = null;
      _Stream = null;
    }

    /// <summary>
    /// Decodes the bytes as ASCII and hands the text to Invariant.TryParse.
    /// </summary>
    private static bool TryParseAsciiInt(Byte[] input, int offset, int length, out int result)
    {
      string text = Encoding.ASCII.GetString(input, offset, length);

      result = 0;
      if (!Invariant.TryParse(text, out result))
        return false;

      return true;
    }

    /// <summary>
    /// The stream must be longer than the minimum header, and the first 10 bytes, trimmed, give the
    /// version text. If the version is unknown and the first two bytes match a fixed prefix, the
    /// header is read again at offset 128. If the version is still unknown, Open throws
    /// StreamIsNotFcs.
    /// </summary>
    private void Initialize()
    {
      _Info = new FcsInfo();
      _Info.Length = _Stream.Length;

      if (_Info.Length <= FcsInfo.MinimumHeaderLength)
        throw new KaluzaException(FcsMessages.StreamIsTooSmall());

      var buffer = new byte[FcsInfo.MinimumHeaderLength];

      Seek(0L, FcsMessages.CannotSeekToStartOfStream);
      Read(buffer, FcsMessages.CannotReadHeader);

      _Info.VersionText = Encoding.ASCII.GetString(buffer, 0, 10).TrimEnd();

      if (_Info.Version != FcsVersion.Unknown) {
        _Info.BaseOffset = 0L;
      }
      else if (buffer[0] == 0 && buffer[1] == 12) {
        Seek(128L, FcsMessages.CannotSeekToStartOfStream);
        Read(buffer, FcsMessages.CannotReadHeader);

        _Info.VersionText = Encoding.ASCII.GetString(buffer, 0, 10).TrimEnd();

        if (_Info.Version != FcsVersion.Unknown)
          _Info.BaseOffset = 128L;
      }

      Open();
    }

    /// <summary>
    /// Parses the data set at _Info.BaseOffset, both at construction and from MoveNextDataSet. The
    /// fixed header holds four 8-character ASCII fields at bytes 10, 18, 26 and 34: text begin,
    /// text end, data begin and data end.
    /// </summary>
    private void Open()
    {
      _EventReader = null;
      _Parameters = null;

      if (_Info.Version == FcsVersion.Unknown)
        throw new KaluzaException(FcsMessages.StreamIsNotFcs());

      byte[] buffer = new byte[FcsInfo.MinimumHeaderLength];

      Seek(_Info.BaseOffset, FcsMessages.CannotSeekToBaseOffset);
      Read(buffer, FcsMessages.CannotReadHeader);

      _Info.HeaderTextBeginText = Encoding.ASCII.GetString(buffer, 10, 8);
      _Info.HeaderTextEndText = Encoding.ASCII.GetString(buffer, 18, 8);
      _Info.HeaderDataBeginText = Encoding.ASCII.GetString(buffer, 26, 8);
      _Info.HeaderDataEndText = Encoding.ASCII.GetString(buffer, 34, 8);

      _DataOffset = _Info.HeaderDataBegin;
      _DataLength = _Info.HeaderDataLength;

      byte[] textBlockData = new byte[_Info.HeaderTextLength];

      Seek(_Info.HeaderTextBegin, FcsMessages.CannotSeekToPrimaryTextBlock);
      Read(textBlockData, FcsMessages.CannotReadPrimaryTextBlock);

      // The hash covers the raw primary TEXT only, before the supplemental text is merged.
      using (var sha1 = new SHA1CryptoServiceProvider()) {
        _TextBlockHash = sha1.ComputeHash(textBlockData, 0, textBlockData.Length);
      }

      // FCS 3.1 TEXT is decoded as UTF-8, and other versions with the system default encoding.
      _TextBlock = new FcsTextBlock(textBlockData, true, _Info.Version == FcsVersion.FCS31);
      _Info.SupplementalTextBeginText = _TextBlock.Query("$BEGINSTEXT");
      _Info.SupplementalTextEndText = _TextBlock.Query("$ENDSTEXT");

      // Supplemental keywords are merged into the same block, so the later queries see both
      // segments.
      if (_Info.HasSupplementalText) {
        byte[] supplementalTextData = new byte[_Info.SupplementalTextLength];

        Seek(_Info.SupplementalTextBegin, FcsMessages.CannotSeekToSupplementalTextBlock);
        Read(supplementalTextData, FcsMessages.CannotReadSupplementalTextBlock);

        _TextBlock.Merge(supplementalTextData, true, _Info.Version == FcsVersion.FCS31);
      }

      _Info.ByteOrderText = _TextBlock.Query("$BYTEORD");
      _Info.DataTypeText = _TextBlock.Query("$DATATYPE");
      _Info.ModeText = _TextBlock.Query("$MODE");
      _Info.NextDataText = _TextBlock.Query("$NEXTDATA");
      _Info.ParameterCountText = _TextBlock.Query("$PAR");
      _Info.System = _TextBlock.Query("$SYS");
      _Info.EventCountText = _TextBlock.Query("$TOT");

      // Any mode other than correlated or uncorrelated histogram is read as list mode.
      switch (_Info.Mode) {
      case FcsMode.List:
      default:
        ExtractDataSegmentPosition(_Stream, _Info.BaseOffset, _TextBlock);
        _ParameterCount = ExtractParameterCount(_TextBlock);
        _Info.ParameterCountText = Invariant.Format("{0}", _ParameterCount);
        _Parameters = new List<FcsParameter>(Enumerable.Range(0, _ParameterCount).Select(v => new FcsParameter(_TextBlock, v)));

        // Duplicate names get a numeric suffix: two "FSC" parameters become "FSC" and "FSC (1)",
        // and a third becomes "FSC (2)".
        var seenParameterNames = new HashSet<string>();

        for (int i = 0; i < _Parameters.Count; i++) {
          if (seenParameterNames.Contains(_Parameters[i].Name)) {
            for (int j = 1; j < 100; j++) {
              string updatedParameterName = Invariant.Format("{0} ({1})", _Parameters[i].Name, j);
              if (!seenParameterNames.Contains(updatedParameterName)) {
                _Parameters[i].Name = updatedParameterName;
                break;
              }
              else if (j >= 100) {
                throw new KaluzaException(FcsMessages.DuplicateParameterName());
              }
            }
          }
          seenParameterNames.Add(_Parameters[i].Name);
        }

        // The first source that yields bytes wins; the custom segment, if it holds a protocol
        // chunk, then replaces either result.
        _Protocol = ExtractSystem2Protocol(_Stream, _Info.HeaderTextBegin);
        if (_Protocol == null) {
          _Protocol = ExtractCXPProtocol(_Stream, _TextBlock);
        }

        // The stream position is saved and restored so that loading the segment does not move the
        // caller's reading position.
        var backupPosition = _Stream.Position;
        LoadKaluzaSegment(_Stream, _Info.BaseOffset, _TextBlock);
        _Stream.Position = backupPosition;
        break;
      case FcsMode.Correlated:
        throw new KaluzaException(FcsMessages.CorrelatedHistogram());
      case FcsMode.Uncorrelated:
        throw new KaluzaException(FcsMessages.UncorrelatedHistogram());
      }
    }

    private void LoadKaluzaSegment(Stream stream, long offset, FcsTextBlock block)
    {
      long beginKaluza = block.Query("@BEGINKALUZA", 0L);
      long endKaluza = block.Query("@ENDKALUZA", 0L);

      if (beginKaluza == 0L && endKaluza == 0L) {
        return;
      }

      if (beginKaluza <= 0L || endKaluza <= beginKaluza) {
        ExceptionLoggerUtilities.AppendWarningToLogFile("The KALUZA segment offsets are malformed.");
        return;
      }

      long size = (endKaluza - beginKaluza) + 1;
      long available = stream.Length - offset;
      if (beginKaluza >= available || size > available - beginKaluza) {
        ExceptionLoggerUtilities.AppendWarningToLogFile("The KALUZA segment could not be read.");
        return;
      }

      var buffer = new byte[size];

      stream.Position = beginKaluza + offset;
      if (stream.Read(buffer, 0, buffer.Length) != buffer.Length) {
        ExceptionLoggerUtilities.AppendWarningToLogFile("The KALUZA segment could not be read.");
        return;
      }

      using (var memoryStream = new MemoryStream(buffer)) {
        using (var binaryReader = new BinaryReader(memoryStream)) {
          ParseKaluzaSegment(binaryReader);
        }
      }
    }

    /// <summary>
    /// The segment is a sequence of chunks, each an Int32 tag and an Int32 length in little-endian
    /// order followed by that many payload bytes. Only the first tag is checked against the header
    /// value. Known tags store the log, the protocol or the text hash, one fixed tag ends the loop,
    /// and other tags are skipped.
    /// </summary>
    private void ParseKaluzaSegment(BinaryReader reader)
    {
      bool firstPass = false;
      bool done = false;
      while (!done) {
        int tag = reader.ReadInt32();
        int length = reader.ReadInt32();

        if (!firstPass && tag != 825252427) {
          ExceptionLoggerUtilities.AppendWarningToLogFile("The KALUZA segment does not have a valid header.");
          return;
        }
        firstPass = true;

        // The length must fit in the bytes left in the buffer, which rejects negative or oversized
        // lengths before any allocation.
        if (length < 0 || length > reader.BaseStream.Length - reader.BaseStream.Position) {
          ExceptionLoggerUtilities.AppendWarningToLogFile("The KALUZA segment chunk could not be read.");
          return;
        }

        var value = new byte[length];
        if (reader.Read(value, 0, value.Length) != value.Length) {
          ExceptionLoggerUtilities.AppendWarningToLogFile("The KALUZA segment chunk could not be read.");
          return;
        }

        switch (tag) {
        case 1280393547:
          _AcquisitionLog = value;
          break;
        case 1330794571:
          _Protocol = value;
          break;
        case 827544651:
          _TextHash = value;
          break;
        case 1145980235:
          done = true;
          break;
        }
      }
    }

    /// <summary>
    /// When the header data offsets are zero, or the stream is longer than 99,999,999 bytes and so
    /// too long for the 8-character header fields, $BEGINDATA and $ENDDATA are used instead. With
    /// begin 256, end 1255 and offset 0, the offset becomes 256 and the length 1000.
    /// </summary>
    private void ExtractDataSegmentPosition(Stream stream, long offset, FcsTextBlock block)
    {
      bool isLarge = stream.Length > 99999999L;
      long beginData = block.Query("$BEGINDATA", 0L);
      long endData = block.Query("$ENDDATA", 0L);

      if (_DataOffset <= 0L || _DataLength <= 0L || isLarge) {
        if (beginData > 0L || endData > 0L) {
          _DataOffset = beginData + offset;
          _DataLength = endData - beginData + offset + 1;
        }
      }

      if (_DataLength < 0L) {
        throw new KaluzaException(FcsMessages.InvalidDataLength());
      }

      // Offset 0 with length 0 or 1 means there is no data and passes. Any other position has to
      // lie past the fixed header.
      if (_DataOffset > 0L || _DataLength > 1L) {
        if (_DataOffset < FcsInfo.MinimumHeaderLength) {
          throw new KaluzaException(FcsMessages.InvalidDataOffset());
        }
      }
    }

    /// <summary>
    /// When $PAR is missing or not positive, it counts consecutive indices from 0 whose bit-width
    /// keyword is positive.
    /// </summary>
    private static int ExtractParameterCount(FcsTextBlock block)
    {
      int parameterCount = block.Query("$PAR", 0);
      if (parameterCount <= 0) {
        while (block.Query(FcsParameter.Format(parameterCount, "$", "B"), 0) > 0) {
          parameterCount++;
        }
      }
      return parameterCount;
    }

    /// <summary>
    /// Applies only when TEXT begins at 128 and the byte there equals a fixed marker. Two
    /// 8-character ASCII integers right after the fixed header give the inclusive packet bounds;
    /// for example, 500 and 599 read 100 bytes. Any failed seek, read or check returns null and
    /// does not throw.
    /// </summary>
    private static byte[] ExtractSystem2Protocol(Stream stream, long textOffset)
    {
      if (textOffset != 128L)
        return null;

      if (stream.Seek(textOffset, SeekOrigin.Begin) != textOffset)
        return null;

      var header = new byte[1];

      if (stream.Read(header, 0, header.Length) != header.Length)
        return null;

      if (header[0] != 33)
        return null;

      if (stream.Seek(FcsInfo.MinimumHeaderLength, SeekOrigin.Begin) != FcsInfo.MinimumHeaderLength)
        return null;

      byte[] data = new byte[16];

      if (stream.Read(data, 0, data.Length) != data.Length)
        return null;

      int beginPacket;
      if (!TryParseAsciiInt(data, 0, 8, out beginPacket))
        return null;

      int endPacket;
      if (!TryParseAsciiInt(data, 8, 8, out endPacket))
        return null;

      if (beginPacket <= 0 && endPacket <= beginPacket)
        return null;

      int length = endPacket - beginPacket + 1;
      if (length <= 2)
        return null;

      if (beginPacket < 0 || (long)beginPacket + length > stream.Length)
        return null;

      var output = new byte[length];

      if (stream.Seek(beginPacket, SeekOrigin.Begin) != beginPacket)
        return null;

      if (stream.Read(output, 0, output.Length) != output.Length)
        return null;

      return output;
    }

    private static byte[] ExtractCXPProtocol(Stream stream, FcsTextBlock block)
    {
      int dataOffset = block.Query("@Acquisition Protocol Offset", 0);
      if (dataOffset <= 0)
        return null;

      if (stream.Seek(dataOffset, SeekOrigin.Begin) != dataOffset)
        return null;

      var buffer = new byte[4];
      if (stream.Read(buffer, 0, buffer.Length) != buffer.Length)
        return null;
      var length = BitConverter.ToInt32(buffer, 0);

      if (length <= 0 || stream.Position + length > stream.Length)
        return null;

      var protocol = new byte[length];
      if (stream.Read(protocol, 0, protocol.Length) != protocol.Length)
        return null;

      return protocol;
    }

    /// <summary>
    /// The message factory runs only on failure; a short read counts as failure.
    /// </summary>
    private void Read(byte[] buffer, Func<KaluzaMessage> action)
    {
      if (_Stream.Read(buffer, 0, buffer.Length) != buffer.Length)
        throw new KaluzaException(action());
    }

    private void Seek(long offset, Func<KaluzaMessage> action)
    {
      if (_Stream.Seek(offset, SeekOrigin.Begin) != offset)
        throw new KaluzaException(action());
    }

    #endregion Methods

    #region Interface

    /// <summary>
    /// The choice depends on $PnB widths and $PnR ranges, both defaulting to "0", plus data type
    /// and byte order. Order matters: all-32-bit data with any range equal to 2^32 is read as
    /// unsigned before the signed test. Uniform widths are tried before mixed ones. Zero events
    /// give a NullEventReader.
    /// </summary>
    private IFcsEventReader FindEventReader()
    {
      if (_Info.EventCount <= 0L)
        return new NullEventReader();

      int[] bits = new int[_ParameterCount];
      double[] ranges = new double[_ParameterCount];
      for (int i = 0; i < bits.Length; ++i) {
        string valueBits = _TextBlock.Query(FcsParameter.Format(i, "$", "B"), "0");
        string valueRange = _TextBlock.Query(FcsParameter.Format(i, "$", "R"), "0");

        bits[i] = Invariant.ParseInt(valueBits);
        ranges[i] = Invariant.ParseDouble(valueRange);
      }

      if (_Info.DataType == FcsDataType.Integer) {
        if (AllValuesEqual(bits, 32) && ranges.Any(n => n == 4294967296d))
          return new UnsignedIntEventReader(_Info.EventCount, ranges, _Info.ByteOrder);

        if (AllValuesEqual(bits, 32))
          return new IntEventReader(_Info.EventCount, ranges, _Info.ByteOrder);

        if (AllValuesEqual(bits, 16))
          return new ShortEventReader(_Info.EventCount, ranges, _Info.ByteOrder);

        if (AllValuesEqual(bits, 8))
          return new ByteEventReader(_Info.EventCount, ranges.Length);

        // Ten-bit data must take exactly two bytes per value: 1000 events and 4 parameters need
        // 8000 == _DataLength - 1.
        if (AllValuesEqual(bits, 10) && AllValuesEqual(ranges, 1024.0)
            && (_Info.EventCount * ranges.Length * 2L) == (_DataLength - 1L)
            && _Info.ByteOrder == ByteOrder.LittleEndian)
          return new LmdTenBitEventReader(_Info.EventCount, ranges.Length);

        if (AllValuesEqual(bits, 9) && AllValuesEqual(ranges, 512.0) && _Info.ByteOrder == ByteOrder.BigEndian)
          return new NineBitEventReader(_Info.EventCount, ranges.Length);

        if (AllValuesAreOneOf(bits, 16, 32))
          return new ShortLongEventReader(_Info.EventCount, bits, ranges, _Info.ByteOrder);

        if (AllValuesAreOneOf(bits, 24, 32))
          return new ThreeByteLongEventReader(_Info.EventCount, bits, ranges, _Info.ByteOrder);

        if (AllValuesAreOneOf(bits, 8, 32))
          return new ByteLongEventReader(_Info.EventCount, bits, ranges, _Info.ByteOrder);
      }
      else if (_Info.DataType == FcsDataType.Double) {
        if (AllValuesEqual(bits, 64))
          return new DoubleEventReader(_Info.EventCount, ranges.Length, _Info.ByteOrder);
      }
      else if (_Info.DataType == FcsDataType.Float) {
        if (AllValuesEqual(bits, 32))
          return new FloatEventReader(_Info.EventCount, ranges.Length, _Info.ByteOrder);
      }

      // A width of zero or less usually means a missing $PnB keyword, which gets its own message;
      // otherwise the combination is unsupported.
      if (bits.Any(n => n <= 0))
        throw new KaluzaException(FcsMessages.ParametersNotInTextBlock());

      throw new KaluzaException(FcsMessages.UnrecognizedFcsEventFormat());
    }

    #endregion Interface
  }
}
