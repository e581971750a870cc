/*
 * Base for a message: it stores header values such as sender, processing ID, control ID and
 * receiver, plus the sample ID and the generated text and bytes. Build runs three virtual hooks in
 * a fixed order: BuildHeader, BuildBody, then Generate. All three are empty here, so a message
 * built from this class alone produces no text or bytes. Two helpers give a fresh GUID control ID
 * and a 14-digit local timestamp.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
namespace SELRODEX.LISLib.Common
{
    public class BaseMessage
    {
        protected string _Header = "";
        protected string _Body = "";
        protected string _ValidateControlID = "";

        protected string _SystemTime;
        /// <summary>
        /// _SystemTime, _Name and _SampleID have no initializer, so they read as null until
        /// assigned; Name has no setter, so only a subclass can set _Name.
        /// </summary>
        protected string _Name;
        protected string _SampleID;

        private string _HL7ERRORCODE = "";
        protected string _MsgText = "";
        /// <summary>
        /// The MsgBytes getter hands out this same list object, so any change a caller makes to it
        /// alters the message's bytes.
        /// </summary>
        protected List<byte> _MsgBytes = new List<byte>();

        protected string _SendApplication = "";
        protected string _SendFacility = "";
        protected string _ProcessingID = "";
        protected string _ControlID = "";
        protected string _ReceiverID = "";

        public string ValidateControlID
        {
            get { return _ValidateControlID; }
            set { _ValidateControlID = value; }
        }

        public string HL7ERRORCODE
        {
            get { return _HL7ERRORCODE; }
            set { _HL7ERRORCODE = value; }
        }

        public string MsgText
        {
            get { return _MsgText; }
        }

        public List<byte> MsgBytes
        {
            get { return _MsgBytes; }
        }

        public string SendApplication
        { 
            get { return _SendApplication; } 
            set { _SendApplication = value; }
        }

        public string SendFacility
        { 
            get { return _SendFacility; } 
            set { _SendFacility = value; }
        }

        public string ProcessingID
        {
            get { return _ProcessingID; }
            set { _ProcessingID = value; }
        }

        public string ControlID
        {
            // _ControlID starts as an empty string; if it is set to null, this getter throws
            // because it calls ToString on it.
            get { return _ControlID.ToString(); }
            set { _ControlID = value; }
        }

        public string ReceiverID 
        {
            get { return _ReceiverID; }
            set { _ReceiverID = value; }
        }

        public string Name 
        {
            get { return _Name; }
        }

        public string SampleID 
        {
            get { return _SampleID; }
            set { _SampleID = value; }
        }

        /// <summary>
        /// Order matters: the header record must be added first so it leads the record list when
        /// Generate joins them.
        /// </summary>
        public void Build(List<NodeItem> DataList)
        {
            BuildHeader();
            BuildBody(DataList);
            Generate();
        }

        protected string GenerateControlID()
        {
            // Each call gives a new GUID string, so every built message gets a distinct control
            // ID.
            return String.Format(Guid.NewGuid().ToString());
        }

        protected string GetSystemTime()
        {
            // Local time with no zone, for example 2-digit month and day, giving 14 characters
            // like "20240105093000".
            DateTime dt = DateTime.Now.ToLocalTime();
            return dt.ToString("yyyyMMddHHmmss");
        }

        protected virtual void BuildHeader()
        {
        }

        protected virtual void BuildBody(List<NodeItem> DataList)
        {
        }

        protected virtual void Generate()
        {
        }
    }
}
