namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The kind of file a repository stores.
    /// </summary>
    public enum StorageMode
    {
        Analysis,
        Protocol,
        Compensation,
        TextCompensation,
        NaviosCompensation,
        QCP,
        CSV,
        Database,
        NaviosPRO,
        ProtocolComponentOnly,
        QCProtocol,
        Template,
        XML,
    }
}
