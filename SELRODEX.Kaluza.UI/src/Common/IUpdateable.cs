namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// An item that refreshes itself from its source when asked.
    /// </summary>
    public interface IUpdateable
    {
        void Update();
    }
}
