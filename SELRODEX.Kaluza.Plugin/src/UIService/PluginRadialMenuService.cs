/*
 * Plugin service that only passes its PluginServiceManager to BasePluginService and declares
 * nothing else.
 */
#region

using SELRODEX.Kaluza.UI.Sheet;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Model;

#endregion

namespace SELRODEX.Kaluza.Plugin.UIService
{
    internal class PluginRadialMenuService : BasePluginService
    {
        public PluginRadialMenuService(PluginServiceManager host)
            : base(host)
        {
        }
    }
}
