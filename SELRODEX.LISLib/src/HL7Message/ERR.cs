/*
 * Gives the 1-based field positions of an ERR segment's error location, error code and severity.
 */
namespace SELRODEX.LISLib.HL7Message
{
    class ERR : Segment
    {
        public class FieldPos
        {
            public const int ErrorLocation = 2;
            public const int ErrorCode = 3;
            public const int Severity = 4;
        }
    }
}
