namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// An activity of the main window. Callers go through BaseActivity, so it holds no members.
    /// </summary>
    public interface IActivity
    {
    }
}
