using System;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Encapsulates all/most of the data that is contained within an FCS file's "Header" segment
    /// </summary>
    public class FcsInfo
    {
        /// <summary>
        /// The base offset in bytes into an FCS file
        /// </summary>
        private long
            _BaseOffset;

        /// <summary>
        /// The resolved byte order, or null
        /// </summary>
        private ByteOrder?
            _ByteOrder;

        /// <summary>
        /// The unparsed byte order string
        /// </summary>
        private string
            _ByteOrderText;

        /// <summary>
        /// The resolved data type, or null
        /// </summary>
        private FcsDataType?
            _DataType;

        /// <summary>
        /// The unparsed data type string
        /// </summary>
        private string
            _DataTypeText;

        /// <summary>
        /// The resolved event count, or null
        /// </summary>
        private long?
            _EventCount;

        /// <summary>
        /// The unparsed event count string
        /// </summary>
        private string
            _EventCountText;

        /// <summary>
        /// The resolved header data segment start offset, or 0
        /// </summary>
        private long?
            _HeaderDataBegin;

        /// <summary>
        /// The unparsed header data segment start string
        /// </summary>
        private string
            _HeaderDataBeginText;

        /// <summary>
        /// The resolved header data segment end offset, or 0
        /// </summary>
        private long?
            _HeaderDataEnd;

        /// <summary>
        /// The unparsed header data segment end string
        /// </summary>
        private string
            _HeaderDataEndText;

        /// <summary>
        /// The resolved TEXT segment offset of the first byte of the file, or 0
        /// </summary>
        private long?
            _HeaderTextBegin;

        /// <summary>
        /// The unparsed TEXT segment offset of the first byte of the file string
        /// </summary>
        private string
            _HeaderTextBeginText;

        /// <summary>
        /// The resolved TEXT segment offset of the last byte of the file, or 0
        /// </summary>
        private long?
            _HeaderTextEnd;

        /// <summary>
        /// The unparsed TEXT segment offset of the last byte of the file string
        /// </summary>
        private string
            _HeaderTextEndText;

        /// <summary>
        /// The resolved length in bytes of the entire FCS file, or null
        /// </summary>
        private long?
            _Length;

        /// <summary>
        /// The resolved mode indicator, or null
        /// </summary>
        private FcsMode?
            _Mode;

        /// <summary>
        /// The unparsed mode string
        /// </summary>
        private string
            _ModeText;

        /// <summary>
        /// The resolved byte index of the next data segment of the file, or null
        /// </summary>
        private long?
            _NextData;

        /// <summary>
        /// The unparsed byte index of the next data segment of the file string
        /// </summary>
        private string
            _NextDataText;

        /// <summary>
        /// The resolved parameter count, or null
        /// </summary>
        private int?
            _ParameterCount;

        /// <summary>
        /// The unparsed parameter count string
        /// </summary>
        private string
            _ParameterCountText;

        /// <summary>
        /// The segment index of the FCS file where the supplemental TEXT segment begins, or 0
        /// </summary>
        private long
            _SupplementalTextBegin;

        /// <summary>
        /// The unparsed input string describing the segment index of the FCS file where the supplemental TEXT segment begins
        /// </summary>
        private string
            _SupplementalTextBeginText;

        /// <summary>
        /// The segment index of the FCS file where the supplemental TEXT segment ends, or 0
        /// </summary>
        private long
            _SupplementalTextEnd;

        /// <summary>
        /// The unparsed input string describing the segment index of the FCS file where the supplemental TEXT segment ends
        /// </summary>
        private string
            _SupplementalTextEndText;

        /// <summary>
        /// The system for which the file was created
        /// </summary>
        private string
            _System;

        /// <summary>
        /// The resolved version indicator, or Unknown
        /// </summary>
        private FcsVersion _Version;

        /// <summary>
        /// The unparsed version string
        /// </summary>
        private string
            _VersionText;

        /// <summary>
        /// The base offset within an FCS file
        /// </summary>
        public long BaseOffset
        {
            // The base offset is added when each header offset text is set, so it must be assigned
            // before those texts to have any effect.
            get { return this._BaseOffset; }
            set { this._BaseOffset = value; }
        }

        /// <summary>
        /// The byte order resolved from <see cref="ByteOrderText"/>
        /// </summary>
        public ByteOrder ByteOrder
        {
            // An unresolved byte order reads as little endian, so a missing or unrecognised
            // $BYTEORD cannot be told apart from "1,2" here.
            get { return this._ByteOrder ?? ByteOrder.LittleEndian; }
        }

        /// <summary>
        /// The $BYTEORD keyword value
        /// </summary>
        /// <remarks>
        /// This must be either "1,2" or "1,2,3,4" (little endian), "2,1" or "4,3,2,1" (big endian),
        /// "3,4,1,2" (middle endian) or "2,1,4,3" (reverse middle endian)
        /// </remarks>
        public string ByteOrderText
        {
            get { return this._ByteOrderText; }
            set
            {
                this._ByteOrderText = value;
                // The byte order is re-resolved on every set, and each unresolved value writes a
                // warning to the log.
                this.UpdateByteOrder();
            }
        }

        /// <summary>
        /// The data type resolved from <see cref="DataTypeText"/>
        /// </summary>
        public FcsDataType DataType
        {
            // An unresolved data type reads as Integer.
            get { return this._DataType ?? FcsDataType.Integer; }
        }

        /// <summary>
        /// The $DATATYPE keyword value
        /// </summary>
        /// <remarks>
        /// This must be "A" (ascii encoded single character), "I" (binary encoded integer), "F" (binary encoded floating
        /// point), or "D" (binary encoded double floating point), or "d", or "f", or "i", or "a".
        /// </remarks>
        public string DataTypeText
        {
            get { return this._DataTypeText; }
            set
            {
                this._DataTypeText = value;
                this.UpdateDataType();
            }
        }

        /// <summary>
        /// The event count resolved from <see cref="EventCountText"/>
        /// </summary>
        public long EventCount
        {
            // The count is parsed lazily and cached; setting either the event count text or the
            // parameter count text clears the cache.
            get
            {
                if (this._EventCount == null)
                    this.UpdateEventCount();
                // UpdateEventCount always leaves a value, so reading it here cannot fail on a
                // null.
                return this._EventCount.Value;
            }
        }

        /// <summary>
        /// The $TOT keyword value
        /// </summary>
        public string EventCountText
        {
            get { return this._EventCountText; }
            set
            {
                this._EventCountText = value;
                // The count is only cleared here, so parsing and its warnings are deferred until
                // the count is first read.
                this._EventCount = null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this file has a supplemental "TEXT" section
        /// </summary>
        public bool HasSupplementalText
        {
            get
            {
                // Both bounds must be set and the end must lie past the beginning; the resolved
                // values are already 0 unless that holds.
                return this.SupplementalTextBegin > 0 &&
                    this.SupplementalTextEnd > this.SupplementalTextBegin;
            }
        }

        /// <summary>
        /// The header_data_begin resolved from <see cref="HeaderDataBeginText"/>
        /// </summary>
        public long HeaderDataBegin
        {
            get { return this._HeaderDataBegin ?? 0; }
        }

        /// <summary>
        /// The unparsed DATA segment offset of the first byte of the file
        /// </summary>
        public string HeaderDataBeginText
        {
            get { return this._HeaderDataBeginText; }
            set
            {
                this._HeaderDataBeginText = value;
                // The setter throws on empty or non-numeric text, and the previous resolved value
                // is cleared before any check.
                this.UpdateHeaderDataBegin();
            }
        }

        /// <summary>
        /// The header_data_end resolved from <see cref="HeaderDataEndText"/>
        /// </summary>
        public long HeaderDataEnd
        {
            get { return this._HeaderDataEnd ?? 0; }
        }

        /// <summary>
        /// The unparsed DATA segment offset of the last byte of the file
        /// </summary>
        public string HeaderDataEndText
        {
            get { return this._HeaderDataEndText; }
            set
            {
                this._HeaderDataEndText = value;
                this.UpdateHeaderDataEnd();
            }
        }

        /// <summary>
        /// The length of data section header in bytes
        /// </summary>
        public long HeaderDataLength
        {
            get
            {
                // A missing segment has a begin of 0, which gives a length of 0; otherwise both
                // ends are inclusive, so 100 to 199 is 100 bytes.
                if (this.HeaderDataBegin <= 0 || this.HeaderDataEnd < this.HeaderDataBegin)
                    return 0;
                return (this.HeaderDataEnd - this.HeaderDataBegin) + 1;
            }
        }

        /// <summary>
        /// The header_text_begin resolved from <see cref="HeaderTextBeginText"/>
        /// </summary>
        public long HeaderTextBegin
        {
            get { return this._HeaderTextBegin ?? 0; }
        }

        /// <summary>
        /// The unparsed TEXT segment offset of the first byte of the file
        /// </summary>
        public string HeaderTextBeginText
        {
            get { return this._HeaderTextBeginText; }
            set
            {
                this._HeaderTextBeginText = value;
                this.UpdateHeaderTextBegin();
            }
        }

        /// <summary>
        /// The header_text_end resolved from <see cref="HeaderTextEndText"/>
        /// </summary>
        public long HeaderTextEnd
        {
            get { return this._HeaderTextEnd ?? 0; }
        }

        /// <summary>
        /// The unparsed TEXT segment offset of the last byte of the file
        /// </summary>
        public string HeaderTextEndText
        {
            get { return this._HeaderTextEndText; }
            set
            {
                this._HeaderTextEndText = value;
                this.UpdateHeaderTextEnd();
            }
        }

        /// <summary>
        /// The length of text section header in bytes
        /// </summary>
        public long HeaderTextLength
        {
            get
            {
                // Offsets are inclusive, so a TEXT segment from 58 to 157 holds 100 bytes.
                if (this.HeaderTextBegin <= 0 || this.HeaderTextEnd < this.HeaderTextBegin)
                    return 0;
                return (this.HeaderTextEnd - this.HeaderTextBegin) + 1;
            }
        }

        /// <summary>
        /// The Length of the FcsFile in bytes
        /// </summary>
        public long? Length
        {
            get { return this._Length; }
            set { this._Length = value; }
        }

        /// <summary>
        /// The minimum length of a FCS file per the Spec
        /// </summary>
        public static long MinimumHeaderLength
        {
            // Offsets that are non-zero but below this value would point back into the header
            // itself, so they are rejected.
            get { return 58; }
        }

        /// <summary>
        /// Returns the strongly-typed mode based on whether <see cref="ModeText"/> can be resolved
        /// </summary>
        public FcsMode Mode
        {
            // An unresolved mode reads as List.
            get { return this._Mode ?? FcsMode.List; }
        }

        /// <summary>
        /// The unparsed $MODE keyword value
        /// </summary>
        /// <remarks>
        /// This must be either "C", "U", or "L".
        /// </remarks>
        public string ModeText
        {
            get { return this._ModeText; }
            set
            {
                this._ModeText = value;
                this.UpdateMode();
            }
        }

        /// <summary>
        /// Resolves to 0 when the text is unparsable, too small or past the file end, which matches
        /// the "no next data segment" value.
        /// </summary>
        public long NextData
        {
            get { return this._NextData ?? 0; }
        }

        /// <summary>
        /// The unparsed $NEXTDATA keyword value
        /// </summary>
        /// <remarks>
        /// This must be an integer zero or the byte location of the next data segment of type FCS after this one.
        /// </remarks>
        public string NextDataText
        {
            get { return this._NextDataText; }
            set
            {
                this._NextDataText = value;
                // Length should be set first: with a null Length the comparison against it is
                // false, so the upper bound is not checked.
                this.UpdateNextData();
            }
        }

        /// <summary>
        /// The parameter count resolved from <see cref="ParameterCountText"/>
        /// </summary>
        public int ParameterCount
        {
            // A missing, non-numeric or non-positive $PAR resolves to 0 and is cached like the
            // event count.
            get
            {
                if (this._ParameterCount == null)
                    this.UpdateParameterCount();
                return this._ParameterCount.Value;
            }
        }

        /// <summary>
        /// The $PAR keyword value
        /// </summary>
        public string ParameterCountText
        {
            get { return this._ParameterCountText; }
            set
            {
                // The caches are cleared only when the text actually changes, which avoids
                // reparsing when the same value is set again.
                if (this._ParameterCountText != value)
                {
                    this._ParameterCountText = value;
                    // The event count depends on the parameter count, since it resolves to 0
                    // whenever there are no parameters, so it is cleared as well.
                    this._EventCount = null;
                    this._ParameterCount = null;
                }
            }
        }

        /// <summary>
        /// The segment index of the FCS file where the supplemental TEXT segment begins, or 0
        /// </summary>
        public long SupplementalTextBegin
        {
            get { return this._SupplementalTextBegin; }
        }

        /// <summary>
        /// The unparsed input string describing the segment index of the FCS file where the supplemental TEXT segment begins
        /// </summary>
        public string SupplementalTextBeginText
        {
            get { return this._SupplementalTextBeginText; }
            set
            {
                this._SupplementalTextBeginText = value;
                // Both the begin and end setters re-resolve the pair, because the supplemental
                // range is only accepted once both texts are present.
                this.UpdateSupplementalText();
            }
        }

        /// <summary>
        /// The segment index of the FCS file where the supplemental TEXT segment ends, or 0
        /// </summary>
        public long SupplementalTextEnd
        {
            get { return this._SupplementalTextEnd; }
        }

        /// <summary>
        /// The unparsed input string describing the segment index of the FCS file where the supplemental TEXT segment ends
        /// </summary>
        public string SupplementalTextEndText
        {
            get { return this._SupplementalTextEndText; }
            set
            {
                this._SupplementalTextEndText = value;
                this.UpdateSupplementalText();
            }
        }

        /// <summary>
        /// Gets the length of the supplemental text section header in bytes
        /// </summary>
        public long SupplementalTextLength
        {
            get
            {
                if (this.SupplementalTextBegin <= 0 || this.SupplementalTextEnd < this.SupplementalTextBegin)
                    return 0;
                return (this.SupplementalTextEnd - this.SupplementalTextBegin) + 1;
            }
        }

        /// <summary>
        /// The System input string obtained from the $SYS keyword value
        /// </summary>
        public string System
        {
            get { return this._System; }
            set
            {
                this._System = value;
                // The system text takes part in byte-order resolution, so setting it re-resolves
                // the byte order too.
                this.UpdateByteOrder();
            }
        }

        /// <summary>
        /// Returns the strongly-typed version based on whether <see cref="VersionText"/> can be resolved
        /// </summary>
        public FcsVersion Version
        {
            get { return this._Version; }
        }

        /// <summary>
        /// Unparsed input string describing the Version of the FCS file as obtained from the "beginning" of the file,
        /// </summary>
        public string VersionText
        {
            get { return this._VersionText; }
            set
            {
                this._VersionText = value;
                this.UpdateVersionText();
            }
        }

        /// <summary>
        /// Writes a message to the kaluza log, not exposed
        /// </summary>
        /// <param name="message"></param>
        private static void Info(KaluzaMessage message)
        {
            ExceptionLoggerUtilities.AppendWarningToLogFile(message.ToString());
        }

        /// <summary>
        /// If possible, resolves the <see cref="ByteOrderText"/> object
        /// </summary>
        private void UpdateByteOrder()
        {
            this._ByteOrder = null;
            // Matching is exact, so extra spaces such as "1, 2" fall through to the unrecognised
            // warning.
            if (this._ByteOrderText == "1,2" || this._ByteOrderText == "1,2,3,4")
                this._ByteOrder = ByteOrder.LittleEndian;
            else if (this._ByteOrderText == "2,1" || this._ByteOrderText == "4,3,2,1")
                this._ByteOrder = ByteOrder.BigEndian;
            else if (this._ByteOrderText == "3,4,1,2" || Invariant.StartsWith(this._System, "HP Pascal", true))
                this._ByteOrder = ByteOrder.MiddleEndian;
            else if (this._ByteOrderText == "2,1,4,3")
                this._ByteOrder = ByteOrder.ReverseMiddleEndian;
            else if (this._ByteOrderText == null)
                FcsInfo.Info(FcsMessages.ByteOrderNotFound());
            else
                FcsInfo.Info(FcsMessages.UnrecognizedByteOrder());

        }

        /// <summary>
        /// If possible, resolves the <see cref="DataTypeText"/> object
        /// </summary>
        private void UpdateDataType()
        {
            this._DataType = null;

            // Both cases of each letter are accepted; any other text leaves the type unresolved
            // and logs a warning.
            if (this._DataTypeText == "A" || this._DataTypeText == "a")
                this._DataType = FcsDataType.Ascii;
            else if (this._DataTypeText == "D" || this._DataTypeText == "d")
                this._DataType = FcsDataType.Double;
            else if (this._DataTypeText == "F" || this._DataTypeText == "f")
                this._DataType = FcsDataType.Float;
            else if (this._DataTypeText == "I" || this._DataTypeText == "i")
                this._DataType = FcsDataType.Integer;
            else if (this._DataTypeText == null)
                FcsInfo.Info(FcsMessages.DataTypeNotFound());
            else
                FcsInfo.Info(FcsMessages.UnrecognizedDataType());
        }

        /// <summary>
        /// If possible, resolves the <see cref="EventCountText"/> object
        /// </summary>
        private void UpdateEventCount()
        {
            this._EventCount = null;
            // With no parameters the event count is forced to 0, whatever $TOT says.
            if (this.ParameterCount <= 0 || this._EventCountText == null)
                this._EventCount = 0;
            else
            {
                long value;
                // Non-numeric, zero or negative totals all resolve to 0 after a warning, so
                // callers always see a value of 0 or more.
                if (!Invariant.TryParse(this._EventCountText, out value))
                {
                    FcsInfo.Info(FcsMessages.TotKeywordNotNumeric());
                    this._EventCount = 0;
                }
                else if (value <= 0)
                {
                    FcsInfo.Info(FcsMessages.TotKeywordTooSmall());
                    this._EventCount = 0;
                }
                else
                    this._EventCount = value;
            }
        }

        /// <summary>
        /// If possible, resolves the <see cref="HeaderDataBeginText"/> object
        /// </summary>
        private void UpdateHeaderDataBegin()
        {
            this._HeaderDataBegin = null;
            // A null text throws here on Trim rather than reaching the missing-value message; only
            // whitespace or empty text reaches that message.
            string text = this._HeaderDataBeginText.Trim();
            if (string.IsNullOrEmpty(text))
                throw new KaluzaException(FcsMessages.HeaderBeginDataMissing());
            long value = 0;
            if (!Invariant.TryParse(text, out value))
                throw new KaluzaException(FcsMessages.HeaderBeginDataNotNumeric());
            // We don't require the HEADER/DATA segment to exist at all ...
            // but if it does exist, it has to be non-zero and it has to be
            // bigger than the spec minimum (which is 58 bytes)
            if (value != 0 && value < FcsInfo.MinimumHeaderLength)
                throw new KaluzaException(FcsMessages.HeaderBeginDataTooSmall());
            // The stored value includes the base offset, so a base of 1000 and a text of "256"
            // give 1256; a text of "0" resolves to 0, meaning no segment.
            this._HeaderDataBegin = value == 0 ? 0 : this._BaseOffset + value;
        }

        /// <summary>
        /// If possible, resolves the <see cref="HeaderDataEndText"/> object
        /// </summary>
        private void UpdateHeaderDataEnd()
        {
            this._HeaderDataEnd = null;
            string text = this._HeaderDataEndText.Trim();
            if (string.IsNullOrEmpty(text))
                throw new KaluzaException(FcsMessages.HeaderEndDataMissing());
            long value = 0;
            if (!Invariant.TryParse(text, out value))
                throw new KaluzaException(FcsMessages.HeaderEndDataNotNumeric());
            // We don't require the HEADER/DATA segment to exist at all ...
            // but if it does exist, it has to be non-zero and it has to be
            // bigger than the spec minimum (which is 58 bytes)
            if (value != 0 && value < FcsInfo.MinimumHeaderLength)
                throw new KaluzaException(FcsMessages.HeaderEndDataTooSmall());
            this._HeaderDataEnd = this._BaseOffset + value;
        }

        /// <summary>
        /// If possible, resolves the <see cref="HeaderTextBeginText"/> object
        /// </summary>
        private void UpdateHeaderTextBegin()
        {
            this._HeaderTextBegin = null;
            string text = this._HeaderTextBeginText.Trim();
            if (string.IsNullOrEmpty(text))
                throw new KaluzaException(FcsMessages.HeaderBeginTextMissing());
            long value = 0;
            if (!Invariant.TryParse(text, out value))
                throw new KaluzaException(FcsMessages.HeaderBeginTextNotNumeric());
            // Same rule as the DATA offsets: zero means absent, and non-zero values below 58
            // throw.
            if (value != 0 && value < FcsInfo.MinimumHeaderLength)
                throw new KaluzaException(FcsMessages.HeaderBeginTextTooSmall());
            this._HeaderTextBegin = this._BaseOffset + value;
        }

        /// <summary>
        /// If possible, resolves the <see cref="HeaderTextEndText"/> object
        /// </summary>
        private void UpdateHeaderTextEnd()
        {
            this._HeaderTextEnd = null;
            string text = this._HeaderTextEndText.Trim();
            if (string.IsNullOrEmpty(text))
                throw new KaluzaException(FcsMessages.HeaderEndTextMissing());
            long value = 0;
            if (!Invariant.TryParse(text, out value))
                throw new KaluzaException(FcsMessages.HeaderEndTextNotNumeric());
            if (value != 0 && value < FcsInfo.MinimumHeaderLength)
                throw new KaluzaException(FcsMessages.HeaderEndTextTooSmall());
            // A text of "0" still resolves to the base offset, but the length stays 0 only while
            // the base offset is 0.
            this._HeaderTextEnd = this._BaseOffset + value;
        }

        /// <summary>
        /// If possible, resolves the <see cref="ModeText"/> object
        /// </summary>
        private void UpdateMode()
        {
            this._Mode = null;
            // Both cases are accepted; anything else leaves the mode unresolved and the getter
            // falls back to List.
            if (this.ModeText == "C" || this.ModeText == "c")
                this._Mode = FcsMode.Correlated;
            else if (this.ModeText == "L" || this.ModeText == "l")
                this._Mode = FcsMode.List;
            else if (this.ModeText == "U" || this.ModeText == "u")
                this._Mode = FcsMode.Uncorrelated;
            else if (this.ModeText == null)
                FcsInfo.Info(FcsMessages.ModeNotFound());
            else
                FcsInfo.Info(FcsMessages.UnrecognizedMode());
        }

        /// <summary>
        /// Parses and verifies the $NEXTDATA value
        /// </summary>
        private void UpdateNextData()
        {
            this._NextData = null;
            int value;
            // The value is parsed as int, so offsets beyond int range fail as non-numeric.
            if (!Invariant.TryParse(this._NextDataText, out value))
                FcsInfo.Info(FcsMessages.NextDataNotNumeric());
            else if (value != 0 && value < FcsInfo.MinimumHeaderLength)
                FcsInfo.Info(FcsMessages.NextDataTooSmall());
            else if (value >= this.Length)
                FcsInfo.Info(FcsMessages.NextDataTooLarge());
            else
                this._NextData = value;
        }

        /// <summary>
        /// If possible, resolves the <see cref="ParameterCountText"/> object
        /// </summary>
        private void UpdateParameterCount()
        {
            this._ParameterCount = null;
            // Any failure resolves to 0, so the getter never throws for bad $PAR text.
            if (this._ParameterCountText == null)
            {
                FcsInfo.Info(FcsMessages.ParKeywordNotFound());
                this._ParameterCount = 0;
            }
            else
            {
                int value;
                if (!Invariant.TryParse(this._ParameterCountText, out value))
                {
                    FcsInfo.Info(FcsMessages.ParKeywordNotNumeric());
                    this._ParameterCount = 0;
                }
                else if (value <= 0)
                {
                    FcsInfo.Info(FcsMessages.ParKeywordTooSmall());
                    this._ParameterCount = 0;
                }
                else
                    this._ParameterCount = value;
            }
        }

        /// <summary>
        /// Resolves the segment index of the FCS file where the supplemental TEXT segment begins
        /// </summary>
        private void UpdateSupplementalText()
        {
            this._SupplementalTextBegin = 0;
            this._SupplementalTextEnd = 0;
            // Until both texts are present the range stays at 0; a text that fails to parse counts
            // as 0 after its warning.
            if (this._SupplementalTextBeginText != null && this._SupplementalTextEndText != null)
            {
                long beginTextIndex = 0;
                if (!Invariant.TryParse(this._SupplementalTextBeginText, out beginTextIndex))
                    FcsInfo.Info(FcsMessages.SupplementalBeginNotNumeric());
                long endTextIndex = 0;
                if (!Invariant.TryParse(this._SupplementalTextEndText, out endTextIndex))
                    FcsInfo.Info(FcsMessages.SupplementalEndNotNumeric());
                // A pair of zeros means no supplemental segment and is accepted without a warning.
                if (beginTextIndex != 0 || endTextIndex != 0)
                {
                    if (beginTextIndex < FcsInfo.MinimumHeaderLength)
                        FcsInfo.Info(FcsMessages.SupplementalBeginTooSmall());
                    else if (endTextIndex <= beginTextIndex)
                        FcsInfo.Info(FcsMessages.SupplementalEndTooSmall());
                    else
                    {
                        // Both bounds are stored only together, so a partly valid pair never
                        // leaves one end set.
                        this._SupplementalTextBegin = this._BaseOffset + beginTextIndex;
                        this._SupplementalTextEnd = this._BaseOffset + endTextIndex;
                    }
                }
            }
        }

        /// <summary>
        /// If possible, resolves the <see cref="VersionText"/> object
        /// </summary>
        private void UpdateVersionText()
        {
            this._Version = FcsVersion.Unknown;
            // Only these exact strings are recognised; any other text, including trailing spaces,
            // resolves to Unknown.
            switch (this._VersionText)
            {
                case "FCS1.0":
                case "FCS 1.0":
                    this._Version = FcsVersion.FCS1;
                    break;
                case "FCS2.0":
                    this._Version = FcsVersion.FCS2;
                    break;
                case "FCS3.0":
                    this._Version = FcsVersion.FCS3;
                    break;
                case "FCS3.1":
                    this._Version = FcsVersion.FCS31;
                    break;
                default:
                    break;
            }
        }
    }
}
