/*
 * Defines the numeric codes for, and builds, the messages that FCS and CXP reading code reports
 * for I/O failures, malformed header or text-segment values, and unsupported data. Every code is
 * MessageBase plus a fixed offset. Each internal factory returns a new KaluzaMessage with its code
 * and text, adding the exception message or an offending name and value where the factory takes
 * them. Many texts end with "ignoring" or "assuming" to announce a default, but the factories only
 * build messages, and acting on that wording is left to the caller.
 */
namespace SELRODEX.Kaluza.Core
{
    using SELRODEX.Kaluza.Core.Properties;
    using System.IO;
    using System.Security;

    /// <summary>
    /// The constants are public, so code outside the assembly can match a message by its code,
    /// while the factories are internal and usable only inside this assembly.
    /// </summary>
    public static class FcsMessages
    {
        /// <summary>
        /// All codes sit at or above 14000: InvalidCxpProtocolCode is 14000, CannotSeekStreamCode
        /// is 14004 and CannotReadProtocolStreamCode is 14060.
        /// </summary>
        public const int MessageBase = 14000;
        /// <summary>
        /// Offsets 0 and 1 cover CXP protocol problems; offsets 2 to 9 cover generic value, stream,
        /// file-system, security and unexpected failures.
        /// </summary>
        public const int InvalidCxpProtocolCode = MessageBase + 0;
        public const int MissingCxpSetupSectionCode = MessageBase + 1;
        public const int UnexpectedValueCode = MessageBase + 2;
        public const int CannotReadStreamCode = MessageBase + 3;
        public const int CannotSeekStreamCode = MessageBase + 4;
        public const int FileNotFoundCode = MessageBase + 5;
        public const int DirectoryNotFoundCode = MessageBase + 6;
        public const int PathTooLongCode = MessageBase + 7;
        public const int SecurityCode = MessageBase + 8;
        public const int UnexpectedCode = MessageBase + 9;
        /// <summary>
        /// Offsets 10 to 16 cover seeking to and reading from the base offset, the header, the
        /// primary and supplemental text blocks, and the start of the stream.
        /// </summary>
        public const int CannotSeekToBaseOffsetCode = MessageBase + 10;
        public const int CannotReadHeaderCode = MessageBase + 11;
        public const int CannotSeekToPrimaryTextBlockCode = MessageBase + 12;
        public const int CannotReadPrimaryTextBlockCode = MessageBase + 13;
        public const int CannotSeekToSupplementalTextBlockCode = MessageBase + 14;
        public const int CannotReadSupplementalTextBlockCode = MessageBase + 15;
        public const int CannotSeekToStartOfStreamCode = MessageBase + 16;
        /// <summary>
        /// Correlated and uncorrelated histograms get separate codes, 14017 and 14018, and both
        /// texts say the data is not supported.
        /// </summary>
        public const int CorrelatedHistogramCode = MessageBase + 17;
        public const int UncorrelatedHistogramCode = MessageBase + 18;
        public const int CannotRewindCode = MessageBase + 19;
        /// <summary>
        /// StreamIsTooSmallCode is 14020 and StreamIsNotFcsCode is 14021, so a caller can tell a
        /// stream that is too short from one with the wrong content.
        /// </summary>
        public const int StreamIsTooSmallCode = MessageBase + 20;
        public const int StreamIsNotFcsCode = MessageBase + 21;
        public const int UnrecognizedFcsEventFormatCode = MessageBase + 22;
        public const int ParametersNotInTextBlockCode = MessageBase + 23;
        public const int InvalidDataLengthCode = MessageBase + 24;
        public const int InvalidDataOffsetCode = MessageBase + 25;
        public const int DuplicateParameterNameCode = MessageBase + 26;
        /// <summary>
        /// Offsets 27 to 38 run in triples of Missing, NotNumeric and TooSmall for the header's
        /// begin data, end data, begin text and end text offsets, so HeaderEndTextTooSmallCode is
        /// 14038.
        /// </summary>
        public const int HeaderBeginDataMissingCode = MessageBase + 27;
        public const int HeaderBeginDataNotNumericCode = MessageBase + 28;
        public const int HeaderBeginDataTooSmallCode = MessageBase + 29;
        public const int HeaderEndDataMissingCode = MessageBase + 30;
        public const int HeaderEndDataNotNumericCode = MessageBase + 31;
        public const int HeaderEndDataTooSmallCode = MessageBase + 32;
        public const int HeaderBeginTextMissingCode = MessageBase + 33;
        public const int HeaderBeginTextNotNumericCode = MessageBase + 34;
        public const int HeaderBeginTextTooSmallCode = MessageBase + 35;
        public const int HeaderEndTextMissingCode = MessageBase + 36;
        public const int HeaderEndTextNotNumericCode = MessageBase + 37;
        public const int HeaderEndTextTooSmallCode = MessageBase + 38;
        /// <summary>
        /// $PAR has NotFound, NotNumeric and TooSmall codes at offsets 39 to 41, while $TOT has
        /// only NotNumeric and TooSmall at 42 and 43.
        /// </summary>
        public const int ParKeywordNotFoundCode = MessageBase + 39;
        public const int ParKeywordNotNumericCode = MessageBase + 40;
        public const int ParKeywordTooSmallCode = MessageBase + 41;
        public const int TotKeywordNotNumericCode = MessageBase + 42;
        public const int TotKeywordTooSmallCode = MessageBase + 43;
        /// <summary>
        /// Offsets 44 to 49 pair a NotFound and an Unrecognized code for $BYTEORD, $DATATYPE and
        /// $MODE, in that order.
        /// </summary>
        public const int ByteOrderNotFoundCode = MessageBase + 44;
        public const int UnrecognizedByteOrderCode = MessageBase + 45;
        public const int DataTypeNotFoundCode = MessageBase + 46;
        public const int UnrecognizedDataTypeCode = MessageBase + 47;
        public const int ModeNotFoundCode = MessageBase + 48;
        public const int UnrecognizedModeCode = MessageBase + 49;
        /// <summary>
        /// No constant uses offset 50, so the codes jump from 14049 to 14051; $NEXTDATA then has
        /// three codes at offsets 51 to 53.
        /// </summary>
        public const int NextDataNotNumericCode = MessageBase + 51;
        public const int NextDataTooSmallCode = MessageBase + 52;
        public const int NextDataTooLargeCode = MessageBase + 53;
        /// <summary>
        /// Supplemental codes are grouped by problem rather than by field: begin and end NotNumeric
        /// at 54 and 55, then begin and end TooSmall at 56 and 57.
        /// </summary>
        public const int SupplementalBeginNotNumericCode = MessageBase + 54;
        public const int SupplementalEndNotNumericCode = MessageBase + 55;
        public const int SupplementalBeginTooSmallCode = MessageBase + 56;
        public const int SupplementalEndTooSmallCode = MessageBase + 57;
        /// <summary>
        /// Offsets 58 to 60 are the codes whose texts come from Resources rather than literals
        /// here.
        /// </summary>
        public const int TextSegmentTooLargeCode = MessageBase + 58;
        public const int ProtocolStreamTooLargeCode = MessageBase + 59;
        public const int CannotReadProtocolStreamCode = MessageBase + 60;

