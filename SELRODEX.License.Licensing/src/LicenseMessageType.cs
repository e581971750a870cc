namespace SELRODEX.License.Licensing
{
    /// <summary>
    /// The weight of a licence message.
    /// </summary>
    public enum LicenseMessageType
    {
        Information = 0,
        Warning = 1,
        Alert = 2,
        Error = 3,
        Terminal = 4,
    }
}
