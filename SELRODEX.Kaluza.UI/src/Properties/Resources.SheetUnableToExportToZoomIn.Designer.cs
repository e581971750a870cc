namespace SELRODEX.Kaluza.UI.Properties {
    using System;
    
    
    public partial class Resources {
        
        /// <summary>
        ///   Looks up a localized string similar to This sheet is unable to be exported..
        /// </summary>
        public static string Sheet_UnableToExport {
            get {
                return ResourceManager.GetString("Sheet_UnableToExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uncheck All..
        /// </summary>
        public static string Sheet_UncheckAll {
            get {
                return ResourceManager.GetString("Sheet_UncheckAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;Undefined Compensation Layer&gt;.
        /// </summary>
        public static string Sheet_UndefinedLayer {
            get {
                return ResourceManager.GetString("Sheet_UndefinedLayer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;Ungated&gt;.
        /// </summary>
        public static string Sheet_Ungated {
            get {
                return ResourceManager.GetString("Sheet_Ungated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlink Gates.
        /// </summary>
        public static string Sheet_UnlinkGateActionDescription {
            get {
                return ResourceManager.GetString("Sheet_UnlinkGateActionDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlink Gates.
        /// </summary>
        public static string Sheet_UnlinkMultipleGates {
            get {
                return ResourceManager.GetString("Sheet_UnlinkMultipleGates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatically update gate for dataset changed.
        /// </summary>
        public static string Sheet_UpdateAutoGateForDatasetChangedActionDescription {
            get {
                return ResourceManager.GetString("Sheet_UpdateAutoGateForDatasetChangedActionDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Custom Axes..
        /// </summary>
        public static string Sheet_UseCustomAxes {
            get {
                return ResourceManager.GetString("Sheet_UseCustomAxes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Custom Comparison Series Titles.
        /// </summary>
        public static string Sheet_UseCustomComparisonSeriesTitles {
            get {
                return ResourceManager.GetString("Sheet_UseCustomComparisonSeriesTitles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Custom Title.
        /// </summary>
        public static string Sheet_UseCustomTitle {
            get {
                return ResourceManager.GetString("Sheet_UseCustomTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to V.
        /// </summary>
        public static string Sheet_VoltageHeader {
            get {
                return ResourceManager.GetString("Sheet_VoltageHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Low Value.
        /// </summary>
        public static string Sheet_X0Label {
            get {
                return ResourceManager.GetString("Sheet_X0Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to High Value.
        /// </summary>
        public static string Sheet_X1Label {
            get {
                return ResourceManager.GetString("Sheet_X1Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to X-Axis.
        /// </summary>
        public static string Sheet_XAxis {
            get {
                return ResourceManager.GetString("Sheet_XAxis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to X-Value.
        /// </summary>
        public static string Sheet_XLabel {
            get {
                return ResourceManager.GetString("Sheet_XLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to X-Parameter.
        /// </summary>
        public static string Sheet_XParameter {
            get {
                return ResourceManager.GetString("Sheet_XParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Sheet XStats.
        /// </summary>
        public static string Sheet_XStats {
            get {
                return ResourceManager.GetString("Sheet_XStats", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Low Value.
        /// </summary>
        public static string Sheet_Y0Label {
            get {
                return ResourceManager.GetString("Sheet_Y0Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to High Value.
        /// </summary>
        public static string Sheet_Y1Label {
            get {
                return ResourceManager.GetString("Sheet_Y1Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Y-Axis.
        /// </summary>
        public static string Sheet_YAxis {
            get {
                return ResourceManager.GetString("Sheet_YAxis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Y-Parameter.
        /// </summary>
        public static string Sheet_YParameter {
            get {
                return ResourceManager.GetString("Sheet_YParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Sheet YStats.
        /// </summary>
        public static string Sheet_YStats {
            get {
                return ResourceManager.GetString("Sheet_YStats", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom In.
        /// </summary>
        public static string Sheet_ZoomIn {
            get {
                return ResourceManager.GetString("Sheet_ZoomIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom In (Ctrl + I).
        /// </summary>
        public static string Sheet_ZoomInTooltip {
            get {
                return ResourceManager.GetString("Sheet_ZoomInTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom Out.
        /// </summary>
        public static string Sheet_ZoomOut {
            get {
                return ResourceManager.GetString("Sheet_ZoomOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom Out (Ctrl + O).
        /// </summary>
        public static string Sheet_ZoomOutTooltip {
            get {
                return ResourceManager.GetString("Sheet_ZoomOutTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom.
        /// </summary>
        public static string Sheet_ZoomTooltip {
            get {
                return ResourceManager.GetString("Sheet_ZoomTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom Value (%).
        /// </summary>
        public static string Sheet_ZoomValueLabel {
            get {
                return ResourceManager.GetString("Sheet_ZoomValueLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plot.
        /// </summary>
        public static string SheetType_Plot {
            get {
                return ResourceManager.GetString("SheetType_Plot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Report.
        /// </summary>
        public static string SheetType_Report {
            get {
                return ResourceManager.GetString("SheetType_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change the cell cycle algorithm.
        /// </summary>
        public static string Show_CellCycleAlgorithmActionDescription {
            get {
                return ResourceManager.GetString("Show_CellCycleAlgorithmActionDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable cell cycle phases.
        /// </summary>
        public static string Show_CellCyclePhasesActionDescription {
            get {
                return ResourceManager.GetString("Show_CellCyclePhasesActionDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change the cell cycle statistics apoptosis option.
        /// </summary>
        public static string Show_CellCycleStatisticsActionDescription {
            get {
                return ResourceManager.GetString("Show_CellCycleStatisticsActionDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Area.
        /// </summary>
        public static string SignalMeasurement_Area {
            get {
                return ResourceManager.GetString("SignalMeasurement_Area", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customized.
        /// </summary>
        public static string SignalMeasurement_Customized {
            get {
                return ResourceManager.GetString("SignalMeasurement_Customized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Height.
        /// </summary>
        public static string SignalMeasurement_Height {
            get {
                return ResourceManager.GetString("SignalMeasurement_Height", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Height-n-Area.
        /// </summary>
        public static string SignalMeasurement_HeightAndArea {
            get {
                return ResourceManager.GetString("SignalMeasurement_HeightAndArea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        public static string SignalMeasurement_Unknown {
            get {
                return ResourceManager.GetString("SignalMeasurement_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Width.
        /// </summary>
        public static string SignalMeasurement_Width {
            get {
                return ResourceManager.GetString("SignalMeasurement_Width", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signed on .
        /// </summary>
        public static string Signature_Date_Prefix {
            get {
                return ResourceManager.GetString("Signature_Date_Prefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signed by .
        /// </summary>
        public static string Signature_User_Prefix {
            get {
                return ResourceManager.GetString("Signature_User_Prefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All.
        /// </summary>
        public static string SourceType_All {
            get {
                return ResourceManager.GetString("SourceType_All", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customized.
        /// </summary>
        public static string SourceType_Customized {
            get {
                return ResourceManager.GetString("SourceType_Customized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fluorescence.
        /// </summary>
        public static string SourceType_Fluorescence {
            get {
                return ResourceManager.GetString("SourceType_Fluorescence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ratio.
        /// </summary>
        public static string SourceType_Ratio {
            get {
                return ResourceManager.GetString("SourceType_Ratio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scatter.
        /// </summary>
        public static string SourceType_Scatter {
            get {
                return ResourceManager.GetString("SourceType_Scatter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time.
        /// </summary>
        public static string SourceType_Time {
            get {
                return ResourceManager.GetString("SourceType_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        public static string SourceType_Unknown {
            get {
                return ResourceManager.GetString("SourceType_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Spillover Report.
        /// </summary>
        public static string Spillover_HeaderText {
            get {
                return ResourceManager.GetString("Spillover_HeaderText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arithmetic Mean.
        /// </summary>
        public static string StatisticsTitleArithmeticMean {
            get {
                return ResourceManager.GetString("StatisticsTitleArithmeticMean", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CV.
        /// </summary>
        public static string StatisticsTitleCV {
            get {
                return ResourceManager.GetString("StatisticsTitleCV", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Geometric Mean.
        /// </summary>
        public static string StatisticsTitleGeometricMean {
            get {
                return ResourceManager.GetString("StatisticsTitleGeometricMean", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HPCV.
        /// </summary>
        public static string StatisticsTitleHPCV {
            get {
                return ResourceManager.GetString("StatisticsTitleHPCV", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max.
        /// </summary>
        public static string StatisticsTitleMax {
            get {
                return ResourceManager.GetString("StatisticsTitleMax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Med.
        /// </summary>
        public static string StatisticsTitleMed {
            get {
                return ResourceManager.GetString("StatisticsTitleMed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Med Bin.
        /// </summary>
        public static string StatisticsTitleMedBin {
            get {
                return ResourceManager.GetString("StatisticsTitleMedBin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Min.
        /// </summary>
        public static string StatisticsTitleMin {
            get {
                return ResourceManager.GetString("StatisticsTitleMin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mode.
        /// </summary>
        public static string StatisticsTitleMode {
            get {
                return ResourceManager.GetString("StatisticsTitleMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SD.
        /// </summary>
        public static string StatisticsTitleStandardDeviation {
            get {
                return ResourceManager.GetString("StatisticsTitleStandardDeviation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to N/A.
        /// </summary>
        public static string StatisticsValueNA {
            get {
                return ResourceManager.GetString("StatisticsValueNA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit User Information.
        /// </summary>
        public static string User_Editor_Title {
            get {
                return ResourceManager.GetString("User_Editor_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Abort changes.
        /// </summary>
        public static string User_Management_Abort_Change {
            get {
                return ResourceManager.GetString("User_Management_Abort_Change", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Card View.
        /// </summary>
        public static string User_Management_Card_View {
            get {
                return ResourceManager.GetString("User_Management_Card_View", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Grid View.
        /// </summary>
        public static string User_Management_Grid_View {
            get {
                return ResourceManager.GetString("User_Management_Grid_View", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modify User Information.
        /// </summary>
        public static string User_Modify_Title {
            get {
                return ResourceManager.GetString("User_Modify_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste data into an analysis.
        /// </summary>
        public static string Worklist_ActionDescription_AddRowToComposite {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_AddRowToComposite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear the selected data sets.
        /// </summary>
        public static string Worklist_ActionDescription_ClearSelectedChildDataSet {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_ClearSelectedChildDataSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear the selected data sets.
        /// </summary>
        public static string Worklist_ActionDescription_ClearSelectedDataSet {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_ClearSelectedDataSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear the selected protocols.
        /// </summary>
        public static string Worklist_ActionDescription_ClearSelectedProtocol {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_ClearSelectedProtocol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear the worklist.
        /// </summary>
        public static string Worklist_ActionDescription_ClearWorklist {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_ClearWorklist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create container from this analysis.
        /// </summary>
        public static string Worklist_ActionDescription_CreateContainerFromSelected {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_CreateContainerFromSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete the selected analyses.
        /// </summary>
        public static string Worklist_ActionDescription_Delete {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete the selected analyses.
        /// </summary>
        public static string Worklist_ActionDescription_DeleteSelected {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_DeleteSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete the selected child in composite analysis..
        /// </summary>
        public static string Worklist_ActionDescription_DeleteSelectedChild {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_DeleteSelectedChild", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit the selected data set&apos;s label formula.
        /// </summary>
        public static string Worklist_ActionDescription_EditSelectedDataSetLabelFormula {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_EditSelectedDataSetLabelFormula", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import compensation matrix file into an analysis.
        /// </summary>
        public static string Worklist_ActionDescription_ImportCompensation {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_ImportCompensation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Merge the selected data sets.
        /// </summary>
        public static string Worklist_ActionDescription_MergeDataSets {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_MergeDataSets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move the selected analyses.
        /// </summary>
        public static string Worklist_ActionDescription_MoveSelected {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_MoveSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create new analyses from clipboard.
        /// </summary>
        public static string Worklist_ActionDescription_NewWorklistEntryAction {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_NewWorklistEntryAction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create new analyses from files.
        /// </summary>
        public static string Worklist_ActionDescription_OpenFile {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_OpenFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste append data into an analysis.
        /// </summary>
        public static string Worklist_ActionDescription_PasteAppend_Analysis {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_PasteAppend_Analysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste append data into a data set.
        /// </summary>
        public static string Worklist_ActionDescription_PasteAppend_DataSet {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_PasteAppend_DataSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste append data into a protocol.
        /// </summary>
        public static string Worklist_ActionDescription_PasteAppend_Protocol {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_PasteAppend_Protocol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste replace compensation into selected analyses.
        /// </summary>
        public static string Worklist_ActionDescription_ReplaceSelected_Compensation {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_ReplaceSelected_Compensation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste replace data into selected data sets.
        /// </summary>
        public static string Worklist_ActionDescription_ReplaceSelected_DataSet {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_ReplaceSelected_DataSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste replace parameters into selected analyses.
        /// </summary>
        public static string Worklist_ActionDescription_ReplaceSelected_Parameters {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_ReplaceSelected_Parameters", resourceCulture);
            }
        }
        
        public static string Worklist_ActionDescription_ReplaceSelected_Protocol {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_ReplaceSelected_Protocol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste replace data into selected composite children analyses.
        /// </summary>
        public static string Worklist_ActionDescription_ReplaceSelectedChild_Analysis {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_ReplaceSelectedChild_Analysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste replace compensation into selected composite children analyses.
        /// </summary>
        public static string Worklist_ActionDescription_ReplaceSelectedChild_Compensation {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_ReplaceSelectedChild_Compensation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste replace parameters into selected composite children analyses.
        /// </summary>
        public static string Worklist_ActionDescription_ReplaceSelectedChild_Parameters {
            get {
                return ResourceManager.GetString("Worklist_ActionDescription_ReplaceSelectedChild_Parameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear.
        /// </summary>
        public static string Worklist_Clear {
            get {
                return ResourceManager.GetString("Worklist_Clear", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear Acquisition Worklist.
        /// </summary>
        public static string Worklist_ClearAcquisitionWorklistActionDescription {
            get {
                return ResourceManager.GetString("Worklist_ClearAcquisitionWorklistActionDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        public static string Worklist_Confirm_Button_Save {
            get {
                return ResourceManager.GetString("Worklist_Confirm_Button_Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file has unsaved changes..
        /// </summary>
        public static string Worklist_Confirm_Header {
            get {
                return ResourceManager.GetString("Worklist_Confirm_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Confirm Exit.
        /// </summary>
        public static string Worklist_ConfirmExit_DialogTitle {
            get {
                return ResourceManager.GetString("Worklist_ConfirmExit_DialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The selected entry contains unsaved changes. Are you sure you want to {0}?.
        /// </summary>
        public static string Worklist_ContainsUnsavedEntryPrompt {
            get {
                return ResourceManager.GetString("Worklist_ContainsUnsavedEntryPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add to New Compensation.
        /// </summary>
        public static string Worklist_ContextMenu_AddToNewCompensation {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_AddToNewCompensation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add to New Composite.
        /// </summary>
        public static string Worklist_ContextMenu_AddToNewComposite {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_AddToNewComposite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste append format e.g. 'CSV', 'TXT', 'Excel', 'Matlab'..
        /// </summary>
        public static string Worklist_ContextMenu_AppendPasteInstructions {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_AppendPasteInstructions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear Data.
        /// </summary>
        public static string Worklist_ContextMenu_ClearDataSet {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_ClearDataSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear Data.
        /// </summary>
        public static string Worklist_ContextMenu_ClearDataSets {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_ClearDataSets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear Protocol.
        /// </summary>
        public static string Worklist_ContextMenu_ClearProtocol {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_ClearProtocol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear Protocol.
        /// </summary>
        public static string Worklist_ContextMenu_ClearProtocols {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_ClearProtocols", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Analysis.
        /// </summary>
        public static string Worklist_ContextMenu_DeleteAnalysis {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_DeleteAnalysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit Data Set Label.
        /// </summary>
        public static string Worklist_ContextMenu_EditDataSetLabel {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_EditDataSetLabel", resourceCulture);
            }
        }
        
        public static string Worklist_ContextMenu_ImportCompensation {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_ImportCompensation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock Dataset.
        /// </summary>
        public static string Worklist_ContextMenu_LockDataSet {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_LockDataSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Merge Data.
        /// </summary>
        public static string Worklist_ContextMenu_MergeData {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_MergeData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open more analyses.
        /// </summary>
        public static string Worklist_ContextMenu_OpenMoreAnalysis {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_OpenMoreAnalysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste Special.
        /// </summary>
        public static string Worklist_ContextMenu_PasteSpecial {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_PasteSpecial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Astrios.
        /// </summary>
        public static string Worklist_ContextMenu_ProtocolAstriosMode {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_ProtocolAstriosMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Full Parameter.
        /// </summary>
        public static string Worklist_ContextMenu_ProtocolFullMode {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_ProtocolFullMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Legacy.
        /// </summary>
        public static string Worklist_ContextMenu_ProtocolLegacyMode {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_ProtocolLegacyMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scale mode.
        /// </summary>
        public static string Worklist_ContextMenu_ProtocolScaleMode {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_ProtocolScaleMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QC Comment.
        /// </summary>
        public static string Worklist_ContextMenu_QCComment {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_QCComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste replace format e.g. &apos;CSV&apos;, &apos;TXT&apos;, &apos;Excel&apos;, &apos;Matlab&apos;..
        /// </summary>
        public static string Worklist_ContextMenu_ReplacePasteInstructions {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_ReplacePasteInstructions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select All.
        /// </summary>
        public static string Worklist_ContextMenu_SelectAll {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_SelectAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock Dataset.
        /// </summary>
        public static string Worklist_ContextMenu_UnLockDataSet {
            get {
                return ResourceManager.GetString("Worklist_ContextMenu_UnLockDataSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data.
        /// </summary>
        public static string Worklist_DataColumn {
            get {
                return ResourceManager.GetString("Worklist_DataColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New.
        /// </summary>
        public static string Worklist_DialogButton_NewAnalysisList {
            get {
                return ResourceManager.GetString("Worklist_DialogButton_NewAnalysisList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear Worklist.
        /// </summary>
        public static string Worklist_DialogTitle_ConfirmClearWorklist {
            get {
                return ResourceManager.GetString("Worklist_DialogTitle_ConfirmClearWorklist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Container Limit Reached.
        /// </summary>
        public static string Worklist_DialogTitle_ContainerLimitReached {
            get {
                return ResourceManager.GetString("Worklist_DialogTitle_ContainerLimitReached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import Compensation.
        /// </summary>
        public static string Worklist_DialogTitle_ImportCompensation {
            get {
                return ResourceManager.GetString("Worklist_DialogTitle_ImportCompensation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Analysis List ({0}).
        /// </summary>
        public static string Worklist_DialogTitle_NewAnalysisList {
            get {
                return ResourceManager.GetString("Worklist_DialogTitle_NewAnalysisList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save Analysis.
        /// </summary>
        public static string Worklist_DialogTitle_SaveAnalysis {
            get {
                return ResourceManager.GetString("Worklist_DialogTitle_SaveAnalysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save All Analyses.
        /// </summary>
        public static string Worklist_DialogTitle_SaveAnalysisList {
            get {
                return ResourceManager.GetString("Worklist_DialogTitle_SaveAnalysisList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save Compensation.
        /// </summary>
        public static string Worklist_DialogTitle_SaveCompensation {
            get {
                return ResourceManager.GetString("Worklist_DialogTitle_SaveCompensation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save Composite.
        /// </summary>
        public static string Worklist_DialogTitle_SaveComposite {
            get {
                return ResourceManager.GetString("Worklist_DialogTitle_SaveComposite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save Protocol.
        /// </summary>
        public static string Worklist_DialogTitle_SaveProtocol {
            get {
                return ResourceManager.GetString("Worklist_DialogTitle_SaveProtocol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save QC Report.
        /// </summary>
        public static string Worklist_DialogTitle_SaveQCReport {
            get {
                return ResourceManager.GetString("Worklist_DialogTitle_SaveQCReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to open directory..
        /// </summary>
        public static string Worklist_DirectoryOpenError {
            get {
                return ResourceManager.GetString("Worklist_DirectoryOpenError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1 Analysis.
        /// </summary>
        public static string Worklist_Drag_1Analysis {
            get {
                return ResourceManager.GetString("Worklist_Drag_1Analysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1 Compensation.
        /// </summary>
        public static string Worklist_Drag_1Compensation {
            get {
                return ResourceManager.GetString("Worklist_Drag_1Compensation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1 Composite.
        /// </summary>
        public static string Worklist_Drag_1Composite {
            get {
                return ResourceManager.GetString("Worklist_Drag_1Composite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1 Data Set.
        /// </summary>
        public static string Worklist_Drag_1DataSet {
            get {
                return ResourceManager.GetString("Worklist_Drag_1DataSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1 File.
        /// </summary>
        public static string Worklist_Drag_1File {
            get {
                return ResourceManager.GetString("Worklist_Drag_1File", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1 Protocol.
        /// </summary>
        public static string Worklist_Drag_1Protocol {
            get {
                return ResourceManager.GetString("Worklist_Drag_1Protocol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compensations.
        /// </summary>
        public static string Worklist_Drag_Compensation {
            get {
                return ResourceManager.GetString("Worklist_Drag_Compensation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} Analyses.
        /// </summary>
        public static string Worklist_Drag_ManyAnalysis {
            get {
                return ResourceManager.GetString("Worklist_Drag_ManyAnalysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} Compensations.
        /// </summary>
        public static string Worklist_Drag_ManyCompensation {
            get {
                return ResourceManager.GetString("Worklist_Drag_ManyCompensation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} Composites.
        /// </summary>
        public static string Worklist_Drag_ManyComposites {
            get {
                return ResourceManager.GetString("Worklist_Drag_ManyComposites", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} Data Sets.
        /// </summary>
        public static string Worklist_Drag_ManyDataSets {
            get {
                return ResourceManager.GetString("Worklist_Drag_ManyDataSets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} Files.
        /// </summary>
        public static string Worklist_Drag_ManyFiles {
            get {
                return ResourceManager.GetString("Worklist_Drag_ManyFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} Protocols.
        /// </summary>
        public static string Worklist_Drag_ManyProtocols {
            get {
                return ResourceManager.GetString("Worklist_Drag_ManyProtocols", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This Worklist is only for Analyses..
        /// </summary>
        public static string Worklist_DropDataSet {
            get {
                return ResourceManager.GetString("Worklist_DropDataSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The maximum number of Composites and Compensations combined is .
        /// </summary>
        public static string Worklist_Error_CompositeLimitReached {
            get {
                return ResourceManager.GetString("Worklist_Error_CompositeLimitReached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not paste. The worklist has reached its limit..
        /// </summary>
        public static string Worklist_Error_PasteReachedLimit {
            get {
                return ResourceManager.GetString("Worklist_Error_PasteReachedLimit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} could not be added because the data set has multiple event sizes..
        /// </summary>
        public static string Worklist_Exception_MergeFormat {
            get {
                return ResourceManager.GetString("Worklist_Exception_MergeFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select directory for exporting plot or report..
        /// </summary>
        public static string Worklist_ExportSheet_DialogTitle {
            get {
                return ResourceManager.GetString("Worklist_ExportSheet_DialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export Statistics.
        /// </summary>
        public static string Worklist_ExportStatistics_DialogTitle {
            get {
                return ResourceManager.GetString("Worklist_ExportStatistics_DialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Before you export the statistics of the report you must export the reports as pdf..
        /// </summary>
        public static string Worklist_ExportStatisticsMessage {
            get {
                return ResourceManager.GetString("Worklist_ExportStatisticsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to open compensation file. {0}.
        /// </summary>
        public static string Worklist_FileOpenCompensationError {
            get {
                return ResourceManager.GetString("Worklist_FileOpenCompensationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to #.
        /// </summary>
        public static string Worklist_IndexColumn {
            get {
                return ResourceManager.GetString("Worklist_IndexColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock.
        /// </summary>
        public static string Worklist_LockedColumn {
            get {
                return ResourceManager.GetString("Worklist_LockedColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modified.
        /// </summary>
        public static string Worklist_ModifiedColumn {
            get {
                return ResourceManager.GetString("Worklist_ModifiedColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [New].
        /// </summary>
        public static string Worklist_NewRoot {
            get {
                return ResourceManager.GetString("Worklist_NewRoot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opening analyses ({0}/{1})....
        /// </summary>
        public static string Worklist_OpenProgress_Many {
            get {
                return ResourceManager.GetString("Worklist_OpenProgress_Many", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opening analysis....
        /// </summary>
        public static string Worklist_OpenProgress_One {
            get {
                return ResourceManager.GetString("Worklist_OpenProgress_One", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The maximum number of Analyses opened has been reached. You can close one or more Analyses and try again..
        /// </summary>
        public static string Worklist_OpenReachedLimitAlready {
            get {
                return ResourceManager.GetString("Worklist_OpenReachedLimitAlready", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select a Folder in which to Export the Pdfs.
        /// </summary>
        public static string Worklist_PdfFolderBrowserDescription {
            get {
                return ResourceManager.GetString("Worklist_PdfFolderBrowserDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Protocol.
        /// </summary>
        public static string Worklist_ProtocolColumn {
            get {
                return ResourceManager.GetString("Worklist_ProtocolColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Saving analyses ({0}/{1})....
        /// </summary>
        public static string Worklist_SaveProgress {
            get {
                return ResourceManager.GetString("Worklist_SaveProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select the folder in which to export the statistics file..
        /// </summary>
        public static string Worklist_StatisticsFolderBrowserDescription {
            get {
                return ResourceManager.GetString("Worklist_StatisticsFolderBrowserDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compensation:.
        /// </summary>
        public static string Worklist_ToolTip_CompensationRole_Colon {
            get {
                return ResourceManager.GetString("Worklist_ToolTip_CompensationRole_Colon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Container Type:.
        /// </summary>
        public static string Worklist_ToolTip_ContainerType_Colon {
            get {
                return ResourceManager.GetString("Worklist_ToolTip_ContainerType_Colon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data Set:.
        /// </summary>
        public static string Worklist_ToolTip_DataSet_Colon {
            get {
                return ResourceManager.GetString("Worklist_ToolTip_DataSet_Colon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to N/A.
        /// </summary>
        public static string Worklist_ToolTip_EventCount {
            get {
                return ResourceManager.GetString("Worklist_ToolTip_EventCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Count:.
        /// </summary>
        public static string Worklist_ToolTip_EventCount_Colon {
            get {
                return ResourceManager.GetString("Worklist_ToolTip_EventCount_Colon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File Name:.
        /// </summary>
        public static string Worklist_ToolTip_FileName_Colon {
            get {
                return ResourceManager.GetString("Worklist_ToolTip_FileName_Colon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This dataset contains merged data.  
        /// </summary>
        public static string Worklist_ToolTip_Merged {
            get {
                return ResourceManager.GetString("Worklist_ToolTip_Merged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Merged Identifiers:.
        /// </summary>
        public static string Worklist_ToolTip_MergedIdentifiers_Colon {
            get {
                return ResourceManager.GetString("Worklist_ToolTip_MergedIdentifiers_Colon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This analysis has not been saved..
        /// </summary>
        public static string Worklist_ToolTip_UnsavedAnalysis {
            get {
                return ResourceManager.GetString("Worklist_ToolTip_UnsavedAnalysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom In.
        /// </summary>
        public static string ZoomInPlotActionDescription {
            get {
                return ResourceManager.GetString("ZoomInPlotActionDescription", resourceCulture);
            }
        }
    }
}
