/*
 * Defines the base class of all ASTM records: a record is a named, fixed-size array of field slots
 * numbered from 1. Subclasses size the array and fill it in Build. Generate then serializes every
 * slot, separated by "|" and ended by the carriage-return delimiter, into RecordText and
 * RecordBytes at the same time. Analyze works the other way, splitting a received record string on
 * "|" into numbered fields. GetRecordName reads the one-letter name that RecordFactory uses to
 * choose a subclass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SELRODEX.LISLib.Common;
namespace SELRODEX.LISLib.ASTMMessage
{
    public class Record
    {
        public static string Delimiter = ASTMRecordDelimiterString.Delimiter;
		protected string name;
		protected Field[] FieldList;
		protected string _RecordText = "";
		/// <summary>
		/// Generate appends to this list without resetting it, so each record is generated once.
		/// </summary>
		protected List<byte> _RecordBytes = new List<byte>();
		protected string _FieldDelimiter = "|";

        public string Name
        { 
            get{ return name; }
            set{ name = value; }
        }
		public Field[] Fields 
        { 
            get{ return FieldList; }
            set{ FieldList = value; }
        }
        public string RecordText
        {
            get { return _RecordText;}
        }
        public List<byte> RecordBytes
        {
            get { return _RecordBytes; }
        }


        public Field GetField(int Pos)
        {
	        Field Fd = null;
	        if(FieldList == null)
	        {
		        return null;
	        }

	        // Positions are 1-based: Pos 1 reads slot 0, while Pos 0, a negative Pos or a Pos
	        // beyond the array yields null.
	        if(FieldList.Length >= Pos && Pos > 0)							    
	        {
		        Fd = FieldList[Pos - 1];
	        }
	        return Fd;
        }

        public bool AddField(int Pos,Field field)
        {
	        if(FieldList == null)
	        {
		        return false ;
	        }
            
	        // Out-of-range positions are ignored but still return true; false comes only from a
	        // missing slot array.
	        if(FieldList.Length >= Pos && Pos > 0)							       
	        {
		        FieldList[Pos - 1] = field;
	        }
	        return true;
        }

        public virtual void Build()
        {
        }

        public virtual bool Analyze(string RecStr)
        {
	        int pos = 0;
	        int fieldStart = pos;
 
	        int FieldIndex = 1;
	        int recLen = RecStr.Length;

	        do
	        {
                fieldStart = pos;
		        // Example: "A||B" yields field 1 "A" and field 3 "B"; the empty second field is
		        // skipped but still advances FieldIndex, so slot 2 stays null.
		        pos =  RecStr.IndexOf(_FieldDelimiter, pos);            //定位当前域在原消息字符串当中的位置
		        if( -1 == pos )											//当已经进行过一次定位操作，而且返回的值为-1，说明当前域已经是最后一个域了
		        {
			        // The last field runs to the end of the string, so a record taken from
			        // Message.Analyze keeps its trailing CR in that field.
			        pos = recLen;						                //将位置定到消息字符串的末尾
		        }

                int FieldLen = pos - fieldStart;							//获取当前域的长度

		        Field fld = null;

                if (FieldLen != 0)                                      //当前域有内容
                {
                    string strField = RecStr.Substring(fieldStart, FieldLen); //从原消息字符串当中截取出当前域

                    fld = new Field(FieldIndex, strField, "");          //形成一个新消息域对象
                    AddField(fld.Index, fld);                           //将消息域对象放入记录对象当中
                }				
				
                FieldIndex += 1;                                        //定位到下一个域
                ++pos;                                                  //定位到下一个分割符处

	        }while(pos< recLen);

	        return true;
        }

		protected virtual bool Validate()
        {
	        return true;
        }

        public virtual void Generate()
        {
            StringBuilder sb = new StringBuilder();               

            if (FieldList == null)
            {
                return;
            }

            int size = FieldList.Length;
            for (int i = 0; i < size; i++)
            {
                Field fld = FieldList[i];
                if (fld != null)
                {
                    sb.Append(fld.Value);
                    _RecordBytes.AddRange(fld.Bytes);
                }

                // Separators go only between slots, so an array of n slots always produces n - 1
                // "|" characters, empty slots included.
                if (i < size - 1)
                {
                    sb.Append(_FieldDelimiter);

                    byte[] delimiter = MessageConvert.StringToByteASCII(_FieldDelimiter);
                    _RecordBytes.AddRange(delimiter);
                }
            }

            //record delimit as CR
            sb.Append(Record.Delimiter);
            byte[] recordDelimiter = MessageConvert.StringToByteASCII(Record.Delimiter);
            _RecordBytes.AddRange(recordDelimiter);

            _RecordText = sb.ToString();
        }

        public static string GetRecordName(string record)
        {
	        // Takes the first character only; an empty string throws, since Substring(0, 1) needs
	        // at least one character.
	        return record.Substring(0, 1);
        }
    }
}
