namespace SELRODEX.Kaluza.UI.Properties {
    public partial class Resources {

        public static string LIS_Log_Window_LISCode_Column {
            get {
                return ResourceManager.GetString("LIS_Log_Window_LISCode_Column", resourceCulture);
            }
        }
        
        public static string LIS_Log_Window_MessageID_Column {
            get {
                return ResourceManager.GetString("LIS_Log_Window_MessageID_Column", resourceCulture);
            }
        }
        
        public static string LIS_Log_Window_SampleID_Column {
            get {
                return ResourceManager.GetString("LIS_Log_Window_SampleID_Column", resourceCulture);
            }
        }
        
        public static string LIS_Log_Window_Status_Column {
            get {
                return ResourceManager.GetString("LIS_Log_Window_Status_Column", resourceCulture);
            }
        }
        
        public static string LIS_Log_Window_Success_Status {
            get {
                return ResourceManager.GetString("LIS_Log_Window_Success_Status", resourceCulture);
            }
        }
        
        public static string LIS_Log_Window_Time_Column {
            get {
                return ResourceManager.GetString("LIS_Log_Window_Time_Column", resourceCulture);
            }
        }
        
        public static string LIS_Log_Window_Title {
            get {
                return ResourceManager.GetString("LIS_Log_Window_Title", resourceCulture);
            }
        }
        
        public static string LIS_Log_Window_Type_Column {
            get {
                return ResourceManager.GetString("LIS_Log_Window_Type_Column", resourceCulture);
            }
        }
        
        public static string LIS_Option_BaudRate {
            get {
                return ResourceManager.GetString("LIS_Option_BaudRate", resourceCulture);
            }
        }
        
        public static string LIS_Option_Com {
            get {
                return ResourceManager.GetString("LIS_Option_Com", resourceCulture);
            }
        }
        
        public static string LIS_Option_DataBits {
            get {
                return ResourceManager.GetString("LIS_Option_DataBits", resourceCulture);
            }
        }
        
        public static string LIS_Option_EnableRTS {
            get {
                return ResourceManager.GetString("LIS_Option_EnableRTS", resourceCulture);
            }
        }
        
        public static string LIS_Option_Invalid_IP {
            get {
                return ResourceManager.GetString("LIS_Option_Invalid_IP", resourceCulture);
            }
        }
        
        public static string LIS_Option_Invalid_Port {
            get {
                return ResourceManager.GetString("LIS_Option_Invalid_Port", resourceCulture);
            }
        }
        
        public static string LIS_Option_Invalid_Timeout {
            get {
                return ResourceManager.GetString("LIS_Option_Invalid_Timeout", resourceCulture);
            }
        }
        
        public static string LIS_Option_Parity {
            get {
                return ResourceManager.GetString("LIS_Option_Parity", resourceCulture);
            }
        }
        
        public static string LIS_Option_ServerAddress {
            get {
                return ResourceManager.GetString("LIS_Option_ServerAddress", resourceCulture);
            }
        }
        
        public static string LIS_Option_ServerPort {
            get {
                return ResourceManager.GetString("LIS_Option_ServerPort", resourceCulture);
            }
        }
        
        public static string LIS_Option_StopBits {
            get {
                return ResourceManager.GetString("LIS_Option_StopBits", resourceCulture);
            }
        }
        
        public static string LIS_Option_TimeOut {
            get {
                return ResourceManager.GetString("LIS_Option_TimeOut", resourceCulture);
            }
        }
        
        public static string LIS_Option_UseCRC {
            get {
                return ResourceManager.GetString("LIS_Option_UseCRC", resourceCulture);
            }
        }
        
        public static string LIS_Option_Window_Apply {
            get {
                return ResourceManager.GetString("LIS_Option_Window_Apply", resourceCulture);
            }
        }
        
        public static string LIS_OptionWindow_ASTM_SerialPort {
            get {
                return ResourceManager.GetString("LIS_OptionWindow_ASTM_SerialPort", resourceCulture);
            }
        }
        
        public static string LIS_OptionWindow_ASTM_TCPIP {
            get {
                return ResourceManager.GetString("LIS_OptionWindow_ASTM_TCPIP", resourceCulture);
            }
        }
        
