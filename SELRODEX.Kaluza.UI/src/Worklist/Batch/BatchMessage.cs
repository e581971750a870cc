/*
 * A batch message tied to one data set, passing the identifier to the base as its only argument;
 * ToString renders it as type, code, ", Data Set " identifier, then " : " and the message.
 */
using System.Text;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
	internal class BatchMessage : KaluzaMessage
	{
		public BatchMessage(KaluzaMessageType messageType, int errorCode, string message, string dataSetIdentifier) : base(messageType, errorCode, message, new object[] { dataSetIdentifier })
		{
			DataSetIdentifier = dataSetIdentifier;
		}

		public string DataSetIdentifier { get; private set; }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(MessageType);
			sb.Append(" ");
			sb.Append(ErrorCode);
			sb.Append(", Data Set ");
			sb.Append(DataSetIdentifier);
			sb.Append(" : ");
			sb.Append(Message);
			return sb.ToString();
		}
	}
}
