using SELRODEX.Kaluza.Core.Properties;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Provides attributes for adding a Message Header.
    /// </summary>
    [Serializable]
    public class KaluzaMessage
    {
        #region Internal State

        private KaluzaMessageType _MessageType;
        private int _ErrorCode;
        private string _Message;

        #endregion

        #region Life Cycle

        /// <summary>
        /// Initializes a new instance of the <see cref="KaluzaMessage"/> class.
        /// </summary>
        /// <param name="errorCode">
        /// The error code.
        /// </param>
        /// <param name="messageFormat">
        /// The message format.
        /// </param>
        /// <param name="args">
        /// One or more format arguments.
        /// </param>
        public KaluzaMessage(int errorCode, string messageFormat, params object[] args) :
            this(KaluzaMessageType.Error, errorCode, messageFormat, args)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="KaluzaMessage"/> class.
        /// </summary>
        /// <param name="messageType">
        /// The type of the message i.e. Error, Information, Warning
        /// </param>
        /// <param name="errorCode">
        /// The error code.
        /// </param>
        /// <param name="messageFormat">
        /// The message format.
        /// </param>
        /// <param name="args">
        /// One or more format arguments.
        /// </param>
        public KaluzaMessage(KaluzaMessageType messageType, int errorCode, string messageFormat, params object[] args)
        { 
            MessageType = messageType;
            ErrorCode = errorCode;

            // Formatted once at construction with the current culture. A format string that does
            // not match its arguments throws here.
            Message = String.Format(CultureInfo.CurrentCulture, messageFormat, args);
        }

        #endregion

        #region Object Model

        /// <summary>
        /// Gets or sets the message type i.e. Error, Information, Warning
        /// </summary>
        public KaluzaMessageType MessageType
        {
            get { return _MessageType; }
            private set { _MessageType = value; }
        }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        public int ErrorCode
        {
            get { return _ErrorCode; }
            private set { _ErrorCode = value; }
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Message
        {
            get { return _Message; }
            private set { _Message = value; }
        }

        /// <summary>
        /// Gets the string representation of the instance
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> which represents the instance value.
        /// </returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            // The enum member name is written first, giving for example "Error 15001 : text".
            builder.Append(MessageType);
            builder.Append(" ");
            builder.Append(ErrorCode);
            builder.Append(" : ");
            builder.Append(Message);

            return builder.ToString();
        }

        #endregion
    }
}