        public static string LIS_OptionWindow_ConnectionType {
            get {
                return ResourceManager.GetString("LIS_OptionWindow_ConnectionType", resourceCulture);
            }
        }
        
        public static string LIS_OptionWindow_HL7 {
            get {
                return ResourceManager.GetString("LIS_OptionWindow_HL7", resourceCulture);
            }
        }
        
        public static string LIS_OptionWindow_Title {
            get {
                return ResourceManager.GetString("LIS_OptionWindow_Title", resourceCulture);
            }
        }
        
        public static string LIS_Preview_AddKeyword {
            get {
                return ResourceManager.GetString("LIS_Preview_AddKeyword", resourceCulture);
            }
        }
        
        public static string LIS_Preview_AddStatistics {
            get {
                return ResourceManager.GetString("LIS_Preview_AddStatistics", resourceCulture);
            }
        }
        
        public static string LIS_Preview_Delete {
            get {
                return ResourceManager.GetString("LIS_Preview_Delete", resourceCulture);
            }
        }
        
        public static string LIS_Preview_Description {
            get {
                return ResourceManager.GetString("LIS_Preview_Description", resourceCulture);
            }
        }
        
        public static string LIS_Preview_DragPlot_Hint {
            get {
                return ResourceManager.GetString("LIS_Preview_DragPlot_Hint", resourceCulture);
            }
        }
        
        public static string LIS_Preview_ExportToLIS {
            get {
                return ResourceManager.GetString("LIS_Preview_ExportToLIS", resourceCulture);
            }
        }
        
        public static string LIS_Preview_FromFCSKeyword {
            get {
                return ResourceManager.GetString("LIS_Preview_FromFCSKeyword", resourceCulture);
            }
        }
        
        public static string LIS_Preview_Label_Plots {
            get {
                return ResourceManager.GetString("LIS_Preview_Label_Plots", resourceCulture);
            }
        }
        
        public static string LIS_Preview_Label_Values {
            get {
                return ResourceManager.GetString("LIS_Preview_Label_Values", resourceCulture);
            }
        }
        
        public static string LIS_Preview_LISCode {
            get {
                return ResourceManager.GetString("LIS_Preview_LISCode", resourceCulture);
            }
        }
        
        public static string LIS_Preview_LISLog {
            get {
                return ResourceManager.GetString("LIS_Preview_LISLog", resourceCulture);
            }
        }
        
        public static string LIS_Preview_Options {
            get {
                return ResourceManager.GetString("LIS_Preview_Options", resourceCulture);
            }
        }
        
        public static string LIS_Preview_SampleID {
            get {
                return ResourceManager.GetString("LIS_Preview_SampleID", resourceCulture);
            }
        }
        
        public static string LIS_Preview_Synchronize {
            get {
                return ResourceManager.GetString("LIS_Preview_Synchronize", resourceCulture);
            }
        }
        
        public static string LIS_Preview_TestID {
            get {
                return ResourceManager.GetString("LIS_Preview_TestID", resourceCulture);
            }
        }
        
        public static string LIS_Preview_Type {
            get {
                return ResourceManager.GetString("LIS_Preview_Type", resourceCulture);
            }
        }
        
        public static string LIS_Preview_Value {
            get {
                return ResourceManager.GetString("LIS_Preview_Value", resourceCulture);
            }
        }
        
        public static string LIS_Preview_WindowTitle {
            get {
                return ResourceManager.GetString("LIS_Preview_WindowTitle", resourceCulture);
            }
        }
        
        public static string LIS_Scale_Label {
            get {
                return ResourceManager.GetString("LIS_Scale_Label", resourceCulture);
            }
        }
        
        public static string LIS_SerialPort_Group_Title {
            get {
                return ResourceManager.GetString("LIS_SerialPort_Group_Title", resourceCulture);
            }
        }
        
        public static string LIS_StatisticSelectedWindow_Title {
            get {
                return ResourceManager.GetString("LIS_StatisticSelectedWindow_Title", resourceCulture);
            }
        }
        
        public static string LIS_TCPIP_Group_Title {
            get {
                return ResourceManager.GetString("LIS_TCPIP_Group_Title", resourceCulture);
            }
        }
        
        public static string LIS_TIMEOUT_SECONDS {
            get {
                return ResourceManager.GetString("LIS_TIMEOUT_SECONDS", resourceCulture);
            }
        }
        
