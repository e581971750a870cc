namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// The side of a progress text that is cut when it is too long.
    /// </summary>
    public enum ProgressDialogTrim
    {
        None,
        Left,
        Right,
    }
}
