namespace SELRODEX.Kaluza.UI.Properties {
    public partial class Resources {
        
        public static string Common_Gate {
            get {
                return ResourceManager.GetString("Common_Gate", resourceCulture);
            }
        }
        
        public static string Common_Gates {
            get {
                return ResourceManager.GetString("Common_Gates", resourceCulture);
            }
        }
        
        public static string Common_GateSelectHasMultipleDataSetsError {
            get {
                return ResourceManager.GetString("Common_GateSelectHasMultipleDataSetsError", resourceCulture);
            }
        }
        
        public static string Common_HeaderAndIndex {
            get {
                return ResourceManager.GetString("Common_HeaderAndIndex", resourceCulture);
            }
        }
        
        public static string Common_HeaderAndIndexAndValue {
            get {
                return ResourceManager.GetString("Common_HeaderAndIndexAndValue", resourceCulture);
            }
        }
        
        public static string Common_HeaderAndValue {
            get {
                return ResourceManager.GetString("Common_HeaderAndValue", resourceCulture);
            }
        }
        
        public static string Common_Histogram {
            get {
                return ResourceManager.GetString("Common_Histogram", resourceCulture);
            }
        }
        
        public static string Common_Histogram_Plural {
            get {
                return ResourceManager.GetString("Common_Histogram_Plural", resourceCulture);
            }
        }
        
        public static string Common_HistogramData {
            get {
                return ResourceManager.GetString("Common_HistogramData", resourceCulture);
            }
        }
        
        public static string Common_ImageItem {
            get {
                return ResourceManager.GetString("Common_ImageItem", resourceCulture);
            }
        }
        
        public static string Common_ImageItem_Plural {
            get {
                return ResourceManager.GetString("Common_ImageItem_Plural", resourceCulture);
            }
        }
        
        public static string Common_InfoItem {
            get {
                return ResourceManager.GetString("Common_InfoItem", resourceCulture);
            }
        }
        
        public static string Common_InfoItem_Plural {
            get {
                return ResourceManager.GetString("Common_InfoItem_Plural", resourceCulture);
            }
        }
        
        public static string Common_InfomationDialog_Caption {
            get {
                return ResourceManager.GetString("Common_InfomationDialog_Caption", resourceCulture);
            }
        }
        
        public static string Common_InitializeProtocol {
            get {
                return ResourceManager.GetString("Common_InitializeProtocol", resourceCulture);
            }
        }
        
        public static string Common_IOErrorMessage {
            get {
                return ResourceManager.GetString("Common_IOErrorMessage", resourceCulture);
            }
        }
        
        public static string Common_KaluzaCHelpFile_Path {
            get {
                return ResourceManager.GetString("Common_KaluzaCHelpFile_Path", resourceCulture);
            }
        }
        
        public static string Common_LeveyJenningsPlot {
            get {
                return ResourceManager.GetString("Common_LeveyJenningsPlot", resourceCulture);
            }
        }
        
        public static string Common_LeveyJenningsPlot_Plural {
            get {
                return ResourceManager.GetString("Common_LeveyJenningsPlot_Plural", resourceCulture);
            }
        }
        
        public static string Common_MergeDataSets_Assistive {
            get {
                return ResourceManager.GetString("Common_MergeDataSets_Assistive", resourceCulture);
            }
        }
        
        public static string Common_MergeDataSetsDescription {
            get {
                return ResourceManager.GetString("Common_MergeDataSetsDescription", resourceCulture);
            }
        }
        
        public static string Common_MergedFileTimeHistogram {
            get {
                return ResourceManager.GetString("Common_MergedFileTimeHistogram", resourceCulture);
            }
        }
        
        public static string Common_ModifiedSymbol {
            get {
                return ResourceManager.GetString("Common_ModifiedSymbol", resourceCulture);
            }
        }
        
        public static string Common_MultipleValues {
            get {
                return ResourceManager.GetString("Common_MultipleValues", resourceCulture);
            }
        }
        
        public static string Common_NewProtocol {
            get {
                return ResourceManager.GetString("Common_NewProtocol", resourceCulture);
            }
        }
        
        public static string Common_No {
            get {
                return ResourceManager.GetString("Common_No", resourceCulture);
            }
        }
        