        public static string LIS_UncheckAll {
            get {
                return ResourceManager.GetString("LIS_UncheckAll", resourceCulture);
            }
        }
        
        public static string LIS_WaitMessage {
            get {
                return ResourceManager.GetString("LIS_WaitMessage", resourceCulture);
            }
        }
        
        public static string LISLog_Clear {
            get {
                return ResourceManager.GetString("LISLog_Clear", resourceCulture);
            }
        }
        
        public static string LISLOG_ERROR_Message {
            get {
                return ResourceManager.GetString("LISLOG_ERROR_Message", resourceCulture);
            }
        }
        
        public static string LJ_ChangeLJPlotDataActionDescription {
            get {
                return ResourceManager.GetString("LJ_ChangeLJPlotDataActionDescription", resourceCulture);
            }
        }
        
        public static string LJ_ChangeLJPlotParameterActionDescription {
            get {
                return ResourceManager.GetString("LJ_ChangeLJPlotParameterActionDescription", resourceCulture);
            }
        }
        
        public static string LJ_ChangeLJPlotPreferenceActionDescription {
            get {
                return ResourceManager.GetString("LJ_ChangeLJPlotPreferenceActionDescription", resourceCulture);
            }
        }
        
        public static string LJ_ComputeLJStatisticsActionDescription {
            get {
                return ResourceManager.GetString("LJ_ComputeLJStatisticsActionDescription", resourceCulture);
            }
        }
        
        public static string LJ_UpdateLJHardwareIndexActionDescription {
            get {
                return ResourceManager.GetString("LJ_UpdateLJHardwareIndexActionDescription", resourceCulture);
            }
        }
        
        public static string LJ_UpdateLJIndexActionDescription {
            get {
                return ResourceManager.GetString("LJ_UpdateLJIndexActionDescription", resourceCulture);
            }
        }
        
        public static string LJ_UpdateLJStatisticsIndexActionDescription {
            get {
                return ResourceManager.GetString("LJ_UpdateLJStatisticsIndexActionDescription", resourceCulture);
            }
        }
        
        public static string Main_About_AboutFormat {
            get {
                return ResourceManager.GetString("Main_About_AboutFormat", resourceCulture);
            }
        }
        
        public static string Main_About_Copyright {
            get {
                return ResourceManager.GetString("Main_About_Copyright", resourceCulture);
            }
        }
        
        public static string Main_About_Copyright_C {
            get {
                return ResourceManager.GetString("Main_About_Copyright_C", resourceCulture);
            }
        }
        
        public static string Main_About_DorviniaFlow1 {
            get {
                return ResourceManager.GetString("Main_About_DorviniaFlow1", resourceCulture);
            }
        }
        
        public static string Main_About_DorviniaFlow2 {
            get {
                return ResourceManager.GetString("Main_About_DorviniaFlow2", resourceCulture);
            }
        }
        
        public static string Main_About_DorviniaFlowError {
            get {
                return ResourceManager.GetString("Main_About_DorviniaFlowError", resourceCulture);
            }
        }
        
        public static string Main_About_DorviniaFlowURL {
            get {
                return ResourceManager.GetString("Main_About_DorviniaFlowURL", resourceCulture);
            }
        }
        
        public static string Main_About_DisplayDriver {
            get {
                return ResourceManager.GetString("Main_About_DisplayDriver", resourceCulture);
            }
        }
        
        public static string Main_About_Engine {
            get {
                return ResourceManager.GetString("Main_About_Engine", resourceCulture);
            }
        }
        
        public static string Main_About_Legal {
            get {
                return ResourceManager.GetString("Main_About_Legal", resourceCulture);
            }
        }
        
        public static string Main_About_NVIDIA_URL {
            get {
                return ResourceManager.GetString("Main_About_NVIDIA_URL", resourceCulture);
            }
        }
        
        public static string Main_About_NVIDIADisplayLink {
            get {
                return ResourceManager.GetString("Main_About_NVIDIADisplayLink", resourceCulture);
            }
        }
        
        public static string Main_About_UpgradeDriver {
            get {
                return ResourceManager.GetString("Main_About_UpgradeDriver", resourceCulture);
            }
        }
        
        public static string Main_About_UpgradeHardware {
            get {
                return ResourceManager.GetString("Main_About_UpgradeHardware", resourceCulture);
            }
        }
        
