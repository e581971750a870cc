namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// How a typed value passed its check.
    /// </summary>
    public enum InputState
    {
        Okay,
        Warning,
        Error,
    }
}
