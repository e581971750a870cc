/*
 * Runs actions for plugin extensions by passing them to the host model's Execute.
 */
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plugin.ExtendService
{
    internal class ExtendActionService : BasePluginService
    {
        public ExtendActionService(PluginServiceManager host) : base(host) { }

        public void ExecuteAction(Core.IAction action)
        {
            // A null action is ignored, so callers need not check for one.
            if (action != null)
            {
                Host.Model.Execute(action);
            }
        }

    }
}
