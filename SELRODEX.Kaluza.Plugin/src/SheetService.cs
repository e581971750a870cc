/*
 * Plugin service tied to a PluginServiceManager through BasePluginService, adding nothing beyond
 * its constructor.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.Plugin
{
    internal class SheetService : BasePluginService
    {
        public SheetService(PluginServiceManager host)
            : base(host)
        {
        }
    }
}
