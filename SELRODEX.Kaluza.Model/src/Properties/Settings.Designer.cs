namespace SELRODEX.Kaluza.Model.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultCellCycleSheetItemWidth {
            get {
                return ((double)(this["DefaultCellCycleSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultCorrelationSheetItemHeight {
            get {
                return ((double)(this["DefaultCorrelationSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultCorrelationSheetItemWidth {
            get {
                return ((double)(this["DefaultCorrelationSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("=DataSetName()")]
        public string DefaultDataSetDisplayFormula {
            get {
                return ((string)(this["DefaultDataSetDisplayFormula"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double DefaultDateTimeSheetItemHeight {
            get {
                return ((double)(this["DefaultDateTimeSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2.0833")]
        public double DefaultDateTimeSheetItemWidth {
            get {
                return ((double)(this["DefaultDateTimeSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int DefaultDisplayEventCount {
            get {
                return ((int)(this["DefaultDisplayEventCount"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double DefaultDisplayEventPercentage {
            get {
                return ((double)(this["DefaultDisplayEventPercentage"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultHistogramPlotSheetItemHeight {
            get {
                return ((double)(this["DefaultHistogramPlotSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultHistogramPlotSheetItemWidth {
            get {
                return ((double)(this["DefaultHistogramPlotSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultImageSheetItemHeight {
            get {
                return ((double)(this["DefaultImageSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultImageSheetItemWidth {
            get {
                return ((double)(this["DefaultImageSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultInformationSheetItemHeight {
            get {
                return ((double)(this["DefaultInformationSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultInformationSheetItemWidth {
            get {
                return ((double)(this["DefaultInformationSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultOverlaySheetItemHeight {
            get {
                return ((double)(this["DefaultOverlaySheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultOverlaySheetItemWidth {
            get {
                return ((double)(this["DefaultOverlaySheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double DefaultPageNumberSheetItemHeight {
            get {
                return ((double)(this["DefaultPageNumberSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.5625")]
        public double DefaultPageNumberSheetItemWidth {
            get {
                return ((double)(this["DefaultPageNumberSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultQCSheetItemHeight {
            get {
                return ((double)(this["DefaultQCSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultQCSheetItemWidth {
            get {
                return ((double)(this["DefaultQCSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultRadarPlotSheetItemHeight {
            get {
                return ((double)(this["DefaultRadarPlotSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultRadarPlotSheetItemWidth {
            get {
                return ((double)(this["DefaultRadarPlotSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultScatterPlotSheetItemHeight {
            get {
                return ((double)(this["DefaultScatterPlotSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultScatterPlotSheetItemWidth {
            get {
                return ((double)(this["DefaultScatterPlotSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultStatisticsSheetItemHeight {
            get {
                return ((double)(this["DefaultStatisticsSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultStatisticsSheetItemWidth {
            get {
                return ((double)(this["DefaultStatisticsSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.625")]
        public double DefaultTextSheetItemHeight {
            get {
                return ((double)(this["DefaultTextSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2.0833")]
        public double DefaultTextSheetItemWidth {
            get {
                return ((double)(this["DefaultTextSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultTreePlotSheetItemHeight {
            get {
                return ((double)(this["DefaultTreePlotSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double DefaultTreePlotSheetItemWidth {
            get {
                return ((double)(this["DefaultTreePlotSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Segoe UI")]
        public string InformationExCellFontFamily {
            get {
                return ((string)(this["InformationExCellFontFamily"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12")]
        public double InformationExCellFontSize {
            get {
                return ((double)(this["InformationExCellFontSize"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Segoe UI")]
        public string InformationExHeaderFontFamily {
            get {
                return ((string)(this["InformationExHeaderFontFamily"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12")]
        public double InformationExHeaderFontSize {
            get {
                return ((double)(this["InformationExHeaderFontSize"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Center")]
        public global::SELRODEX.Kaluza.Model.CaptionAlignment InformationExHeaderTextAlignment {
            get {
                return ((global::SELRODEX.Kaluza.Model.CaptionAlignment)(this["InformationExHeaderTextAlignment"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool InformationExIsCellFontInBold {
            get {
                return ((bool)(this["InformationExIsCellFontInBold"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool InformationExIsHeaderFontInBold {
            get {
                return ((bool)(this["InformationExIsHeaderFontInBold"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double InformationExSheetItemHeight {
            get {
                return ((double)(this["InformationExSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.125")]
        public double InformationExSheetItemWidth {
            get {
                return ((double)(this["InformationExSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("32")]
        public int MaximumAnnotationsPerPlot {
            get {
                return ((int)(this["MaximumAnnotationsPerPlot"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16")]
        public int MaximumAxesPerRadarPlot {
            get {
                return ((int)(this["MaximumAxesPerRadarPlot"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumCellCycleSheetItemHeight {
            get {
                return ((double)(this["MaximumCellCycleSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumCellCycleSheetItemWidth {
            get {
                return ((double)(this["MaximumCellCycleSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("64")]
        public int MaximumCharactersPerSheetName {
            get {
                return ((int)(this["MaximumCharactersPerSheetName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumCorrelationSheetItemHeight {
            get {
                return ((double)(this["MaximumCorrelationSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumCorrelationSheetItemWidth {
            get {
                return ((double)(this["MaximumCorrelationSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumDateTimeSheetItemHeight {
            get {
                return ((double)(this["MaximumDateTimeSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumDateTimeSheetItemWidth {
            get {
                return ((double)(this["MaximumDateTimeSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2147483647")]
        public long MaximumEventCount {
            get {
                return ((long)(this["MaximumEventCount"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("64")]
        public int MaximumGateNameLength {
            get {
                return ((int)(this["MaximumGateNameLength"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16")]
        public int MaximumGateTerminalCount {
            get {
                return ((int)(this["MaximumGateTerminalCount"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("64")]
        public int MaximumGatesPerTreePlot {
            get {
                return ((int)(this["MaximumGatesPerTreePlot"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumHistogramPlotSheetItemHeight {
            get {
                return ((double)(this["MaximumHistogramPlotSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumHistogramPlotSheetItemWidth {
            get {
                return ((double)(this["MaximumHistogramPlotSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumImageSheetItemHeight {
            get {
                return ((double)(this["MaximumImageSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumImageSheetItemWidth {
            get {
                return ((double)(this["MaximumImageSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumInformationExSheetItemHeight {
            get {
                return ((double)(this["MaximumInformationExSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumInformationExSheetItemWidth {
            get {
                return ((double)(this["MaximumInformationExSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumInformationSheetItemHeight {
            get {
                return ((double)(this["MaximumInformationSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumInformationSheetItemWidth {
            get {
                return ((double)(this["MaximumInformationSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16")]
        public int MaximumLayersPerOverlaySheetItem {
            get {
                return ((int)(this["MaximumLayersPerOverlaySheetItem"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("32")]
        public int MaximumMarkersPerOverlaySheetItem {
            get {
                return ((int)(this["MaximumMarkersPerOverlaySheetItem"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumOverlaySheetItemHeight {
            get {
                return ((double)(this["MaximumOverlaySheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumOverlaySheetItemWidth {
            get {
                return ((double)(this["MaximumOverlaySheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumPageNumberSheetItemHeight {
            get {
                return ((double)(this["MaximumPageNumberSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumPageNumberSheetItemWidth {
            get {
                return ((double)(this["MaximumPageNumberSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("128")]
        public int MaximumPointsPerGate {
            get {
                return ((int)(this["MaximumPointsPerGate"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumQCSheetItemHeight {
            get {
                return ((double)(this["MaximumQCSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumQCSheetItemWidth {
            get {
                return ((double)(this["MaximumQCSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double MaximumRadarPlotSheetItemAnimationRate {
            get {
                return ((double)(this["MaximumRadarPlotSheetItemAnimationRate"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumRadarPlotSheetItemHeight {
            get {
                return ((double)(this["MaximumRadarPlotSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumRadarPlotSheetItemWidth {
            get {
                return ((double)(this["MaximumRadarPlotSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double MaximumRadarPlotSheetItemZoom {
            get {
                return ((double)(this["MaximumRadarPlotSheetItemZoom"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumScatterPlotSheetItemHeight {
            get {
                return ((double)(this["MaximumScatterPlotSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumScatterPlotSheetItemWidth {
            get {
                return ((double)(this["MaximumScatterPlotSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("64")]
        public int MaximumSegmentsPerDataSet {
            get {
                return ((int)(this["MaximumSegmentsPerDataSet"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16")]
        public int MaximumSeriesPerCorrelationSheetItem {
            get {
                return ((int)(this["MaximumSeriesPerCorrelationSheetItem"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int MaximumSheetItemsPerSheet {
            get {
                return ((int)(this["MaximumSheetItemsPerSheet"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int MaximumSheetZoom {
            get {
                return ((int)(this["MaximumSheetZoom"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("64")]
        public int MaximumSheetsPerAnalysisProtocol {
            get {
                return ((int)(this["MaximumSheetsPerAnalysisProtocol"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("64")]
        public int MaximumSheetsPerGalliosAcquisitionProtocol {
            get {
                return ((int)(this["MaximumSheetsPerGalliosAcquisitionProtocol"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double MaximumSpilloverValue {
            get {
                return ((double)(this["MaximumSpilloverValue"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumStatisticsSheetItemHeight {
            get {
                return ((double)(this["MaximumStatisticsSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumStatisticsSheetItemWidth {
            get {
                return ((double)(this["MaximumStatisticsSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumTextSheetItemHeight {
            get {
                return ((double)(this["MaximumTextSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumTextSheetItemWidth {
            get {
                return ((double)(this["MaximumTextSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumTreePlotSheetItemHeight {
            get {
                return ((double)(this["MaximumTreePlotSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20.8333")]
        public double MaximumTreePlotSheetItemWidth {
            get {
                return ((double)(this["MaximumTreePlotSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumCellCycleSheetItemHeight {
            get {
                return ((double)(this["MinimumCellCycleSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumCellCycleSheetItemWidth {
            get {
                return ((double)(this["MinimumCellCycleSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumCorrelationSheetItemHeight {
            get {
                return ((double)(this["MinimumCorrelationSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumCorrelationSheetItemWidth {
            get {
                return ((double)(this["MinimumCorrelationSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.05")]
        public double MinimumDateTimeSheetItemHeight {
            get {
                return ((double)(this["MinimumDateTimeSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.05")]
        public double MinimumDateTimeSheetItemWidth {
            get {
                return ((double)(this["MinimumDateTimeSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumHistogramPlotSheetItemHeight {
            get {
                return ((double)(this["MinimumHistogramPlotSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumHistogramPlotSheetItemWidth {
            get {
                return ((double)(this["MinimumHistogramPlotSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumImageSheetItemHeight {
            get {
                return ((double)(this["MinimumImageSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumImageSheetItemWidth {
            get {
                return ((double)(this["MinimumImageSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumInformationExSheetItemHeight {
            get {
                return ((double)(this["MinimumInformationExSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumInformationExSheetItemWidth {
            get {
                return ((double)(this["MinimumInformationExSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumInformationSheetItemHeight {
            get {
                return ((double)(this["MinimumInformationSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumInformationSheetItemWidth {
            get {
                return ((double)(this["MinimumInformationSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumOverlaySheetItemHeight {
            get {
                return ((double)(this["MinimumOverlaySheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumOverlaySheetItemWidth {
            get {
                return ((double)(this["MinimumOverlaySheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.05")]
        public double MinimumPageNumberSheetItemHeight {
            get {
                return ((double)(this["MinimumPageNumberSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.05")]
        public double MinimumPageNumberSheetItemWidth {
            get {
                return ((double)(this["MinimumPageNumberSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumQCSheetItemHeight {
            get {
                return ((double)(this["MinimumQCSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumQCSheetItemWidth {
            get {
                return ((double)(this["MinimumQCSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.1")]
        public double MinimumRadarPlotSheetItemAnimationRate {
            get {
                return ((double)(this["MinimumRadarPlotSheetItemAnimationRate"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumRadarPlotSheetItemHeight {
            get {
                return ((double)(this["MinimumRadarPlotSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumRadarPlotSheetItemWidth {
            get {
                return ((double)(this["MinimumRadarPlotSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.1")]
        public double MinimumRadarPlotSheetItemZoom {
            get {
                return ((double)(this["MinimumRadarPlotSheetItemZoom"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumScatterPlotSheetItemHeight {
            get {
                return ((double)(this["MinimumScatterPlotSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumScatterPlotSheetItemWidth {
            get {
                return ((double)(this["MinimumScatterPlotSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int MinimumSheetZoom {
            get {
                return ((int)(this["MinimumSheetZoom"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1000")]
        public double MinimumSpilloverValue {
            get {
                return ((double)(this["MinimumSpilloverValue"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumStatisticsSheetItemHeight {
            get {
                return ((double)(this["MinimumStatisticsSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumStatisticsSheetItemWidth {
            get {
                return ((double)(this["MinimumStatisticsSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumTextSheetItemHeight {
            get {
                return ((double)(this["MinimumTextSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumTextSheetItemWidth {
            get {
                return ((double)(this["MinimumTextSheetItemWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumTreePlotSheetItemHeight {
            get {
                return ((double)(this["MinimumTreePlotSheetItemHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4167")]
        public double MinimumTreePlotSheetItemWidth {
            get {
                return ((double)(this["MinimumTreePlotSheetItemWidth"]));
            }
        }
    }
}
