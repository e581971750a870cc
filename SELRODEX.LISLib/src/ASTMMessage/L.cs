/*
 * Builds the terminator record "L", whose three slots hold the record type, sequence number "1"
 * and termination code "N". Build reallocates the slot array before filling it, so a repeated call
 * starts from empty slots.
 */
using System;
using System.Linq;
using SELRODEX.LISLib.Common;
namespace SELRODEX.LISLib.ASTMMessage
{
    class L : Record
    {
        // basic information
	    private Int32 FieldSum = 3;
	    private string SequenceNumber = "1";
	    private string TerminalCode = "N";

        public L()
        {
            name = "L";
            FieldList = new Field[FieldSum];
        }

        public override void Build()
        {
            name = "L";
            FieldList = new Field[FieldSum];

            //field1
            Field fld = new Field(1, name, "Record Type");
            AddField(fld.Index, fld);

            //field2
            fld = new Field(2, SequenceNumber, "Sequence Number");
            AddField(fld.Index, fld);

            //field3
            fld = new Field(3, TerminalCode, "Terminal Code");
            AddField(fld.Index, fld);	        
        }
    }
}
