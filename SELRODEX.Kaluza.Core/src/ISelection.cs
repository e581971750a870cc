namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// What an action works on, made in a presenter.
    /// </summary>
    public interface ISelection
    {
        IPresenter Presenter { get; set; }

        object Hint { get; }

        void Highlight();

        bool IsSameSelection(ISelection otherSelection);
    }
}
