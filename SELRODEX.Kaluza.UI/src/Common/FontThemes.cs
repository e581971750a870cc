namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// The font settings an item follows.
    /// </summary>
    public enum FontThemes
    {
        None,
        Standard,
        Heading,
    }
}
