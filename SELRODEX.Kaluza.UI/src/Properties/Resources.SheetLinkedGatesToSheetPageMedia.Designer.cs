namespace SELRODEX.Kaluza.UI.Properties {
    
    
    public partial class Resources {
        
        public static string Sheet_LinkedGates {
            get {
                return ResourceManager.GetString("Sheet_LinkedGates", resourceCulture);
            }
        }
        
        public static string Sheet_LinkGateActionDescription {
            get {
                return ResourceManager.GetString("Sheet_LinkGateActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_LinkMultipleGates {
            get {
                return ResourceManager.GetString("Sheet_LinkMultipleGates", resourceCulture);
            }
        }
        
        public static string Sheet_LJMenuConfiguration {
            get {
                return ResourceManager.GetString("Sheet_LJMenuConfiguration", resourceCulture);
            }
        }
        
        public static string Sheet_LoadImageError {
            get {
                return ResourceManager.GetString("Sheet_LoadImageError", resourceCulture);
            }
        }
        
        public static string Sheet_Log {
            get {
                return ResourceManager.GetString("Sheet_Log", resourceCulture);
            }
        }
        
        public static string Sheet_LowQuality {
            get {
                return ResourceManager.GetString("Sheet_LowQuality", resourceCulture);
            }
        }
        
        public static string Sheet_ManageStatsBtn {
            get {
                return ResourceManager.GetString("Sheet_ManageStatsBtn", resourceCulture);
            }
        }
        
        public static string Sheet_ManualYScale {
            get {
                return ResourceManager.GetString("Sheet_ManualYScale", resourceCulture);
            }
        }
        
        public static string Sheet_MarkerTool {
            get {
                return ResourceManager.GetString("Sheet_MarkerTool", resourceCulture);
            }
        }
        
        public static string Sheet_MasterPageEditNotification {
            get {
                return ResourceManager.GetString("Sheet_MasterPageEditNotification", resourceCulture);
            }
        }
        
        public static string Sheet_MasterPageRibbonGroup {
            get {
                return ResourceManager.GetString("Sheet_MasterPageRibbonGroup", resourceCulture);
            }
        }
        
        public static string Sheet_Max_Function_Name {
            get {
                return ResourceManager.GetString("Sheet_Max_Function_Name", resourceCulture);
            }
        }
        
        public static string Sheet_Max_Function_ToolTip {
            get {
                return ResourceManager.GetString("Sheet_Max_Function_ToolTip", resourceCulture);
            }
        }
        
        public static string Sheet_Maximize {
            get {
                return ResourceManager.GetString("Sheet_Maximize", resourceCulture);
            }
        }
        
        public static string Sheet_MaximizeNext {
            get {
                return ResourceManager.GetString("Sheet_MaximizeNext", resourceCulture);
            }
        }
        
        public static string Sheet_MaximizePrevious {
            get {
                return ResourceManager.GetString("Sheet_MaximizePrevious", resourceCulture);
            }
        }
        
        public static string Sheet_Maximum {
            get {
                return ResourceManager.GetString("Sheet_Maximum", resourceCulture);
            }
        }
        
        public static string Sheet_MergedFileHistogramToolTip {
            get {
                return ResourceManager.GetString("Sheet_MergedFileHistogramToolTip", resourceCulture);
            }
        }
        
        public static string Sheet_Min_Function_Name {
            get {
                return ResourceManager.GetString("Sheet_Min_Function_Name", resourceCulture);
            }
        }
        
        public static string Sheet_Min_Function_ToolTip {
            get {
                return ResourceManager.GetString("Sheet_Min_Function_ToolTip", resourceCulture);
            }
        }
        
        public static string Sheet_Minimum {
            get {
                return ResourceManager.GetString("Sheet_Minimum", resourceCulture);
            }
        }
        
        public static string Sheet_ModifyComparisonPlotSeriesDescription {
            get {
                return ResourceManager.GetString("Sheet_ModifyComparisonPlotSeriesDescription", resourceCulture);
            }
        }
        
        public static string Sheet_ModifyInformationTableRowActionDescription {
            get {
                return ResourceManager.GetString("Sheet_ModifyInformationTableRowActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_MoveComparisonPlotSeriesActionDescription {
            get {
                return ResourceManager.GetString("Sheet_MoveComparisonPlotSeriesActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_MoveInformationTableRowActionDescription {
            get {
                return ResourceManager.GetString("Sheet_MoveInformationTableRowActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_MoveOverlayLayerActionDescription {
            get {
                return ResourceManager.GetString("Sheet_MoveOverlayLayerActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_MoveSheetActionDescription {
            get {
                return ResourceManager.GetString("Sheet_MoveSheetActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_MultiAssistiveText {
            get {
                return ResourceManager.GetString("Sheet_MultiAssistiveText", resourceCulture);
            }
        }
        
        public static string Sheet_MultipleErrorSheetItemAdornerFormat {
            get {
                return ResourceManager.GetString("Sheet_MultipleErrorSheetItemAdornerFormat", resourceCulture);
            }
        }
        
        public static string Sheet_MultipleSelectCustomAxisError {
            get {
                return ResourceManager.GetString("Sheet_MultipleSelectCustomAxisError", resourceCulture);
            }
        }
        
        public static string Sheet_MultipleSelectedSeriesColorError {
            get {
                return ResourceManager.GetString("Sheet_MultipleSelectedSeriesColorError", resourceCulture);
            }
        }
        
        public static string Sheet_MultipleSelectNoAxisOptionsError {
            get {
                return ResourceManager.GetString("Sheet_MultipleSelectNoAxisOptionsError", resourceCulture);
            }
        }
        
        public static string Sheet_MultipleSelectNoTitleOptionsError {
            get {
                return ResourceManager.GetString("Sheet_MultipleSelectNoTitleOptionsError", resourceCulture);
            }
        }
        
        public static string Sheet_MultipleTypeAnalysisItemsNotCopiedFormat {
            get {
                return ResourceManager.GetString("Sheet_MultipleTypeAnalysisItemsNotCopiedFormat", resourceCulture);
            }
        }
        
        public static string Sheet_MultipleTypeReportItemsNotCopiedFormat {
            get {
                return ResourceManager.GetString("Sheet_MultipleTypeReportItemsNotCopiedFormat", resourceCulture);
            }
        }
        
        public static string Sheet_MultipleTypesMissingLinkSourceFormat {
            get {
                return ResourceManager.GetString("Sheet_MultipleTypesMissingLinkSourceFormat", resourceCulture);
            }
        }
        
        public static string Sheet_MultipleTypesNotLinkableFormat {
            get {
                return ResourceManager.GetString("Sheet_MultipleTypesNotLinkableFormat", resourceCulture);
            }
        }
        
        public static string Sheet_MultiSelectComparisonPlotSeriesTitleError {
            get {
                return ResourceManager.GetString("Sheet_MultiSelectComparisonPlotSeriesTitleError", resourceCulture);
            }
        }
        
        public static string Sheet_MultiSelectOverlayLayerTitleError {
            get {
                return ResourceManager.GetString("Sheet_MultiSelectOverlayLayerTitleError", resourceCulture);
            }
        }
        
        public static string Sheet_NegativeRangeLabel {
            get {
                return ResourceManager.GetString("Sheet_NegativeRangeLabel", resourceCulture);
            }
        }
        
        public static string Sheet_NewPlotSheet {
            get {
                return ResourceManager.GetString("Sheet_NewPlotSheet", resourceCulture);
            }
        }
        
        public static string Sheet_NewQCReportSheet {
            get {
                return ResourceManager.GetString("Sheet_NewQCReportSheet", resourceCulture);
            }
        }
        
        public static string Sheet_NewReportSheet {
            get {
                return ResourceManager.GetString("Sheet_NewReportSheet", resourceCulture);
            }
        }
        
        public static string Sheet_NewSheet {
            get {
                return ResourceManager.GetString("Sheet_NewSheet", resourceCulture);
            }
        }
        
        public static string Sheet_DravoTiaErrorMessage {
            get {
                return ResourceManager.GetString("Sheet_DravoTiaErrorMessage", resourceCulture);
            }
        }
        
        public static string Sheet_NoFormulaDefined {
            get {
                return ResourceManager.GetString("Sheet_NoFormulaDefined", resourceCulture);
            }
        }
        
        public static string Sheet_NoGatesDefined {
            get {
                return ResourceManager.GetString("Sheet_NoGatesDefined", resourceCulture);
            }
        }
        
        public static string Sheet_NoImageAssistiveText {
            get {
                return ResourceManager.GetString("Sheet_NoImageAssistiveText", resourceCulture);
            }
        }
        
        public static string Sheet_NoRecentGates {
            get {
                return ResourceManager.GetString("Sheet_NoRecentGates", resourceCulture);
            }
        }
        
        public static string Sheet_Normalization {
            get {
                return ResourceManager.GetString("Sheet_Normalization", resourceCulture);
            }
        }
        
        public static string Sheet_NoSelectedBooleanGate {
            get {
                return ResourceManager.GetString("Sheet_NoSelectedBooleanGate", resourceCulture);
            }
        }
        
        public static string Sheet_NoSelectedGate {
            get {
                return ResourceManager.GetString("Sheet_NoSelectedGate", resourceCulture);
            }
        }
        
        public static string Sheet_NoSeriesDefined {
            get {
                return ResourceManager.GetString("Sheet_NoSeriesDefined", resourceCulture);
            }
        }
        
        public static string Sheet_NoSheetsAssistiveText {
            get {
                return ResourceManager.GetString("Sheet_NoSheetsAssistiveText", resourceCulture);
            }
        }
        
        public static string Sheet_NoValidDataSets {
            get {
                return ResourceManager.GetString("Sheet_NoValidDataSets", resourceCulture);
            }
        }
        
        public static string Sheet_NoValue {
            get {
                return ResourceManager.GetString("Sheet_NoValue", resourceCulture);
            }
        }
        
        public static string Sheet_OnlySupportOnPlotSheetError {
            get {
                return ResourceManager.GetString("Sheet_OnlySupportOnPlotSheetError", resourceCulture);
            }
        }
        
        public static string Sheet_OnlySupportOnReportsError {
            get {
                return ResourceManager.GetString("Sheet_OnlySupportOnReportsError", resourceCulture);
            }
        }
        
        public static string Sheet_OpacityLabel {
            get {
                return ResourceManager.GetString("Sheet_OpacityLabel", resourceCulture);
            }
        }
        
        public static string Sheet_OpenFiles {
            get {
                return ResourceManager.GetString("Sheet_OpenFiles", resourceCulture);
            }
        }
        
        public static string Sheet_OpenImage {
            get {
                return ResourceManager.GetString("Sheet_OpenImage", resourceCulture);
            }
        }
        
        public static string Sheet_OpenImageAggregate {
            get {
                return ResourceManager.GetString("Sheet_OpenImageAggregate", resourceCulture);
            }
        }
        
        public static string Sheet_OpenQCFiles {
            get {
                return ResourceManager.GetString("Sheet_OpenQCFiles", resourceCulture);
            }
        }
        
        public static string Sheet_OpenQCProtocal {
            get {
                return ResourceManager.GetString("Sheet_OpenQCProtocal", resourceCulture);
            }
        }
        
        public static string Sheet_Overlay_2D_LayerConfiguration {
            get {
                return ResourceManager.GetString("Sheet_Overlay_2D_LayerConfiguration", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayAssistiveText {
            get {
                return ResourceManager.GetString("Sheet_OverlayAssistiveText", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayCustomLayerTitles {
            get {
                return ResourceManager.GetString("Sheet_OverlayCustomLayerTitles", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayFill {
            get {
                return ResourceManager.GetString("Sheet_OverlayFill", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayHistogramOptionsTitle {
            get {
                return ResourceManager.GetString("Sheet_OverlayHistogramOptionsTitle", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayHistogramType_Angled {
            get {
                return ResourceManager.GetString("Sheet_OverlayHistogramType_Angled", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayHistogramType_HalfOffset {
            get {
                return ResourceManager.GetString("Sheet_OverlayHistogramType_HalfOffset", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayHistogramType_Offset {
            get {
                return ResourceManager.GetString("Sheet_OverlayHistogramType_Offset", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayHistogramType_Overlay {
            get {
                return ResourceManager.GetString("Sheet_OverlayHistogramType_Overlay", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayHistogramTypeTitles {
            get {
                return ResourceManager.GetString("Sheet_OverlayHistogramTypeTitles", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayLayerLabel_AllComponents {
            get {
                return ResourceManager.GetString("Sheet_OverlayLayerLabel_AllComponents", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayLayerLabel_DataSetAndTitle {
            get {
                return ResourceManager.GetString("Sheet_OverlayLayerLabel_DataSetAndTitle", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayLayerLabel_InputGateAndTitle {
            get {
                return ResourceManager.GetString("Sheet_OverlayLayerLabel_InputGateAndTitle", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayLayerLabel_InputGateAndTitleWithY {
            get {
                return ResourceManager.GetString("Sheet_OverlayLayerLabel_InputGateAndTitleWithY", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayLayerLabel_TitleOnly {
            get {
                return ResourceManager.GetString("Sheet_OverlayLayerLabel_TitleOnly", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayOptionsTitle {
            get {
                return ResourceManager.GetString("Sheet_OverlayOptionsTitle", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayRadialNoHistogramError {
            get {
                return ResourceManager.GetString("Sheet_OverlayRadialNoHistogramError", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayRadialNoSelectionError {
            get {
                return ResourceManager.GetString("Sheet_OverlayRadialNoSelectionError", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayUseCustomLayerTitles {
            get {
                return ResourceManager.GetString("Sheet_OverlayUseCustomLayerTitles", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayXParameter {
            get {
                return ResourceManager.GetString("Sheet_OverlayXParameter", resourceCulture);
            }
        }
        
        public static string Sheet_OverlayYParameter {
            get {
                return ResourceManager.GetString("Sheet_OverlayYParameter", resourceCulture);
            }
        }
        
        public static string Sheet_PageLandscape {
            get {
                return ResourceManager.GetString("Sheet_PageLandscape", resourceCulture);
            }
        }
        
        public static string Sheet_PageLayoutTab {
            get {
                return ResourceManager.GetString("Sheet_PageLayoutTab", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_BusinessCard {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_BusinessCard", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_CreditCard {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_CreditCard", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA0 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA0", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA1 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA1", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA10 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA10", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA2 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA2", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA3 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA3", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA3Extra {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA3Extra", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA3Rotated {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA3Rotated", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA4 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA4", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA4Extra {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA4Extra", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA4Rotated {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA4Rotated", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA5 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA5", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA5Extra {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA5Extra", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA5Rotated {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA5Rotated", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA6 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA6", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA6Rotated {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA6Rotated", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA7 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA7", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA8 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA8", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOA9 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOA9", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOB0 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOB0", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOB1 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOB1", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOB10 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOB10", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOB2 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOB2", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOB3 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOB3", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOB4 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOB4", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOB4Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOB4Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOB5Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOB5Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOB5Extra {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOB5Extra", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOB7 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOB7", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOB8 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOB8", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOB9 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOB9", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC0 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC0", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC1 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC1", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC10 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC10", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC2 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC2", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC3 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC3", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC3Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC3Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC4 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC4", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC4Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC4Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC5 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC5", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC5Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC5Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC6 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC6", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC6C5Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC6C5Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC6Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC6Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC7 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC7", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC8 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC8", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOC9 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOC9", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISODLEnvelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISODLEnvelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISODLEnvelopeRotated {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISODLEnvelopeRotated", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_ISOSRA3 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_ISOSRA3", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_Japan2LPhoto {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_Japan2LPhoto", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanChou3Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanChou3Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanChou3EnvelopeRotated {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanChou3EnvelopeRotated", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanChou4Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanChou4Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanChou4EnvelopeRotated {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanChou4EnvelopeRotated", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanDoubleHagakiPostcard {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanDoubleHagakiPostcard", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanDoubleHagakiPostcardRotated {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanDoubleHagakiPostcardRotated", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanHagakiPostcard {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanHagakiPostcard", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanHagakiPostcardRotated {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanHagakiPostcardRotated", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanKaku2Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanKaku2Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanKaku2EnvelopeRotated {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanKaku2EnvelopeRotated", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanKaku3Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanKaku3Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanKaku3EnvelopeRotated {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanKaku3EnvelopeRotated", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanLPhoto {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanLPhoto", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanQuadrupleHagakiPostcard {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanQuadrupleHagakiPostcard", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanYou1Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanYou1Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanYou2Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanYou2Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanYou3Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanYou3Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanYou4Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanYou4Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanYou4EnvelopeRotated {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanYou4EnvelopeRotated", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanYou6Envelope {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanYou6Envelope", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JapanYou6EnvelopeRotated {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JapanYou6EnvelopeRotated", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JISB0 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JISB0", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JISB1 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JISB1", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JISB10 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JISB10", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JISB2 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JISB2", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JISB3 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JISB3", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JISB4 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JISB4", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JISB4Rotated {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JISB4Rotated", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JISB5 {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JISB5", resourceCulture);
            }
        }
        
        public static string Sheet_PageMediaSizeName_JISB5Rotated {
            get {
                return ResourceManager.GetString("Sheet_PageMediaSizeName_JISB5Rotated", resourceCulture);
            }
        }
    }
}