        public static string Main_About_UpgradeHardware_C {
            get {
                return ResourceManager.GetString("Main_About_UpgradeHardware_C", resourceCulture);
            }
        }
        
        public static string Main_About_Version {
            get {
                return ResourceManager.GetString("Main_About_Version", resourceCulture);
            }
        }
        
        public static string Main_About_Version_Number {
            get {
                return ResourceManager.GetString("Main_About_Version_Number", resourceCulture);
            }
        }
        
        public static string Main_About_Visit {
            get {
                return ResourceManager.GetString("Main_About_Visit", resourceCulture);
            }
        }
        
        public static string Main_ColorPrecedenceHeader {
            get {
                return ResourceManager.GetString("Main_ColorPrecedenceHeader", resourceCulture);
            }
        }
        
        public static string Main_CompensationHeader {
            get {
                return ResourceManager.GetString("Main_CompensationHeader", resourceCulture);
            }
        }
        
        public static string Main_ExportDataFailed {
            get {
                return ResourceManager.GetString("Main_ExportDataFailed", resourceCulture);
            }
        }
        
        public static string Main_FatalError {
            get {
                return ResourceManager.GetString("Main_FatalError", resourceCulture);
            }
        }
        
        public static string Main_FatalErrorException {
            get {
                return ResourceManager.GetString("Main_FatalErrorException", resourceCulture);
            }
        }
        
        public static string Main_GatheringCytometerInformation {
            get {
                return ResourceManager.GetString("Main_GatheringCytometerInformation", resourceCulture);
            }
        }
        
        public static string Main_HardwareConfigurationHeader {
            get {
                return ResourceManager.GetString("Main_HardwareConfigurationHeader", resourceCulture);
            }
        }
        
        public static string Main_HelpFile_MissingFile {
            get {
                return ResourceManager.GetString("Main_HelpFile_MissingFile", resourceCulture);
            }
        }
        
        public static string Main_HelpFile_OpenError {
            get {
                return ResourceManager.GetString("Main_HelpFile_OpenError", resourceCulture);
            }
        }
        
        public static string Main_ImportSettings {
            get {
                return ResourceManager.GetString("Main_ImportSettings", resourceCulture);
            }
        }
        
        public static string Main_LoadingProgress_DataSetProgress_Composite {
            get {
                return ResourceManager.GetString("Main_LoadingProgress_DataSetProgress_Composite", resourceCulture);
            }
        }
        
        public static string Main_LoadingProgress_DataSetProgress_Protocol {
            get {
                return ResourceManager.GetString("Main_LoadingProgress_DataSetProgress_Protocol", resourceCulture);
            }
        }
        
        public static string Main_LoadingProgress_Progress {
            get {
                return ResourceManager.GetString("Main_LoadingProgress_Progress", resourceCulture);
            }
        }
        
        public static string Main_New {
            get {
                return ResourceManager.GetString("Main_New", resourceCulture);
            }
        }
        
        public static string Main_NewHeader {
            get {
                return ResourceManager.GetString("Main_NewHeader", resourceCulture);
            }
        }
        
        public static string Main_Options {
            get {
                return ResourceManager.GetString("Main_Options", resourceCulture);
            }
        }
        
        public static string Main_ProtocolOptionsHeader {
            get {
                return ResourceManager.GetString("Main_ProtocolOptionsHeader", resourceCulture);
            }
        }
        
        public static string Main_QAT_About_Tooltip {
            get {
                return ResourceManager.GetString("Main_QAT_About_Tooltip", resourceCulture);
            }
        }
        
        public static string Main_QAT_Help_Tooltip {
            get {
                return ResourceManager.GetString("Main_QAT_Help_Tooltip", resourceCulture);
            }
        }
        
        public static string Main_QAT_Redo_Tooltip {
            get {
                return ResourceManager.GetString("Main_QAT_Redo_Tooltip", resourceCulture);
            }
        }
        
        public static string Main_QAT_Undo_Tooltip {
            get {
                return ResourceManager.GetString("Main_QAT_Undo_Tooltip", resourceCulture);
            }
        }
        
        public static string Main_RecentlyUsedItems {
            get {
                return ResourceManager.GetString("Main_RecentlyUsedItems", resourceCulture);
            }
        }
        
