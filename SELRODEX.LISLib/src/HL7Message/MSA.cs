/*
 * Defines the MSA acknowledgment segment with eight field slots, plus the 1-based positions of its
 * acknowledgment code and control ID.
 */
namespace SELRODEX.LISLib.HL7Message
{
    class MSA : Segment
    {
        public class FieldPos
        {
            public const int AcknowledgmentCode = 1;
            public const int MessageControlID = 2;
        }
        private const int FieldSum = 8;
        public MSA()
        {
            Name = "MSA";
            FieldList = new Common.Field[FieldSum];
        }

    }
}
