namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// The presenter of a model-view-presenter triad.
    /// </summary>
    public interface IPresenter
    {
        IModel Model { get; }

        IView View { get; }

        ISelection Selection { get; set; }

        bool IsMVPLinked { get; }

        void Link(IModel model, IView view);

        void Unlink();
    }
}
