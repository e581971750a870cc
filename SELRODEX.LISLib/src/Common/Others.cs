/*
 * Both ASTM records and HL7 segments end with a single carriage return.
 */
namespace SELRODEX.LISLib.Common
{
    public class ASTMRecordDelimiterString
    {
        public const string Delimiter = "\r";
    }

    public class HL7SegmentDelimiterString
    {
        public const string Delimiter = "\r";
    }
    
}
