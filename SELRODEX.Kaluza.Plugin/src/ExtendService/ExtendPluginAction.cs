/*
 * Describes an extension action by assembly, namespace and action name, together with the
 * properties and fields to set on it.
 */
using SELRODEX.Kaluza.Core;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Plugin.ExtendService
{
    internal partial class ExtendPluginAction
   {
        public ExtendPluginAction() { }

        public string AssemblyName { get; set; }
        public string NameSpaceName { get; set; }
        public string ActionName { get; set; }

        public IList<ExtendActionPropertyInfo> PropertyList = new List<ExtendActionPropertyInfo>();
        public IList<ExtendActionFeildInfo> FeildList = new List<ExtendActionFeildInfo>();
        
        /// <summary>
        /// Builds the action with ConstructAction and hands it to the given service, which ignores
        /// a null result.
        /// </summary>
        private void Excute(ExtendActionService actionService)
        {
            var action = ConstructAction();
            actionService.ExecuteAction(action);
        }
    }
}
