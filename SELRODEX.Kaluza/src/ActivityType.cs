namespace SELRODEX.Kaluza
{
    /// <summary>
    /// The kinds of activity tab the Mainframe opens; the names are stored in the settings to
    /// reopen the tabs.
    /// </summary>
    public enum ActivityType
    {
        Analysis,
        Batch,
        QCReport
    }
}
