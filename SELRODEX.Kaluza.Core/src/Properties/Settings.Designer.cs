namespace SELRODEX.Kaluza.Core.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ExportEscapeNumericLabels {
            get {
                return ((bool)(this["ExportEscapeNumericLabels"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FullRange")]
        public global::SELRODEX.Kaluza.Core.ScaleModeType User_Options_ScaleMode {
            get {
                return ((global::SELRODEX.Kaluza.Core.ScaleModeType)(this["User_Options_ScaleMode"]));
            }
            set {
                this["User_Options_ScaleMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool User_Options_Quadrant_IsDefault {
            get {
                return ((bool)(this["User_Options_Quadrant_IsDefault"]));
            }
            set {
                this["User_Options_Quadrant_IsDefault"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Default")]
        public string User_Options_Quadrant_Base {
            get {
                return ((string)(this["User_Options_Quadrant_Base"]));
            }
            set {
                this["User_Options_Quadrant_Base"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-+")]
        public string User_Options_Quadrant_LeftUp {
            get {
                return ((string)(this["User_Options_Quadrant_LeftUp"]));
            }
            set {
                this["User_Options_Quadrant_LeftUp"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("--")]
        public string User_Options_Quadrant_LeftDown {
            get {
                return ((string)(this["User_Options_Quadrant_LeftDown"]));
            }
            set {
                this["User_Options_Quadrant_LeftDown"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("++")]
        public string User_Options_Quadrant_RightUp {
            get {
                return ((string)(this["User_Options_Quadrant_RightUp"]));
            }
            set {
                this["User_Options_Quadrant_RightUp"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("+-")]
        public string User_Options_Quadrant_RightDown {
            get {
                return ((string)(this["User_Options_Quadrant_RightDown"]));
            }
            set {
                this["User_Options_Quadrant_RightDown"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Alphabet")]
        public string User_Options_Quadrant_IncrementWay {
            get {
                return ((string)(this["User_Options_Quadrant_IncrementWay"]));
            }
            set {
                this["User_Options_Quadrant_IncrementWay"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("=DATASETNAME()")]
        public string User_Options_DataSetFormula {
            get {
                return ((string)(this["User_Options_DataSetFormula"]));
            }
            set {
                this["User_Options_DataSetFormula"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Area")]
        public global::SELRODEX.Kaluza.Core.SignalMeasurement User_Options_FirstSignalMeasurement {
            get {
                return ((global::SELRODEX.Kaluza.Core.SignalMeasurement)(this["User_Options_FirstSignalMeasurement"]));
            }
            set {
                this["User_Options_FirstSignalMeasurement"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Height")]
        public global::SELRODEX.Kaluza.Core.SignalMeasurement User_Options_SecondSignalMeasurement {
            get {
                return ((global::SELRODEX.Kaluza.Core.SignalMeasurement)(this["User_Options_SecondSignalMeasurement"]));
            }
            set {
                this["User_Options_SecondSignalMeasurement"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Width")]
        public global::SELRODEX.Kaluza.Core.SignalMeasurement User_Options_ThirdSignalMeasurement {
            get {
                return ((global::SELRODEX.Kaluza.Core.SignalMeasurement)(this["User_Options_ThirdSignalMeasurement"]));
            }
            set {
                this["User_Options_ThirdSignalMeasurement"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("@ABSCALFACTOR")]
        public string User_Options_AbsCntFactorKeyword {
            get {
                return ((string)(this["User_Options_AbsCntFactorKeyword"]));
            }
            set {
                this["User_Options_AbsCntFactorKeyword"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("@SAMPLEID1")]
        public string User_Options_LISSampleID {
            get {
                return ((string)(this["User_Options_LISSampleID"]));
            }
            set {
                this["User_Options_LISSampleID"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Unknown")]
        public global::SELRODEX.Kaluza.Core.SignalMeasurement User_Options_FourthSignalMeasurement {
            get {
                return ((global::SELRODEX.Kaluza.Core.SignalMeasurement)(this["User_Options_FourthSignalMeasurement"]));
            }
            set {
                this["User_Options_FourthSignalMeasurement"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000000")]
        public double CytExpert_Default_Scale_Maximum {
            get {
                return ((double)(this["CytExpert_Default_Scale_Maximum"]));
            }
            set {
                this["CytExpert_Default_Scale_Maximum"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double CytExpert_Default_Scale_Minimum {
            get {
                return ((double)(this["CytExpert_Default_Scale_Minimum"]));
            }
            set {
                this["CytExpert_Default_Scale_Minimum"] = value;
            }
        }
    }
}
