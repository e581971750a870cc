namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The autofluorescence level of each detector of a compensation.
    /// </summary>
    public interface IAutofluorescenceValues
    {
        double this[Detector source] { get; set; }
        double this[string source] { get; set; }
        double DefaultAutofluorescence { get; }
        bool IsEmpty { get; }
    }
}
