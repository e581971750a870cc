/*
 * Carries protection-key failures and turns them into messages and exceptions. KeyErrorInfo holds
 * the status, key type, key ID and terms reported for a key, and can render them as text.
 * LicenseMessage is one typed, coded, preformatted message. LicenseException gathers any number of
 * LicenseMessage items and derives its fatal flag, UI flag and display texts from them. It also
 * carries a diagnostics log and an optional NlccLicenseStatus, and writes its message list into
 * serialization data so the list survives serialization.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Aladdin.HASP;
using SELRODEX.License.Licensing.Properties;

namespace SELRODEX.License.Licensing
{
    /// <summary>
    /// Every property has a private setter assigned only in the constructor, and no argument is
    /// checked, so any of the strings may be null.
    /// </summary>
    public class KeyErrorInfo
    {
        public KeyErrorInfo(HaspStatus haspStatus, ProtectionKeyType keyType, string keyID, string licenseTerms, string networkTerms)
        {
            this.HaspStatus = haspStatus;
            this.KeyType = keyType;
            this.KeyID = keyID;
            this.LicenseTerms = licenseTerms;
            this.NetworkTerms = networkTerms;
        }

        public HaspStatus HaspStatus { get; private set; }

        public ProtectionKeyType KeyType { get; private set; }

        public String KeyID { get; private set; }

        public String LicenseTerms { get; private set; }

        public String NetworkTerms { get; private set; }

        public string KeyInformation
        {
            get
            {
                // With no key ID the whole text is empty, even when license or network terms are
                // set.
                if (string.IsNullOrEmpty(this.KeyID))
                {
                    return string.Empty;
                }

                // Each present value is written as a resource label followed by the value and a
                // line break; for example KeyID "123" with only LicenseTerms set yields two lines,
                // serial number then license type, and no network line.
                var stringBuilder = new StringBuilder();
                stringBuilder.Append(Resources.Hasp_SerialNumber);
                stringBuilder.AppendLine(this.KeyID);
                if (!string.IsNullOrEmpty(LicenseTerms))
                {
                    stringBuilder.Append(Resources.Hasp_LicenseType);
                    stringBuilder.AppendLine(LicenseTerms);
                }

                if (!string.IsNullOrEmpty(NetworkTerms))
                {
                    stringBuilder.Append(Resources.Hasp_NetworkLicenses);
                    stringBuilder.AppendLine(NetworkTerms);
                }
                return stringBuilder.ToString();
            }
        }

    }

    [Serializable]
    public class LicenseException : Exception
    {
        /// <summary>
        ///  Creates anew license exception
        /// </summary>
        /// <param name="message"></param>
        public LicenseException(LicenseMessage message) : this(message, null)
        {
        }

        /// <summary>
        /// The field initializer runs before any constructor body, so every constructor has a list;
        /// only the deserialization constructor replaces it.
        /// </summary>
        private  readonly List<LicenseMessage> _Messages = new List<LicenseMessage>();

        /// <summary>
        /// Passes an empty base message, so Message and the message-box texts consist only of the
        /// listed messages; a null message leaves the list empty.
        /// </summary>
        public LicenseException(LicenseMessage message, Exception inner)
            : base(string.Empty, inner)
        {
            if (message != null)
            {
                _Messages.Add(message);
            }
        }

        public LicenseException(IEnumerable<LicenseMessage> messages)
            : this(messages, null)
        {
        }

        /// <summary>
        /// A null sequence gives an empty list; otherwise the items are copied in their given order
        /// and duplicates are kept.
        /// </summary>
        public LicenseException(IEnumerable<LicenseMessage> messages, Exception inner)
            : base(string.Empty, inner)
        {
            if (messages != null)
            {
                _Messages.AddRange(messages);
            }
        }

        #region Excpection Constructor
        public LicenseException()
        {
        }

        /// <summary>
        /// The string constructors add no LicenseMessage, so IsFatalError and ShowMessageToUI are
        /// false and Message is the given text alone.
        /// </summary>
        public LicenseException(string message)
            : base(message)
        {
        }

        public LicenseException(string message, Exception inner)
            : base(message, inner)
        {
        }

        // Constructor needed for serialization 
        // when exception propagates from a remoting server to the client.
        protected LicenseException(System.Runtime.Serialization.SerializationInfo info,
                                       System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // Reads the list under the same key that GetObjectData writes; the two names must stay
            // equal, or GetValue throws when the entry is not found.
            this._Messages = (List<LicenseMessage>)info.GetValue("~Messages", typeof(List<LicenseMessage>));
        }
        #endregion

        /// <summary>
        ///  Return the messages
        /// </summary>
        public IList<LicenseMessage> Messages
        {
            // Returns a read-only view of the live list, so callers see later additions but cannot
            // add or remove messages themselves.
            get { return this._Messages.AsReadOnly(); }
        }

        public string DiagnoticsLog { get; set; }
        
        public bool IsFatalError 
        {
           get
           {
               // True when at least one message is fatal; with no messages it is false.
               return  this._Messages.Any(item => item.IsFatalError);
           }
        }

        public bool ShowMessageToUI
        {
            get
            {
                // Same rule as IsFatalError for the UI flag: any one message asking for display is
                // enough.
                return this._Messages.Any(item => item.ShowMessageToUI);
            }
        }

        public Nlcc.NlccLicenseStatusCode? NlccLicenseStatus { get; internal set; }

        public bool IsNlccKeyLoggedInFailed
        {
            get
            {
                // Only whether a status was set counts, not which status; the setter is internal,
                // so only this assembly can set it.
                return NlccLicenseStatus.HasValue;
            }
        }

        public override string Message
        {
            get
            {
                // Each message is written as a line break followed by its ToString form, so with
                // an empty base message the text begins with a line break; a message with code 5
                // and text X adds a line break, then its type followed by " 5 : X".
                var sb = new StringBuilder(base.Message);
                foreach (LicenseMessage message in this.Messages)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append(message.ToString());
                }
                
                return sb.ToString();
            }
        }

       public string MessageBoxMessage
        {
            get
            {
                // Each message text with a line break appended is passed as argument 0, and its
                // error code as argument 1, to the Common_ErrorCode resource format in the current
                // culture.
                var sb = new StringBuilder(base.Message);
                foreach (LicenseMessage item in this.Messages)
                {
                    string message = item.Message + Environment.NewLine;
                    sb.AppendFormat(CultureInfo.CurrentCulture, Properties.Resources.Common_ErrorCode, message, item.ErrorCode);
                }

                return sb.ToString();
            }
        }

        public string MessageBoxMessageWithoutErrorId
        {
            get
            {
                var sb = new StringBuilder(base.Message);
                foreach (LicenseMessage item in this.Messages)
                {
                    // Every message is followed by two line breaks, one added here and one by
                    // AppendLine; the final TrimEnd strips all trailing carriage-return and
                    // line-feed characters, so messages A and B with an empty base give A, a blank
                    // line, and B.
                    sb.AppendLine(item.Message + Environment.NewLine);
                }
                return sb.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
        }

        #region Excpection Overriden Methods
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(
            System.Runtime.Serialization.SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context)
        {
            // The base data is written first, then the message list under the key the
            // deserialization constructor reads.
            base.GetObjectData(info, context);
            info.AddValue("~Messages", this._Messages, typeof(List<LicenseMessage>));
        }
        #endregion
    }

    [Serializable]
    public class LicenseMessage
    {
        private LicenseMessageType _MessageType;
        private int _ErrorCode;
        private string _Message;

        /// <summary>
        ///  初始化一个license protection key类型的error，设置错误码
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="messageFormat"></param>
        /// <param name="args"></param>
        public LicenseMessage(int errorCode, string messageFormat, params object[] args)
            : this(LicenseMessageType.Error, errorCode, messageFormat, args)
        {
        }

        /// <summary>
        /// The text is formatted once here with the current culture, so messageFormat must not be
        /// null and its placeholders must match args; a new message starts non-fatal and shown in
        /// the UI until these flags are changed.
        /// </summary>
        public LicenseMessage(LicenseMessageType messageType, int errorCode, string messageFormat, params object[] args)
        {
            this.MessageType = messageType;
            this.ErrorCode = errorCode;
            this.Message = string.Format(CultureInfo.CurrentCulture, messageFormat, args);

            this.IsFatalError = false;
            this.ShowMessageToUI = true;
        }

        public LicenseMessageType MessageType
        {
            get
            {
                return this._MessageType;
            }
            private set
            {
                this._MessageType = value;
            }
        }

        public int ErrorCode
        {
            get
            {
                return this._ErrorCode;
            }
            private set
            {
                this._ErrorCode = value;
            }
        }

        public string Message
        {
            get
            {
                return this._Message;
            }
            private set
            {
                _Message = value;
            }
        }

        //from the view, if the fatal error happens
        // we should exit the application immediately
        public bool IsFatalError { get; set; }

        /// <summary>
        /// Last error message will show to the
        /// </summary>
        public bool ShowMessageToUI { get; set; }

        /// <summary>
        /// Produces the message type, a space, the error code, " : " and the text;
        /// LicenseException.Message uses this form for each line.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(this.MessageType);
            sb.Append(" ");
            sb.Append(this.ErrorCode);
            sb.Append(" : ");
            sb.Append(this.Message);
            return sb.ToString();
        }
    }
}
