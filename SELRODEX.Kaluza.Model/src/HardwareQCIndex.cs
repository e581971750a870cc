namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The instrument setting followed by a Levey-Jennings plot.
    /// </summary>
    public enum HardwareQCIndex
    {
        // The LJ Y-axis menu compares a hardware index with the statistics entries by number, so
        // no value may be one that StatisticsQCIndex has.
        Voltage = 100,
        Gain,
        Cv,
        Mad,
    }
}