        public static string Common_NoMessageAvailable {
            get {
                return ResourceManager.GetString("Common_NoMessageAvailable", resourceCulture);
            }
        }
        
        public static string Common_Offline {
            get {
                return ResourceManager.GetString("Common_Offline", resourceCulture);
            }
        }
        
        public static string Common_OK {
            get {
                return ResourceManager.GetString("Common_OK", resourceCulture);
            }
        }
        
        public static string Common_Open {
            get {
                return ResourceManager.GetString("Common_Open", resourceCulture);
            }
        }
        
        public static string Common_OpenLogDir {
            get {
                return ResourceManager.GetString("Common_OpenLogDir", resourceCulture);
            }
        }
        
        public static string Common_OpenLogDirTip {
            get {
                return ResourceManager.GetString("Common_OpenLogDirTip", resourceCulture);
            }
        }
        
        public static string Common_Opition_CustomerScaleMode {
            get {
                return ResourceManager.GetString("Common_Opition_CustomerScaleMode", resourceCulture);
            }
        }
        
        public static string Common_Option_ScaleModeCustomerDescription {
            get {
                return ResourceManager.GetString("Common_Option_ScaleModeCustomerDescription", resourceCulture);
            }
        }
        
        public static string Common_Option_UseDefaultScaleMode {
            get {
                return ResourceManager.GetString("Common_Option_UseDefaultScaleMode", resourceCulture);
            }
        }
        
        public static string Common_Options_AbsCntFactorDescription {
            get {
                return ResourceManager.GetString("Common_Options_AbsCntFactorDescription", resourceCulture);
            }
        }
        
        public static string Common_Options_AutoGate {
            get {
                return ResourceManager.GetString("Common_Options_AutoGate", resourceCulture);
            }
        }
        
        public static string Common_Options_Axes {
            get {
                return ResourceManager.GetString("Common_Options_Axes", resourceCulture);
            }
        }
        
        public static string Common_Options_AxisSetting {
            get {
                return ResourceManager.GetString("Common_Options_AxisSetting", resourceCulture);
            }
        }
        
        public static string Common_Options_BaseQuadrantGate {
            get {
                return ResourceManager.GetString("Common_Options_BaseQuadrantGate", resourceCulture);
            }
        }
        
        public static string Common_Options_CannotApplyNoChanges {
            get {
                return ResourceManager.GetString("Common_Options_CannotApplyNoChanges", resourceCulture);
            }
        }
        
        public static string Common_Options_CannotApplyWithErrors {
            get {
                return ResourceManager.GetString("Common_Options_CannotApplyWithErrors", resourceCulture);
            }
        }
        
        public static string Common_Options_Coloring {
            get {
                return ResourceManager.GetString("Common_Options_Coloring", resourceCulture);
            }
        }
        
        public static string Common_Options_Compensation {
            get {
                return ResourceManager.GetString("Common_Options_Compensation", resourceCulture);
            }
        }
        
        public static string Common_Options_Compensation_DecimalPlaces {
            get {
                return ResourceManager.GetString("Common_Options_Compensation_DecimalPlaces", resourceCulture);
            }
        }
        
