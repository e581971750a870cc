namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Why a typed name was refused or warned about.
    /// </summary>
    public enum ErrorCase
    {
        None,
        Blank,
        WhiteSpace,
        InvalidCharacters,
        Unique,
        Warning,
    }
}
