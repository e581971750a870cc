/*
 * Builds the order record "O", which has 26 field slots; Message.BuildBody creates one for each
 * outgoing message. The four-argument constructor stores the sequence number, specimen ID,
 * universal test ID and collection time. Build places these in fields 2, 3, 5 and 8 and adds fixed
 * values for priority, action code and report type in fields 6, 12 and 26. Every other slot stays
 * empty, so the generated record carries 25 "|" separators.
 */
using System;
using System.Linq;
using SELRODEX.LISLib.Common;
namespace SELRODEX.LISLib.ASTMMessage
{
    class O : Record
    {
	    private Int32 FieldSum = 26;
        private string _ID = "";
        private string _SpecimenID = "";
        private string _UniversalIdentifier = "";
        private string _SpecimenDateTime = "";
	    private const string Priority = "R";
	    private const string ReportType = "F";
	    private const string ActionCode = "A";

        public O()
        {
            name = "O";
            FieldList = new Field[FieldSum];
        }

        public O(string ID,string SpecimenID, string UniversalIdentifer, string SpecimenDateTime)
        {
	        name = "O";
            FieldList = new Field[FieldSum];

	        _ID = ID;
	        _SpecimenID = SpecimenID;
	        _UniversalIdentifier = UniversalIdentifer;
	        _SpecimenDateTime = SpecimenDateTime;
        }

        public override void Build()
        {
	        //field1
	        Field fld = new Field(1,name, "Record Type");
	        AddField(fld.Index, fld);

	        //field2
	        Field fld2 = new Field(2,_ID, "Sequence Number");
	        AddField(fld2.Index, fld2);

	        //field3
	        Field fld3 = new Field(3,_SpecimenID, "Specimen ID");
	        AddField(fld3.Index, fld3 );

            //field5
            Field fld5 = new Field(5, _UniversalIdentifier, "Test ID");
            // This is the only field in these records given its own codec: the UTF-8 encoding with
            // exception fallbacks from MessageConvert.
            fld5.Codec = MessageConvert.GetUTF8Encoding();
	        AddField(fld5.Index, fld5);

	        //field6
	        Field fld6 = new Field(6,"R", "Priority");
	        AddField(fld6.Index, fld6);

	        //field8
	        Field fld8 = new Field(8,_SpecimenDateTime, "Specimen Cellection Date and Time");
	        AddField(fld8.Index, fld8);

	        //add field12
	        Field fld12 = new Field(12,"A", "Action Code");
	        AddField(fld12.Index, fld12);

	        //add field26
	        Field fld26 = new Field(26,"F", "Report Type");
	        AddField(fld26.Index, fld26);
        }
    }
}
