/*
 * Builds an ASTM message and an HL7 ORU^R01 message from the same sample parameters and checks
 * their record and segment layout field by field. Each item becomes one result record or one
 * observation segment, typed by its value type. The message text is the concatenation of those
 * records or segments. The byte form decodes back to the same text as UTF-8.
 */
using System.Collections.Generic;
using System.Linq;
using SELRODEX.LISLib.Common;
using Xunit;
using AstmMessage = SELRODEX.LISLib.ASTMMessage.Message;
using Hl7Message = SELRODEX.LISLib.HL7Message.Message;

namespace SELRODEX.LISLib.Tests
{
    public class MessageBuildingTests
    {
        internal const string Start = "20260101080000";
        internal const string End = "20260101081500";

        /// <summary>
        /// Shared by both tests: the start time appears in the ASTM order and result records, while
        /// the HL7 request segment carries both start and end.
        /// </summary>
        internal static LISMessageParameter Parameter(string sampleId)
        {
            return new LISMessageParameter
            {
                SampleID = sampleId, UniversalID = "CD4", StartTime = Start, EndTime = End,
                SendApplication = "Kaluza", SendFacility = "Lab", ProcessingID = "P"
            };
        }

        [Fact]
        public void AstmMessageHasHeaderPatientOrderOneResultEachItemAndTerminator()
        {
            AstmMessage message = ASTMMessage.ASTMMessageBuilder.CreateASTMMessage(Parameter("S-17"));
            message.Build(new List<NodeItem>
            {
                new NodeItem("CD3", "42.5", "NM", "%", "CD3 percent"),
                new NodeItem("Operator", "Ann", "ST", "", "Operator"),
                new NodeItem("Plot1", MessageConvert.FileToEDWithOutPrefix(new byte[] { 0, 1, 2 }), "ED", "", "dot plot"),
            });

            // Reading the names in order gives header, patient, order, the numeric and string
            // results as R, the ED item as an M record, and the terminator.
            Assert.Equal("HPORRML", string.Concat(message.RecordList.Select(r => r.Name)));
            string[] text = message.RecordList.Select(r => r.RecordText).ToArray();
            Assert.Matches(@"^H\|\\\^&\|\|\|Kaluza\^Lab\|{8}LIS2-A2\|\d{14}\r$", text[0]);
            Assert.Equal("P|1\r", text[1]);
            Assert.Equal("O|1|S-17||CD4|R||" + Start + "||||A" + new string('|', 14) + "F\r", text[2]);
            Assert.Equal("R|1|^^^CD3^^^|42.5|%||||F||||" + Start + "|\r", text[3]);
            Assert.Equal("R|2|^^^Operator^^^|Ann|||||F||||" + Start + "|\r", text[4]);
            // The ED value holds the three bytes as Base64 with no prefix, and its sequence number
            // continues from the R records as 3.
            Assert.Equal("M|3|^^^Plot1^^^|AAEC|||||F||||" + Start + "|\r", text[5]);
            Assert.Equal("L|1|N\r", text[6]);

            Assert.Equal(string.Concat(text), message.MsgText);
            Assert.Equal(message.MsgText, MessageConvert.ByteToStringUTF8(message.MsgBytes.ToArray()));
            Assert.Equal("S-17", message.SampleID);
            Assert.Equal(36, message.ControlID.Length);
        }

        [Fact]
        public void Hl7OruR01HasHeaderOneRequestAndOneObservationEachItem()
        {
            Hl7Message message = HL7Message.HL7MessageBuilder.Create(HL7Message.HL7MessageBuilder.MessageType.ORU_R01, Parameter("S-17"));
            message.Build(new List<NodeItem>
            {
                new NodeItem("CD3", "42.5", "NM", "%", "CD3 percent"),
                new NodeItem("Operator", "Ann", "ST", "", "Operator"),
                new NodeItem("CD3", "12", "NM", "%", "CD3 count"),
                new NodeItem("Plot1", MessageConvert.FileToED(new byte[] { 0, 1, 2 }, "jpg"), "ED", "", "dot plot"),
            });

            Assert.Equal(new[] { "MSH", "OBR", "OBX", "OBX", "OBX", "OBX" }, message.SegmentList.Select(s => s.Name));
            HL7Message.Segment msh = message.SegmentList[0];
            Assert.StartsWith("MSH|^~\\&#|Kaluza|Lab|||", msh.SegText);
            Assert.Matches(@"^\d{14}$", msh.GetField(7).Value);
            Assert.Equal("ORU^R01", msh.GetField(9).Value);
            Assert.Equal(message.ControlID, msh.GetField(10).Value);
            Assert.Equal("P", msh.GetField(11).Value);
            Assert.Equal("2.8.1", msh.GetField(12).Value);
            Assert.Equal("UNICODE UTF-8", msh.GetField(18).Value);

            Assert.StartsWith("OBR|1||S-17|CD4|||" + Start + "|" + End + "|", message.SegmentList[1].SegText);
            // Each OBX text is cut just after its |F| result status, so the later fields are left
            // out of the comparison.
            string[] obx = message.SegmentList.Skip(2).Select(s => s.SegText.Substring(0, s.SegText.IndexOf("|F|") + 2)).ToArray();
            Assert.Equal("OBX|1|NM|^CD3^L|1|42.5|%|||||F", obx[0]);
            Assert.Equal("OBX|2|ST|^Operator^L|1|Ann||||||F", obx[1]);
            // The second CD3 item gets sub-ID 2, so a repeated identifier is told apart by the
            // fourth field while the set ID runs 1 to 4.
            Assert.Equal("OBX|3|NM|^CD3^L|2|12|%|||||F", obx[2]);
            // FileToED with jpg puts the image type and Base64 markers ahead of the data, which
            // FileToEDWithOutPrefix in the ASTM test leaves out.
            Assert.Equal("OBX|4|ED|^Plot1^L|1|^image^jpg^Base64^AAEC||||||F", obx[3]);

            Assert.Equal(string.Concat(message.SegmentList.Select(s => s.SegText)), message.MsgText);
            Assert.EndsWith("\r", message.MsgText);
            Assert.Equal(message.MsgText, MessageConvert.ByteToStringUTF8(message.MsgBytes.ToArray()));
        }
    }
}