        /// <summary>
        /// The text says little endian is assumed; this factory only builds the message and leaves
        /// the byte order to its caller.
        /// </summary>
        internal static KaluzaMessage ByteOrderNotFound()
        {
            return new KaluzaMessage(ByteOrderNotFoundCode, "$BYTEORD keyword not found; assuming little endian");
        }

        /// <summary>
        /// Each factory creates a new message on every call, so two calls never return the same
        /// object.
        /// </summary>
        internal static KaluzaMessage CannotReadHeader()
        {
            const string text = "Cannot read header";
            return new KaluzaMessage(CannotReadHeaderCode, text);
        }

        internal static KaluzaMessage CannotReadPrimaryTextBlock()
        {
            const string text = "Cannot read primary text block";
            return new KaluzaMessage(CannotReadPrimaryTextBlockCode, text);
        }

        internal static KaluzaMessage CannotReadProtocolStream()
        {
            // The text comes from the Resources class instead of a literal, so its wording lives
            // outside this file; ProtocolStreamTooLarge and TextSegmentTooLarge work the same way.
            return new KaluzaMessage(CannotReadProtocolStreamCode, Resources.FcsCannotReadProtocolStream);
        }

        internal static KaluzaMessage CannotReadStream()
        {
            // The text concerns the stream as a whole, while CannotReadHeader and the block
            // messages each name one part of the file.
            const string text = "Stream does not support reading";
            return new KaluzaMessage(CannotReadStreamCode, text);
        }

