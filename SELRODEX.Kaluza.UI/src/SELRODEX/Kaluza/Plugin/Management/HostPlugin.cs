using System;
using System.Reflection;

using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.Plugin.Management
{
    /// <summary>
    /// Represent the basic information of every plugin
    /// </summary>
    public class HostPlugin
    {
        /// <summary>
        /// Id of plugin.
        /// </summary>
        public string ID { get; internal set; }

        /// <summary>
        /// Name of plugin.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Description of plugin.
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// Location for the assembly which implemented IBCPlugin.
        /// </summary>
        public string Location { get; internal set; }

        /// <summary>
        /// Version of plugin.
        /// </summary>
        public string Version { get; internal set; }

        /// <summary>
        /// Plugin type.
        /// level 1 : intergrated plugin
        /// level 2 : hardware driver plugin
        /// level 3 : 3rd party plugin
        /// </summary>
        public string Type { get; internal set; }

        /// <summary>
        /// Plugin instance.
        /// </summary>
        public object PluginInstance { get; internal set; }
		
		/// <summary>
		/// The plugin' effective status.
		/// </summary>
        public PluginUsageStatus UsageStatus { get; set; }
		
		/// <summary>
		/// The plugin' running status.
		/// </summary>
        public PluginRunStatus RunStatus { get; set; }

        /// <summary>
        /// The plugin restore from hardware status to initial status.
        /// </summary>
        public void RollBack()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Enable plugin. Called when driver board was attached.
        /// </summary>
        public void Enable(object hostData)
        {
            MethodInfo info = PluginInstance.GetType().GetMethod("OnCreate");
            object[] parameters = new object[] { hostData, this.Location };

            try
            {
                info.Invoke(PluginInstance, parameters);
            }
            catch (Exception ex)
            {
                KaluzaExceptionLogger.AppendExceptionToLogFile(ex);
                this.UsageStatus = PluginUsageStatus.Disabled;
                return;
            }

            this.UsageStatus = PluginUsageStatus.Enabled;
        }
        
        /// <summary>
        /// The method called when you want to disable a plugin.
        /// </summary>
        public void Disable()
        {
            // Unlike Enable, an exception from OnDestroy is not caught, and the status then stays
            // unchanged.
            MethodInfo info = PluginInstance.GetType().GetMethod("OnDestroy");
            info.Invoke(PluginInstance, null);
            this.UsageStatus = PluginUsageStatus.Disabled;
        }

        /// <summary>
        /// The method called when the last driver board is detached.
        /// </summary>
        public void Deactive()
        {
            // Only calls OnDeactive and leaves UsageStatus unchanged.
            MethodInfo info = PluginInstance.GetType().GetMethod("OnDeactive");
            info.Invoke(PluginInstance, null);
        }
    }
}
