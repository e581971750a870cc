namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The spillover of each contributing detector into each signal detector of a compensation.
    /// </summary>
    public interface ISpilloverValues
    {
        double this[Detector signal, Detector spilloverContributor] { get; set; }
        double this[string signal, string spilloverContributor] { get; set; }
        bool IsEmpty { get; }
    }
}
