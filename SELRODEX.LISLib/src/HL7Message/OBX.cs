/*
 * Models one OBX observation row. The constructor stores the set ID, value type, observation ID,
 * sub ID, value and unit. Build writes these to fields 1 to 6 of a 29-slot array and puts a fixed
 * result status of F in field 11; every other slot stays empty.
 */
using System;
using System.Linq;
using SELRODEX.LISLib.Common;
namespace SELRODEX.LISLib.HL7Message
{
    class OBX : Segment
    {
        /// <summary>
        /// These 1-based positions are the same ones Build uses for the value type and the
        /// observation ID.
        /// </summary>
        public const int ObservationID_Index = 3;
        public const int ValueType_Index = 2;
        private string _SetID = "";
        private string _ValueType = "";
        private string _ObservationId = "";
        private string _ObservationValue = "";
        private string _ObservationSubId = "";
        private string _Unit = "";
        private const string _ResultStatus = "F";
        private const int FieldNum = 29;
        public OBX(string SetID, string ValueType, string ObservationId, string ObservationValue, string ObservationSubID, string Unit)
        {
            this._SetID = SetID;
            this._ValueType = ValueType;
            this._ObservationId = ObservationId;
            this._ObservationValue = ObservationValue;
            this._ObservationSubId = ObservationSubID;
            this._Unit = Unit;
            this.Name = "OBX";
            this.FieldList = new Field[FieldNum];
        }

        public override void Build()
        {
            Field f1 = new Field(1, this._SetID, "Set ID");
            AddField(f1.Index, f1);
            Field f2 = new Field(2, this._ValueType, "Value Type");
            AddField(f2.Index, f2);
            Field f3 = new Field(3, this._ObservationId, "Observation Identifier");
            AddField(f3.Index, f3);
            // The sub ID goes to field 4 and the value to field 5, even though the constructor
            // takes the value before the sub ID. Keep this order in mind when changing arguments.
            Field f4 = new Field(4, _ObservationSubId, "Observation SubID");
            AddField(f4.Index, f4);
            Field f5 = new Field(5, _ObservationValue, "Observation value");
            AddField(f5.Index, f5);
            Field f6 = new Field(6, _Unit, "Unit");
            AddField(f6.Index, f6);
            Field f11 = new Field(11, _ResultStatus, "Observation Result Status");
            AddField(f11.Index, f11);
        }
    }
}
