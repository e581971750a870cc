/*
 * A settings class for the batch tab's MRU list, kept as a user-scoped StringCollection under the
 * key "MRU" and reached through one shared Default instance.
 */
namespace SELRODEX.Kaluza.Properties {
    
    /// <summary>
    /// User settings of the batch activity tab: its most-recently-used list.
    /// </summary>
    internal sealed partial class BatchActivityState : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that access to its settings from several threads is
        /// serialised.
        /// </summary>
        private static BatchActivityState defaultInstance = ((BatchActivityState)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new BatchActivityState())));
        
        public static BatchActivityState Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection MRU {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["MRU"]));
            }
            set {
                this["MRU"] = value;
            }
        }
        
        public BatchActivityState()
        {
            // The provider is set in the constructor, so it is in place before the first read or
            // Save.
            SELRODEX.Kaluza.Model.UserConfigs.ApplicationSettingsEx.SetDatabaseProviderIfNeeded(this);
        }
    }
}
