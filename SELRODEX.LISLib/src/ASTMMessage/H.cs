/*
 * Builds the header record "H" of an outgoing ASTM message, which has 14 field slots. The
 * constructor that takes time, sending application and sending facility stores those values. Build
 * places the record type, delimiter definition, sender ID, version and time in their slots.
 * Generate then writes all 14 slots separated by "|" and ended by the record delimiter, filling
 * RecordText and RecordBytes together. RecordFactory.CreateRecord uses the parameterless
 * constructor when parsing, and that constructor leaves the three values empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SELRODEX.LISLib.Common;
namespace SELRODEX.LISLib.ASTMMessage
{
    class H : Record
    {
        // basic information
	    private const Int32 FieldSum = 14;
	    //字段具体内容
	    private const string FieldSeperator = "|";
	    private const string FieldDelimiter = "|\\^&";
	    private const string Version = "LIS2-A2";

        private string _Time = "";
	    private string _SendApplication = "";
	    private string _SendFacility = "";

        public H()
        {
            Name = "H";
            FieldList = new Field[FieldSum];
        }

        public H(string Time, string SendApplication, string SendFacility)
		{
            Name = "H";
			FieldList = new Field[FieldSum];
			_SendApplication = SendApplication;
			_SendFacility = SendFacility;
			_Time = Time;
		}

        public override void Build()
        {
	    Field fld = new Field(1,name,"RecordType");
	    AddField(fld.Index, fld);

	    fld = new Field(2,FieldDelimiter,"Delimitor Defination");
	    AddField(fld.Index, fld);

	    //field 5 | 拼接，构建接收方信息
        string value = _SendApplication + "^" + _SendFacility;
        // Sender ID is the application and facility joined by "^", so "App" and "Lab" give
        // "App^Lab", and two empty values give just "^".
        fld = new Field(5, value, "Sender ID");
	    AddField(fld.Index, fld);

	    //field 13 输入协议版本信息
	    fld = new Field(13,Version,"Version Number");
	    AddField(fld.Index, fld);

	    //field 14 传递生成的系统时间
	    fld = new Field(FieldSum, _Time, "Date and Time");
	    AddField(fld.Index, fld);
        }

        public override void Generate()
        {
            StringBuilder sb = new StringBuilder();               

            if (FieldList == null)
            {
                return;
            }

            int size = FieldList.Length;
            if (size < 1)
            {
                return; //at least the first field should present
            }
            // Slot 0 is read without a null check; Build fills it, so Generate relies on Build
            // having run first.
            Field fld = FieldList[0];
            sb.Append(fld.Value);
            _RecordBytes.AddRange(fld.Bytes);
                        
            for (int i = 1; i < size; i++)
            {
                fld = FieldList[i];
                if (fld != null)
                {
                    sb.Append(fld.Value);
                    _RecordBytes.AddRange(fld.Bytes);
                }

                // Separators go only between slots, so 14 slots give 13 "|" characters even when
                // most slots are empty.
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
    }
}
