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
        Database,
        // The names the save dialogs give the modes the repository writes: the analysis (XML),
        // the protocol and composite templates and the compensation's protocol, the QC protocol,
        // and the compensation as text or for Navios.
        XML = Analysis,
        Template = Protocol,
        ProtocolComponentOnly = Protocol,
        QCProtocol = QCP,
        CSV = TextCompensation,
        NaviosPRO = NaviosCompensation,
    }
}
