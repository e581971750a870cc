namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A sheet item that holds line items.
    /// </summary>
    public interface IDefinesLines
    {
        LineItemList Lines { get; }
    }
}
