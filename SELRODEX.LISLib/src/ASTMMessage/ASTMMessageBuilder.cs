/*
 * Creates a Message whose header and order values come from a LISMessageParameter: start time,
 * universal test ID, processing ID, sample ID, sending application and sending facility are copied
 * over unchanged.
 */
using SELRODEX.LISLib.Common;
namespace SELRODEX.LISLib.ASTMMessage
{
    public class ASTMMessageBuilder
    {
        public static Message CreateASTMMessage(LISMessageParameter parameter)
        {
            Message message = new Message();

            message.CollectionDateTime = parameter.StartTime;
            message.UniversalTestID = parameter.UniversalID;
            message.ProcessingID = parameter.ProcessingID;
            message.SampleID = parameter.SampleID;
            message.SendApplication = parameter.SendApplication;
            message.SendFacility = parameter.SendFacility;

            return message;
        }
    }
}
