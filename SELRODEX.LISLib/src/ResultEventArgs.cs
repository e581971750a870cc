/*
 * Describes the outcome of one sent message: its error code, hint text, control ID and sample ID.
 */
namespace SELRODEX.LISLib
{
    public class ResultEventArgs
    {
        public int     ErrorCode;
        public string  HintMessage="";
        public string ControlID = "";
        public string SampleID = "";
    }
}
