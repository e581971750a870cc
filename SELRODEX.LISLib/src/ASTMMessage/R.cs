/*
 * Builds the result record "R", which has 14 field slots; an outgoing message gets one for each
 * data item whose type is not "ED". The six-argument constructor stores sequence number,
 * observation ID, value, units, completion time and value type. Build places the first five in
 * fields 2, 3, 4, 5 and 13 and sets field 1 to "R" and field 9 to result status "F". Type is only
 * exposed through the property and is written to no field.
 */
using System;
using System.Linq;
using SELRODEX.LISLib.Common;
namespace SELRODEX.LISLib.ASTMMessage
{
    class R : Record
    {
        /// <summary>
        /// Slot position of the universal test ID, matching field 3 in Build.
        /// </summary>
        public const int UniversalTestID = 3;

	    private Int32 FieldSum = 14;
        private string _TestCompletedDateTime = "";
        private string _ID = "";
        private string _UniversalTestID = "";
        private string _Value = "";
        private string _Units = "";
        private string _Type = "";
	    private const string ResultStatus = "F";

        /// <summary>
        /// RecordFactory.CreateRecord uses this constructor when parsing; the values stay empty
        /// until Analyze fills the slots.
        /// </summary>
        public R()
        {
            name = "R";
            FieldList = new Field[FieldSum];
        }

        public string Type
        {
            get { return _Type; }
        }

        public R(string ID, string TestID, string Value, string Units, string TestCompletedTime, string Type)
        {
	        name = "R";
	        FieldList = new Field[FieldSum];
	        _TestCompletedDateTime = TestCompletedTime;
	        _ID = ID;
	        _UniversalTestID = TestID;
	        _Value = Value;
            _Units = Units;
            _Type = Type;
        }

        public override void Build()
        {
	            //add field
            Field fldLoc = new Field(1, name, "Record Type");
            AddField(fldLoc.Index, fldLoc);

            Field fld2 = new Field(2, _ID, "Sequence Number");
            AddField(fld2.Index, fld2);

            Field fld3 = new Field(3, _UniversalTestID, "Universal Test ID");
            AddField(fld3.Index, fld3);

            Field fld4 = new Field(4, _Value, "Value");
            AddField(fld4.Index, fld4);

            Field fld5 = new Field(5, _Units, "Units");
            AddField(fld5.Index, fld5);

            Field fld9 = new Field(9, "F", "Result Status");
            AddField(fld9.Index, fld9);

            Field fld13 = new Field(13,_TestCompletedDateTime, "Date//Time Test Completed");
            AddField(fld13.Index, fld13);
        }
        
    }
}