        internal static KaluzaMessage CannotReadSupplementalTextBlock()
        {
            const string text = "Cannot read supplemental text block";
            return new KaluzaMessage(CannotReadSupplementalTextBlockCode, text);
        }

        internal static KaluzaMessage CannotRewind()
        {
            // CannotRewind (14019) and CannotSeekToStartOfStream (14016) have separate codes and
            // different wording.
            const string text = "Cannot rewind stream";
            return new KaluzaMessage(CannotRewindCode, text);
        }

        internal static KaluzaMessage CannotSeekStream()
        {
            const string text = "Stream does not support seeking";
            return new KaluzaMessage(CannotSeekStreamCode, text);
        }

        internal static KaluzaMessage CannotSeekToBaseOffset()
        {
            const string text = "Cannot seek to base offset";
            return new KaluzaMessage(CannotSeekToBaseOffsetCode, text);
        }

        internal static KaluzaMessage CannotSeekToPrimaryTextBlock()
        {
            const string text = "Cannot seek to primary text block";
            return new KaluzaMessage(CannotSeekToPrimaryTextBlockCode, text);
        }

        internal static KaluzaMessage CannotSeekToStartOfStream()
        {
            const string text = "Cannot seek to start of stream";
            return new KaluzaMessage(CannotSeekToStartOfStreamCode, text);
        }

        internal static KaluzaMessage CannotSeekToSupplementalTextBlock()
        {
            const string text = "Cannot seek to supplemental text block";
            return new KaluzaMessage(CannotSeekToSupplementalTextBlockCode, text);
        }

        internal static KaluzaMessage CorrelatedHistogram()
        {
            const string text = "Correlated histogram data is not supported";
            return new KaluzaMessage(CorrelatedHistogramCode, text);
        }

        internal static KaluzaMessage DataTypeNotFound()
        {
            // The text says integer data is assumed when $DATATYPE is absent; only the message is
            // built here.
            return new KaluzaMessage(DataTypeNotFoundCode, "$DATATYPE keyword not found; assuming integer");
        }

        internal static KaluzaMessage DirectoryNotFound(DirectoryNotFoundException ex)
        {
            const string text = "Directory not found";
            // The fixed text is followed by ex.Message as an extra argument, so a null ex throws
            // NullReferenceException before any message exists; FileNotFound, PathTooLong,
            // Security and Unexpected follow the same pattern.
            return new KaluzaMessage(DirectoryNotFoundCode, text, ex.Message);
        }

        internal static KaluzaMessage DuplicateParameterName()
        {
            // Takes no argument, so the message does not say which parameter name is duplicated.
            return new KaluzaMessage(DuplicateParameterNameCode, "Duplicate parameter name");
        }

        internal static KaluzaMessage FileNotFound(FileNotFoundException ex)
        {
            const string text = "File not found";
            return new KaluzaMessage(FileNotFoundCode, text, ex.Message);
        }

        internal static KaluzaMessage HeaderBeginDataMissing()
        {
            // The header factories carry only a code and fixed text, with no offset value
            // attached.
            const string text = "Header begin data offset is missing";
            return new KaluzaMessage(HeaderBeginDataMissingCode, text);
        }

        internal static KaluzaMessage HeaderBeginDataNotNumeric()
        {
            const string text = "Header begin data offset is not numeric";
            return new KaluzaMessage(HeaderBeginDataNotNumericCode, text);
        }

        internal static KaluzaMessage HeaderBeginDataTooSmall()
        {
            const string text = "Header begin data offset is too small";
            return new KaluzaMessage(HeaderBeginDataTooSmallCode, text);
        }

        internal static KaluzaMessage HeaderBeginTextMissing()
        {
            const string text = "Header begin text offset is missing";
            return new KaluzaMessage(HeaderBeginTextMissingCode, text);
        }

        internal static KaluzaMessage HeaderBeginTextNotNumeric()
        {
            const string text = "Header begin text offset is not numeric";
            return new KaluzaMessage(HeaderBeginTextNotNumericCode, text);
        }

        internal static KaluzaMessage HeaderBeginTextTooSmall()
        {
            const string text = "Header begin text offset is too small";
            return new KaluzaMessage(HeaderBeginTextTooSmallCode, text);
        }

