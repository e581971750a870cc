/*
 * Models the OBR observation-request segment of an outgoing result. The constructor stores the set
 * ID, sample ID, universal identifier and time range. Build then puts them into a 54-slot field
 * array at 1-based positions 1, 3, 4, 7 and 8. The other slots stay null, so Generate writes them
 * as empty fields.
 */
using System;
using System.Linq;

using SELRODEX.LISLib.Common;

namespace SELRODEX.LISLib.HL7Message
{
    class OBR : Segment
    {
        private string _ID = "";
        private string _FillOrderNumber = "";
        private string _UniversalIdentifier = "";
        private string _StartTime = "";
        private string _EndTime = "";
        private const int FieldNum = 54;
        public OBR(string ID, string FillOrderNumber, string UniversalIdentifer, string StartTime, string EndTime)
        {
            this._ID = ID;
            this._FillOrderNumber = FillOrderNumber;
            this._UniversalIdentifier = UniversalIdentifer;
            this._StartTime = StartTime;
            this._EndTime = EndTime;
            this.Name = "OBR";
            this.FieldList = new Field[FieldNum];
        }

        /// <summary>
        /// Must run before Generate, because until it runs every slot is null. ORU_R01 calls it
        /// right after adding the segment.
        /// </summary>
        public override void Build()
        {
            Field f1 = new Field(1, this._ID, "Set ID");
            AddField(f1.Index, f1);
            Field f3 = new Field(3, this._FillOrderNumber, "Sample ID");
            AddField(f3.Index, f3);
            Field f4 = new Field(4, this._UniversalIdentifier, "Universal Identifier");
            AddField(f4.Index, f4);
            Field f7 = new Field(7, this._StartTime, "Observation Start Time");
            AddField(f7.Index, f7);
            Field f8 = new Field(8, this._EndTime, "Observation End Time");
            AddField(f8.Index, f8);
        }

    }
}
