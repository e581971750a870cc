namespace SELRODEX.Kaluza.Plugin.Management
{
    /// <summary>
    /// The run state of a plug-in. Nothing sets or reads a value yet, so it names none.
    /// </summary>
    public enum PluginRunStatus
    {
    }
}
