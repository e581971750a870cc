/*
 * Holds an engine's type, hardware name, driver version and minimum driver version as plain data;
 * every property can be set freely and nothing is checked.
 */
namespace SELRODEX.Kaluza.Compute
{
    internal class ComputeEngineInformation
    {
        private ComputeEngineType _EngineType;
        private string _Hardware;
        private string _DriverVersion;
        private string _MinimumDriverVersion;

        /// <summary>
        /// The fields keep their defaults (null strings and the enum's zero value) until a setter
        /// assigns them.
        /// </summary>
        internal ComputeEngineInformation()
        {
        }

        public ComputeEngineType EngineType
        {
            get { return _EngineType; }
            set { _EngineType = value; }
        }

        public string HardwareName
        {
            get { return _Hardware; }
            set { _Hardware = value; }
        }

        public string DriverVersion
        {
            get { return _DriverVersion; }
            set { _DriverVersion = value; }
        }

        public string MinimumDriverVersion
        {
            get { return _MinimumDriverVersion; }
            set { _MinimumDriverVersion = value; }
        }
    }
}
