namespace SELRODEX.Kaluza.Plugin.Management
{
    /// <summary>
    /// The result of loading a plug-in.
    /// </summary>
    public enum PluginLoadError
    {
        SUCCESS,
        APP_MODE_NOT_MATCHED,
        INSTALL_PACKAGE_ERROR,
    }
}
