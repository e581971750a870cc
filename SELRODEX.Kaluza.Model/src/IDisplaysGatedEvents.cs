namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A sheet item or layer that displays the events of a data set inside an input gate.
    /// </summary>
    public interface IDisplaysGatedEvents
    {
        DataSetRef DataSetRef { get; set; }
        Gate InputGate { get; set; }
        bool ShowInputGateNameInTitle { get; set; }
        bool ShowDataSetNameInTitle { get; set; }
    }
}
