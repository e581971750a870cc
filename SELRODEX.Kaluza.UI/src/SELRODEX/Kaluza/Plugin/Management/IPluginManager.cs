namespace SELRODEX.Kaluza.Plugin.Management
{
    /// <summary>
    /// The plug-in manager. No caller goes through the interface, so it holds no members.
    /// </summary>
    public interface IPluginManager
    {
    }
}