        public static string Common_Options_Content {
            get {
                return ResourceManager.GetString("Common_Options_Content", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LinearMaxIsGreaterThanParameterRange {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LinearMaxIsGreaterThanParameterRange", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LinearMaxIsLessThanMin {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LinearMaxIsLessThanMin", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LinearMaxIsLessThanZero {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LinearMaxIsLessThanZero", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LinearMinIsGreaterThanParameterRange {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LinearMinIsGreaterThanParameterRange", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LinearMinIsLessThanZero {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LinearMinIsLessThanZero", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogDedadesHasMoreDecimalPlaces {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogDedadesHasMoreDecimalPlaces", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogDedadesIsOverflow {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogDedadesIsOverflow", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogDedadesIsUnderflow {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogDedadesIsUnderflow", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogicleDedadesHasMoreDecimalPlaces {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogicleDedadesHasMoreDecimalPlaces", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogicleDedadesIsOverflow {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogicleDedadesIsOverflow", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogicleDedadesIsUnderflow {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogicleDedadesIsUnderflow", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogicleMaxIsLessThanMin {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogicleMaxIsLessThanMin", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogicleMaxIsOverflow {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogicleMaxIsOverflow", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogicleMaxIsUnderflow {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogicleMaxIsUnderflow", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogicleMinIsOverflow {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogicleMinIsOverflow", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogicleMinIsUnderflow {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogicleMinIsUnderflow", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogicleWidthHasMoreDecimalPlaces {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogicleWidthHasMoreDecimalPlaces", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogicleWidthIsOverflow {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogicleWidthIsOverflow", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogicleWidthIsUnderflow {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogicleWidthIsUnderflow", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogMaxIsLessThanMin {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogMaxIsLessThanMin", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogMaxIsOverflow {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogMaxIsOverflow", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogMaxIsUnderflow {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogMaxIsUnderflow", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogMinIsOverflow {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogMinIsOverflow", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_LogMinIsUnderflow {
            get {
                return ResourceManager.GetString("Common_Options_CYT_LogMinIsUnderflow", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_ParameterRangeIsLessThanZero {
            get {
                return ResourceManager.GetString("Common_Options_CYT_ParameterRangeIsLessThanZero", resourceCulture);
            }
        }
        
        public static string Common_Options_CYT_ParameterRangeIsTooLarge {
            get {
                return ResourceManager.GetString("Common_Options_CYT_ParameterRangeIsTooLarge", resourceCulture);
            }
        }
        
        public static string Common_Options_CytIndentifyHeader {
            get {
                return ResourceManager.GetString("Common_Options_CytIndentifyHeader", resourceCulture);
            }
        }
        
        public static string Common_Options_Cytometer_DefaultName {
            get {
                return ResourceManager.GetString("Common_Options_Cytometer_DefaultName", resourceCulture);
            }
        }
        
        public static string Common_Options_Cytometry {
            get {
                return ResourceManager.GetString("Common_Options_Cytometry", resourceCulture);
            }
        }
        
        public static string Common_Options_CytometryDescription {
            get {
                return ResourceManager.GetString("Common_Options_CytometryDescription", resourceCulture);
            }
        }
        
        public static string Common_Options_CytPromptScaleInfo {
            get {
                return ResourceManager.GetString("Common_Options_CytPromptScaleInfo", resourceCulture);
            }
        }
        
        public static string Common_Options_CytScaleHeader {
            get {
                return ResourceManager.GetString("Common_Options_CytScaleHeader", resourceCulture);
            }
        }
        
        public static string Common_Options_CytScaleModeHeader {
            get {
                return ResourceManager.GetString("Common_Options_CytScaleModeHeader", resourceCulture);
            }
        }
        
        public static string Common_Options_DataSetIdentifier {
            get {
                return ResourceManager.GetString("Common_Options_DataSetIdentifier", resourceCulture);
            }
        }
        
        public static string Common_Options_DataSetIdentifierDescription {
            get {
                return ResourceManager.GetString("Common_Options_DataSetIdentifierDescription", resourceCulture);
            }
        }
        
        public static string Common_Options_DecadesLable {
            get {
                return ResourceManager.GetString("Common_Options_DecadesLable", resourceCulture);
            }
        }
        
        public static string Common_Options_Default {
            get {
                return ResourceManager.GetString("Common_Options_Default", resourceCulture);
            }
        }
        
        public static string Common_Options_DefaultLineScale {
            get {
                return ResourceManager.GetString("Common_Options_DefaultLineScale", resourceCulture);
            }
        }
        
        public static string Common_Options_DefaultLogicleScale {
            get {
                return ResourceManager.GetString("Common_Options_DefaultLogicleScale", resourceCulture);
            }
        }
        
        public static string Common_Options_DefaultLogScale {
            get {
                return ResourceManager.GetString("Common_Options_DefaultLogScale", resourceCulture);
            }
        }
        
        public static string Common_Options_DefaultQuadrantGate {
            get {
                return ResourceManager.GetString("Common_Options_DefaultQuadrantGate", resourceCulture);
            }
        }
        
        public static string Common_Options_DefaultsInstructions {
            get {
                return ResourceManager.GetString("Common_Options_DefaultsInstructions", resourceCulture);
            }
        }
        
        public static string Common_Options_Display {
            get {
                return ResourceManager.GetString("Common_Options_Display", resourceCulture);
            }
        }
        
        public static string Common_Options_Display_Language {
            get {
                return ResourceManager.GetString("Common_Options_Display_Language", resourceCulture);
            }
        }
        
        public static string Common_Options_Display_LanguageRestartNotification {
            get {
                return ResourceManager.GetString("Common_Options_Display_LanguageRestartNotification", resourceCulture);
            }
        }
        
        public static string Common_Options_Display_LargeFonts {
            get {
                return ResourceManager.GetString("Common_Options_Display_LargeFonts", resourceCulture);
            }
        }
        
        public static string Common_Options_Display_NormalFonts {
            get {
                return ResourceManager.GetString("Common_Options_Display_NormalFonts", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName {
            get {
                return ResourceManager.GetString("Common_Options_FileName", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_BeginTime {
            get {
                return ResourceManager.GetString("Common_Options_FileName_BeginTime", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_BeginTime_ToolTip {
            get {
                return ResourceManager.GetString("Common_Options_FileName_BeginTime_ToolTip", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_Date {
            get {
                return ResourceManager.GetString("Common_Options_FileName_Date", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_Date_ToolTip {
            get {
                return ResourceManager.GetString("Common_Options_FileName_Date_ToolTip", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_Delimiter {
            get {
                return ResourceManager.GetString("Common_Options_FileName_Delimiter", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_ErrorToolTip {
            get {
                return ResourceManager.GetString("Common_Options_FileName_ErrorToolTip", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_Hyphen {
            get {
                return ResourceManager.GetString("Common_Options_FileName_Hyphen", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_KeywordToolTip {
            get {
                return ResourceManager.GetString("Common_Options_FileName_KeywordToolTip", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_None {
            get {
                return ResourceManager.GetString("Common_Options_FileName_None", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_Protocol {
            get {
                return ResourceManager.GetString("Common_Options_FileName_Protocol", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_Protocol_ToolTip {
            get {
                return ResourceManager.GetString("Common_Options_FileName_Protocol_ToolTip", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_SampleID1 {
            get {
                return ResourceManager.GetString("Common_Options_FileName_SampleID1", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_SampleID2 {
            get {
                return ResourceManager.GetString("Common_Options_FileName_SampleID2", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_Space {
            get {
                return ResourceManager.GetString("Common_Options_FileName_Space", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_TubeNo {
            get {
                return ResourceManager.GetString("Common_Options_FileName_TubeNo", resourceCulture);
            }
        }
        
        public static string Common_Options_FileName_Underscore {
            get {
                return ResourceManager.GetString("Common_Options_FileName_Underscore", resourceCulture);
            }
        }
        
        public static string Common_Options_Fonts {
            get {
                return ResourceManager.GetString("Common_Options_Fonts", resourceCulture);
            }
        }
        
        public static string Common_Options_InvalidNum {
            get {
                return ResourceManager.GetString("Common_Options_InvalidNum", resourceCulture);
            }
        }
        
        public static string Common_Options_Keywords {
            get {
                return ResourceManager.GetString("Common_Options_Keywords", resourceCulture);
            }
        }
        
        public static string Common_Options_Keywords_Institution {
            get {
                return ResourceManager.GetString("Common_Options_Keywords_Institution", resourceCulture);
            }
        }
        
        public static string Common_Options_Linear {
            get {
                return ResourceManager.GetString("Common_Options_Linear", resourceCulture);
            }
        }
        
        public static string Common_Options_LIS {
            get {
                return ResourceManager.GetString("Common_Options_LIS", resourceCulture);
            }
        }
        
        public static string Common_Options_Logarithm {
            get {
                return ResourceManager.GetString("Common_Options_Logarithm", resourceCulture);
            }
        }
        
        public static string Common_Options_Logicle {
            get {
                return ResourceManager.GetString("Common_Options_Logicle", resourceCulture);
            }
        }
        
        public static string Common_Options_MaxLable {
            get {
                return ResourceManager.GetString("Common_Options_MaxLable", resourceCulture);
            }
        }
        
        public static string Common_Options_MinLable {
            get {
                return ResourceManager.GetString("Common_Options_MinLable", resourceCulture);
            }
        }
        
        public static string Common_Options_Parameter {
            get {
                return ResourceManager.GetString("Common_Options_Parameter", resourceCulture);
            }
        }
        
        public static string Common_Options_Plot {
            get {
                return ResourceManager.GetString("Common_Options_Plot", resourceCulture);
            }
        }
        
        public static string Common_Options_Printing {
            get {
                return ResourceManager.GetString("Common_Options_Printing", resourceCulture);
            }
        }
        
        public static string Common_Options_PrintWhiteBackgrounds {
            get {
                return ResourceManager.GetString("Common_Options_PrintWhiteBackgrounds", resourceCulture);
            }
        }
        
        public static string Common_Options_QuadrantGateIncrement {
            get {
                return ResourceManager.GetString("Common_Options_QuadrantGateIncrement", resourceCulture);
            }
        }
        
        public static string Common_Options_QuadrantPostfixGateName {
            get {
                return ResourceManager.GetString("Common_Options_QuadrantPostfixGateName", resourceCulture);
            }
        }
        
        public static string Common_Options_Range {
            get {
                return ResourceManager.GetString("Common_Options_Range", resourceCulture);
            }
        }
        
        public static string Common_Options_RemoveDatasetTitle {
            get {
                return ResourceManager.GetString("Common_Options_RemoveDatasetTitle", resourceCulture);
            }
        }
        
        public static string Common_Options_RestoreAllDefaults {
            get {
                return ResourceManager.GetString("Common_Options_RestoreAllDefaults", resourceCulture);
            }
        }
        
        public static string Common_Options_SampleID {
            get {
                return ResourceManager.GetString("Common_Options_SampleID", resourceCulture);
            }
        }
        
        public static string Common_Options_ScaleMode {
            get {
                return ResourceManager.GetString("Common_Options_ScaleMode", resourceCulture);
            }
        }
        
        public static string Common_Options_ScaleModeDescription {
            get {
                return ResourceManager.GetString("Common_Options_ScaleModeDescription", resourceCulture);
            }
        }
        
        public static string Common_Options_SignalMeasurementPriority {
            get {
                return ResourceManager.GetString("Common_Options_SignalMeasurementPriority", resourceCulture);
            }
        }
        
        public static string Common_Options_Statistics {
            get {
                return ResourceManager.GetString("Common_Options_Statistics", resourceCulture);
            }
        }
        
        public static string Common_Options_Statistics_Float_DecimalPlaces {
            get {
                return ResourceManager.GetString("Common_Options_Statistics_Float_DecimalPlaces", resourceCulture);
            }
        }
        
        public static string Common_Options_Statistics_Float_UseThousandsSeparator {
            get {
                return ResourceManager.GetString("Common_Options_Statistics_Float_UseThousandsSeparator", resourceCulture);
            }
        }
        
        public static string Common_Options_Statistics_Integer_UseThousandsSeparator {
            get {
                return ResourceManager.GetString("Common_Options_Statistics_Integer_UseThousandsSeparator", resourceCulture);
            }
        }
        
        public static string Common_Options_Statistics_Percent_DecimalPlaces {
            get {
                return ResourceManager.GetString("Common_Options_Statistics_Percent_DecimalPlaces", resourceCulture);
            }
        }
        
        public static string Common_Options_Statistics_Title {
            get {
                return ResourceManager.GetString("Common_Options_Statistics_Title", resourceCulture);
            }
        }
        
        public static string Common_Options_Statistics_UseFixedColumnExport {
            get {
                return ResourceManager.GetString("Common_Options_Statistics_UseFixedColumnExport", resourceCulture);
            }
        }
        
        public static string Common_Options_Title {
            get {
                return ResourceManager.GetString("Common_Options_Title", resourceCulture);
            }
        }
        
        public static string Common_Options_Title_NoWrap_In_ReportSheet {
            get {
                return ResourceManager.GetString("Common_Options_Title_NoWrap_In_ReportSheet", resourceCulture);
            }
        }
        
        public static string Common_Options_Title_RemoveQCPlotTitle {
            get {
                return ResourceManager.GetString("Common_Options_Title_RemoveQCPlotTitle", resourceCulture);
            }
        }
        
        public static string Common_Options_Titles {
            get {
                return ResourceManager.GetString("Common_Options_Titles", resourceCulture);
            }
        }
        
        public static string Common_Options_UseBlackBackgrounds {
            get {
                return ResourceManager.GetString("Common_Options_UseBlackBackgrounds", resourceCulture);
            }
        }
        
        public static string Common_Options_WidthLable {
            get {
                return ResourceManager.GetString("Common_Options_WidthLable", resourceCulture);
            }
        }
        
        public static string Common_OverlayPlot {
            get {
                return ResourceManager.GetString("Common_OverlayPlot", resourceCulture);
            }
        }
        
        public static string Common_OverlayPlot_Plural {
            get {
                return ResourceManager.GetString("Common_OverlayPlot_Plural", resourceCulture);
            }
        }
        
        public static string Common_PageNumberFormat_CurrentPage {
            get {
                return ResourceManager.GetString("Common_PageNumberFormat_CurrentPage", resourceCulture);
            }
        }
        
        public static string Common_PageNumberFormat_Long {
            get {
                return ResourceManager.GetString("Common_PageNumberFormat_Long", resourceCulture);
            }
        }
        
        public static string Common_PageNumberFormat_Short {
            get {
                return ResourceManager.GetString("Common_PageNumberFormat_Short", resourceCulture);
            }
        }
        
        public static string Common_PageNumberItem {
            get {
                return ResourceManager.GetString("Common_PageNumberItem", resourceCulture);
            }
        }
        
        public static string Common_PageNumberItem_Plural {
            get {
                return ResourceManager.GetString("Common_PageNumberItem_Plural", resourceCulture);
            }
        }
        
        public static string Common_Parameters {
            get {
                return ResourceManager.GetString("Common_Parameters", resourceCulture);
            }
        }
        
        public static string Common_Paste {
            get {
                return ResourceManager.GetString("Common_Paste", resourceCulture);
            }
        }
        
        public static string Common_PrintAllDescription {
            get {
                return ResourceManager.GetString("Common_PrintAllDescription", resourceCulture);
            }
        }
        
        public static string Common_PrintAllSheets {
            get {
                return ResourceManager.GetString("Common_PrintAllSheets", resourceCulture);
            }
        }
        
        public static string Common_PrintAllSheets_Assistive {
            get {
                return ResourceManager.GetString("Common_PrintAllSheets_Assistive", resourceCulture);
            }
        }
        
        public static string Common_PrintAllSheets_Ellipsis {
            get {
                return ResourceManager.GetString("Common_PrintAllSheets_Ellipsis", resourceCulture);
            }
        }
        
        public static string Common_PrintCurrentSheet {
            get {
                return ResourceManager.GetString("Common_PrintCurrentSheet", resourceCulture);
            }
        }
        
        public static string Common_PrintCurrentSheet_Ellipsis {
            get {
                return ResourceManager.GetString("Common_PrintCurrentSheet_Ellipsis", resourceCulture);
            }
        }
        
        public static string Common_PrintReportDescription {
            get {
                return ResourceManager.GetString("Common_PrintReportDescription", resourceCulture);
            }
        }
        
        public static string Common_PrintReportSheets {
            get {
                return ResourceManager.GetString("Common_PrintReportSheets", resourceCulture);
            }
        }
        
        public static string Common_PrintReportSheets_Assistive {
            get {
                return ResourceManager.GetString("Common_PrintReportSheets_Assistive", resourceCulture);
            }
        }
        
        public static string Common_PrintReportSheets_Ellipsis {
            get {
                return ResourceManager.GetString("Common_PrintReportSheets_Ellipsis", resourceCulture);
            }
        }
        
        public static string Common_PrintSelected {
            get {
                return ResourceManager.GetString("Common_PrintSelected", resourceCulture);
            }
        }
        
        public static string Common_Progress {
            get {
                return ResourceManager.GetString("Common_Progress", resourceCulture);
            }
        }
        
        public static string Common_Protocol {
            get {
                return ResourceManager.GetString("Common_Protocol", resourceCulture);
            }
        }
        
        public static string Common_Protocol_Ellipsis {
            get {
                return ResourceManager.GetString("Common_Protocol_Ellipsis", resourceCulture);
            }
        }
        
        public static string Common_ProtocolFiles {
            get {
                return ResourceManager.GetString("Common_ProtocolFiles", resourceCulture);
            }
        }
        
        public static string Common_QCReportList {
            get {
                return ResourceManager.GetString("Common_QCReportList", resourceCulture);
            }
        }
        
        public static string Common_QuadrantGate {
            get {
                return ResourceManager.GetString("Common_QuadrantGate", resourceCulture);
            }
        }
        
        public static string Common_QuadrantGateAlphabetIncrement {
            get {
                return ResourceManager.GetString("Common_QuadrantGateAlphabetIncrement", resourceCulture);
            }
        }
        
        public static string Common_QuadrantGateConfig {
            get {
                return ResourceManager.GetString("Common_QuadrantGateConfig", resourceCulture);
            }
        }
        
        public static string Common_QuadrantGateDefaultBaseName {
            get {
                return ResourceManager.GetString("Common_QuadrantGateDefaultBaseName", resourceCulture);
            }
        }
        
        public static string Common_QuadrantGateNumberIncrement {
            get {
                return ResourceManager.GetString("Common_QuadrantGateNumberIncrement", resourceCulture);
            }
        }
        
        public static string Common_RadarPlot {
            get {
                return ResourceManager.GetString("Common_RadarPlot", resourceCulture);
            }
        }
        
        public static string Common_RadarPlot_Plural {
            get {
                return ResourceManager.GetString("Common_RadarPlot_Plural", resourceCulture);
            }
        }
        
        public static string Common_Retry {
            get {
                return ResourceManager.GetString("Common_Retry", resourceCulture);
            }
        }
        
        public static string Common_Save {
            get {
                return ResourceManager.GetString("Common_Save", resourceCulture);
            }
        }
        
        public static string Common_SaveAs {
            get {
                return ResourceManager.GetString("Common_SaveAs", resourceCulture);
            }
        }
        
        public static string Common_SaveAsAnalysisListDescription {
            get {
                return ResourceManager.GetString("Common_SaveAsAnalysisListDescription", resourceCulture);
            }
        }
        
        public static string Common_SecurityErrorMessage {
            get {
                return ResourceManager.GetString("Common_SecurityErrorMessage", resourceCulture);
            }
        }
        
        public static string Common_SetAutoGateMovement {
            get {
                return ResourceManager.GetString("Common_SetAutoGateMovement", resourceCulture);
            }
        }
        
        public static string Common_SetAutoGateSensitivity {
            get {
                return ResourceManager.GetString("Common_SetAutoGateSensitivity", resourceCulture);
            }
        }
        
        public static string Common_SetGateColorAction_Description {
            get {
                return ResourceManager.GetString("Common_SetGateColorAction_Description", resourceCulture);
            }
        }
        
        public static string Common_SetGateNameAction_Description {
            get {
                return ResourceManager.GetString("Common_SetGateNameAction_Description", resourceCulture);
            }
        }
        
        public static string Common_SetGateStatisticActionDescription {
            get {
                return ResourceManager.GetString("Common_SetGateStatisticActionDescription", resourceCulture);
            }
        }
        
        public static string Common_SetIsColorEnabled_Description {
            get {
                return ResourceManager.GetString("Common_SetIsColorEnabled_Description", resourceCulture);
            }
        }
        
        public static string Common_SetIsGateNameVisible_Description {
            get {
                return ResourceManager.GetString("Common_SetIsGateNameVisible_Description", resourceCulture);
            }
        }
        
        public static string Common_SetIsMarkerNameVisible_Description {
            get {
                return ResourceManager.GetString("Common_SetIsMarkerNameVisible_Description", resourceCulture);
            }
        }
        
        public static string Common_SetWorklistSelectionAction_Description {
            get {
                return ResourceManager.GetString("Common_SetWorklistSelectionAction_Description", resourceCulture);
            }
        }
        
        public static string Common_ShowHidePanes {
            get {
                return ResourceManager.GetString("Common_ShowHidePanes", resourceCulture);
            }
        }
        
        public static string Common_SignatureItem {
            get {
                return ResourceManager.GetString("Common_SignatureItem", resourceCulture);
            }
        }
        
        public static string Common_SignatureItem_Plural {
            get {
                return ResourceManager.GetString("Common_SignatureItem_Plural", resourceCulture);
            }
        }
    }
}
