/*
 * Holds the per-message values that are copied into outgoing HL7 headers and OBR segments. Each
 * one defaults to an empty string rather than null.
 */
namespace SELRODEX.LISLib
{
    public class LISMessageParameter
    {
         public string SampleID = "";
         public string UniversalID = "";
         public string StartTime = "";
         public string EndTime = "";
         public string SendApplication = "";
         public string SendFacility = "";
         public string ProcessingID = "";
         public string ReceiverID = "";
    }
}
