/*
 * Defines the base HL7 segment and the MSH header segment. A segment holds a fixed-size array of
 * Field objects, addressed 1-based through AddField and GetField. Subclasses fill the array in
 * Build, Generate serializes it into both text and bytes, and Analyze parses a received segment
 * string back into the array. Fields are separated by "|" and each segment ends with a carriage
 * return. MSH overrides both parsing and output, because its first field is the separator
 * character itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SELRODEX.LISLib.Common;

namespace SELRODEX.LISLib.HL7Message
{
    public abstract class Segment
    {

        protected string name;

        /// <summary>
        /// Each subclass constructor sets the size. The array length decides how many separators
        /// Generate writes, and null slots come out as empty fields.
        /// </summary>
        protected Field[] FieldList;

        /// <summary>
        /// Generate fills this in step with _SegText. It appends and never clears, so Generate
        /// should run only once per segment instance.
        /// </summary>
        protected List<Byte> _SegBytes = new List<byte>();

        protected string _SegText = "";

        /// <summary>
        /// The segment terminator. Because it is static, every segment shares it.
        /// </summary>
        public static string Demiliter = "\r";

        /// <summary>
        /// The field separator for this instance. MSH.Analyze replaces it with the separator found
        /// in the received header.
        /// </summary>
        protected string _FieldDelimiter = "|";




        protected Segment()
        { }



        /// <summary>
        /// Concrete segments override this to put their values into FieldList before Generate runs.
        /// </summary>
        virtual public void Build()
        { }

        /// <summary>
        /// Writes the name, one separator, then each slot's value followed by a separator, and
        /// finally the terminator. For example, a 3-slot array where only field 1 is "A" gives
        /// "XXX|A|||" followed by a carriage return. The name and separators are encoded as ASCII,
        /// but values use each field's own encoding, so the byte count can differ from the text
        /// length.
        /// </summary>
        virtual public void Generate()
        {
            StringBuilder builder = new StringBuilder();
            // A segment with no field array produces nothing at all, not even its name.
            if (FieldList == null)
                return;

            builder.Append(Name);

            byte[] nameBytes = MessageConvert.StringToByteASCII(Name);
            _SegBytes.AddRange(nameBytes);

            builder.Append(_FieldDelimiter);
            byte[] delimBytes = MessageConvert.StringToByteASCII(_FieldDelimiter);
            _SegBytes.AddRange(delimBytes);

            int i = 0;
            Field field = null;
            for (i = 0; i < FieldList.Length; i++)
            {
                field = FieldList[i];
                if (field != null)
                {
                    builder.Append(field.Value);
                    _SegBytes.AddRange(field.Bytes);
                }
                builder.Append(_FieldDelimiter);
                _SegBytes.AddRange(delimBytes);
            }
            builder.Append(Demiliter);
            byte[] terminatorBytes = MessageConvert.StringToByteASCII(Demiliter);
            _SegBytes.AddRange(terminatorBytes);

            _SegText = builder.ToString();

        }

        /// <summary>
        /// Returns the first three characters as the segment name. A string shorter than three
        /// characters makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        static public string GetSegmentName(string seg)
        {
            return seg.Substring(0, 3);
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public Field[] Fields
        {
            set
            {
                FieldList = value;
            }
            get
            {
                return FieldList;
            }
        }

        public List<Byte> SegBytes
        {
            get
            {
                return _SegBytes;
            }
        }

        public string SegText
        {
            get { return _SegText; }
        }

        /// <summary>
        /// Pos is 1-based and reads slot Pos-1. It returns null when Pos is zero or less, when Pos
        /// is past the array length, when there is no array, or when the slot was never filled.
        /// </summary>
        public Field GetField(int Pos)
        {
            Field sField = null; ;
            if (FieldList == null)
                return null;
            if (FieldList.Length >= Pos)
            {
                if (Pos > 0)
                {
                    sField = FieldList[Pos - 1];
                }
            }
            return sField;
        }

        /// <summary>
        /// Stores the field in slot Pos-1. It returns false only when there is no array. An
        /// out-of-range Pos leaves the array unchanged and still returns true.
        /// </summary>
        public bool AddField(int Pos, Field field)
        {
            if (FieldList == null)
                return false;
            if (FieldList.Length >= Pos)
            {
                if (Pos > 0)
                {
                    FieldList[Pos - 1] = field;
                }
            }
            return true;
        }

        /// <summary>
        /// Strips trailing carriage returns, then reads values between separators starting at index
        /// 4, just past the three-letter name and its separator. Values are numbered from 1. An
        /// empty value is not stored but still uses up a position. For example, "MSA|AA|42"
        /// followed by a carriage return stores "AA" at 1 and "42" at 2, and "MSA||X" stores "X" at
        /// 2.
        /// </summary>
        public virtual bool Analyze(string SegStr)
        {
            SegStr = SegStr.TrimEnd(Demiliter.ToCharArray());
            int Start = 4;
            int Endof = Start;
            int Index = 1;
            int end = SegStr.Length;
            do
            {
                Start = Endof;
                Endof = SegStr.IndexOf(_FieldDelimiter, Start);
                if (-1 == Endof)
                {
                    Endof = end;
                }

                int length = Endof - Start;
                Field Item = null;
                if (0 != length)
                {
                    string itemstr = SegStr.Substring(Start, length);
                    Item = new Field(Index, itemstr, "");
                    AddField(Item.Index, Item);
                }
                Index++;
                Endof++;
            } while (Endof < end);
            return true;
        }

        /// <summary>
        /// The base version always returns false; segments that need checking must override it.
        /// </summary>
        protected virtual bool Validate()
        {
            return false;
        }



    }
    /// <summary>
    /// The MSH header. Its field 1 is the field separator and field 2 the encoding characters, so
    /// its parsing and output differ from the base segment.
    /// </summary>
    class MSH : Segment
    {
        private const int FieldSum = 25;
        /// <summary>
        /// Build writes this as MSH-2.
        /// </summary>
        private const string EncodingCharactor = "^~\\&#";
        private const string Version = "2.8.1";
        private const string CharacterSet = "UNICODE UTF-8";

        /// <summary>
        /// Stays P when the parameterless constructor is used. The other constructor overwrites it
        /// with the caller's value.
        /// </summary>
        public string _ProcessingID = "P";
        private string _MessageType = "";
        private string _Time = "";
        private string _ControlID = "";
        private string _SendApplication = "";
        private string _SendFacility = "";
        public class FieldPos
        {
            public const int SendApplication = 3;
            public const int SendFacility = 4;
            public const int ReceivingApplication = 5;
            public const int ReceivingFacility = 6;
            public const int MessageType = 9;
            public const int VersionID = 12;
            public const int ProcessingID = 11;
        }

        public MSH()
        {
            Name = "MSH";
            FieldList = new Field[FieldSum];
        }

        public MSH(string MessageType, string Time, string ControlID, string ProcessingID, string SendApplication, string SendFacility)
        {
            this.Name = "MSH";
            this.FieldList = new Field[FieldSum];
            this._MessageType = MessageType;
            this._Time = Time;
            this._ControlID = ControlID;
            this._ProcessingID = ProcessingID;
            this._SendApplication = SendApplication;
            this._SendFacility = SendFacility;
        }
        /// <summary>
        /// Fills header fields 1 to 4, 7, 9 to 12 and 18. Field 1 holds the current separator,
        /// which Generate skips because it already writes the separator right after the name.
        /// </summary>
        public override void Build()
        {
            Field f1 = new Field(1, this._FieldDelimiter, "FieldSeperator");
            this.AddField(f1.Index, f1);
            Field f2 = new Field(2, EncodingCharactor, "EncodeCharactor");
            this.AddField(f2.Index, f2);
            Field f3 = new Field(3, this._SendApplication, "SendApplication");
            this.AddField(f3.Index, f3);
            Field f4 = new Field(4, this._SendFacility, "SendFacility");
            this.AddField(f4.Index, f4);
            Field f7 = new Field(7, this._Time, "System Time");
            this.AddField(f7.Index, f7);
            Field f9 = new Field(9, this._MessageType, "MessageType");
            this.AddField(f9.Index, f9);
            Field f10 = new Field(10, this._ControlID, "Message Control ID");
            this.AddField(f10.Index, f10);
            Field f11 = new Field(11, _ProcessingID, "Processing ID");
            this.AddField(f11.Index, f11);
            Field f12 = new Field(12, Version, "Version ID");
            this.AddField(f12.Index, f12);
            Field f18 = new Field(18, CharacterSet, "Character Set ID");
            this.AddField(f18.Index, f18);
        }

        /// <summary>
        /// Takes the character at index 3 as the separator and uses it for the rest of the parse.
        /// It then splits from index 4, so the encoding characters become field 2. A value is
        /// stored only when a separator follows it. For example, "MSH|^~\&amp;#|APP|" stores "|" at
        /// 1, "^~\&amp;#" at 2 and "APP" at 3.
        /// </summary>
        public override bool Analyze(string SegStr)
        {
            int Start = 3;
            int Endof = Start;
            int Index = 1;
            int end = SegStr.Length;
            string str = SegStr.Substring(Start, 1);
            Field Item = new Field(Index++, str, "FieldSeperator");
            AddField(Item.Index, Item);
            Endof++;
            this._FieldDelimiter = str;
            do
            {
                Start = Endof;
                Endof = SegStr.IndexOf(_FieldDelimiter, Start);
                if (Endof == -1)
                {
                    break;
                }
                int length = Endof - Start;
                Field fitem = null;
                if (0 != length)
                {
                    str = SegStr.Substring(Start, length);
                    fitem = new Field(Index, str, "");
                }

                if (fitem != null)
                {
                    AddField(fitem.Index, fitem);
                }
                Index++;
                Endof++;

            } while (Endof < end);
            return true;
        }
        /// <summary>
        /// The loop starts at slot 1 (MSH-2), because the separator written after the name already
        /// stands for MSH-1. Also writing slot 0 would put the separator in twice and shift every
        /// later field.
        /// </summary>
        public override void Generate()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(Name);

            byte[] nameBytes = MessageConvert.StringToByteASCII(Name);
            this.SegBytes.AddRange(nameBytes);

            byte[] delimBytes = MessageConvert.StringToByteASCII(_FieldDelimiter);
            builder.Append(_FieldDelimiter);
            this.SegBytes.AddRange(delimBytes);

            int i = 0;
            Field field = null;
            for (i = 1; i < FieldList.Length; i++)
            {
                field = FieldList[i];
                if (field != null)
                {
                    builder.Append(field.Value);
                    SegBytes.AddRange(field.Bytes);
                }
                builder.Append(_FieldDelimiter);
                this.SegBytes.AddRange(delimBytes);
            }
            builder.Append(Demiliter);
            byte[] terminatorBytes = MessageConvert.StringToByteASCII(Demiliter);
            this.SegBytes.AddRange(terminatorBytes);

            _SegText = builder.ToString();


        }

    }
}