        public static string Main_SaveAndExitKaluza {
            get {
                return ResourceManager.GetString("Main_SaveAndExitKaluza", resourceCulture);
            }
        }
        
        public static string Main_SaveAsHeader {
            get {
                return ResourceManager.GetString("Main_SaveAsHeader", resourceCulture);
            }
        }
        
        public static string Main_SaveProtocol {
            get {
                return ResourceManager.GetString("Main_SaveProtocol", resourceCulture);
            }
        }
        
        public static string Main_Worklist {
            get {
                return ResourceManager.GetString("Main_Worklist", resourceCulture);
            }
        }
        
        public static string MessageBox_OK {
            get {
                return ResourceManager.GetString("MessageBox_OK", resourceCulture);
            }
        }
        
        public static string MessageBox_Title {
            get {
                return ResourceManager.GetString("MessageBox_Title", resourceCulture);
            }
        }
        
        public static string ModifyDataSetQCSettingsAction_Description {
            get {
                return ResourceManager.GetString("ModifyDataSetQCSettingsAction_Description", resourceCulture);
            }
        }
        
        public static string New_Parameter_Apply_All_DataSets {
            get {
                return ResourceManager.GetString("New_Parameter_Apply_All_DataSets", resourceCulture);
            }
        }
        
        public static string New_Parameter_Apply_Current_DataSet {
            get {
                return ResourceManager.GetString("New_Parameter_Apply_Current_DataSet", resourceCulture);
            }
        }
        
        public static string New_Parameter_ApplyTo {
            get {
                return ResourceManager.GetString("New_Parameter_ApplyTo", resourceCulture);
            }
        }
        
        public static string New_Parameter_Cancel {
            get {
                return ResourceManager.GetString("New_Parameter_Cancel", resourceCulture);
            }
        }
        
        public static string New_Parameter_Description {
            get {
                return ResourceManager.GetString("New_Parameter_Description", resourceCulture);
            }
        }
        
        public static string New_Parameter_Formular {
            get {
                return ResourceManager.GetString("New_Parameter_Formular", resourceCulture);
            }
        }
        
        public static string New_Parameter_Insert_Functions {
            get {
                return ResourceManager.GetString("New_Parameter_Insert_Functions", resourceCulture);
            }
        }
        
        public static string New_Parameter_Insert_Parameters {
            get {
                return ResourceManager.GetString("New_Parameter_Insert_Parameters", resourceCulture);
            }
        }
        
        public static string New_Parameter_Name {
            get {
                return ResourceManager.GetString("New_Parameter_Name", resourceCulture);
            }
        }
        
        public static string NewCustomizedParameter_Error_Empty_Description {
            get {
                return ResourceManager.GetString("NewCustomizedParameter_Error_Empty_Description", resourceCulture);
            }
        }
        
        public static string NewCustomizedParameter_Error_Empty_Formular {
            get {
                return ResourceManager.GetString("NewCustomizedParameter_Error_Empty_Formular", resourceCulture);
            }
        }
        
        public static string NewCustomizedParameter_Error_Empty_Name {
            get {
                return ResourceManager.GetString("NewCustomizedParameter_Error_Empty_Name", resourceCulture);
            }
        }
        
        public static string NewCustomizedParameter_Info_Parameter_List {
            get {
                return ResourceManager.GetString("NewCustomizedParameter_Info_Parameter_List", resourceCulture);
            }
        }
        
        public static string NewCustomizedParameter_Insert_Functions {
            get {
                return ResourceManager.GetString("NewCustomizedParameter_Insert_Functions", resourceCulture);
            }
        }
        
        public static string NewCustomizedParameterError_AtLeast_One_Parameter {
            get {
                return ResourceManager.GetString("NewCustomizedParameterError_AtLeast_One_Parameter", resourceCulture);
            }
        }
        
        public static string NewCustomizedParameterError_Common {
            get {
                return ResourceManager.GetString("NewCustomizedParameterError_Common", resourceCulture);
            }
        }
        
        public static string NewCustomizedParameterError_Invalid_Parameter {
            get {
                return ResourceManager.GetString("NewCustomizedParameterError_Invalid_Parameter", resourceCulture);
            }
        }
        
