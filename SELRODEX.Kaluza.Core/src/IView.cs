namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// The view of a model-view-presenter triad.
    /// </summary>
    public interface IView
    {
        IModel Model { get; }

        IPresenter Presenter { get; }

        ITool Tool { get; set; }

        bool IsMVPLinked { get; }

        void Link(IModel model, IPresenter presenter);

        void Unlink();

        void SaveState();

        void LoadState();
    }
}