        internal static KaluzaMessage HeaderEndDataMissing()
        {
            const string text = "Header end data offset is missing";
            return new KaluzaMessage(HeaderEndDataMissingCode, text);
        }

        internal static KaluzaMessage HeaderEndDataNotNumeric()
        {
            const string text = "Header end data offset is not numeric";
            return new KaluzaMessage(HeaderEndDataNotNumericCode, text);
        }

        internal static KaluzaMessage HeaderEndDataTooSmall()
        {
            const string text = "Header end data offset is too small";
            return new KaluzaMessage(HeaderEndDataTooSmallCode, text);
        }

        internal static KaluzaMessage HeaderEndTextMissing()
        {
            const string text = "Header end text offset is missing";
            return new KaluzaMessage(HeaderEndTextMissingCode, text);
        }

        internal static KaluzaMessage HeaderEndTextNotNumeric()
        {
            const string text = "Header end text offset is not numeric";
            return new KaluzaMessage(HeaderEndTextNotNumericCode, text);
        }

        internal static KaluzaMessage HeaderEndTextTooSmall()
        {
            const string text = "Header end text offset is too small";
            return new KaluzaMessage(HeaderEndTextTooSmallCode, text);
        }

        internal static KaluzaMessage InvalidCxpProtocol()
        {
            const string text = "The file does not appear to be a valid CXP protocol";
            // Uses code 14000, the lowest in this class.
            return new KaluzaMessage(InvalidCxpProtocolCode, text);
        }

        internal static KaluzaMessage InvalidDataLength()
        {
            // InvalidDataLength and InvalidDataOffset use codes 14024 and 14025 and, like the
            // header messages, attach no value.
            const string text = "Invalid data length";
            return new KaluzaMessage(InvalidDataLengthCode, text);
        }

        internal static KaluzaMessage InvalidDataOffset()
        {
            const string text = "Invalid data offset";
            return new KaluzaMessage(InvalidDataOffsetCode, text);
        }

        internal static KaluzaMessage MissingCxpSetupSection()
        {
            const string text = "Missing CXP setup section";
            return new KaluzaMessage(MissingCxpSetupSectionCode, text);
        }

        internal static KaluzaMessage ModeNotFound()
        {
            // The text says list mode is assumed when $MODE is absent; UnrecognizedMode states the
            // same default.
            return new KaluzaMessage(ModeNotFoundCode, "$MODE keyword not found; assuming list mode");
        }

        internal static KaluzaMessage NextDataNotNumeric()
        {
            // All three $NEXTDATA texts say the value is ignored, whether it is not numeric, too
            // small or past the end of the file.
            return new KaluzaMessage(NextDataNotNumericCode, "$NEXTDATA is not numeric; ignoring");
        }

        internal static KaluzaMessage NextDataTooLarge()
        {
            return new KaluzaMessage(NextDataTooLargeCode, "$NEXTDATA is past the end of the file; ignoring");
        }

        internal static KaluzaMessage NextDataTooSmall()
        {
            return new KaluzaMessage(NextDataTooSmallCode, "$NEXTDATA is too small; ignoring");
        }

        internal static KaluzaMessage ParKeywordNotFound()
        {
            // Unlike the NotNumeric and TooSmall $PAR messages, this text does not say the value
            // is ignored.
            const string text = "$PAR keyword not found";
            return new KaluzaMessage(ParKeywordNotFoundCode, text);
        }

        internal static KaluzaMessage ParKeywordNotNumeric()
        {
            const string text = "$PAR is not numeric; ignoring";
            return new KaluzaMessage(ParKeywordNotNumericCode, text);
        }

        internal static KaluzaMessage ParKeywordTooSmall()
        {
            const string text = "$PAR is too small; ignoring";
            return new KaluzaMessage(ParKeywordTooSmallCode, text);
        }

        internal static KaluzaMessage ParametersNotInTextBlock()
        {
            // Names no parameter; the text only says that one or more are missing from the text
            // block.
            const string text = "One or more parameters are not defined in the text block";
            return new KaluzaMessage(ParametersNotInTextBlockCode, text);
        }

        internal static KaluzaMessage PathTooLong(PathTooLongException ex)
        {
            const string text = "Path too long";
            return new KaluzaMessage(PathTooLongCode, text, ex.Message);
        }

        internal static KaluzaMessage ProtocolStreamTooLarge()
        {
            return new KaluzaMessage(ProtocolStreamTooLargeCode, Resources.FcsProtocolStreamTooLarge);
        }