        public static string NewCustomizedParameterError_Invalid_Variable {
            get {
                return ResourceManager.GetString("NewCustomizedParameterError_Invalid_Variable", resourceCulture);
            }
        }
        
        public static string NewCustomizedParameterError_Not_Enough_Variables {
            get {
                return ResourceManager.GetString("NewCustomizedParameterError_Not_Enough_Variables", resourceCulture);
            }
        }
        
        public static string NewCustomizedParameterError_RBracket_Not_Matched {
            get {
                return ResourceManager.GetString("NewCustomizedParameterError_RBracket_Not_Matched", resourceCulture);
            }
        }
        
        public static string NewCustomizedParameterError_SBracket_Not_Matched {
            get {
                return ResourceManager.GetString("NewCustomizedParameterError_SBracket_Not_Matched", resourceCulture);
            }
        }
        
        public static string OptionsFirstGateColor {
            get {
                return ResourceManager.GetString("OptionsFirstGateColor", resourceCulture);
            }
        }
        
        public static string Output_ExportSheetSelect_Export {
            get {
                return ResourceManager.GetString("Output_ExportSheetSelect_Export", resourceCulture);
            }
        }
        
        public static string OverlayAxisX {
            get {
                return ResourceManager.GetString("OverlayAxisX", resourceCulture);
            }
        }
        
        public static string OverlayAxisY {
            get {
                return ResourceManager.GetString("OverlayAxisY", resourceCulture);
            }
        }
        
        public static string OverlayRadialDisplay_CustomerTextLabel {
            get {
                return ResourceManager.GetString("OverlayRadialDisplay_CustomerTextLabel", resourceCulture);
            }
        }
        
        public static string Parameter_DeleteCancel {
            get {
                return ResourceManager.GetString("Parameter_DeleteCancel", resourceCulture);
            }
        }
        
        public static string Parameter_DeleteContinue {
            get {
                return ResourceManager.GetString("Parameter_DeleteContinue", resourceCulture);
            }
        }
        
        public static string Parameter_DeleteWarningDetails {
            get {
                return ResourceManager.GetString("Parameter_DeleteWarningDetails", resourceCulture);
            }
        }
        
        public static string Parameter_DeleteWarningTitle {
            get {
                return ResourceManager.GetString("Parameter_DeleteWarningTitle", resourceCulture);
            }
        }
        
        public static string Parameter_Edit_Details {
            get {
                return ResourceManager.GetString("Parameter_Edit_Details", resourceCulture);
            }
        }
        
        public static string Parameter_Edit_OK {
            get {
                return ResourceManager.GetString("Parameter_Edit_OK", resourceCulture);
            }
        }
        
        public static string Parameter_Edit_Title {
            get {
                return ResourceManager.GetString("Parameter_Edit_Title", resourceCulture);
            }
        }
        
        public static string Parameter_View_Add_Customized_Param {
            get {
                return ResourceManager.GetString("Parameter_View_Add_Customized_Param", resourceCulture);
            }
        }
        
        public static string Parameter_View_Add_Customized_Param_OK_Btn {
            get {
                return ResourceManager.GetString("Parameter_View_Add_Customized_Param_OK_Btn", resourceCulture);
            }
        }
        
        public static string Parameter_View_Customized_Params_List {
            get {
                return ResourceManager.GetString("Parameter_View_Customized_Params_List", resourceCulture);
            }
        }
        
        public static string Parameter_View_Edit_Customized_Param {
            get {
                return ResourceManager.GetString("Parameter_View_Edit_Customized_Param", resourceCulture);
            }
        }
        
        public static string Parameter_View_Edit_Customized_Param_OK_Btn {
            get {
                return ResourceManager.GetString("Parameter_View_Edit_Customized_Param_OK_Btn", resourceCulture);
            }
        }
        
        public static string Parameter_View_Edit_Single_Customized_Param {
            get {
                return ResourceManager.GetString("Parameter_View_Edit_Single_Customized_Param", resourceCulture);
            }
        }
        
        public static string Parameters_Blank {
            get {
                return ResourceManager.GetString("Parameters_Blank", resourceCulture);
            }
        }
        
        public static string Parameters_CollapseTooltip {
            get {
                return ResourceManager.GetString("Parameters_CollapseTooltip", resourceCulture);
            }
        }
        
