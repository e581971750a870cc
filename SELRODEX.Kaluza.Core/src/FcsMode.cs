namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Layout of an FCS DATA segment ($MODE).
    /// </summary>
    public enum FcsMode
    {
        List,
        Correlated,
        Uncorrelated
    }
}
