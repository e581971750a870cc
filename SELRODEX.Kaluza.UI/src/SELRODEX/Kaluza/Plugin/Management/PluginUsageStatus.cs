namespace SELRODEX.Kaluza.Plugin.Management
{
    /// <summary>
    /// Whether a plug-in is used.
    /// </summary>
    public enum PluginUsageStatus
    {
        Enabled,
        Disabled,
        UnAvailable,
    }
}