        public static string Parameters_DescriptionHeaderText {
            get {
                return ResourceManager.GetString("Parameters_DescriptionHeaderText", resourceCulture);
            }
        }
        
        public static string Parameters_DescriptionText {
            get {
                return ResourceManager.GetString("Parameters_DescriptionText", resourceCulture);
            }
        }
        
        public static string Parameters_DetectorHeaderText {
            get {
                return ResourceManager.GetString("Parameters_DetectorHeaderText", resourceCulture);
            }
        }
        
        public static string Parameters_DetectorText {
            get {
                return ResourceManager.GetString("Parameters_DetectorText", resourceCulture);
            }
        }
        
        public static string Parameters_EditLoadedParametersTooltip {
            get {
                return ResourceManager.GetString("Parameters_EditLoadedParametersTooltip", resourceCulture);
            }
        }
        
        public static string Parameters_ExpandTooltip {
            get {
                return ResourceManager.GetString("Parameters_ExpandTooltip", resourceCulture);
            }
        }
        
        public static string Parameters_HideSignalMeasurement {
            get {
                return ResourceManager.GetString("Parameters_HideSignalMeasurement", resourceCulture);
            }
        }
        
        public static string Parameters_InvalidCharacters {
            get {
                return ResourceManager.GetString("Parameters_InvalidCharacters", resourceCulture);
            }
        }
        
        public static string Parameters_InvalidParamInstructionText {
            get {
                return ResourceManager.GetString("Parameters_InvalidParamInstructionText", resourceCulture);
            }
        }
        
        public static string Parameters_InvalidParamTooltip {
            get {
                return ResourceManager.GetString("Parameters_InvalidParamTooltip", resourceCulture);
            }
        }
        
        public static string Parameters_NameBlankToolTip {
            get {
                return ResourceManager.GetString("Parameters_NameBlankToolTip", resourceCulture);
            }
        }
        
        public static string Parameters_NameHeaderText {
            get {
                return ResourceManager.GetString("Parameters_NameHeaderText", resourceCulture);
            }
        }
        
        public static string Parameters_NameInvalidCharactersToolTip {
            get {
                return ResourceManager.GetString("Parameters_NameInvalidCharactersToolTip", resourceCulture);
            }
        }
        
        public static string Parameters_NameNotUniqueToolTip {
            get {
                return ResourceManager.GetString("Parameters_NameNotUniqueToolTip", resourceCulture);
            }
        }
        
        public static string Parameters_NameText {
            get {
                return ResourceManager.GetString("Parameters_NameText", resourceCulture);
            }
        }
        
        public static string Parameters_NameWarningToolTip {
            get {
                return ResourceManager.GetString("Parameters_NameWarningToolTip", resourceCulture);
            }
        }
        
        public static string Parameters_NameWhitespaceToolTip {
            get {
                return ResourceManager.GetString("Parameters_NameWhitespaceToolTip", resourceCulture);
            }
        }
        
        public static string Parameters_NoParametersText {
            get {
                return ResourceManager.GetString("Parameters_NoParametersText", resourceCulture);
            }
        }
        
        public static string Parameters_NotUnique {
            get {
                return ResourceManager.GetString("Parameters_NotUnique", resourceCulture);
            }
        }
        
        public static string Parameters_NoValidParametersText {
            get {
                return ResourceManager.GetString("Parameters_NoValidParametersText", resourceCulture);
            }
        }
        
        public static string Parameters_ShowSignalMeasurement {
            get {
                return ResourceManager.GetString("Parameters_ShowSignalMeasurement", resourceCulture);
            }
        }
        
        public static string Parameters_SignalMeasurementHeaderText {
            get {
                return ResourceManager.GetString("Parameters_SignalMeasurementHeaderText", resourceCulture);
            }
        }
        
        public static string Parameters_SignalMeasurementLabel {
            get {
                return ResourceManager.GetString("Parameters_SignalMeasurementLabel", resourceCulture);
            }
        }
        
        public static string Parameters_SourceTypeHeaderText {
            get {
                return ResourceManager.GetString("Parameters_SourceTypeHeaderText", resourceCulture);
            }
        }
        
        public static string Parameters_ValidationFormat {
            get {
                return ResourceManager.GetString("Parameters_ValidationFormat", resourceCulture);
            }
        }
        
