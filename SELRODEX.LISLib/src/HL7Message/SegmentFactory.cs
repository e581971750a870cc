/*
 * Turns segment data into segment objects. The Create methods pass their arguments straight to
 * segment constructors when building outgoing messages. CreateSegment returns an empty segment,
 * chosen by name, whose Analyze then parses received text.
 */
using System;
using SELRODEX.LISLib.Common;

namespace SELRODEX.LISLib.HL7Message
{
    /// <summary>
    /// Builds segments by type. CreateSegment maps received segment names to parser classes.
    /// </summary>
    class SegmentFactory
    {
        /// <summary>
        /// The returned MSH only keeps these values, and its field slots stay empty until Build
        /// copies them in.
        /// </summary>
        public static MSH CreateMSH(string MessageType, string Time,
                                    string ControlID, string ProcessingID,
                                    string SendApplication, string SendFacility)
        {

            return new MSH(MessageType, Time, ControlID, ProcessingID, SendApplication, SendFacility);

        }

        public static OBR CreateOBR(string ID, string FillOderNumber, string UniversalIdentifier, string StartTime, string EndTime)
        {
            return new OBR(ID, FillOderNumber, UniversalIdentifier, StartTime, EndTime);
        }

        public static OBX CreateOBX(string SetID, string ValueType, string ObservationId, string ObservationValue, string ObservationSubID, string Unit)
        {
            return new OBX(SetID, ValueType, ObservationId, ObservationValue, ObservationSubID, Unit);
        }

        /// <summary>
        /// Returns null for any name not listed, so the caller has to handle unknown segments.
        /// </summary>
        public static Segment CreateSegment(string name)
        {
            Segment seg = null;
            // Names must match exactly and are case-sensitive, so "msa" or "MSA|..." returns null.
            // Segment.GetSegmentName gives the three-letter prefix to pass here.
            if (name == "MSA")
            {
                seg = new MSA();
            }
            else if (name == "MSH")
            {
                // This MSH starts with "|" as its delimiter, but Analyze replaces it with the
                // character that follows "MSH" in the received text.
                seg = new MSH();
            }
            else if (name == "ERR")
            {
                seg = new ERR();
            }
            else if (name == "SFT")
            {
                seg = new SFT();
            }
            else if (name == "UAC")
            {
                seg = new UAC();
            }

            return seg;
        }
    }
}
