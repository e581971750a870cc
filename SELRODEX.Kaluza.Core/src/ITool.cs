namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// An interaction tool that handles the input of a view.
    /// </summary>
    public interface ITool
    {
        IView View { get; }
    }
}
