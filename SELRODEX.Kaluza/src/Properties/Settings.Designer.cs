namespace SELRODEX.Kaluza.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        public Settings () {            
            global::SELRODEX.Kaluza.Model.UserConfigs.ApplicationSettingsEx.SetDatabaseProviderIfNeeded(this);
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection Activities {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["Activities"]));
            }
            set {
                this["Activities"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectedActivityIndex {
            get {
                return ((int)(this["SelectedActivityIndex"]));
            }
            set {
                this["SelectedActivityIndex"] = value;
            }
        }
    }
}