        public static string Parameters_Warning {
            get {
                return ResourceManager.GetString("Parameters_Warning", resourceCulture);
            }
        }
        
        public static string Parameters_Whitespace {
            get {
                return ResourceManager.GetString("Parameters_Whitespace", resourceCulture);
            }
        }
        
        public static string ParameterScale {
            get {
                return ResourceManager.GetString("ParameterScale", resourceCulture);
            }
        }
        
        public static string ParameterSignalMeasurements {
            get {
                return ResourceManager.GetString("ParameterSignalMeasurements", resourceCulture);
            }
        }
        
        public static string PasswordExpireWheatherChangePassword {
            get {
                return ResourceManager.GetString("PasswordExpireWheatherChangePassword", resourceCulture);
            }
        }
        
        public static string PasswordWillExpireMessage {
            get {
                return ResourceManager.GetString("PasswordWillExpireMessage", resourceCulture);
            }
        }
        
        public static string Plugin_Installation_Error_Invalid_Package {
            get {
                return ResourceManager.GetString("Plugin_Installation_Error_Invalid_Package", resourceCulture);
            }
        }
        
        public static string Plugin_Installation_Error_Type_Not_Matched {
            get {
                return ResourceManager.GetString("Plugin_Installation_Error_Type_Not_Matched", resourceCulture);
            }
        }
        
        public static string Plugin_Management_Decription {
            get {
                return ResourceManager.GetString("Plugin_Management_Decription", resourceCulture);
            }
        }
        
        public static string Plugin_Management_Disable {
            get {
                return ResourceManager.GetString("Plugin_Management_Disable", resourceCulture);
            }
        }
        
        public static string Plugin_Management_Enable {
            get {
                return ResourceManager.GetString("Plugin_Management_Enable", resourceCulture);
            }
        }
        
        public static string Plugin_Management_GroupBox_Install {
            get {
                return ResourceManager.GetString("Plugin_Management_GroupBox_Install", resourceCulture);
            }
        }
        
        public static string Plugin_Management_Information {
            get {
                return ResourceManager.GetString("Plugin_Management_Information", resourceCulture);
            }
        }
        
        public static string Plugin_Management_Install {
            get {
                return ResourceManager.GetString("Plugin_Management_Install", resourceCulture);
            }
        }
        
        public static string Plugin_Management_Name {
            get {
                return ResourceManager.GetString("Plugin_Management_Name", resourceCulture);
            }
        }
        
        public static string Plugin_Management_Operations {
            get {
                return ResourceManager.GetString("Plugin_Management_Operations", resourceCulture);
            }
        }
        
        public static string Plugin_Management_Setup_Path {
            get {
                return ResourceManager.GetString("Plugin_Management_Setup_Path", resourceCulture);
            }
        }
        
        public static string Plugin_Management_Title {
            get {
                return ResourceManager.GetString("Plugin_Management_Title", resourceCulture);
            }
        }
        
        public static string Plugin_Management_UnAvailable {
            get {
                return ResourceManager.GetString("Plugin_Management_UnAvailable", resourceCulture);
            }
        }
        
        public static string Plugin_Management_Uninstall {
            get {
                return ResourceManager.GetString("Plugin_Management_Uninstall", resourceCulture);
            }
        }
        
        public static string Plugin_Management_Version {
            get {
                return ResourceManager.GetString("Plugin_Management_Version", resourceCulture);
            }
        }
        
        public static string Plugin_Uninstallation_Error {
            get {
                return ResourceManager.GetString("Plugin_Uninstallation_Error", resourceCulture);
            }
        }
        
        public static string Plugin_Usage_Status_Disabled {
            get {
                return ResourceManager.GetString("Plugin_Usage_Status_Disabled", resourceCulture);
            }
        }
        
        public static string Plugin_Usage_Status_Enabled {
            get {
                return ResourceManager.GetString("Plugin_Usage_Status_Enabled", resourceCulture);
            }
        }
        
        public static string Plugin_Usage_Status_UnAvailable {
            get {
                return ResourceManager.GetString("Plugin_Usage_Status_UnAvailable", resourceCulture);
            }
        }
        
        public static string Protocol_Options_AbsoluteCount {
            get {
                return ResourceManager.GetString("Protocol_Options_AbsoluteCount", resourceCulture);
            }
        }
    }
}
