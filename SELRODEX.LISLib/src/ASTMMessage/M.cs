/*
 * Builds the image-result record "M", which has 14 field slots; Message.BuildBody creates one for
 * every item whose value type is "ED". Build fills the record type, sequence number, universal
 * test ID, the Base64 value, result status "F" and completion time. The remaining slots stay empty
 * and show up as adjacent separators when Record.Generate writes the record.
 */
using System;
using System.Linq;
using SELRODEX.LISLib.Common;
namespace SELRODEX.LISLib.ASTMMessage
{
    class M : Record
    {
        /// <summary>
        /// Matches the slot in which Build places the universal test ID.
        /// </summary>
        public const int UniversalTestID_Index = 3;

	    private Int32 FieldSum = 14;
        /// <summary>
        /// Only the parameterless constructor keeps this default; the five-argument constructor
        /// replaces it.
        /// </summary>
        private string _UniversalTestID = "^^^Image";
        private string _TestCompletedTime = "";
        private string _Value = "";
        private string _ID = "";
        private string _Type = "";
	    private const string ResultStatus = "F";

        public M()
        {
            name = "M";
            FieldList = new Field[FieldSum];
        }

        public M(string ID, string TestCompletedTime, string UniversalTestID, string value, string type)
        {
            name = "M";
            FieldList = new Field[FieldSum];

            _UniversalTestID = UniversalTestID;
            _TestCompletedTime = TestCompletedTime;
            _ID = ID;
            _Value = value;
            _Type = type;
        }
        public string Type
        {
            get { return _Type; }
        }

        public override void Build()
        {
            //add field
            Field fldLoc = new Field(1,name, "Record Type");
            AddField(fldLoc.Index, fldLoc);

            Field fld2 = new Field(2,_ID, "Sequence Number");
            AddField(fld2.Index, fld2);

            Field fld3 = new Field(3, _UniversalTestID, "Universal Test ID");
            AddField(fld3.Index, fld3);

            Field fld4 = new Field(4, _Value, "Value");
            AddField(fld4.Index, fld4);

            Field fld9 = new Field(9,"F", "Result Status");
            AddField(fld9.Index, fld9);

            Field fld13 = new Field(13,_TestCompletedTime, "Date/Time Test Completed");
            AddField(fld13.Index, fld13);
        }
    }
}
