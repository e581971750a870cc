namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// What a cytometer platform tells about the parameters it writes, by detector address.
    /// Each lookup returns null where the platform has no value.
    /// </summary>
    public interface IHardwareTraits
    {
        HardwarePlatform Generator { get; }

        string DetectorName(int index);

        string DetectorName(int? address, int dataSet, int position);

        string DetectorByIndex(int index);

        double? Range(int? address);

        Scale? Scale(int? address);

        SignalMeasurement? Signal(int? address);

        SourceType? Source(int? address);
    }
}
