/*
 * Declares a UAC segment type that has no fields or behavior of its own.
 */
namespace SELRODEX.LISLib.HL7Message
{
    class UAC : Segment
    {
    }
}