        internal static KaluzaMessage Security(SecurityException ex)
        {
            const string text = "Security violation";
            // Passes the SecurityException's own Message after the fixed text.
            return new KaluzaMessage(SecurityCode, text, ex.Message);
        }

        internal static KaluzaMessage StreamIsNotFcs()
        {
            const string text = "The stream does not contain FCS data";
            return new KaluzaMessage(StreamIsNotFcsCode, text);
        }

        internal static KaluzaMessage StreamIsTooSmall()
        {
            const string text = "The stream is too small to contain FCS data";
            return new KaluzaMessage(StreamIsTooSmallCode, text);
        }

        internal static KaluzaMessage SupplementalBeginNotNumeric()
        {
            // All four supplemental texts end in "ignoring", for both the not-numeric and the
            // too-small cases.
            const string text = "Supplemental begin text offset is not numeric; ignoring";
            return new KaluzaMessage(SupplementalBeginNotNumericCode, text);
        }

        internal static KaluzaMessage SupplementalBeginTooSmall()
        {
            const string text = "Supplemental begin text offset is too small; ignoring";
            return new KaluzaMessage(SupplementalBeginTooSmallCode, text);
        }

        internal static KaluzaMessage SupplementalEndNotNumeric()
        {
            const string text = "Supplemental end text offset is not numeric; ignoring";
            return new KaluzaMessage(SupplementalEndNotNumericCode, text);
        }

        internal static KaluzaMessage SupplementalEndTooSmall()
        {
            const string text = "Supplemental end text offset is too small; ignoring";
            return new KaluzaMessage(SupplementalEndTooSmallCode, text);
        }

        internal static KaluzaMessage TextSegmentTooLarge()
        {
            // Uses code 14058, with its text taken from Resources.
            return new KaluzaMessage(TextSegmentTooLargeCode, Resources.FcsTextSegmentTooLarge);
        }

        internal static KaluzaMessage TotKeywordNotNumeric()
        {
            // Both $TOT texts say the value is ignored; there is no NotFound code for $TOT.
            return new KaluzaMessage(TotKeywordNotNumericCode, "$TOT is not numeric; ignoring");
        }

        internal static KaluzaMessage TotKeywordTooSmall()
        {
            return new KaluzaMessage(TotKeywordTooSmallCode, "$TOT is too small; ignoring");
        }

        internal static KaluzaMessage UncorrelatedHistogram()
        {
            const string text = "Uncorrelated histogram data is not supported";
            return new KaluzaMessage(UncorrelatedHistogramCode, text);
        }

        /// <summary>
        /// Accepts any System.Exception; the type is written fully qualified because this file has
        /// no using directive for System.
        /// </summary>
        internal static KaluzaMessage Unexpected(System.Exception ex)
        {
            const string text = "An unexpected error occurred";
            return new KaluzaMessage(UnexpectedCode, text, ex.Message);
        }

        internal static KaluzaMessage UnexpectedValue(string name, int value)
        {
            // The text holds {0} and {1} placeholders, and name and value follow it as extra
            // arguments in that order, so UnexpectedValue("x", 3) passes "x" and then 3.
            const string text = "Unexpected value ({0} = {1})";
            return new KaluzaMessage(UnexpectedValueCode, text, name, value);
        }

        internal static KaluzaMessage UnrecognizedByteOrder()
        {
            // States the same little-endian default as ByteOrderNotFound, so both $BYTEORD
            // messages describe one fallback.
            return new KaluzaMessage(UnrecognizedByteOrderCode, "Unrecognized $BYTEORD; assuming little endian");
        }

        internal static KaluzaMessage UnrecognizedDataType()
        {
            return new KaluzaMessage(UnrecognizedDataTypeCode, "Unrecognized $DATATYPE; assuming integer");
        }

        internal static KaluzaMessage UnrecognizedFcsEventFormat()
        {
            const string text = "Unrecognized FCS event format";
            // Uses code 14022.
            return new KaluzaMessage(UnrecognizedFcsEventFormatCode, text);
        }

        internal static KaluzaMessage UnrecognizedMode()
        {
            // Uses code 14049, the Unrecognized half of the $MODE pair that begins with
            // ModeNotFound at 14048.
            return new KaluzaMessage(UnrecognizedModeCode, "Unrecognized $MODE; assuming list mode");
        }
    }
}
