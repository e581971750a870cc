/*
 * Describes one parameter: name, description, range, voltage and gain.
 */
namespace SELRODEX.Kaluza.Plugin.DataObject
{
    public class ParameterInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public double Range { get; set; }
        public float Voltage { get; set; }
        public float Gain { get; set; }
    }
}
