namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Kind of a KaluzaMessage.
    /// </summary>
    public enum KaluzaMessageType
    {
        None,
        Error,
        Warning,
        Information,
        Notification,
        ErrorList
    }
}
