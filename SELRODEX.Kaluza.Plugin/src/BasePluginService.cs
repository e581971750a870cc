/*
 * Gives every plugin service a shared reference to the PluginServiceManager that created it.
 */
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plugin
{
    public abstract class BasePluginService
    {
        internal PluginServiceManager Host;

        internal BasePluginService(PluginServiceManager host)
        {
            Host = host;
        }
    }
}
