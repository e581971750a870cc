namespace SELRODEX.Kaluza.UI.Properties {
    public partial class Resources {

        public static string Sheet_Compare_Options {
            get {
                return ResourceManager.GetString("Sheet_Compare_Options", resourceCulture);
            }
        }
        
        public static string Sheet_CompareWithSheet {
            get {
                return ResourceManager.GetString("Sheet_CompareWithSheet", resourceCulture);
            }
        }
        
        public static string Sheet_ComparisonCsvDefaultFileNameRoot {
            get {
                return ResourceManager.GetString("Sheet_ComparisonCsvDefaultFileNameRoot", resourceCulture);
            }
        }
        
        public static string Sheet_ComparisonPlot_CustomTickMarks {
            get {
                return ResourceManager.GetString("Sheet_ComparisonPlot_CustomTickMarks", resourceCulture);
            }
        }
        
        public static string Sheet_ComparisonPlotDataSelection {
            get {
                return ResourceManager.GetString("Sheet_ComparisonPlotDataSelection", resourceCulture);
            }
        }
        
        public static string Sheet_ComparisonPlotNormalization_DataSet {
            get {
                return ResourceManager.GetString("Sheet_ComparisonPlotNormalization_DataSet", resourceCulture);
            }
        }
        
        public static string Sheet_ComparisonPlotNormalization_Series {
            get {
                return ResourceManager.GetString("Sheet_ComparisonPlotNormalization_Series", resourceCulture);
            }
        }
        
        public static string Sheet_ComparisonPlotNoSelectionError {
            get {
                return ResourceManager.GetString("Sheet_ComparisonPlotNoSelectionError", resourceCulture);
            }
        }
        
        public static string Sheet_ComparisonPlotNoSeriesError {
            get {
                return ResourceManager.GetString("Sheet_ComparisonPlotNoSeriesError", resourceCulture);
            }
        }
        
        public static string Sheet_ComparisonPlotSeriesOptionsTitle {
            get {
                return ResourceManager.GetString("Sheet_ComparisonPlotSeriesOptionsTitle", resourceCulture);
            }
        }
        
        public static string Sheet_Control {
            get {
                return ResourceManager.GetString("Sheet_Control", resourceCulture);
            }
        }
        
        public static string Sheet_Copy {
            get {
                return ResourceManager.GetString("Sheet_Copy", resourceCulture);
            }
        }
        
        public static string Sheet_Copy_ToolTip {
            get {
                return ResourceManager.GetString("Sheet_Copy_ToolTip", resourceCulture);
            }
        }
        
        public static string Sheet_CopyClipboardError {
            get {
                return ResourceManager.GetString("Sheet_CopyClipboardError", resourceCulture);
            }
        }
        
        public static string Sheet_CreateBooleanGateButton {
            get {
                return ResourceManager.GetString("Sheet_CreateBooleanGateButton", resourceCulture);
            }
        }
        
        public static string Sheet_CreateBooleanGateLabel {
            get {
                return ResourceManager.GetString("Sheet_CreateBooleanGateLabel", resourceCulture);
            }
        }
        
        public static string Sheet_CreateSheetActionDescription {
            get {
                return ResourceManager.GetString("Sheet_CreateSheetActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_Cut {
            get {
                return ResourceManager.GetString("Sheet_Cut", resourceCulture);
            }
        }
        
        public static string Sheet_Cut_ToolTip {
            get {
                return ResourceManager.GetString("Sheet_Cut_ToolTip", resourceCulture);
            }
        }
        
        public static string Sheet_CytoSettings {
            get {
                return ResourceManager.GetString("Sheet_CytoSettings", resourceCulture);
            }
        }
        
        public static string Sheet_DataSetAndGate {
            get {
                return ResourceManager.GetString("Sheet_DataSetAndGate", resourceCulture);
            }
        }
        
        public static string Sheet_DataSetGroupingContinued {
            get {
                return ResourceManager.GetString("Sheet_DataSetGroupingContinued", resourceCulture);
            }
        }
        
        public static string Sheet_DataSetGroupingHeaderOther {
            get {
                return ResourceManager.GetString("Sheet_DataSetGroupingHeaderOther", resourceCulture);
            }
        }
        
        public static string Sheet_DataSetGroupingHeaderWithoutThousands {
            get {
                return ResourceManager.GetString("Sheet_DataSetGroupingHeaderWithoutThousands", resourceCulture);
            }
        }
        
        public static string Sheet_DataSetGroupingHeaderWithThousands {
            get {
                return ResourceManager.GetString("Sheet_DataSetGroupingHeaderWithThousands", resourceCulture);
            }
        }
        
        public static string Sheet_DataSetIndex {
            get {
                return ResourceManager.GetString("Sheet_DataSetIndex", resourceCulture);
            }
        }
        
        public static string Sheet_DataSetNotLoaded {
            get {
                return ResourceManager.GetString("Sheet_DataSetNotLoaded", resourceCulture);
            }
        }
        
        public static string Sheet_DateTimeFormatLabel {
            get {
                return ResourceManager.GetString("Sheet_DateTimeFormatLabel", resourceCulture);
            }
        }
        
        public static string Sheet_DecadesLabel {
            get {
                return ResourceManager.GetString("Sheet_DecadesLabel", resourceCulture);
            }
        }
        
        public static string Sheet_DefaultImageName {
            get {
                return ResourceManager.GetString("Sheet_DefaultImageName", resourceCulture);
            }
        }
        
        public static string Sheet_DefaultQuality {
            get {
                return ResourceManager.GetString("Sheet_DefaultQuality", resourceCulture);
            }
        }
        
        public static string Sheet_Delete {
            get {
                return ResourceManager.GetString("Sheet_Delete", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteAnnotationActionDescription {
            get {
                return ResourceManager.GetString("Sheet_DeleteAnnotationActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteArrowActionDescription {
            get {
                return ResourceManager.GetString("Sheet_DeleteArrowActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteCancel {
            get {
                return ResourceManager.GetString("Sheet_DeleteCancel", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteCompare {
            get {
                return ResourceManager.GetString("Sheet_DeleteCompare", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteComparisonPlotSeriesActionDescription {
            get {
                return ResourceManager.GetString("Sheet_DeleteComparisonPlotSeriesActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteContinue {
            get {
                return ResourceManager.GetString("Sheet_DeleteContinue", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteInformationTableRowActionDescription {
            get {
                return ResourceManager.GetString("Sheet_DeleteInformationTableRowActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteLegendPlotGateActionDescription {
            get {
                return ResourceManager.GetString("Sheet_DeleteLegendPlotGateActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteLineActionDescription {
            get {
                return ResourceManager.GetString("Sheet_DeleteLineActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteMarkerActionDescription {
            get {
                return ResourceManager.GetString("Sheet_DeleteMarkerActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteOverlayLayerActionDescription {
            get {
                return ResourceManager.GetString("Sheet_DeleteOverlayLayerActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_DeletePlotItemsCompoundAction {
            get {
                return ResourceManager.GetString("Sheet_DeletePlotItemsCompoundAction", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteRectangleActionDescription {
            get {
                return ResourceManager.GetString("Sheet_DeleteRectangleActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteSeriesToolTip {
            get {
                return ResourceManager.GetString("Sheet_DeleteSeriesToolTip", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteShapeActionDescription {
            get {
                return ResourceManager.GetString("Sheet_DeleteShapeActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteSheet {
            get {
                return ResourceManager.GetString("Sheet_DeleteSheet", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteSheetActionDescription {
            get {
                return ResourceManager.GetString("Sheet_DeleteSheetActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteSheetItemsActionDescription {
            get {
                return ResourceManager.GetString("Sheet_DeleteSheetItemsActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteWarningDetails {
            get {
                return ResourceManager.GetString("Sheet_DeleteWarningDetails", resourceCulture);
            }
        }
        
        public static string Sheet_DeleteWarningTitle {
            get {
                return ResourceManager.GetString("Sheet_DeleteWarningTitle", resourceCulture);
            }
        }
        
        public static string Sheet_Difference {
            get {
                return ResourceManager.GetString("Sheet_Difference", resourceCulture);
            }
        }
        
        public static string Sheet_DisplayAutoLabel {
            get {
                return ResourceManager.GetString("Sheet_DisplayAutoLabel", resourceCulture);
            }
        }
        
        public static string Sheet_DisplayMaxLabel {
            get {
                return ResourceManager.GetString("Sheet_DisplayMaxLabel", resourceCulture);
            }
        }
        
        public static string Sheet_DisplayMaxLabelTail {
            get {
                return ResourceManager.GetString("Sheet_DisplayMaxLabelTail", resourceCulture);
            }
        }
        
        public static string Sheet_DisplayMinLabel {
            get {
                return ResourceManager.GetString("Sheet_DisplayMinLabel", resourceCulture);
            }
        }
        
        public static string Sheet_DisplayMinLabelTail {
            get {
                return ResourceManager.GetString("Sheet_DisplayMinLabelTail", resourceCulture);
            }
        }
        
        public static string Sheet_DisplayOriginLabel {
            get {
                return ResourceManager.GetString("Sheet_DisplayOriginLabel", resourceCulture);
            }
        }
        
        public static string Sheet_DisplayRadarPlotAxisActionDescription {
            get {
                return ResourceManager.GetString("Sheet_DisplayRadarPlotAxisActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_DisplayRangeLabel {
            get {
                return ResourceManager.GetString("Sheet_DisplayRangeLabel", resourceCulture);
            }
        }
        
        public static string Sheet_EditExpressionPage_AddKeyword_Des {
            get {
                return ResourceManager.GetString("Sheet_EditExpressionPage_AddKeyword_Des", resourceCulture);
            }
        }
        
        public static string Sheet_EditExpressionPage_AddKeyword_Value {
            get {
                return ResourceManager.GetString("Sheet_EditExpressionPage_AddKeyword_Value", resourceCulture);
            }
        }
        
        public static string Sheet_EditExpressionPage_AddStatistic_Des {
            get {
                return ResourceManager.GetString("Sheet_EditExpressionPage_AddStatistic_Des", resourceCulture);
            }
        }
        
        public static string Sheet_EditExpressionPage_AddStatistic_Value {
            get {
                return ResourceManager.GetString("Sheet_EditExpressionPage_AddStatistic_Value", resourceCulture);
            }
        }
        
        public static string Sheet_EditMasterPage {
            get {
                return ResourceManager.GetString("Sheet_EditMasterPage", resourceCulture);
            }
        }
        
        public static string Sheet_EditMultipleInformationTableRowsActionDescription {
            get {
                return ResourceManager.GetString("Sheet_EditMultipleInformationTableRowsActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_EditTab {
            get {
                return ResourceManager.GetString("Sheet_EditTab", resourceCulture);
            }
        }
        
        public static string Sheet_EliipseXRadius {
            get {
                return ResourceManager.GetString("Sheet_EliipseXRadius", resourceCulture);
            }
        }
        
        public static string Sheet_EliipseYRadius {
            get {
                return ResourceManager.GetString("Sheet_EliipseYRadius", resourceCulture);
            }
        }
        
        public static string Sheet_EllipseTool {
            get {
                return ResourceManager.GetString("Sheet_EllipseTool", resourceCulture);
            }
        }
        
        public static string Sheet_EmptyAssistiveText {
            get {
                return ResourceManager.GetString("Sheet_EmptyAssistiveText", resourceCulture);
            }
        }
        
        public static string Sheet_EmptyQCAssistiveText {
            get {
                return ResourceManager.GetString("Sheet_EmptyQCAssistiveText", resourceCulture);
            }
        }
        
        public static string Sheet_Error_GateTransformConflict {
            get {
                return ResourceManager.GetString("Sheet_Error_GateTransformConflict", resourceCulture);
            }
        }
        
        public static string Sheet_Error_InputGateDataSetConflict {
            get {
                return ResourceManager.GetString("Sheet_Error_InputGateDataSetConflict", resourceCulture);
            }
        }
        
        public static string Sheet_Error_PlotElementTrackingError {
            get {
                return ResourceManager.GetString("Sheet_Error_PlotElementTrackingError", resourceCulture);
            }
        }
        
        public static string Sheet_EventExtendFactorLabel {
            get {
                return ResourceManager.GetString("Sheet_EventExtendFactorLabel", resourceCulture);
            }
        }
        
        public static string Sheet_Exception_EmptySelection {
            get {
                return ResourceManager.GetString("Sheet_Exception_EmptySelection", resourceCulture);
            }
        }
        
        public static string Sheet_Exception_InvalidModel {
            get {
                return ResourceManager.GetString("Sheet_Exception_InvalidModel", resourceCulture);
            }
        }
        
        public static string Sheet_Exception_InvalidNodeReference {
            get {
                return ResourceManager.GetString("Sheet_Exception_InvalidNodeReference", resourceCulture);
            }
        }
        
        public static string Sheet_Exception_InvalidSelection {
            get {
                return ResourceManager.GetString("Sheet_Exception_InvalidSelection", resourceCulture);
            }
        }
        
        public static string Sheet_Exception_UnknownAxis {
            get {
                return ResourceManager.GetString("Sheet_Exception_UnknownAxis", resourceCulture);
            }
        }
        
        public static string Sheet_Export {
            get {
                return ResourceManager.GetString("Sheet_Export", resourceCulture);
            }
        }
        
        public static string Sheet_Export_ComparisonPlotStatisticColumnHeader {
            get {
                return ResourceManager.GetString("Sheet_Export_ComparisonPlotStatisticColumnHeader", resourceCulture);
            }
        }
        
        public static string Sheet_ExportError {
            get {
                return ResourceManager.GetString("Sheet_ExportError", resourceCulture);
            }
        }
        
        public static string Sheet_ExportRadarPlotAxisAnimationActionDescription {
            get {
                return ResourceManager.GetString("Sheet_ExportRadarPlotAxisAnimationActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_ExportRibbonGroup {
            get {
                return ResourceManager.GetString("Sheet_ExportRibbonGroup", resourceCulture);
            }
        }
        
        public static string Sheet_ExportStatsError {
            get {
                return ResourceManager.GetString("Sheet_ExportStatsError", resourceCulture);
            }
        }
        
        public static string Sheet_ExportStatsErrorPath {
            get {
                return ResourceManager.GetString("Sheet_ExportStatsErrorPath", resourceCulture);
            }
        }
        
        public static string Sheet_ExportToCSV {
            get {
                return ResourceManager.GetString("Sheet_ExportToCSV", resourceCulture);
            }
        }
        
        public static string Sheet_ExportToPdf_Progress {
            get {
                return ResourceManager.GetString("Sheet_ExportToPdf_Progress", resourceCulture);
            }
        }
        
        public static string Sheet_ExportToPdf_ProgressStatus {
            get {
                return ResourceManager.GetString("Sheet_ExportToPdf_ProgressStatus", resourceCulture);
            }
        }
        
        public static string Sheet_FitStyleLabel {
            get {
                return ResourceManager.GetString("Sheet_FitStyleLabel", resourceCulture);
            }
        }
        
        public static string Sheet_FlowRateRibbonGroup {
            get {
                return ResourceManager.GetString("Sheet_FlowRateRibbonGroup", resourceCulture);
            }
        }
        
        public static string Sheet_Fonts {
            get {
                return ResourceManager.GetString("Sheet_Fonts", resourceCulture);
            }
        }
        
        public static string Sheet_Fonts_UseAsDefault {
            get {
                return ResourceManager.GetString("Sheet_Fonts_UseAsDefault", resourceCulture);
            }
        }
        
        public static string Sheet_Format_MaxTreeGatesDetail {
            get {
                return ResourceManager.GetString("Sheet_Format_MaxTreeGatesDetail", resourceCulture);
            }
        }
        
        public static string Sheet_Format_MaxTreeGatesWarning {
            get {
                return ResourceManager.GetString("Sheet_Format_MaxTreeGatesWarning", resourceCulture);
            }
        }
        
        public static string Sheet_Format_NormalizedStatistic {
            get {
                return ResourceManager.GetString("Sheet_Format_NormalizedStatistic", resourceCulture);
            }
        }
        
        public static string Sheet_Format_PageSizeInInches {
            get {
                return ResourceManager.GetString("Sheet_Format_PageSizeInInches", resourceCulture);
            }
        }
        
        public static string Sheet_Format_PageSizeInMillimeters {
            get {
                return ResourceManager.GetString("Sheet_Format_PageSizeInMillimeters", resourceCulture);
            }
        }
        
        public static string Sheet_Format_PageSizeWithDescription {
            get {
                return ResourceManager.GetString("Sheet_Format_PageSizeWithDescription", resourceCulture);
            }
        }
        
        public static string Sheet_Format_TransformDescriptionScale {
            get {
                return ResourceManager.GetString("Sheet_Format_TransformDescriptionScale", resourceCulture);
            }
        }
        
        public static string Sheet_Format_TransformNameDescription {
            get {
                return ResourceManager.GetString("Sheet_Format_TransformNameDescription", resourceCulture);
            }
        }
        
        public static string Sheet_Format_TransformNameDescriptionScale {
            get {
                return ResourceManager.GetString("Sheet_Format_TransformNameDescriptionScale", resourceCulture);
            }
        }
        
        public static string Sheet_Format_TransformNameScale {
            get {
                return ResourceManager.GetString("Sheet_Format_TransformNameScale", resourceCulture);
            }
        }
        
        public static string Sheet_FreehandTool {
            get {
                return ResourceManager.GetString("Sheet_FreehandTool", resourceCulture);
            }
        }
        
        public static string Sheet_GateAngleLabel {
            get {
                return ResourceManager.GetString("Sheet_GateAngleLabel", resourceCulture);
            }
        }
        
        public static string Sheet_GateHasDifferentColorsAcrossDataSets {
            get {
                return ResourceManager.GetString("Sheet_GateHasDifferentColorsAcrossDataSets", resourceCulture);
            }
        }
        
        public static string Sheet_GateMenu_ByCategory {
            get {
                return ResourceManager.GetString("Sheet_GateMenu_ByCategory", resourceCulture);
            }
        }
        
        public static string Sheet_GateMenu_DataSets {
            get {
                return ResourceManager.GetString("Sheet_GateMenu_DataSets", resourceCulture);
            }
        }
        
        public static string Sheet_GateMenu_Gates {
            get {
                return ResourceManager.GetString("Sheet_GateMenu_Gates", resourceCulture);
            }
        }
        
        public static string Sheet_GateMenu_RecentGates {
            get {
                return ResourceManager.GetString("Sheet_GateMenu_RecentGates", resourceCulture);
            }
        }
        
        public static string Sheet_GatesAddToBooleanTab {
            get {
                return ResourceManager.GetString("Sheet_GatesAddToBooleanTab", resourceCulture);
            }
        }
        
        public static string Sheet_GatesRibbonGroup {
            get {
                return ResourceManager.GetString("Sheet_GatesRibbonGroup", resourceCulture);
            }
        }
        
        public static string Sheet_GateStatLabel {
            get {
                return ResourceManager.GetString("Sheet_GateStatLabel", resourceCulture);
            }
        }
        
        public static string Sheet_GatesToolsTab {
            get {
                return ResourceManager.GetString("Sheet_GatesToolsTab", resourceCulture);
            }
        }
        
        public static string Sheet_GifAutoRepeat {
            get {
                return ResourceManager.GetString("Sheet_GifAutoRepeat", resourceCulture);
            }
        }
        
        public static string Sheet_GraphStyle {
            get {
                return ResourceManager.GetString("Sheet_GraphStyle", resourceCulture);
            }
        }
        
        public static string Sheet_GroupByDataSetHeader {
            get {
                return ResourceManager.GetString("Sheet_GroupByDataSetHeader", resourceCulture);
            }
        }
        
        public static string Sheet_GroupDataSet {
            get {
                return ResourceManager.GetString("Sheet_GroupDataSet", resourceCulture);
            }
        }
        
        public static string Sheet_GroupFreeform {
            get {
                return ResourceManager.GetString("Sheet_GroupFreeform", resourceCulture);
            }
        }
        
        public static string Sheet_GroupingRibbonGroup {
            get {
                return ResourceManager.GetString("Sheet_GroupingRibbonGroup", resourceCulture);
            }
        }
        
        public static string Sheet_HeightLabel {
            get {
                return ResourceManager.GetString("Sheet_HeightLabel", resourceCulture);
            }
        }
        
        public static string Sheet_HideAllRadarAxesActionDescription {
            get {
                return ResourceManager.GetString("Sheet_HideAllRadarAxesActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_HideEmptyStatRows {
            get {
                return ResourceManager.GetString("Sheet_HideEmptyStatRows", resourceCulture);
            }
        }
        
        public static string Sheet_HideRadarAxisActionDescription {
            get {
                return ResourceManager.GetString("Sheet_HideRadarAxisActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_HideStatistics {
            get {
                return ResourceManager.GetString("Sheet_HideStatistics", resourceCulture);
            }
        }
        
        public static string Sheet_HighQuality {
            get {
                return ResourceManager.GetString("Sheet_HighQuality", resourceCulture);
            }
        }
        
        public static string Sheet_HingedBottom {
            get {
                return ResourceManager.GetString("Sheet_HingedBottom", resourceCulture);
            }
        }
        
        public static string Sheet_HingedLeft {
            get {
                return ResourceManager.GetString("Sheet_HingedLeft", resourceCulture);
            }
        }
        
        public static string Sheet_HingedRight {
            get {
                return ResourceManager.GetString("Sheet_HingedRight", resourceCulture);
            }
        }
        
        public static string Sheet_HingedTop {
            get {
                return ResourceManager.GetString("Sheet_HingedTop", resourceCulture);
            }
        }
        
        public static string Sheet_HistogramDividerTool {
            get {
                return ResourceManager.GetString("Sheet_HistogramDividerTool", resourceCulture);
            }
        }
        
        public static string Sheet_HistogramOptions {
            get {
                return ResourceManager.GetString("Sheet_HistogramOptions", resourceCulture);
            }
        }
        
        public static string Sheet_HQuadTool {
            get {
                return ResourceManager.GetString("Sheet_HQuadTool", resourceCulture);
            }
        }
        
        public static string Sheet_ImagePathLabel {
            get {
                return ResourceManager.GetString("Sheet_ImagePathLabel", resourceCulture);
            }
        }
        
        public static string Sheet_ImageTooLargeError {
            get {
                return ResourceManager.GetString("Sheet_ImageTooLargeError", resourceCulture);
            }
        }
        
        public static string Sheet_ImageTooTallError {
            get {
                return ResourceManager.GetString("Sheet_ImageTooTallError", resourceCulture);
            }
        }
        
        public static string Sheet_ImageTooWideError {
            get {
                return ResourceManager.GetString("Sheet_ImageTooWideError", resourceCulture);
            }
        }
        
        public static string Sheet_InfoEvenRowColor {
            get {
                return ResourceManager.GetString("Sheet_InfoEvenRowColor", resourceCulture);
            }
        }
        
        public static string Sheet_InfoOddRowColor {
            get {
                return ResourceManager.GetString("Sheet_InfoOddRowColor", resourceCulture);
            }
        }
        
        public static string Sheet_InfoPlotOptionsHeader {
            get {
                return ResourceManager.GetString("Sheet_InfoPlotOptionsHeader", resourceCulture);
            }
        }
        
        public static string Sheet_InfoPlotShowBorderLabel {
            get {
                return ResourceManager.GetString("Sheet_InfoPlotShowBorderLabel", resourceCulture);
            }
        }
        
        public static string Sheet_InfoPlotShowConfigurationLabel {
            get {
                return ResourceManager.GetString("Sheet_InfoPlotShowConfigurationLabel", resourceCulture);
            }
        }
        
        public static string Sheet_Information_AllDataSets {
            get {
                return ResourceManager.GetString("Sheet_Information_AllDataSets", resourceCulture);
            }
        }
        
        public static string Sheet_InformationAddKeywordsMenuTitle {
            get {
                return ResourceManager.GetString("Sheet_InformationAddKeywordsMenuTitle", resourceCulture);
            }
        }
        
        public static string Sheet_InformationAddStatisticMenuTitle {
            get {
                return ResourceManager.GetString("Sheet_InformationAddStatisticMenuTitle", resourceCulture);
            }
        }
        
        public static string Sheet_InformationCsvDefaultFileNameRoot {
            get {
                return ResourceManager.GetString("Sheet_InformationCsvDefaultFileNameRoot", resourceCulture);
            }
        }
        
        public static string Sheet_InformationDataSelection {
            get {
                return ResourceManager.GetString("Sheet_InformationDataSelection", resourceCulture);
            }
        }
        
        public static string Sheet_InformationFilterKeywordsAssistiveText {
            get {
                return ResourceManager.GetString("Sheet_InformationFilterKeywordsAssistiveText", resourceCulture);
            }
        }
        
        public static string Sheet_InformationNoKeywordsFoundText {
            get {
                return ResourceManager.GetString("Sheet_InformationNoKeywordsFoundText", resourceCulture);
            }
        }
        
        public static string Sheet_InformationOptionsTitle {
            get {
                return ResourceManager.GetString("Sheet_InformationOptionsTitle", resourceCulture);
            }
        }
        
        public static string Sheet_InformationRowNameParameter {
            get {
                return ResourceManager.GetString("Sheet_InformationRowNameParameter", resourceCulture);
            }
        }
        
        public static string Sheet_InformationRowValueParameter {
            get {
                return ResourceManager.GetString("Sheet_InformationRowValueParameter", resourceCulture);
            }
        }
        
        public static string Sheet_InformationSheetCsvDefaultFileNameRoot {
            get {
                return ResourceManager.GetString("Sheet_InformationSheetCsvDefaultFileNameRoot", resourceCulture);
            }
        }
        
        public static string Sheet_InformationShowBothLabel {
            get {
                return ResourceManager.GetString("Sheet_InformationShowBothLabel", resourceCulture);
            }
        }
        
        public static string Sheet_InformationShowDescriptionLabel {
            get {
                return ResourceManager.GetString("Sheet_InformationShowDescriptionLabel", resourceCulture);
            }
        }
        
        public static string Sheet_InformationShowKeywordLabel {
            get {
                return ResourceManager.GetString("Sheet_InformationShowKeywordLabel", resourceCulture);
            }
        }
        
        public static string Sheet_InformationTableRadialNoRowsError {
            get {
                return ResourceManager.GetString("Sheet_InformationTableRadialNoRowsError", resourceCulture);
            }
        }
        
        public static string Sheet_InformationTableRadialNoSelectionError {
            get {
                return ResourceManager.GetString("Sheet_InformationTableRadialNoSelectionError", resourceCulture);
            }
        }
        
        public static string Sheet_InputDataSet {
            get {
                return ResourceManager.GetString("Sheet_InputDataSet", resourceCulture);
            }
        }
        
        public static string Sheet_InputGate {
            get {
                return ResourceManager.GetString("Sheet_InputGate", resourceCulture);
            }
        }
        
        public static string Sheet_InputGate_Error {
            get {
                return ResourceManager.GetString("Sheet_InputGate_Error", resourceCulture);
            }
        }
        
        public static string Sheet_Item_CytoSettings_BasicInfo_Date {
            get {
                return ResourceManager.GetString("Sheet_Item_CytoSettings_BasicInfo_Date", resourceCulture);
            }
        }
        
        public static string Sheet_Item_CytoSettings_BasicInfo_Instrument {
            get {
                return ResourceManager.GetString("Sheet_Item_CytoSettings_BasicInfo_Instrument", resourceCulture);
            }
        }
        
        public static string Sheet_Item_CytoSettings_BasicInfo_UnknownDate {
            get {
                return ResourceManager.GetString("Sheet_Item_CytoSettings_BasicInfo_UnknownDate", resourceCulture);
            }
        }
        
        public static string Sheet_Item_CytoSettings_BasicInfo_UnknownInstrument {
            get {
                return ResourceManager.GetString("Sheet_Item_CytoSettings_BasicInfo_UnknownInstrument", resourceCulture);
            }
        }
        
        public static string Sheet_LayerConfiguration {
            get {
                return ResourceManager.GetString("Sheet_LayerConfiguration", resourceCulture);
            }
        }
        
        public static string Sheet_LayerVisible {
            get {
                return ResourceManager.GetString("Sheet_LayerVisible", resourceCulture);
            }
        }
        
        public static string Sheet_LayoutRibbonGroup {
            get {
                return ResourceManager.GetString("Sheet_LayoutRibbonGroup", resourceCulture);
            }
        }
        
        public static string Sheet_LeafGates {
            get {
                return ResourceManager.GetString("Sheet_LeafGates", resourceCulture);
            }
        }
        
        public static string Sheet_LeftMargin {
            get {
                return ResourceManager.GetString("Sheet_LeftMargin", resourceCulture);
            }
        }
        
        public static string Sheet_LegendCompoundAddAllGatesDescription {
            get {
                return ResourceManager.GetString("Sheet_LegendCompoundAddAllGatesDescription", resourceCulture);
            }
        }
        
        public static string Sheet_LegendCompoundRemoveAllGatesDescription {
            get {
                return ResourceManager.GetString("Sheet_LegendCompoundRemoveAllGatesDescription", resourceCulture);
            }
        }
        
        public static string Sheet_LegendPlot_AllGateLogic {
            get {
                return ResourceManager.GetString("Sheet_LegendPlot_AllGateLogic", resourceCulture);
            }
        }
        
        public static string Sheet_LegendPlot_AllGateName {
            get {
                return ResourceManager.GetString("Sheet_LegendPlot_AllGateName", resourceCulture);
            }
        }
        
        public static string Sheet_LegendPlotOrder_Alphabetical {
            get {
                return ResourceManager.GetString("Sheet_LegendPlotOrder_Alphabetical", resourceCulture);
            }
        }
        
        public static string Sheet_LegendPlotOrder_ColorPrecedence {
            get {
                return ResourceManager.GetString("Sheet_LegendPlotOrder_ColorPrecedence", resourceCulture);
            }
        }
        
        public static string Sheet_LegendPlotOrder_Hierarchical {
            get {
                return ResourceManager.GetString("Sheet_LegendPlotOrder_Hierarchical", resourceCulture);
            }
        }
        
        public static string Sheet_LegendPlotOrderHeader {
            get {
                return ResourceManager.GetString("Sheet_LegendPlotOrderHeader", resourceCulture);
            }
        }
        
        public static string Sheet_LegendShowAllGate {
            get {
                return ResourceManager.GetString("Sheet_LegendShowAllGate", resourceCulture);
            }
        }
        
        public static string Sheet_LegendShowLogicLabel {
            get {
                return ResourceManager.GetString("Sheet_LegendShowLogicLabel", resourceCulture);
            }
        }
        
        public static string Sheet_Line {
            get {
                return ResourceManager.GetString("Sheet_Line", resourceCulture);
            }
        }
        
        public static string Sheet_Linear {
            get {
                return ResourceManager.GetString("Sheet_Linear", resourceCulture);
            }
        }
        
        public static string Sheet_LinearTool {
            get {
                return ResourceManager.GetString("Sheet_LinearTool", resourceCulture);
            }
        }
        
        public static string Sheet_LineGraph {
            get {
                return ResourceManager.GetString("Sheet_LineGraph", resourceCulture);
            }
        }
    }
}
