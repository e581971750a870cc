/*
 * Builds outgoing ORU^R01 result messages and empty ACK^R01 messages that replies are parsed into.
 * Each one is stamped with the sending application, facility and processing ID taken from the
 * caller's parameter object.
 */
using SELRODEX.LISLib.Common;

namespace SELRODEX.LISLib.HL7Message
{
    public class HL7MessageBuilder
    {
        public enum MessageType { ORU_R01, ACK_R01 };
        public static Message Create(MessageType type,LISMessageParameter MessageParam)
        {
            Message msg=null;
            switch (type)
            {
                case MessageType.ACK_R01:
                    msg = CreateACK_R01(MessageParam);
                    break;
                case MessageType.ORU_R01:
                    msg = CreateORU_R01(MessageParam);
                    break;
                default:
                    break;
            }
            // These header values are copied here for both message types, so on the ACK path they
            // are set twice with the same values.
            msg.SendApplication = MessageParam.SendApplication;
            msg.SendFacility = MessageParam.SendFacility;
            msg.ProcessingID = MessageParam.ProcessingID;

            return msg;

        }

        /// <summary>
        /// Only the sample ID, time range and universal ID are passed in here. The observation rows
        /// are added later by BuildBody from a node list.
        /// </summary>
        private static Message CreateORU_R01(LISMessageParameter MessageParam)
        {
            if (MessageParam == null)
            {
                return null;
            }

            string sampleID = MessageParam.SampleID;
            string startTime = MessageParam.StartTime;
            string endTime = MessageParam.EndTime;
            string universalID = MessageParam.UniversalID;
            return new ORU_R01(sampleID, startTime, endTime, universalID);
        }

        private static Message CreateACK_R01(LISMessageParameter MessageParam)
        {
            // The ACK starts out empty. Validator fills it from the received bytes with PreAnalyze
            // and Analyze.
            Message msg = new ACK_R01();
            msg.SendApplication = MessageParam.SendApplication;
            msg.SendFacility = MessageParam.SendFacility;
            msg.ProcessingID = MessageParam.ProcessingID;

            return msg;
        }
    }
}
