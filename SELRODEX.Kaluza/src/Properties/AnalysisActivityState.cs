/*
 * A settings class for the analysis tab's MRU list, stored as a user-scoped StringCollection and
 * reached through one shared Default instance; AnalysisActivity reads MRU in LoadState, assigns it
 * in SaveState and then calls Save.
 */
namespace SELRODEX.Kaluza.Properties {
    
    /// <summary>
    /// User settings of the analysis activity tab: its most-recently-used list.
    /// </summary>
    internal sealed partial class AnalysisActivityState : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that access to its settings from several threads is
        /// serialised.
        /// </summary>
        private static AnalysisActivityState defaultInstance = ((AnalysisActivityState)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new AnalysisActivityState())));
        
        public static AnalysisActivityState Default {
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
        
        public AnalysisActivityState()
        {
            // The provider step runs in the constructor, before any setting is read or saved.
            SELRODEX.Kaluza.Model.UserConfigs.ApplicationSettingsEx.SetDatabaseProviderIfNeeded(this);
        }
    }
}
