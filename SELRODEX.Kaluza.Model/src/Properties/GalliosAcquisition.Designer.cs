namespace SELRODEX.Kaluza.Model.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    public sealed class GalliosAcquisition : global::System.Configuration.ApplicationSettingsBase {
        
        private static GalliosAcquisition defaultInstance = ((GalliosAcquisition)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new GalliosAcquisition())));
        
        public static GalliosAcquisition Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FS")]
        public string DefaultDiscriminatorName {
            get {
                return ((string)(this["DefaultDiscriminatorName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int DefaultDiscriminatorValue {
            get {
                return ((int)(this["DefaultDiscriminatorValue"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50000")]
        public int DefaultStopCount {
            get {
                return ((int)(this["DefaultStopCount"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:05:00")]
        public global::System.TimeSpan DefaultStopTime {
            get {
                return ((global::System.TimeSpan)(this["DefaultStopTime"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Submicron")]
        public global::SELRODEX.Kaluza.Model.ParticleSize DefaultParticleSize {
            get {
                return ((global::SELRODEX.Kaluza.Model.ParticleSize)(this["DefaultParticleSize"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Medium")]
        public global::SELRODEX.Kaluza.Model.FlowRate DefaultFlowRate {
            get {
                return ((global::SELRODEX.Kaluza.Model.FlowRate)(this["DefaultFlowRate"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DefaultSSNDState {
            get {
                return ((bool)(this["DefaultSSNDState"]));
            }
        }
    }
}
