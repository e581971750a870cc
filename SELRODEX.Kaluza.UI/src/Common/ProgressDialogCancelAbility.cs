namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Whether the progress dialog offers to cancel.
    /// </summary>
    public enum ProgressDialogCancelAbility
    {
        Allow,
        Disallow,
        FromConstituents,
    }
}
