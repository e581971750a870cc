/*
 * Creates records in two ways. The typed methods build H, O, R and M records already loaded with
 * the values of an outgoing message. CreateRecord maps a one-letter name to an empty record, used
 * to build P and L or to parse received text. CreateRecord returns null for any name other than H,
 * P, O, R, L or M, and Message.Analyze relies on that null to skip unknown records.
 */
namespace SELRODEX.LISLib.ASTMMessage
{
    class RecordFactory
    {
        public static H CreateH(string Time, string SendApplication, string SendFacility)
        {
            return new H(Time,SendApplication,SendFacility);
        }

        public static O CreateO(string ID, string SpecimenID, string UniversalIdentifer, string SpecimenDateTime)
        {
            return new O(ID,SpecimenID,UniversalIdentifer,SpecimenDateTime);
        }

        public static R CreateR(string ID, string TestID, string Value, string Units, string TestCompletedTime,string type)
        {
            return new R(ID,TestID,Value,Units,TestCompletedTime,type);
        }

        public static M CreateM(string ID, string TestCompletedTime, string UniversalTestID, string value,string type)
        {
            return new M(ID, TestCompletedTime, UniversalTestID, value,type);
        }

        public static Record CreateRecord(string name)
        {
            Record record = null;
            if (name == "H")
            {
                record = new H();
            }
            else if (name == "P")
            {
                record = new P();
            }
            else if (name == "O")
            {
                record = new O();
            }
            else if (name == "R")
            {
                record = new R();
            }
            else if (name == "L")
            {
                record = new L();
            }
            else if (name == "M")
            {
                record = new M();
            }
            return record; 
        }
    }
}
