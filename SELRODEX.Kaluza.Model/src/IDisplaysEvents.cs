namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A sheet item that displays the events of one data set of its protocol.
    /// </summary>
    public interface IDisplaysEvents
    {
        Protocol Protocol { get; }
        DataSetRef DataSetRef { get; set; }
        bool ShowDataSetNameInTitle { get; set; }
    }
}
