namespace SELRODEX.Kaluza.UI.Properties {

    /// <summary>
    /// The user interface's settings. The Default_Options_ values are the fixed defaults that the
    /// options pages restore; the User_Options_ values are the ones the user changes, stored through
    /// the program's settings provider like the other settings of the program.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        public Settings () {
            global::SELRODEX.Kaluza.Model.UserConfigs.ApplicationSettingsEx.SetDatabaseProviderIfNeeded(this);
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoComputeYAxisScale {
            get {
                return ((bool)(this["AutoComputeYAxisScale"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AxisDisplayMode {
            get {
                return ((int)(this["AxisDisplayMode"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int BusyCursorDelay {
            get {
                return ((int)(this["BusyCursorDelay"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("@ABSCALFACTOR")]
        public string Default_Options_AbsCntFactorKeyword {
            get {
                return ((string)(this["Default_Options_AbsCntFactorKeyword"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int Default_Options_AutoGate_Movement {
            get {
                return ((int)(this["Default_Options_AutoGate_Movement"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int Default_Options_AutoGate_Sensitivity {
            get {
                return ((int)(this["Default_Options_AutoGate_Sensitivity"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-16777216")]
        public int Default_Options_AxisFontColor {
            get {
                return ((int)(this["Default_Options_AxisFontColor"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Segoe UI")]
        public string Default_Options_AxisFontFamily {
            get {
                return ((string)(this["Default_Options_AxisFontFamily"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9")]
        public double Default_Options_AxisFontSize {
            get {
                return ((double)(this["Default_Options_AxisFontSize"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Default_Options_AxisIsBold {
            get {
                return ((bool)(this["Default_Options_AxisIsBold"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RectangularGate")]
        public global::SELRODEX.Kaluza.UI.Common.Actions.PlotItemType Default_Options_BivariateGateType {
            get {
                return ((global::SELRODEX.Kaluza.UI.Common.Actions.PlotItemType)(this["Default_Options_BivariateGateType"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Dot")]
        public global::SELRODEX.Kaluza.UI.Common.Actions.SheetItemType Default_Options_BivariatePlotType {
            get {
                return ((global::SELRODEX.Kaluza.UI.Common.Actions.SheetItemType)(this["Default_Options_BivariatePlotType"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int Default_Options_Compensation_NumberDecimalPlaces {
            get {
                return ((int)(this["Default_Options_Compensation_NumberDecimalPlaces"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-16777216")]
        public int Default_Options_ContentFontColor {
            get {
                return ((int)(this["Default_Options_ContentFontColor"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Segoe UI")]
        public string Default_Options_ContentFontFamily {
            get {
                return ((string)(this["Default_Options_ContentFontFamily"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9")]
        public double Default_Options_ContentFontSize {
            get {
                return ((double)(this["Default_Options_ContentFontSize"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Default_Options_ContentIsBold {
            get {
                return ((bool)(this["Default_Options_ContentIsBold"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000000")]
        public double Default_Options_CytExpertMaxValue {
            get {
                return ((double)(this["Default_Options_CytExpertMaxValue"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double Default_Options_CytExpertMinValue {
            get {
                return ((double)(this["Default_Options_CytExpertMinValue"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("=DATASETNAME()")]
        public string Default_Options_DataSetFormula {
            get {
                return ((string)(this["Default_Options_DataSetFormula"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int Default_Options_DefaultGateColorInBlackBackground {
            get {
                return ((int)(this["Default_Options_DefaultGateColorInBlackBackground"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-16777216")]
        public int Default_Options_DefaultGateColorInWhiteBackground {
            get {
                return ((int)(this["Default_Options_DefaultGateColorInWhiteBackground"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en-US")]
        public global::System.Globalization.CultureInfo Default_Options_Display_Language {
            get {
                return ((global::System.Globalization.CultureInfo)(this["Default_Options_Display_Language"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Default_Options_Display_UseLargeFonts {
            get {
                return ((bool)(this["Default_Options_Display_UseLargeFonts"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Default_Options_FileName0 {
            get {
                return ((string)(this["Default_Options_FileName0"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Default_Options_FileName1 {
            get {
                return ((string)(this["Default_Options_FileName1"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Default_Options_FileName2 {
            get {
                return ((string)(this["Default_Options_FileName2"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Default_Options_FileName3 {
            get {
                return ((string)(this["Default_Options_FileName3"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Default_Options_FileName4 {
            get {
                return ((string)(this["Default_Options_FileName4"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Default_Options_FileName5 {
            get {
                return ((string)(this["Default_Options_FileName5"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Underscore")]
        public global::SELRODEX.Kaluza.UI.Common.FileNameDelimiter Default_Options_FileName_Delimiter {
            get {
                return ((global::SELRODEX.Kaluza.UI.Common.FileNameDelimiter)(this["Default_Options_FileName_Delimiter"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Area")]
        public global::SELRODEX.Kaluza.Core.SignalMeasurement Default_Options_FirstSignalMeasurement {
            get {
                return ((global::SELRODEX.Kaluza.Core.SignalMeasurement)(this["Default_Options_FirstSignalMeasurement"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("EllipticalGate")]
        public global::SELRODEX.Kaluza.UI.Common.Actions.PlotItemType Default_Options_GatingPlotGateType {
            get {
                return ((global::SELRODEX.Kaluza.UI.Common.Actions.PlotItemType)(this["Default_Options_GatingPlotGateType"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Dot")]
        public global::SELRODEX.Kaluza.UI.Common.Actions.SheetItemType Default_Options_GatingPlotType {
            get {
                return ((global::SELRODEX.Kaluza.UI.Common.Actions.SheetItemType)(this["Default_Options_GatingPlotType"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FS")]
        public string Default_Options_GatingPlotXDetector {
            get {
                return ((string)(this["Default_Options_GatingPlotXDetector"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Linear")]
        public global::SELRODEX.Kaluza.Core.Scale Default_Options_GatingPlotXScale {
            get {
                return ((global::SELRODEX.Kaluza.Core.Scale)(this["Default_Options_GatingPlotXScale"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SS")]
        public string Default_Options_GatingPlotYDetector {
            get {
                return ((string)(this["Default_Options_GatingPlotYDetector"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Linear")]
        public global::SELRODEX.Kaluza.Core.Scale Default_Options_GatingPlotYScale {
            get {
                return ((global::SELRODEX.Kaluza.Core.Scale)(this["Default_Options_GatingPlotYScale"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Default_Options_IncludeBivariate {
            get {
                return ((bool)(this["Default_Options_IncludeBivariate"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Default_Options_IncludeBivariateGates {
            get {
                return ((bool)(this["Default_Options_IncludeBivariateGates"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Default_Options_IncludeDividerGate {
            get {
                return ((bool)(this["Default_Options_IncludeDividerGate"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Default_Options_IncludeGatingPlot {
            get {
                return ((bool)(this["Default_Options_IncludeGatingPlot"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Default_Options_IncludeHistograms {
            get {
                return ((bool)(this["Default_Options_IncludeHistograms"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Default_Options_Keywords_Institution {
            get {
                return ((string)(this["Default_Options_Keywords_Institution"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("@SAMPLEID1")]
        public string Default_Options_LISSampleID {
            get {
                return ((string)(this["Default_Options_LISSampleID"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Size256")]
        public global::SELRODEX.Kaluza.Model.ImageSize Default_Options_PlotResolution {
            get {
                return ((global::SELRODEX.Kaluza.Model.ImageSize)(this["Default_Options_PlotResolution"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Logicle")]
        public global::SELRODEX.Kaluza.Core.Scale Default_Options_PlotScale {
            get {
                return ((global::SELRODEX.Kaluza.Core.Scale)(this["Default_Options_PlotScale"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Default_Options_PrintWhiteBackground {
            get {
                return ((bool)(this["Default_Options_PrintWhiteBackground"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Default")]
        public string Default_Options_Quadrant_BaseName {
            get {
                return ((string)(this["Default_Options_Quadrant_BaseName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Alphabet")]
        public string Default_Options_Quadrant_IncrementWay {
            get {
                return ((string)(this["Default_Options_Quadrant_IncrementWay"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Default_Options_Quadrant_IsDefault {
            get {
                return ((bool)(this["Default_Options_Quadrant_IsDefault"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("--")]
        public string Default_Options_Quadrant_LeftDown {
            get {
                return ((string)(this["Default_Options_Quadrant_LeftDown"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-+")]
        public string Default_Options_Quadrant_LeftUp {
            get {
                return ((string)(this["Default_Options_Quadrant_LeftUp"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("+-")]
        public string Default_Options_Quadrant_RightDown {
            get {
                return ((string)(this["Default_Options_Quadrant_RightDown"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("++")]
        public string Default_Options_Quadrant_RightUp {
            get {
                return ((string)(this["Default_Options_Quadrant_RightUp"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Default_Options_RemoveDatasetTitle {
            get {
                return ((bool)(this["Default_Options_RemoveDatasetTitle"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Default_Options_RemoveQCPlotTitle {
            get {
                return ((bool)(this["Default_Options_RemoveQCPlotTitle"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FullRange")]
        public string Default_Options_ScaleMode {
            get {
                return ((string)(this["Default_Options_ScaleMode"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Height")]
        public global::SELRODEX.Kaluza.Core.SignalMeasurement Default_Options_SecondSignalMeasurement {
            get {
                return ((global::SELRODEX.Kaluza.Core.SignalMeasurement)(this["Default_Options_SecondSignalMeasurement"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-16777216")]
        public int Default_Options_StatisticsFontColor {
            get {
                return ((int)(this["Default_Options_StatisticsFontColor"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Segoe UI")]
        public string Default_Options_StatisticsFontFamily {
            get {
                return ((string)(this["Default_Options_StatisticsFontFamily"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9")]
        public double Default_Options_StatisticsFontSize {
            get {
                return ((double)(this["Default_Options_StatisticsFontSize"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Default_Options_StatisticsIsBold {
            get {
                return ((bool)(this["Default_Options_StatisticsIsBold"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int Default_Options_Statistics_Float_NumberDecimalPlaces {
            get {
                return ((int)(this["Default_Options_Statistics_Float_NumberDecimalPlaces"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Default_Options_Statistics_Float_UseThousandsSeparator {
            get {
                return ((bool)(this["Default_Options_Statistics_Float_UseThousandsSeparator"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Default_Options_Statistics_Integer_UseThousandsSeparator {
            get {
                return ((bool)(this["Default_Options_Statistics_Integer_UseThousandsSeparator"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int Default_Options_Statistics_Percent_NumberDecimalPlaces {
            get {
                return ((int)(this["Default_Options_Statistics_Percent_NumberDecimalPlaces"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Width")]
        public global::SELRODEX.Kaluza.Core.SignalMeasurement Default_Options_ThirdSignalMeasurement {
            get {
                return ((global::SELRODEX.Kaluza.Core.SignalMeasurement)(this["Default_Options_ThirdSignalMeasurement"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-16777216")]
        public int Default_Options_TitleFontColor {
            get {
                return ((int)(this["Default_Options_TitleFontColor"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Segoe UI")]
        public string Default_Options_TitleFontFamily {
            get {
                return ((string)(this["Default_Options_TitleFontFamily"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double Default_Options_TitleFontSize {
            get {
                return ((double)(this["Default_Options_TitleFontSize"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Default_Options_TitleIsBold {
            get {
                return ((bool)(this["Default_Options_TitleIsBold"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Default_Options_Title_NoWrap_In_ReportSheet {
            get {
                return ((bool)(this["Default_Options_Title_NoWrap_In_ReportSheet"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Default_Options_UseBlackBackgrounds {
            get {
                return ((bool)(this["Default_Options_UseBlackBackgrounds"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Default_Options_UseFixedColumnExport {
            get {
                return ((bool)(this["Default_Options_UseFixedColumnExport"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public string Display_Smooth_Data_Level_1 {
            get {
                return ((string)(this["Display_Smooth_Data_Level_1"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public string Display_Smooth_Data_Level_2 {
            get {
                return ((string)(this["Display_Smooth_Data_Level_2"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public string Display_Smooth_Data_Level_3 {
            get {
                return ((string)(this["Display_Smooth_Data_Level_3"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public string Display_Smooth_Data_Level_4 {
            get {
                return ((string)(this["Display_Smooth_Data_Level_4"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public string Display_Smooth_Data_Level_5 {
            get {
                return ((string)(this["Display_Smooth_Data_Level_5"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FollowByDataSetRange {
            get {
                return ((bool)(this["FollowByDataSetRange"]));
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCascadingCompensation {
            get {
                return ((bool)(this["IsCascadingCompensation"]));
            }
            set {
                this["IsCascadingCompensation"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCascadingParameters {
            get {
                return ((bool)(this["IsCascadingParameters"]));
            }
            set {
                this["IsCascadingParameters"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsExportStatistics {
            get {
                return ((bool)(this["IsExportStatistics"]));
            }
            set {
                this["IsExportStatistics"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsSavingAnalysis {
            get {
                return ((bool)(this["IsSavingAnalysis"]));
            }
            set {
                this["IsSavingAnalysis"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int LIS_CommandTimeOut {
            get {
                return ((int)(this["LIS_CommandTimeOut"]));
            }
            set {
                this["LIS_CommandTimeOut"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9600")]
        public int LIS_Config_BaudRate {
            get {
                return ((int)(this["LIS_Config_BaudRate"]));
            }
            set {
                this["LIS_Config_BaudRate"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("COM1")]
        public string LIS_Config_ComPort {
            get {
                return ((string)(this["LIS_Config_ComPort"]));
            }
            set {
                this["LIS_Config_ComPort"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8")]
        public int LIS_Config_DataBits {
            get {
                return ((int)(this["LIS_Config_DataBits"]));
            }
            set {
                this["LIS_Config_DataBits"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LIS_Config_LISTYPE {
            get {
                return ((int)(this["LIS_Config_LISTYPE"]));
            }
            set {
                this["LIS_Config_LISTYPE"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string LIS_Config_NetWorAddress {
            get {
                return ((string)(this["LIS_Config_NetWorAddress"]));
            }
            set {
                this["LIS_Config_NetWorAddress"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int LIS_Config_NetWorkPort {
            get {
                return ((int)(this["LIS_Config_NetWorkPort"]));
            }
            set {
                this["LIS_Config_NetWorkPort"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public global::System.IO.Ports.Parity LIS_Config_Parity {
            get {
                return ((global::System.IO.Ports.Parity)(this["LIS_Config_Parity"]));
            }
            set {
                this["LIS_Config_Parity"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LIS_Config_RTSEnable {
            get {
                return ((bool)(this["LIS_Config_RTSEnable"]));
            }
            set {
                this["LIS_Config_RTSEnable"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("One")]
        public global::System.IO.Ports.StopBits LIS_Config_StopBits {
            get {
                return ((global::System.IO.Ports.StopBits)(this["LIS_Config_StopBits"]));
            }
            set {
                this["LIS_Config_StopBits"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LIS_Config_UseCRC16 {
            get {
                return ((bool)(this["LIS_Config_UseCRC16"]));
            }
            set {
                this["LIS_Config_UseCRC16"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool LIS_Config_UseNetWork {
            get {
                return ((bool)(this["LIS_Config_UseNetWork"]));
            }
            set {
                this["LIS_Config_UseNetWork"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PositiveOnly")]
        public global::SELRODEX.Kaluza.Model.CompensationAlgorithm LastUsedCompensationAlgorithm {
            get {
                return ((global::SELRODEX.Kaluza.Model.CompensationAlgorithm)(this["LastUsedCompensationAlgorithm"]));
            }
            set {
                this["LastUsedCompensationAlgorithm"] = value;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string License_Activation_Server_Address {
            get {
                return ((string)(this["License_Activation_Server_Address"]));
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string License_ExpirationPrompt_History {
            get {
                return ((string)(this["License_ExpirationPrompt_History"]));
            }
            set {
                this["License_ExpirationPrompt_History"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string License_NlccAccount {
            get {
                return ((string)(this["License_NlccAccount"]));
            }
            set {
                this["License_NlccAccount"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool License_NlccRememberAccount {
            get {
                return ((bool)(this["License_NlccRememberAccount"]));
            }
            set {
                this["License_NlccRememberAccount"] = value;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool License_SELRODEXInternalOption_EnableDetachedLicense {
            get {
                return ((bool)(this["License_SELRODEXInternalOption_EnableDetachedLicense"]));
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OpenDirectoryPath {
            get {
                return ((string)(this["OpenDirectoryPath"]));
            }
            set {
                this["OpenDirectoryPath"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int OpenFileFilterIndex {
            get {
                return ((int)(this["OpenFileFilterIndex"]));
            }
            set {
                this["OpenFileFilterIndex"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection Options_AvailableLanguages {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["Options_AvailableLanguages"]));
            }
            set {
                this["Options_AvailableLanguages"] = value;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("6")]
        public int Options_MaxDecimalPlaces {
            get {
                return ((int)(this["Options_MaxDecimalPlaces"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Options_MinDecimalPlaces {
            get {
                return ((int)(this["Options_MinDecimalPlaces"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double Overlay_Thickness_Value_1 {
            get {
                return ((double)(this["Overlay_Thickness_Value_1"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public double Overlay_Thickness_Value_2 {
            get {
                return ((double)(this["Overlay_Thickness_Value_2"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public double Overlay_Thickness_Value_3 {
            get {
                return ((double)(this["Overlay_Thickness_Value_3"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public double Overlay_Thickness_Value_4 {
            get {
                return ((double)(this["Overlay_Thickness_Value_4"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double PlotFilterPercentage {
            get {
                return ((double)(this["PlotFilterPercentage"]));
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Printer")]
        public global::SELRODEX.Kaluza.UI.Worklist.Batch.PrintMedia PrintMedia {
            get {
                return ((global::SELRODEX.Kaluza.UI.Worklist.Batch.PrintMedia)(this["PrintMedia"]));
            }
            set {
                this["PrintMedia"] = value;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("7")]
        public int QCLineNumber {
            get {
                return ((int)(this["QCLineNumber"]));
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Empty")]
        public global::System.Windows.Rect RestoreBounds {
            get {
                return ((global::System.Windows.Rect)(this["RestoreBounds"]));
            }
            set {
                this["RestoreBounds"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SaveDirectoryPath {
            get {
                return ((string)(this["SaveDirectoryPath"]));
            }
            set {
                this["SaveDirectoryPath"] = value;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int Smooth_Data_Level_1_Value {
            get {
                return ((int)(this["Smooth_Data_Level_1_Value"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int Smooth_Data_Level_2_Value {
            get {
                return ((int)(this["Smooth_Data_Level_2_Value"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("7")]
        public int Smooth_Data_Level_3_Value {
            get {
                return ((int)(this["Smooth_Data_Level_3_Value"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9")]
        public int Smooth_Data_Level_4_Value {
            get {
                return ((int)(this["Smooth_Data_Level_4_Value"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("11")]
        public int Smooth_Data_Level_5_Value {
            get {
                return ((int)(this["Smooth_Data_Level_5_Value"]));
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
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int User_Options_AutoGate_Movement {
            get {
                return ((int)(this["User_Options_AutoGate_Movement"]));
            }
            set {
                this["User_Options_AutoGate_Movement"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int User_Options_AutoGate_Sensitivity {
            get {
                return ((int)(this["User_Options_AutoGate_Sensitivity"]));
            }
            set {
                this["User_Options_AutoGate_Sensitivity"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-16777216")]
        public int User_Options_AxisFontColor {
            get {
                return ((int)(this["User_Options_AxisFontColor"]));
            }
            set {
                this["User_Options_AxisFontColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Segoe UI")]
        public string User_Options_AxisFontFamily {
            get {
                return ((string)(this["User_Options_AxisFontFamily"]));
            }
            set {
                this["User_Options_AxisFontFamily"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9")]
        public double User_Options_AxisFontSize {
            get {
                return ((double)(this["User_Options_AxisFontSize"]));
            }
            set {
                this["User_Options_AxisFontSize"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool User_Options_AxisIsBold {
            get {
                return ((bool)(this["User_Options_AxisIsBold"]));
            }
            set {
                this["User_Options_AxisIsBold"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RectangularGate")]
        public global::SELRODEX.Kaluza.UI.Common.Actions.PlotItemType User_Options_BivariateGateType {
            get {
                return ((global::SELRODEX.Kaluza.UI.Common.Actions.PlotItemType)(this["User_Options_BivariateGateType"]));
            }
            set {
                this["User_Options_BivariateGateType"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Dot")]
        public global::SELRODEX.Kaluza.UI.Common.Actions.SheetItemType User_Options_BivariatePlotType {
            get {
                return ((global::SELRODEX.Kaluza.UI.Common.Actions.SheetItemType)(this["User_Options_BivariatePlotType"]));
            }
            set {
                this["User_Options_BivariatePlotType"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int User_Options_Compensation_NumberDecimalPlaces {
            get {
                return ((int)(this["User_Options_Compensation_NumberDecimalPlaces"]));
            }
            set {
                this["User_Options_Compensation_NumberDecimalPlaces"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-16777216")]
        public int User_Options_ContentFontColor {
            get {
                return ((int)(this["User_Options_ContentFontColor"]));
            }
            set {
                this["User_Options_ContentFontColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Segoe UI")]
        public string User_Options_ContentFontFamily {
            get {
                return ((string)(this["User_Options_ContentFontFamily"]));
            }
            set {
                this["User_Options_ContentFontFamily"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9")]
        public double User_Options_ContentFontSize {
            get {
                return ((double)(this["User_Options_ContentFontSize"]));
            }
            set {
                this["User_Options_ContentFontSize"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool User_Options_ContentIsBold {
            get {
                return ((bool)(this["User_Options_ContentIsBold"]));
            }
            set {
                this["User_Options_ContentIsBold"] = value;
            }
        }

        /// <summary>The absolute count keyword under the name the cytometer options write; one setting with User_Options_AbsCntFactorKeyword.</summary>
        public string User_Options_CytoAbsCntCalibrationFactor {
            get {
                return User_Options_AbsCntFactorKeyword;
            }
            set {
                User_Options_AbsCntFactorKeyword = value;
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
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int User_Options_DefaultGateColorInBlackBackground {
            get {
                return ((int)(this["User_Options_DefaultGateColorInBlackBackground"]));
            }
            set {
                this["User_Options_DefaultGateColorInBlackBackground"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-16777216")]
        public int User_Options_DefaultGateColorInWhiteBackground {
            get {
                return ((int)(this["User_Options_DefaultGateColorInWhiteBackground"]));
            }
            set {
                this["User_Options_DefaultGateColorInWhiteBackground"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en-US")]
        public global::System.Globalization.CultureInfo User_Options_Display_Language {
            get {
                return ((global::System.Globalization.CultureInfo)(this["User_Options_Display_Language"]));
            }
            set {
                this["User_Options_Display_Language"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool User_Options_Display_UseLargeFonts {
            get {
                return ((bool)(this["User_Options_Display_UseLargeFonts"]));
            }
            set {
                this["User_Options_Display_UseLargeFonts"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string User_Options_FileName0 {
            get {
                return ((string)(this["User_Options_FileName0"]));
            }
            set {
                this["User_Options_FileName0"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string User_Options_FileName1 {
            get {
                return ((string)(this["User_Options_FileName1"]));
            }
            set {
                this["User_Options_FileName1"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string User_Options_FileName2 {
            get {
                return ((string)(this["User_Options_FileName2"]));
            }
            set {
                this["User_Options_FileName2"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string User_Options_FileName3 {
            get {
                return ((string)(this["User_Options_FileName3"]));
            }
            set {
                this["User_Options_FileName3"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string User_Options_FileName4 {
            get {
                return ((string)(this["User_Options_FileName4"]));
            }
            set {
                this["User_Options_FileName4"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string User_Options_FileName5 {
            get {
                return ((string)(this["User_Options_FileName5"]));
            }
            set {
                this["User_Options_FileName5"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Underscore")]
        public global::SELRODEX.Kaluza.UI.Common.FileNameDelimiter User_Options_FileName_Delimiter {
            get {
                return ((global::SELRODEX.Kaluza.UI.Common.FileNameDelimiter)(this["User_Options_FileName_Delimiter"]));
            }
            set {
                this["User_Options_FileName_Delimiter"] = value;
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
        [global::System.Configuration.DefaultSettingValueAttribute("EllipticalGate")]
        public global::SELRODEX.Kaluza.UI.Common.Actions.PlotItemType User_Options_GatingPlotGateType {
            get {
                return ((global::SELRODEX.Kaluza.UI.Common.Actions.PlotItemType)(this["User_Options_GatingPlotGateType"]));
            }
            set {
                this["User_Options_GatingPlotGateType"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Dot")]
        public global::SELRODEX.Kaluza.UI.Common.Actions.SheetItemType User_Options_GatingPlotType {
            get {
                return ((global::SELRODEX.Kaluza.UI.Common.Actions.SheetItemType)(this["User_Options_GatingPlotType"]));
            }
            set {
                this["User_Options_GatingPlotType"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FS")]
        public string User_Options_GatingPlotXDetector {
            get {
                return ((string)(this["User_Options_GatingPlotXDetector"]));
            }
            set {
                this["User_Options_GatingPlotXDetector"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Linear")]
        public global::SELRODEX.Kaluza.Core.Scale User_Options_GatingPlotXScale {
            get {
                return ((global::SELRODEX.Kaluza.Core.Scale)(this["User_Options_GatingPlotXScale"]));
            }
            set {
                this["User_Options_GatingPlotXScale"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SS")]
        public string User_Options_GatingPlotYDetector {
            get {
                return ((string)(this["User_Options_GatingPlotYDetector"]));
            }
            set {
                this["User_Options_GatingPlotYDetector"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Linear")]
        public global::SELRODEX.Kaluza.Core.Scale User_Options_GatingPlotYScale {
            get {
                return ((global::SELRODEX.Kaluza.Core.Scale)(this["User_Options_GatingPlotYScale"]));
            }
            set {
                this["User_Options_GatingPlotYScale"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool User_Options_IncludeBivariate {
            get {
                return ((bool)(this["User_Options_IncludeBivariate"]));
            }
            set {
                this["User_Options_IncludeBivariate"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool User_Options_IncludeBivariateGates {
            get {
                return ((bool)(this["User_Options_IncludeBivariateGates"]));
            }
            set {
                this["User_Options_IncludeBivariateGates"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool User_Options_IncludeDividerGate {
            get {
                return ((bool)(this["User_Options_IncludeDividerGate"]));
            }
            set {
                this["User_Options_IncludeDividerGate"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool User_Options_IncludeGatingPlot {
            get {
                return ((bool)(this["User_Options_IncludeGatingPlot"]));
            }
            set {
                this["User_Options_IncludeGatingPlot"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool User_Options_IncludeHistograms {
            get {
                return ((bool)(this["User_Options_IncludeHistograms"]));
            }
            set {
                this["User_Options_IncludeHistograms"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string User_Options_Keywords_Institution {
            get {
                return ((string)(this["User_Options_Keywords_Institution"]));
            }
            set {
                this["User_Options_Keywords_Institution"] = value;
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
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int User_Options_LastSelectedCytIndex {
            get {
                return ((int)(this["User_Options_LastSelectedCytIndex"]));
            }
            set {
                this["User_Options_LastSelectedCytIndex"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000000")]
        public double User_Options_LinearMax {
            get {
                return ((double)(this["User_Options_LinearMax"]));
            }
            set {
                this["User_Options_LinearMax"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double User_Options_LinearMin {
            get {
                return ((double)(this["User_Options_LinearMin"]));
            }
            set {
                this["User_Options_LinearMin"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public double? User_Options_LogDecades {
            get {
                return ((double?)(this["User_Options_LogDecades"]));
            }
            set {
                this["User_Options_LogDecades"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000000")]
        public double User_Options_LogMax {
            get {
                return ((double)(this["User_Options_LogMax"]));
            }
            set {
                this["User_Options_LogMax"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double User_Options_LogMin {
            get {
                return ((double)(this["User_Options_LogMin"]));
            }
            set {
                this["User_Options_LogMin"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4.5")]
        public double? User_Options_LogicleDecades {
            get {
                return ((double?)(this["User_Options_LogicleDecades"]));
            }
            set {
                this["User_Options_LogicleDecades"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000000")]
        public double User_Options_LogicleMax {
            get {
                return ((double)(this["User_Options_LogicleMax"]));
            }
            set {
                this["User_Options_LogicleMax"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double User_Options_LogicleMin {
            get {
                return ((double)(this["User_Options_LogicleMin"]));
            }
            set {
                this["User_Options_LogicleMin"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double? User_Options_LogicleWidth {
            get {
                return ((double?)(this["User_Options_LogicleWidth"]));
            }
            set {
                this["User_Options_LogicleWidth"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Size256")]
        public global::SELRODEX.Kaluza.Model.ImageSize User_Options_PlotResolution {
            get {
                return ((global::SELRODEX.Kaluza.Model.ImageSize)(this["User_Options_PlotResolution"]));
            }
            set {
                this["User_Options_PlotResolution"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Logicle")]
        public global::SELRODEX.Kaluza.Core.Scale User_Options_PlotScale {
            get {
                return ((global::SELRODEX.Kaluza.Core.Scale)(this["User_Options_PlotScale"]));
            }
            set {
                this["User_Options_PlotScale"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool User_Options_PrintWhiteBackground {
            get {
                return ((bool)(this["User_Options_PrintWhiteBackground"]));
            }
            set {
                this["User_Options_PrintWhiteBackground"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Default")]
        public string User_Options_Quadrant_BaseName {
            get {
                return ((string)(this["User_Options_Quadrant_BaseName"]));
            }
            set {
                this["User_Options_Quadrant_BaseName"] = value;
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
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool User_Options_RemoveDatasetTitle {
            get {
                return ((bool)(this["User_Options_RemoveDatasetTitle"]));
            }
            set {
                this["User_Options_RemoveDatasetTitle"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool User_Options_RemoveQCPlotTitle {
            get {
                return ((bool)(this["User_Options_RemoveQCPlotTitle"]));
            }
            set {
                this["User_Options_RemoveQCPlotTitle"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Full Range")]
        public string User_Options_ScaleMode {
            get {
                return ((string)(this["User_Options_ScaleMode"]));
            }
            set {
                this["User_Options_ScaleMode"] = value;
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
        [global::System.Configuration.DefaultSettingValueAttribute("-16777216")]
        public int User_Options_StatisticsFontColor {
            get {
                return ((int)(this["User_Options_StatisticsFontColor"]));
            }
            set {
                this["User_Options_StatisticsFontColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Segoe UI")]
        public string User_Options_StatisticsFontFamily {
            get {
                return ((string)(this["User_Options_StatisticsFontFamily"]));
            }
            set {
                this["User_Options_StatisticsFontFamily"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9")]
        public double User_Options_StatisticsFontSize {
            get {
                return ((double)(this["User_Options_StatisticsFontSize"]));
            }
            set {
                this["User_Options_StatisticsFontSize"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool User_Options_StatisticsIsBold {
            get {
                return ((bool)(this["User_Options_StatisticsIsBold"]));
            }
            set {
                this["User_Options_StatisticsIsBold"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int User_Options_Statistics_Float_NumberDecimalPlaces {
            get {
                return ((int)(this["User_Options_Statistics_Float_NumberDecimalPlaces"]));
            }
            set {
                this["User_Options_Statistics_Float_NumberDecimalPlaces"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool User_Options_Statistics_Float_UseThousandsSeparator {
            get {
                return ((bool)(this["User_Options_Statistics_Float_UseThousandsSeparator"]));
            }
            set {
                this["User_Options_Statistics_Float_UseThousandsSeparator"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool User_Options_Statistics_Integer_UseThousandsSeparator {
            get {
                return ((bool)(this["User_Options_Statistics_Integer_UseThousandsSeparator"]));
            }
            set {
                this["User_Options_Statistics_Integer_UseThousandsSeparator"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int User_Options_Statistics_Percent_NumberDecimalPlaces {
            get {
                return ((int)(this["User_Options_Statistics_Percent_NumberDecimalPlaces"]));
            }
            set {
                this["User_Options_Statistics_Percent_NumberDecimalPlaces"] = value;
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
        [global::System.Configuration.DefaultSettingValueAttribute("-16777216")]
        public int User_Options_TitleFontColor {
            get {
                return ((int)(this["User_Options_TitleFontColor"]));
            }
            set {
                this["User_Options_TitleFontColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Segoe UI")]
        public string User_Options_TitleFontFamily {
            get {
                return ((string)(this["User_Options_TitleFontFamily"]));
            }
            set {
                this["User_Options_TitleFontFamily"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double User_Options_TitleFontSize {
            get {
                return ((double)(this["User_Options_TitleFontSize"]));
            }
            set {
                this["User_Options_TitleFontSize"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool User_Options_TitleIsBold {
            get {
                return ((bool)(this["User_Options_TitleIsBold"]));
            }
            set {
                this["User_Options_TitleIsBold"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool User_Options_Title_NoWrap_In_ReportSheet {
            get {
                return ((bool)(this["User_Options_Title_NoWrap_In_ReportSheet"]));
            }
            set {
                this["User_Options_Title_NoWrap_In_ReportSheet"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool User_Options_UseBlackBackgrounds {
            get {
                return ((bool)(this["User_Options_UseBlackBackgrounds"]));
            }
            set {
                this["User_Options_UseBlackBackgrounds"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool User_Options_UseFixedColumnExport {
            get {
                return ((bool)(this["User_Options_UseFixedColumnExport"]));
            }
            set {
                this["User_Options_UseFixedColumnExport"] = value;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int YAxisMaximum {
            get {
                return ((int)(this["YAxisMaximum"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int YAxisMinimum {
            get {
                return ((int)(this["YAxisMinimum"]));
            }
        }
    }
}
