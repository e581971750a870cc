namespace SELRODEX.Kaluza.UI.Properties {
    public partial class Resources {
        
        public static string Common_StatisticsData {
            get {
                return ResourceManager.GetString("Common_StatisticsData", resourceCulture);
            }
        }
        
        public static string Common_StatsPlot {
            get {
                return ResourceManager.GetString("Common_StatsPlot", resourceCulture);
            }
        }
        
        public static string Common_StatsPlot_Plural {
            get {
                return ResourceManager.GetString("Common_StatsPlot_Plural", resourceCulture);
            }
        }
        
        public static string Common_Success {
            get {
                return ResourceManager.GetString("Common_Success", resourceCulture);
            }
        }
        
        public static string Common_TextItem {
            get {
                return ResourceManager.GetString("Common_TextItem", resourceCulture);
            }
        }
        
        public static string Common_TextItem_Plural {
            get {
                return ResourceManager.GetString("Common_TextItem_Plural", resourceCulture);
            }
        }
        
        public static string Common_ToolTip_Disabled_PrintAllSheets {
            get {
                return ResourceManager.GetString("Common_ToolTip_Disabled_PrintAllSheets", resourceCulture);
            }
        }
        
        public static string Common_ToolTip_Disabled_PrintReportSheets {
            get {
                return ResourceManager.GetString("Common_ToolTip_Disabled_PrintReportSheets", resourceCulture);
            }
        }
        
        public static string Common_TreeGate {
            get {
                return ResourceManager.GetString("Common_TreeGate", resourceCulture);
            }
        }
        
        public static string Common_TreePlot {
            get {
                return ResourceManager.GetString("Common_TreePlot", resourceCulture);
            }
        }
        
        public static string Common_TreePlot_Plural {
            get {
                return ResourceManager.GetString("Common_TreePlot_Plural", resourceCulture);
            }
        }
        
        public static string Common_UnauthorizedAccessMessage {
            get {
                return ResourceManager.GetString("Common_UnauthorizedAccessMessage", resourceCulture);
            }
        }
        
        public static string Common_Ungated {
            get {
                return ResourceManager.GetString("Common_Ungated", resourceCulture);
            }
        }
        
        public static string Common_WhatWouldYouLikeToDo {
            get {
                return ResourceManager.GetString("Common_WhatWouldYouLikeToDo", resourceCulture);
            }
        }
        
        public static string Common_Yes {
            get {
                return ResourceManager.GetString("Common_Yes", resourceCulture);
            }
        }
        
        public static string Compensation_AdjustSpilloverOnPlotsTooltip {
            get {
                return ResourceManager.GetString("Compensation_AdjustSpilloverOnPlotsTooltip", resourceCulture);
            }
        }
        
        public static string Compensation_AssignmentInstructionText {
            get {
                return ResourceManager.GetString("Compensation_AssignmentInstructionText", resourceCulture);
            }
        }
        
        public static string Compensation_AutoFluorescenceHeader {
            get {
                return ResourceManager.GetString("Compensation_AutoFluorescenceHeader", resourceCulture);
            }
        }
        
        public static string Compensation_CalculatedText {
            get {
                return ResourceManager.GetString("Compensation_CalculatedText", resourceCulture);
            }
        }
        
        public static string Compensation_ClearTooltip {
            get {
                return ResourceManager.GetString("Compensation_ClearTooltip", resourceCulture);
            }
        }
        
        public static string Compensation_CloseCopyTooltip {
            get {
                return ResourceManager.GetString("Compensation_CloseCopyTooltip", resourceCulture);
            }
        }
        
        public static string Compensation_CopyToDataSetsHeader {
            get {
                return ResourceManager.GetString("Compensation_CopyToDataSetsHeader", resourceCulture);
            }
        }
        
        public static string Compensation_CopyTooltip {
            get {
                return ResourceManager.GetString("Compensation_CopyTooltip", resourceCulture);
            }
        }
        
        public static string Compensation_ErrorPanelHeaderCollapsed {
            get {
                return ResourceManager.GetString("Compensation_ErrorPanelHeaderCollapsed", resourceCulture);
            }
        }
        
        public static string Compensation_ErrorPanelHeaderExpanded {
            get {
                return ResourceManager.GetString("Compensation_ErrorPanelHeaderExpanded", resourceCulture);
            }
        }
        
        public static string Compensation_HideAutoFluorescenceTooltip {
            get {
                return ResourceManager.GetString("Compensation_HideAutoFluorescenceTooltip", resourceCulture);
            }
        }
        
        public static string Compensation_HideSpilloverOnPlotsTooltip {
            get {
                return ResourceManager.GetString("Compensation_HideSpilloverOnPlotsTooltip", resourceCulture);
            }
        }
        
        public static string Compensation_LinkCompensationTooltip {
            get {
                return ResourceManager.GetString("Compensation_LinkCompensationTooltip", resourceCulture);
            }
        }
        
        public static string Compensation_LinkedComboBoxText {
            get {
                return ResourceManager.GetString("Compensation_LinkedComboBoxText", resourceCulture);
            }
        }
        
        public static string Compensation_NoParametersText {
            get {
                return ResourceManager.GetString("Compensation_NoParametersText", resourceCulture);
            }
        }
        
        public static string Compensation_OpenTooltip {
            get {
                return ResourceManager.GetString("Compensation_OpenTooltip", resourceCulture);
            }
        }
        
        public static string Compensation_RecalculateToolTip {
            get {
                return ResourceManager.GetString("Compensation_RecalculateToolTip", resourceCulture);
            }
        }
        
        public static string Compensation_SaveTooltip {
            get {
                return ResourceManager.GetString("Compensation_SaveTooltip", resourceCulture);
            }
        }
        
        public static string Compensation_ShowAutoFluorescenceTooltip {
            get {
                return ResourceManager.GetString("Compensation_ShowAutoFluorescenceTooltip", resourceCulture);
            }
        }
        
        public static string Compensation_UnlinkCompensationTooltip {
            get {
                return ResourceManager.GetString("Compensation_UnlinkCompensationTooltip", resourceCulture);
            }
        }
        
        public static string Compensation_VerificationText {
            get {
                return ResourceManager.GetString("Compensation_VerificationText", resourceCulture);
            }
        }
        
        public static string CompensationAlgorithm_PositiveNegative {
            get {
                return ResourceManager.GetString("CompensationAlgorithm_PositiveNegative", resourceCulture);
            }
        }
        
        public static string CompensationAlgorithm_PositiveOnly {
            get {
                return ResourceManager.GetString("CompensationAlgorithm_PositiveOnly", resourceCulture);
            }
        }
        
        public static string CompensationAlgorithm_PositiveWithAutofluorescence {
            get {
                return ResourceManager.GetString("CompensationAlgorithm_PositiveWithAutofluorescence", resourceCulture);
            }
        }
        
        public static string ComponentType_Autofluorescence {
            get {
                return ResourceManager.GetString("ComponentType_Autofluorescence", resourceCulture);
            }
        }
        
        public static string ComponentType_None {
            get {
                return ResourceManager.GetString("ComponentType_None", resourceCulture);
            }
        }
        
        public static string ComponentType_Verification {
            get {
                return ResourceManager.GetString("ComponentType_Verification", resourceCulture);
            }
        }
        
        public static string Confirm_Dialog_Title {
            get {
                return ResourceManager.GetString("Confirm_Dialog_Title", resourceCulture);
            }
        }
        
        public static string CopyingAnimationText {
            get {
                return ResourceManager.GetString("CopyingAnimationText", resourceCulture);
            }
        }
        
        public static string CopyPane_CancelText {
            get {
                return ResourceManager.GetString("CopyPane_CancelText", resourceCulture);
            }
        }
        
        public static string CopyPane_CopyText {
            get {
                return ResourceManager.GetString("CopyPane_CopyText", resourceCulture);
            }
        }
        
        public static string CopyPane_SelectAllText {
            get {
                return ResourceManager.GetString("CopyPane_SelectAllText", resourceCulture);
            }
        }
        
        public static string CopyPane_SelectNoneText {
            get {
                return ResourceManager.GetString("CopyPane_SelectNoneText", resourceCulture);
            }
        }
        
        public static string CopyToDataSetsAction_Description {
            get {
                return ResourceManager.GetString("CopyToDataSetsAction_Description", resourceCulture);
            }
        }
        
        public static string CreateCompensationProtocolAction_CouldNotCreateSheetError {
            get {
                return ResourceManager.GetString("CreateCompensationProtocolAction_CouldNotCreateSheetError", resourceCulture);
            }
        }
        
        public static string CreateCompensationProtocolAction_Description {
            get {
                return ResourceManager.GetString("CreateCompensationProtocolAction_Description", resourceCulture);
            }
        }
        
        public static string CreateCompensationProtocolAction_NameTooLongError {
            get {
                return ResourceManager.GetString("CreateCompensationProtocolAction_NameTooLongError", resourceCulture);
            }
        }
        
        public static string CreatePlotForGateActionDescription {
            get {
                return ResourceManager.GetString("CreatePlotForGateActionDescription", resourceCulture);
            }
        }
        
        public static string Customized_Parameter_Invalid_Status {
            get {
                return ResourceManager.GetString("Customized_Parameter_Invalid_Status", resourceCulture);
            }
        }
        
        public static string Customized_Parameter_Valid_Status {
            get {
                return ResourceManager.GetString("Customized_Parameter_Valid_Status", resourceCulture);
            }
        }
        
        public static string CytoSettings_Configuration_Discriminator {
            get {
                return ResourceManager.GetString("CytoSettings_Configuration_Discriminator", resourceCulture);
            }
        }
        
        public static string CytoSettings_Configuration_Discriminator_OFF {
            get {
                return ResourceManager.GetString("CytoSettings_Configuration_Discriminator_OFF", resourceCulture);
            }
        }
        
        public static string CytoSettings_Configuration_Gain {
            get {
                return ResourceManager.GetString("CytoSettings_Configuration_Gain", resourceCulture);
            }
        }
        
        public static string CytoSettings_Configuration_No_Value {
            get {
                return ResourceManager.GetString("CytoSettings_Configuration_No_Value", resourceCulture);
            }
        }
        
        public static string CytoSettings_Configuration_Voltage {
            get {
                return ResourceManager.GetString("CytoSettings_Configuration_Voltage", resourceCulture);
            }
        }
        
        public static string CytoSettings_Display_Page_Compensation {
            get {
                return ResourceManager.GetString("CytoSettings_Display_Page_Compensation", resourceCulture);
            }
        }
        
        public static string CytoSettings_Display_Page_Configuration {
            get {
                return ResourceManager.GetString("CytoSettings_Display_Page_Configuration", resourceCulture);
            }
        }
        
        public static string CytoSettings_Display_Page_Cytometer {
            get {
                return ResourceManager.GetString("CytoSettings_Display_Page_Cytometer", resourceCulture);
            }
        }
        
        public static string CytoSettings_Display_Page_DataSet {
            get {
                return ResourceManager.GetString("CytoSettings_Display_Page_DataSet", resourceCulture);
            }
        }
        
        public static string CytoSettings_Display_Page_Date {
            get {
                return ResourceManager.GetString("CytoSettings_Display_Page_Date", resourceCulture);
            }
        }
        
        public static string CytoSettings_Display_Table_Option {
            get {
                return ResourceManager.GetString("CytoSettings_Display_Table_Option", resourceCulture);
            }
        }
        
        public static string CytoSettings_Display_Title_Option {
            get {
                return ResourceManager.GetString("CytoSettings_Display_Title_Option", resourceCulture);
            }
        }
        
        public static string DeleteInformationFromLISPreviewAction {
            get {
                return ResourceManager.GetString("DeleteInformationFromLISPreviewAction", resourceCulture);
            }
        }
        
        public static string DeleteKeyWordFromLISPreviewAction {
            get {
                return ResourceManager.GetString("DeleteKeyWordFromLISPreviewAction", resourceCulture);
            }
        }
        
        public static string DeletePlotFromLISPreviewAction {
            get {
                return ResourceManager.GetString("DeletePlotFromLISPreviewAction", resourceCulture);
            }
        }
        
        public static string DeleteStatisticsFromLISAction {
            get {
                return ResourceManager.GetString("DeleteStatisticsFromLISAction", resourceCulture);
            }
        }
        
        public static string Density_CustomerColor_End {
            get {
                return ResourceManager.GetString("Density_CustomerColor_End", resourceCulture);
            }
        }
        
        public static string Density_CustomerColor_Start {
            get {
                return ResourceManager.GetString("Density_CustomerColor_Start", resourceCulture);
            }
        }
        
        public static string DoAxisPanActionDescription {
            get {
                return ResourceManager.GetString("DoAxisPanActionDescription", resourceCulture);
            }
        }
        
        public static string DoControlAssignment_CouldNotIdentify {
            get {
                return ResourceManager.GetString("DoControlAssignment_CouldNotIdentify", resourceCulture);
            }
        }
        
        public static string DoControlAssignment_NoDetectorsError {
            get {
                return ResourceManager.GetString("DoControlAssignment_NoDetectorsError", resourceCulture);
            }
        }
        
        public static string DoControlAssignment_NoEventDataError {
            get {
                return ResourceManager.GetString("DoControlAssignment_NoEventDataError", resourceCulture);
            }
        }
        
        public static string DoControlAssignment_UnableToProcessError {
            get {
                return ResourceManager.GetString("DoControlAssignment_UnableToProcessError", resourceCulture);
            }
        }
        
        public static string DoControlAssignmentAction_Description {
            get {
                return ResourceManager.GetString("DoControlAssignmentAction_Description", resourceCulture);
            }
        }
        
        public static string Edit_Parameter_List_Delete {
            get {
                return ResourceManager.GetString("Edit_Parameter_List_Delete", resourceCulture);
            }
        }
        
        public static string Edit_Parameter_List_Description {
            get {
                return ResourceManager.GetString("Edit_Parameter_List_Description", resourceCulture);
            }
        }
        
        public static string Edit_Parameter_List_Edit {
            get {
                return ResourceManager.GetString("Edit_Parameter_List_Edit", resourceCulture);
            }
        }
        
        public static string Edit_Parameter_List_Formular {
            get {
                return ResourceManager.GetString("Edit_Parameter_List_Formular", resourceCulture);
            }
        }
        
        public static string Edit_Parameter_List_New {
            get {
                return ResourceManager.GetString("Edit_Parameter_List_New", resourceCulture);
            }
        }
        
        public static string Edit_Parameter_List_Ok {
            get {
                return ResourceManager.GetString("Edit_Parameter_List_Ok", resourceCulture);
            }
        }
        
        public static string Edit_Parameter_List_Parameter {
            get {
                return ResourceManager.GetString("Edit_Parameter_List_Parameter", resourceCulture);
            }
        }
        
        public static string Edit_Parameter_List_Status {
            get {
                return ResourceManager.GetString("Edit_Parameter_List_Status", resourceCulture);
            }
        }
        
        public static string EditLoadedParameters_Instructions {
            get {
                return ResourceManager.GetString("EditLoadedParameters_Instructions", resourceCulture);
            }
        }
        
        public static string EditLoadedParameters_LoadAll {
            get {
                return ResourceManager.GetString("EditLoadedParameters_LoadAll", resourceCulture);
            }
        }
        
        public static string EditLoadedParameters_LoadedHeader {
            get {
                return ResourceManager.GetString("EditLoadedParameters_LoadedHeader", resourceCulture);
            }
        }
        
        public static string EditLoadedParameters_NumberLoadedFormat {
            get {
                return ResourceManager.GetString("EditLoadedParameters_NumberLoadedFormat", resourceCulture);
            }
        }
        
        public static string EditLoadedParameters_ParameterNameLabel {
            get {
                return ResourceManager.GetString("EditLoadedParameters_ParameterNameLabel", resourceCulture);
            }
        }
        
        public static string EditLoadedParameters_Search {
            get {
                return ResourceManager.GetString("EditLoadedParameters_Search", resourceCulture);
            }
        }
        
        public static string EditLoadedParameters_Title {
            get {
                return ResourceManager.GetString("EditLoadedParameters_Title", resourceCulture);
            }
        }
        
        public static string EditLoadedParameters_UnloadArea {
            get {
                return ResourceManager.GetString("EditLoadedParameters_UnloadArea", resourceCulture);
            }
        }
        
        public static string EditLoadedParameters_UnloadHeight {
            get {
                return ResourceManager.GetString("EditLoadedParameters_UnloadHeight", resourceCulture);
            }
        }
        
        public static string EditLoadedParameters_UnloadUnknown {
            get {
                return ResourceManager.GetString("EditLoadedParameters_UnloadUnknown", resourceCulture);
            }
        }
        
        public static string EditLoadedParameters_UnloadWidth {
            get {
                return ResourceManager.GetString("EditLoadedParameters_UnloadWidth", resourceCulture);
            }
        }
        
        public static string EditPage_ExportCellCycleResults {
            get {
                return ResourceManager.GetString("EditPage_ExportCellCycleResults", resourceCulture);
            }
        }
        
        public static string EditPage_InfoExPlot_PasteFromSpreadsheet {
            get {
                return ResourceManager.GetString("EditPage_InfoExPlot_PasteFromSpreadsheet", resourceCulture);
            }
        }
        
        public static string EnumLabel_BinScale_Count {
            get {
                return ResourceManager.GetString("EnumLabel_BinScale_Count", resourceCulture);
            }
        }
        
        public static string EnumLabel_BinScale_Percent {
            get {
                return ResourceManager.GetString("EnumLabel_BinScale_Percent", resourceCulture);
            }
        }
        
        public static string EnumLabel_BinScale_PercentMax {
            get {
                return ResourceManager.GetString("EnumLabel_BinScale_PercentMax", resourceCulture);
            }
        }
        
        public static string EnumLabel_ColorBandMode_Contour {
            get {
                return ResourceManager.GetString("EnumLabel_ColorBandMode_Contour", resourceCulture);
            }
        }
        
        public static string EnumLabel_ColorBandMode_ContourDensity {
            get {
                return ResourceManager.GetString("EnumLabel_ColorBandMode_ContourDensity", resourceCulture);
            }
        }
        
        public static string EnumLabel_ColorBandMode_ContourOutliers {
            get {
                return ResourceManager.GetString("EnumLabel_ColorBandMode_ContourOutliers", resourceCulture);
            }
        }
        
        public static string EnumLabel_ColorBandMode_Density {
            get {
                return ResourceManager.GetString("EnumLabel_ColorBandMode_Density", resourceCulture);
            }
        }
        
        public static string EnumLabel_ColoringMode_Banded {
            get {
                return ResourceManager.GetString("EnumLabel_ColoringMode_Banded", resourceCulture);
            }
        }
        
        public static string EnumLabel_ColoringMode_Event {
            get {
                return ResourceManager.GetString("EnumLabel_ColoringMode_Event", resourceCulture);
            }
        }
        
        public static string EnumLabel_ColoringMode_Solid {
            get {
                return ResourceManager.GetString("EnumLabel_ColoringMode_Solid", resourceCulture);
            }
        }
        
        public static string EnumLabel_DateTimeFormat_LongDate {
            get {
                return ResourceManager.GetString("EnumLabel_DateTimeFormat_LongDate", resourceCulture);
            }
        }
        
        public static string EnumLabel_DateTimeFormat_LongDateTime {
            get {
                return ResourceManager.GetString("EnumLabel_DateTimeFormat_LongDateTime", resourceCulture);
            }
        }
        
        public static string EnumLabel_DateTimeFormat_ShortDate {
            get {
                return ResourceManager.GetString("EnumLabel_DateTimeFormat_ShortDate", resourceCulture);
            }
        }
        
        public static string EnumLabel_DateTimeFormat_ShortDateTime {
            get {
                return ResourceManager.GetString("EnumLabel_DateTimeFormat_ShortDateTime", resourceCulture);
            }
        }
        
        public static string EnumLabel_DateTimeFormat_Time {
            get {
                return ResourceManager.GetString("EnumLabel_DateTimeFormat_Time", resourceCulture);
            }
        }
        
        public static string EnumLabel_FitStyle_Fit {
            get {
                return ResourceManager.GetString("EnumLabel_FitStyle_Fit", resourceCulture);
            }
        }
        
        public static string EnumLabel_FitStyle_MaintainAspectRatio {
            get {
                return ResourceManager.GetString("EnumLabel_FitStyle_MaintainAspectRatio", resourceCulture);
            }
        }
        
        public static string EnumLabel_GroupingMode_DataSet {
            get {
                return ResourceManager.GetString("EnumLabel_GroupingMode_DataSet", resourceCulture);
            }
        }
        
        public static string EnumLabel_GroupingMode_Freeform {
            get {
                return ResourceManager.GetString("EnumLabel_GroupingMode_Freeform", resourceCulture);
            }
        }
        
        public static string EnumLabel_ImageSize_Size1024 {
            get {
                return ResourceManager.GetString("EnumLabel_ImageSize_Size1024", resourceCulture);
            }
        }
        
        public static string EnumLabel_ImageSize_Size128 {
            get {
                return ResourceManager.GetString("EnumLabel_ImageSize_Size128", resourceCulture);
            }
        }
        
        public static string EnumLabel_ImageSize_Size2048 {
            get {
                return ResourceManager.GetString("EnumLabel_ImageSize_Size2048", resourceCulture);
            }
        }
        
        public static string EnumLabel_ImageSize_Size256 {
            get {
                return ResourceManager.GetString("EnumLabel_ImageSize_Size256", resourceCulture);
            }
        }
        
        public static string EnumLabel_ImageSize_Size512 {
            get {
                return ResourceManager.GetString("EnumLabel_ImageSize_Size512", resourceCulture);
            }
        }
        
        public static string EnumLabel_PageNumberFormat_CurrentPageOnly {
            get {
                return ResourceManager.GetString("EnumLabel_PageNumberFormat_CurrentPageOnly", resourceCulture);
            }
        }
        
        public static string EnumLabel_PageNumberFormat_Long {
            get {
                return ResourceManager.GetString("EnumLabel_PageNumberFormat_Long", resourceCulture);
            }
        }
        
        public static string EnumLabel_PageNumberFormat_Short {
            get {
                return ResourceManager.GetString("EnumLabel_PageNumberFormat_Short", resourceCulture);
            }
        }
        
        public static string EnumLabel_TransformationType_Linear {
            get {
                return ResourceManager.GetString("EnumLabel_TransformationType_Linear", resourceCulture);
            }
        }
        
        public static string EnumLabel_TransformationType_Log {
            get {
                return ResourceManager.GetString("EnumLabel_TransformationType_Log", resourceCulture);
            }
        }
        
        public static string EnumLabel_TransformationType_Logicle {
            get {
                return ResourceManager.GetString("EnumLabel_TransformationType_Logicle", resourceCulture);
            }
        }
        
        public static string ErrorValue {
            get {
                return ResourceManager.GetString("ErrorValue", resourceCulture);
            }
        }
        
        public static string ExceptionLogTitle {
            get {
                return ResourceManager.GetString("ExceptionLogTitle", resourceCulture);
            }
        }
        
        public static string Export_CellCycleAllEvents {
            get {
                return ResourceManager.GetString("Export_CellCycleAllEvents", resourceCulture);
            }
        }
        
        public static string Export_CellCycleCV {
            get {
                return ResourceManager.GetString("Export_CellCycleCV", resourceCulture);
            }
        }
        
        public static string Export_CellCycleG1Mean {
            get {
                return ResourceManager.GetString("Export_CellCycleG1Mean", resourceCulture);
            }
        }
        
        public static string Export_CellCycleG1Percentage {
            get {
                return ResourceManager.GetString("Export_CellCycleG1Percentage", resourceCulture);
            }
        }
        
        public static string Export_CellCycleG2G1Ratio {
            get {
                return ResourceManager.GetString("Export_CellCycleG2G1Ratio", resourceCulture);
            }
        }
        
        public static string Export_CellCycleG2Mean {
            get {
                return ResourceManager.GetString("Export_CellCycleG2Mean", resourceCulture);
            }
        }
        
        public static string Export_CellCycleG2Percentage {
            get {
                return ResourceManager.GetString("Export_CellCycleG2Percentage", resourceCulture);
            }
        }
        
        public static string Export_CellCycleSPercentage {
            get {
                return ResourceManager.GetString("Export_CellCycleSPercentage", resourceCulture);
            }
        }
        
        public static string Export_CellDiploid {
            get {
                return ResourceManager.GetString("Export_CellDiploid", resourceCulture);
            }
        }
        
        public static string ExportEventData_DialogTitle {
            get {
                return ResourceManager.GetString("ExportEventData_DialogTitle", resourceCulture);
            }
        }
        
        public static string ExportHistogramData_InputGateName {
            get {
                return ResourceManager.GetString("ExportHistogramData_InputGateName", resourceCulture);
            }
        }
        
        public static string ExportHistogramData_ParameterName {
            get {
                return ResourceManager.GetString("ExportHistogramData_ParameterName", resourceCulture);
            }
        }
        
        public static string ExportHistogramData_TotalBinData {
            get {
                return ResourceManager.GetString("ExportHistogramData_TotalBinData", resourceCulture);
            }
        }
        
        public static string ExportPDF_AllDownTooltip {
            get {
                return ResourceManager.GetString("ExportPDF_AllDownTooltip", resourceCulture);
            }
        }
        
        public static string ExportPDF_AllUpTooltip {
            get {
                return ResourceManager.GetString("ExportPDF_AllUpTooltip", resourceCulture);
            }
        }
        
        public static string ExportPDF_DownTooltip {
            get {
                return ResourceManager.GetString("ExportPDF_DownTooltip", resourceCulture);
            }
        }
        
        public static string ExportPDF_UPTooltip {
            get {
                return ResourceManager.GetString("ExportPDF_UPTooltip", resourceCulture);
            }
        }
        
        public static string ExportPDF_WindowTitle {
            get {
                return ResourceManager.GetString("ExportPDF_WindowTitle", resourceCulture);
            }
        }
        
        public static string File_Titile {
            get {
                return ResourceManager.GetString("File_Titile", resourceCulture);
            }
        }
        
        public static string FlowRate_High {
            get {
                return ResourceManager.GetString("FlowRate_High", resourceCulture);
            }
        }
        
        public static string FlowRate_HighToolTip {
            get {
                return ResourceManager.GetString("FlowRate_HighToolTip", resourceCulture);
            }
        }
        
        public static string FlowRate_Low {
            get {
                return ResourceManager.GetString("FlowRate_Low", resourceCulture);
            }
        }
        
        public static string FlowRate_LowToolTip {
            get {
                return ResourceManager.GetString("FlowRate_LowToolTip", resourceCulture);
            }
        }
        
        public static string FlowRate_Medium {
            get {
                return ResourceManager.GetString("FlowRate_Medium", resourceCulture);
            }
        }
        
        public static string FlowRate_MediumToolTip {
            get {
                return ResourceManager.GetString("FlowRate_MediumToolTip", resourceCulture);
            }
        }
        
        public static string Hardware_Detector {
            get {
                return ResourceManager.GetString("Hardware_Detector", resourceCulture);
            }
        }
        
        public static string Hardware_Discriminator {
            get {
                return ResourceManager.GetString("Hardware_Discriminator", resourceCulture);
            }
        }
        
        public static string Hardware_Discriminator_Error {
            get {
                return ResourceManager.GetString("Hardware_Discriminator_Error", resourceCulture);
            }
        }
        
        public static string Hardware_EnableAllDetectors {
            get {
                return ResourceManager.GetString("Hardware_EnableAllDetectors", resourceCulture);
            }
        }
        
        public static string Hardware_Gain {
            get {
                return ResourceManager.GetString("Hardware_Gain", resourceCulture);
            }
        }
        
        public static string Hardware_Gain_Error {
            get {
                return ResourceManager.GetString("Hardware_Gain_Error", resourceCulture);
            }
        }
        
        public static string Hardware_Measurements {
            get {
                return ResourceManager.GetString("Hardware_Measurements", resourceCulture);
            }
        }
        
        public static string Hardware_Measurements_AcquiringTip {
            get {
                return ResourceManager.GetString("Hardware_Measurements_AcquiringTip", resourceCulture);
            }
        }
        
        public static string Hardware_NoDiscriminator {
            get {
                return ResourceManager.GetString("Hardware_NoDiscriminator", resourceCulture);
            }
        }
        
        public static string Hardware_Not_Supported {
            get {
                return ResourceManager.GetString("Hardware_Not_Supported", resourceCulture);
            }
        }
        
        public static string Hardware_Not_SupportedTooltip {
            get {
                return ResourceManager.GetString("Hardware_Not_SupportedTooltip", resourceCulture);
            }
        }
        
        public static string Hardware_ParticleSize {
            get {
                return ResourceManager.GetString("Hardware_ParticleSize", resourceCulture);
            }
        }
        
        public static string Hardware_ParticleSize_Large {
            get {
                return ResourceManager.GetString("Hardware_ParticleSize_Large", resourceCulture);
            }
        }
        
        public static string Hardware_ParticleSize_LargeToolTip {
            get {
                return ResourceManager.GetString("Hardware_ParticleSize_LargeToolTip", resourceCulture);
            }
        }
        
        public static string Hardware_ParticleSize_Small {
            get {
                return ResourceManager.GetString("Hardware_ParticleSize_Small", resourceCulture);
            }
        }
        
        public static string Hardware_ParticleSize_SmallToolTip {
            get {
                return ResourceManager.GetString("Hardware_ParticleSize_SmallToolTip", resourceCulture);
            }
        }
        
        public static string Hardware_ParticleSize_Submicron {
            get {
                return ResourceManager.GetString("Hardware_ParticleSize_Submicron", resourceCulture);
            }
        }
        
        public static string Hardware_ParticleSize_SubmicronToolTip {
            get {
                return ResourceManager.GetString("Hardware_ParticleSize_SubmicronToolTip", resourceCulture);
            }
        }
        
        public static string Hardware_ProtocolName {
            get {
                return ResourceManager.GetString("Hardware_ProtocolName", resourceCulture);
            }
        }
        
        public static string Hardware_UseND {
            get {
                return ResourceManager.GetString("Hardware_UseND", resourceCulture);
            }
        }
        
        public static string Hardware_Voltage {
            get {
                return ResourceManager.GetString("Hardware_Voltage", resourceCulture);
            }
        }
        
        public static string Hasp_Feature1000 {
            get {
                return ResourceManager.GetString("Hasp_Feature1000", resourceCulture);
            }
        }
        
        public static string Hasp_Feature2000 {
            get {
                return ResourceManager.GetString("Hasp_Feature2000", resourceCulture);
            }
        }
        
        public static string Hasp_Feature3000 {
            get {
                return ResourceManager.GetString("Hasp_Feature3000", resourceCulture);
            }
        }
        
        public static string Hasp_Feature800 {
            get {
                return ResourceManager.GetString("Hasp_Feature800", resourceCulture);
            }
        }
        
        public static string Hasp_KeyType {
            get {
                return ResourceManager.GetString("Hasp_KeyType", resourceCulture);
            }
        }
        
        public static string Hasp_LiceneTerms {
            get {
                return ResourceManager.GetString("Hasp_LiceneTerms", resourceCulture);
            }
        }
        
        public static string Hasp_LicenseType {
            get {
                return ResourceManager.GetString("Hasp_LicenseType", resourceCulture);
            }
        }
        
        public static string Hasp_LicenseType_Detached {
            get {
                return ResourceManager.GetString("Hasp_LicenseType_Detached", resourceCulture);
            }
        }
        
        public static string Hasp_LicenseType_Perpetual {
            get {
                return ResourceManager.GetString("Hasp_LicenseType_Perpetual", resourceCulture);
            }
        }
        
        public static string Hasp_LicenseType_Subscription {
            get {
                return ResourceManager.GetString("Hasp_LicenseType_Subscription", resourceCulture);
            }
        }
        
        public static string Hasp_LicenseType_Trial {
            get {
                return ResourceManager.GetString("Hasp_LicenseType_Trial", resourceCulture);
            }
        }
        
        public static string Hasp_NetworkLicenses {
            get {
                return ResourceManager.GetString("Hasp_NetworkLicenses", resourceCulture);
            }
        }
        
        public static string Hasp_ProductKey {
            get {
                return ResourceManager.GetString("Hasp_ProductKey", resourceCulture);
            }
        }
        
        public static string Hasp_SerialNumber {
            get {
                return ResourceManager.GetString("Hasp_SerialNumber", resourceCulture);
            }
        }
        
        public static string Hasp_SiteServer {
            get {
                return ResourceManager.GetString("Hasp_SiteServer", resourceCulture);
            }
        }
        
        public static string HaspStatus_BrokenSession {
            get {
                return ResourceManager.GetString("HaspStatus_BrokenSession", resourceCulture);
            }
        }
        
        public static string HaspStatus_DeviceError {
            get {
                return ResourceManager.GetString("HaspStatus_DeviceError", resourceCulture);
            }
        }
        
        public static string HaspStatus_DriverNotFound {
            get {
                return ResourceManager.GetString("HaspStatus_DriverNotFound", resourceCulture);
            }
        }
    }
}
