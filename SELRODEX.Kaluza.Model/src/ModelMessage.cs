/*
 * Carries a Kaluza message's type, error code and text, plus optional Path, Entry, InnerText and
 * InnerException context that only this assembly can set. ToString renders the code and message,
 * then whichever of Path, Entry and InnerText are non-null; InnerException is never printed.
 */
using System;
using System.Text;

namespace SELRODEX.Kaluza.Model
{
    using SELRODEX.Kaluza.Core;

    public class ModelMessage : KaluzaMessage
    {
        public string Entry
        {
            get;
            internal set;
        }

        public Exception InnerException 
        {
            get;
            internal set;
        }

        public string InnerText
        {
            get;
            internal set;
        }

        public string Path
        {
            get;
            internal set;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("Error {0}: {1}", ErrorCode, Message);

            // The first field present opens with " (" and later ones use ", ", while trailString
            // closes only if something was added. Example: Path "a" and InnerText "b" give "Error
            // 5: msg (Path = a, InnerText = b)"; with all three null, no parentheses appear.
            string leadString = " (";
            string trailString = "";

            if (Path != null)
            {
                builder.Append(leadString);
                builder.AppendFormat("Path = {0}", Path);

                leadString = ", ";
                trailString = ")";
            }

            if (Entry != null)
            {
                builder.Append(leadString);
                builder.AppendFormat("Entry = {0}", Entry);

                leadString = ", ";
                trailString = ")";
            }

            if (InnerText != null)
            {
                builder.Append(leadString);
                builder.AppendFormat("InnerText = {0}", InnerText);

                leadString = ", ";
                trailString = ")";
            }

            builder.Append(trailString);
            return builder.ToString();
        }

        /// <summary>
        /// Uses message type None.
        /// </summary>
        internal ModelMessage(int errorCode, string messageFormat, params object[] args)
            : base(KaluzaMessageType.None, errorCode, messageFormat, args)
        {}

        internal ModelMessage(KaluzaMessageType type, int errorCode, string messageFormat, params object[] args)
            : base(type, errorCode, messageFormat, args)
        {}

        /// <summary>
        /// Copies the type, code and already-formatted text; Path, Entry, InnerText and
        /// InnerException start null.
        /// </summary>
        internal ModelMessage(KaluzaMessage message)
            : base(message.MessageType, message.ErrorCode, message.Message)
        {}
    }
}
