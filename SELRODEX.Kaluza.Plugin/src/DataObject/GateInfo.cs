/*
 * Names a gate; GateId is nullable, so a gate may have no id.
 */
namespace SELRODEX.Kaluza.Plugin.DataObject
{
    public class GateInfo
    {
        public string GateName { get; set; }
        public int? GateId { get; set; }
    }
}
