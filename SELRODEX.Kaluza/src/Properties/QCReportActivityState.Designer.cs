namespace SELRODEX.Kaluza.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0" +
        ".0")]
    internal sealed partial class QCReportActivityState : global::System.Configuration.ApplicationSettingsBase {
        
        private static QCReportActivityState defaultInstance = ((QCReportActivityState)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new QCReportActivityState())));
        
        public static QCReportActivityState Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("365")]
        public double QCReportPaneManagerWidth {
            get {
                return ((double)(this["QCReportPaneManagerWidth"]));
            }
            set {
                this["QCReportPaneManagerWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double AttributesPaneManagerWidth {
            get {
                return ((double)(this["AttributesPaneManagerWidth"]));
            }
            set {
                this["AttributesPaneManagerWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public double ParameterPaneHeight {
            get {
                return ((double)(this["ParameterPaneHeight"]));
            }
            set {
                this["ParameterPaneHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public double CompensationPaneHeight {
            get {
                return ((double)(this["CompensationPaneHeight"]));
            }
            set {
                this["CompensationPaneHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QCReportPaneVisibility {
            get {
                return ((bool)(this["QCReportPaneVisibility"]));
            }
            set {
                this["QCReportPaneVisibility"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ParameterPaneVisibility {
            get {
                return ((bool)(this["ParameterPaneVisibility"]));
            }
            set {
                this["ParameterPaneVisibility"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CompensationPaneVisibility {
            get {
                return ((bool)(this["CompensationPaneVisibility"]));
            }
            set {
                this["CompensationPaneVisibility"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ColorPrecedencePaneVisibility {
            get {
                return ((bool)(this["ColorPrecedencePaneVisibility"]));
            }
            set {
                this["ColorPrecedencePaneVisibility"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double ColorPrecedencePaneHeight {
            get {
                return ((double)(this["ColorPrecedencePaneHeight"]));
            }
            set {
                this["ColorPrecedencePaneHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("365")]
        public double QCReportPaneWidth {
            get {
                return ((double)(this["QCReportPaneWidth"]));
            }
            set {
                this["QCReportPaneWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AttributesDisplayPaneVisibility {
            get {
                return ((bool)(this["AttributesDisplayPaneVisibility"]));
            }
            set {
                this["AttributesDisplayPaneVisibility"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double AttributesDisplayPaneExtendedSize {
            get {
                return ((double)(this["AttributesDisplayPaneExtendedSize"]));
            }
            set {
                this["AttributesDisplayPaneExtendedSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double QCReportDisplayPaneExtendedSize {
            get {
                return ((double)(this["QCReportDisplayPaneExtendedSize"]));
            }
            set {
                this["QCReportDisplayPaneExtendedSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection MRU {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["MRU"]));
            }
            set {
                this["MRU"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool HardwarePaneVisibility {
            get {
                return ((bool)(this["HardwarePaneVisibility"]));
            }
            set {
                this["HardwarePaneVisibility"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("600")]
        public double HardwarePaneHeight {
            get {
                return ((double)(this["HardwarePaneHeight"]));
            }
            set {
                this["HardwarePaneHeight"] = value;
            }
        }
        
        public QCReportActivityState()
        {
            SELRODEX.Kaluza.Model.UserConfigs.ApplicationSettingsEx.SetDatabaseProviderIfNeeded(this);
        }
    }
}
