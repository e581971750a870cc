/*
 * Summary of a protocol: worklist index, composite flag and name.
 */
namespace SELRODEX.Kaluza.Plugin.DataObject
{
    public class ProtocolInfoSummary
    {
        public int WorklistIndex { get; set; }
        public bool IsComosite { get; set; }
        public string ProtocolName { get; set; }
    }
}
