/*
 * A plugin service with no members beyond the shared host reference.
 */
namespace SELRODEX.Kaluza.Plugin
{
    internal class CompensationService : BasePluginService
    {
        public CompensationService(PluginServiceManager host) : base(host) { }
    }
}
