namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// The character between the parts of a generated file name.
    /// </summary>
    public enum FileNameDelimiter
    {
        Space,
        Underscore,
        Hyphen,
    }
}
