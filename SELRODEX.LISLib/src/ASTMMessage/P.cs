/*
 * Builds the patient record "P", whose two slots hold only the record type and the sequence number
 * 1, with no patient data.
 */
using System;
using System.Linq;
using SELRODEX.LISLib.Common;
namespace SELRODEX.LISLib.ASTMMessage
{
    class P : Record
    {
	    // basic information
	    private Int32 FieldSum = 2;
        private int SqueuenceNumber = 1;

        public P()
        {
            name = "P";
            FieldList = new Field[FieldSum];
        }

        public override void Build()
        {
            //field1
            Field fld = new Field(1, name, "Record Type");
            AddField(fld.Index, fld);

            //field2
            Field fld2 = new Field(2, SqueuenceNumber.ToString(), "Sequence Number");
            AddField(fld2.Index, fld2);	        
        }
    }
}
