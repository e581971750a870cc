namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// The traits of a cytometer platform. No detector table of any platform came with the
    /// program, so every lookup answers that the platform has no value, and the callers keep the
    /// values that the file itself gives.
    /// </summary>
    public class HardwareTraits : IHardwareTraits
    {
        private HardwareTraits(HardwarePlatform generator)
        {
            Generator = generator;
        }

        public static IHardwareTraits Create(HardwarePlatform platform)
        {
            return new HardwareTraits(platform);
        }

        public HardwarePlatform Generator { get; private set; }

        public string DetectorName(int index)
        {
            return null;
        }

        public string DetectorName(int? address, int dataSet, int position)
        {
            return null;
        }

        public string DetectorByIndex(int index)
        {
            return null;
        }

        public double? Range(int? address)
        {
            return null;
        }

        public Scale? Scale(int? address)
        {
            return null;
        }

        public SignalMeasurement? Signal(int? address)
        {
            return null;
        }

        public SourceType? Source(int? address)
        {
            return null;
        }
    }
}
