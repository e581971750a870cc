namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The instrument setting followed by a Levey-Jennings plot.
    /// </summary>
    public enum HardwareQCIndex
    {
        Voltage,
        Gain,
        Cv,
        Mad,
    }
}
