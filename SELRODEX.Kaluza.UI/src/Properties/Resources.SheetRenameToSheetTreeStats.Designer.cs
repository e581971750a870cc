namespace SELRODEX.Kaluza.UI.Properties {
    public partial class Resources {
        
        public static string Sheet_RenameSheetActionDescription {
            get {
                return ResourceManager.GetString("Sheet_RenameSheetActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_ReportContextualGroup {
            get {
                return ResourceManager.GetString("Sheet_ReportContextualGroup", resourceCulture);
            }
        }
        
        public static string Sheet_ResetAllRadarAxesActionDescription {
            get {
                return ResourceManager.GetString("Sheet_ResetAllRadarAxesActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_ResetSheetItemSizeActionDescription {
            get {
                return ResourceManager.GetString("Sheet_ResetSheetItemSizeActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_ResetSize {
            get {
                return ResourceManager.GetString("Sheet_ResetSize", resourceCulture);
            }
        }
        
        public static string Sheet_Restore {
            get {
                return ResourceManager.GetString("Sheet_Restore", resourceCulture);
            }
        }
        
        public static string Sheet_RightMargin {
            get {
                return ResourceManager.GetString("Sheet_RightMargin", resourceCulture);
            }
        }
        
        public static string Sheet_SameHeight {
            get {
                return ResourceManager.GetString("Sheet_SameHeight", resourceCulture);
            }
        }
        
        public static string Sheet_SameSize {
            get {
                return ResourceManager.GetString("Sheet_SameSize", resourceCulture);
            }
        }
        
        public static string Sheet_SameWidth {
            get {
                return ResourceManager.GetString("Sheet_SameWidth", resourceCulture);
            }
        }
        
        public static string Sheet_SaveAsImage {
            get {
                return ResourceManager.GetString("Sheet_SaveAsImage", resourceCulture);
            }
        }
        
        public static string Sheet_SaveAsImageError {
            get {
                return ResourceManager.GetString("Sheet_SaveAsImageError", resourceCulture);
            }
        }
        
        public static string Sheet_SaveImage {
            get {
                return ResourceManager.GetString("Sheet_SaveImage", resourceCulture);
            }
        }
        
        public static string Sheet_SelectAll {
            get {
                return ResourceManager.GetString("Sheet_SelectAll", resourceCulture);
            }
        }
        
        public static string Sheet_SelectAxes {
            get {
                return ResourceManager.GetString("Sheet_SelectAxes", resourceCulture);
            }
        }
        
        public static string Sheet_SelectBranchGates {
            get {
                return ResourceManager.GetString("Sheet_SelectBranchGates", resourceCulture);
            }
        }
        
        public static string Sheet_SelectDataSetActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SelectDataSetActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SelectInputGateActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SelectInputGateActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SelectionRibbonGroup {
            get {
                return ResourceManager.GetString("Sheet_SelectionRibbonGroup", resourceCulture);
            }
        }
        
        public static string Sheet_SelectLeafGates {
            get {
                return ResourceManager.GetString("Sheet_SelectLeafGates", resourceCulture);
            }
        }
        
        public static string Sheet_SelectLeftSheet {
            get {
                return ResourceManager.GetString("Sheet_SelectLeftSheet", resourceCulture);
            }
        }
        
        public static string Sheet_SelectLegendGates {
            get {
                return ResourceManager.GetString("Sheet_SelectLegendGates", resourceCulture);
            }
        }
        
        public static string Sheet_SelectParameter {
            get {
                return ResourceManager.GetString("Sheet_SelectParameter", resourceCulture);
            }
        }
        
        public static string Sheet_SelectTool {
            get {
                return ResourceManager.GetString("Sheet_SelectTool", resourceCulture);
            }
        }
        
        public static string Sheet_SeleteGateLabel {
            get {
                return ResourceManager.GetString("Sheet_SeleteGateLabel", resourceCulture);
            }
        }
        
        public static string Sheet_SeriesColor {
            get {
                return ResourceManager.GetString("Sheet_SeriesColor", resourceCulture);
            }
        }
        
        public static string Sheet_SeriesConfiguration {
            get {
                return ResourceManager.GetString("Sheet_SeriesConfiguration", resourceCulture);
            }
        }
        
        public static string Sheet_SeriesTitles {
            get {
                return ResourceManager.GetString("Sheet_SeriesTitles", resourceCulture);
            }
        }
        
        public static string Sheet_SetAxisDisplayPropertiesActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetAxisDisplayPropertiesActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetAxisTransformationActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetAxisTransformationActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetBackgroundColorActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetBackgroundColorActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetBandRangesManually {
            get {
                return ResourceManager.GetString("Sheet_SetBandRangesManually", resourceCulture);
            }
        }
        
        public static string Sheet_SetBooleanGateLogicActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetBooleanGateLogicActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetCellCycleAlgorithmActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetCellCycleAlgorithmActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetCellCycleConstraintsActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetCellCycleConstraintsActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetColorAlphaActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetColorAlphaActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetColorBandsActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetColorBandsActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetColorEventActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetColorEventActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetColorModeActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetColorModeActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetComparisonPlotDisplayStyleActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetComparisonPlotDisplayStyleActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetComparisonPlotNormalizationActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetComparisonPlotNormalizationActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetComparisonPlotSeriesColorActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetComparisonPlotSeriesColorActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetComparisonPlotSeriesDisplayOptionsActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetComparisonPlotSeriesDisplayOptionsActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetComparisonPlotSeriesInputGateActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetComparisonPlotSeriesInputGateActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetComparisonPlotSeriesTransformActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetComparisonPlotSeriesTransformActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetComparisonPlotStatisticActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetComparisonPlotStatisticActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetCustomColorBandsActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetCustomColorBandsActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetCytoSettingsShownActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetCytoSettingsShownActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetDateTimeFormatActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetDateTimeFormatActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetDisplayEventInfoActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetDisplayEventInfoActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetFitStyleActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetFitStyleActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetFormatOptionsActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetFormatOptionsActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetGroupingModeActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetGroupingModeActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetHistogramOptionsActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetHistogramOptionsActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetHistogramScaleActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetHistogramScaleActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetImageActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetImageActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetInformationPlotOptionsActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetInformationPlotOptionsActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetInteractiveSpilloverValueActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetInteractiveSpilloverValueActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetIsUsingBlackBackgroundActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetIsUsingBlackBackgroundActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetLegendPlotDisplayStyleActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetLegendPlotDisplayStyleActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetLinearTransformOptionsActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetLinearTransformOptionsActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetLineItemColorActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetLineItemColorActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetLineItemStyleActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetLineItemStyleActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetLineItemThicknessActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetLineItemThicknessActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetLogicleTransformOptionsActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetLogicleTransformOptionsActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetLogTransformOptionsActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetLogTransformOptionsActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetOverlayAlphaActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetOverlayAlphaActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetOverlayHistogramTypeActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetOverlayHistogramTypeActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetOverlayLayerColorActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetOverlayLayerColorActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetOverlayLayerLineStyleActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetOverlayLayerLineStyleActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetOverlayLayerLineThicknessActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetOverlayLayerLineThicknessActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetOverlayLayerTitleDisplayPropertiesActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetOverlayLayerTitleDisplayPropertiesActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetOverlayMarkerNameActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetOverlayMarkerNameActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetOverlayMarkerNameVisibleActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetOverlayMarkerNameVisibleActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetOverlayThicknessDisplayValue1 {
            get {
                return ResourceManager.GetString("Sheet_SetOverlayThicknessDisplayValue1", resourceCulture);
            }
        }
        
        public static string Sheet_SetOverlayThicknessDisplayValue2 {
            get {
                return ResourceManager.GetString("Sheet_SetOverlayThicknessDisplayValue2", resourceCulture);
            }
        }
        
        public static string Sheet_SetOverlayThicknessDisplayValue3 {
            get {
                return ResourceManager.GetString("Sheet_SetOverlayThicknessDisplayValue3", resourceCulture);
            }
        }
        
        public static string Sheet_SetOverlayThicknessDisplayValue4 {
            get {
                return ResourceManager.GetString("Sheet_SetOverlayThicknessDisplayValue4", resourceCulture);
            }
        }
        
        public static string Sheet_SetOverlayThumbOffsetActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetOverlayThumbOffsetActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetPageMarginsActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetPageMarginsActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetPageNumberFormatActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetPageNumberFormatActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetPageOrientationActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetPageOrientationActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetPageSizeActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetPageSizeActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetPlotResolutionActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetPlotResolutionActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetRadarPlotAnimationRateActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetRadarPlotAnimationRateActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetRadarPlotAxisAnimationActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetRadarPlotAxisAnimationActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetRadarPlotZoomActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetRadarPlotZoomActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetSheetItemsLayerActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetSheetItemsLayerActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetShowAllGateActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetShowAllGateActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetShowAxisGridLinesActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetShowAxisGridLinesActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetShowAxisTickMarksActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetShowAxisTickMarksActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetShowDataSetNameInTitleActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetShowDataSetNameInTitleActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetShowInputGateNameInTitleActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetShowInputGateNameInTitleActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetShowLogicActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetShowLogicActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetStatisticsActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetStatisticsActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetTextActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetTextActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SettingRibbonGroup {
            get {
                return ResourceManager.GetString("Sheet_SettingRibbonGroup", resourceCulture);
            }
        }
        
        public static string Sheet_SetTitleDisplayPropertiesActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetTitleDisplayPropertiesActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SetYAxisLimitsActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SetYAxisLimitsActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_Shapes {
            get {
                return ResourceManager.GetString("Sheet_Shapes", resourceCulture);
            }
        }
        
        public static string Sheet_SheetItemsRibbonGroup {
            get {
                return ResourceManager.GetString("Sheet_SheetItemsRibbonGroup", resourceCulture);
            }
        }
        
        public static string Sheet_SheetNoItemsAssistiveText {
            get {
                return ResourceManager.GetString("Sheet_SheetNoItemsAssistiveText", resourceCulture);
            }
        }
        
        public static string Sheet_ShowAxisTickMarks {
            get {
                return ResourceManager.GetString("Sheet_ShowAxisTickMarks", resourceCulture);
            }
        }
        
        public static string Sheet_ShowDataSet {
            get {
                return ResourceManager.GetString("Sheet_ShowDataSet", resourceCulture);
            }
        }
        
        public static string Sheet_ShowDataSetName {
            get {
                return ResourceManager.GetString("Sheet_ShowDataSetName", resourceCulture);
            }
        }
        
        public static string Sheet_ShowDescription {
            get {
                return ResourceManager.GetString("Sheet_ShowDescription", resourceCulture);
            }
        }
        
        public static string Sheet_ShowGate {
            get {
                return ResourceManager.GetString("Sheet_ShowGate", resourceCulture);
            }
        }
        
        public static string Sheet_ShowGridLines {
            get {
                return ResourceManager.GetString("Sheet_ShowGridLines", resourceCulture);
            }
        }
        
        public static string Sheet_ShowHideGrid {
            get {
                return ResourceManager.GetString("Sheet_ShowHideGrid", resourceCulture);
            }
        }
        
        public static string Sheet_ShowInputGateInTitle {
            get {
                return ResourceManager.GetString("Sheet_ShowInputGateInTitle", resourceCulture);
            }
        }
        
        public static string Sheet_ShowLegend {
            get {
                return ResourceManager.GetString("Sheet_ShowLegend", resourceCulture);
            }
        }
        
        public static string Sheet_ShowLegendInPlot {
            get {
                return ResourceManager.GetString("Sheet_ShowLegendInPlot", resourceCulture);
            }
        }
        
        public static string Sheet_ShowName {
            get {
                return ResourceManager.GetString("Sheet_ShowName", resourceCulture);
            }
        }
        
        public static string Sheet_ShowRareEventActionDescription {
            get {
                return ResourceManager.GetString("Sheet_ShowRareEventActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_ShowRareEventExtendFactorActionDescription {
            get {
                return ResourceManager.GetString("Sheet_ShowRareEventExtendFactorActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_ShowScale {
            get {
                return ResourceManager.GetString("Sheet_ShowScale", resourceCulture);
            }
        }
        
        public static string Sheet_ShowStatistics {
            get {
                return ResourceManager.GetString("Sheet_ShowStatistics", resourceCulture);
            }
        }
        
        public static string Sheet_ShowYAxisLabel {
            get {
                return ResourceManager.GetString("Sheet_ShowYAxisLabel", resourceCulture);
            }
        }
        
        public static string Sheet_SingleErrorSheetItemAdornerFormat {
            get {
                return ResourceManager.GetString("Sheet_SingleErrorSheetItemAdornerFormat", resourceCulture);
            }
        }
        
        public static string Sheet_SingleTypeMultipleInstancesAnalysisItemsNotCopiedFormat {
            get {
                return ResourceManager.GetString("Sheet_SingleTypeMultipleInstancesAnalysisItemsNotCopiedFormat", resourceCulture);
            }
        }
        
        public static string Sheet_SingleTypeMultipleInstancesMissingLinkSourceFormat {
            get {
                return ResourceManager.GetString("Sheet_SingleTypeMultipleInstancesMissingLinkSourceFormat", resourceCulture);
            }
        }
        
        public static string Sheet_SingleTypeMultipleInstancesNotLinkableFormat {
            get {
                return ResourceManager.GetString("Sheet_SingleTypeMultipleInstancesNotLinkableFormat", resourceCulture);
            }
        }
        
        public static string Sheet_SingleTypeMultipleInstancesReportItemsNotCopiedFormat {
            get {
                return ResourceManager.GetString("Sheet_SingleTypeMultipleInstancesReportItemsNotCopiedFormat", resourceCulture);
            }
        }
        
        public static string Sheet_SingleTypeSingleInstanceAnalysisItemsNotCopiedFormat {
            get {
                return ResourceManager.GetString("Sheet_SingleTypeSingleInstanceAnalysisItemsNotCopiedFormat", resourceCulture);
            }
        }
        
        public static string Sheet_SingleTypeSingleInstanceMissingLinkSourceFormat {
            get {
                return ResourceManager.GetString("Sheet_SingleTypeSingleInstanceMissingLinkSourceFormat", resourceCulture);
            }
        }
        
        public static string Sheet_SingleTypeSingleInstanceNotLinkableFormat {
            get {
                return ResourceManager.GetString("Sheet_SingleTypeSingleInstanceNotLinkableFormat", resourceCulture);
            }
        }
        
        public static string Sheet_SingleTypeSingleInstanceReportItemsNotCopiedFormat {
            get {
                return ResourceManager.GetString("Sheet_SingleTypeSingleInstanceReportItemsNotCopiedFormat", resourceCulture);
            }
        }
        
        public static string Sheet_SmoothData {
            get {
                return ResourceManager.GetString("Sheet_SmoothData", resourceCulture);
            }
        }
        
        public static string Sheet_SmoothData_Overlay {
            get {
                return ResourceManager.GetString("Sheet_SmoothData_Overlay", resourceCulture);
            }
        }
        
        public static string Sheet_StaggeredBottom {
            get {
                return ResourceManager.GetString("Sheet_StaggeredBottom", resourceCulture);
            }
        }
        
        public static string Sheet_StaggeredLeft {
            get {
                return ResourceManager.GetString("Sheet_StaggeredLeft", resourceCulture);
            }
        }
        
        public static string Sheet_StaggeredRight {
            get {
                return ResourceManager.GetString("Sheet_StaggeredRight", resourceCulture);
            }
        }
        
        public static string Sheet_StaggeredTop {
            get {
                return ResourceManager.GetString("Sheet_StaggeredTop", resourceCulture);
            }
        }
        
        public static string Sheet_StatAbsCnt {
            get {
                return ResourceManager.GetString("Sheet_StatAbsCnt", resourceCulture);
            }
        }
        
        public static string Sheet_StatAbsCntToolTip {
            get {
                return ResourceManager.GetString("Sheet_StatAbsCntToolTip", resourceCulture);
            }
        }
        
        public static string Sheet_StatCV {
            get {
                return ResourceManager.GetString("Sheet_StatCV", resourceCulture);
            }
        }
        
        public static string Sheet_StatGeoMean {
            get {
                return ResourceManager.GetString("Sheet_StatGeoMean", resourceCulture);
            }
        }
        
        public static string Sheet_StatHalfCV {
            get {
                return ResourceManager.GetString("Sheet_StatHalfCV", resourceCulture);
            }
        }
        
        public static string Sheet_StatisticsCsvDefaultFileNameRoot {
            get {
                return ResourceManager.GetString("Sheet_StatisticsCsvDefaultFileNameRoot", resourceCulture);
            }
        }
        
        public static string Sheet_StatMax {
            get {
                return ResourceManager.GetString("Sheet_StatMax", resourceCulture);
            }
        }
        
        public static string Sheet_StatMean {
            get {
                return ResourceManager.GetString("Sheet_StatMean", resourceCulture);
            }
        }
        
        public static string Sheet_StatMedian {
            get {
                return ResourceManager.GetString("Sheet_StatMedian", resourceCulture);
            }
        }
        
        public static string Sheet_StatMedianBin {
            get {
                return ResourceManager.GetString("Sheet_StatMedianBin", resourceCulture);
            }
        }
        
        public static string Sheet_StatMin {
            get {
                return ResourceManager.GetString("Sheet_StatMin", resourceCulture);
            }
        }
        
        public static string Sheet_StatMode {
            get {
                return ResourceManager.GetString("Sheet_StatMode", resourceCulture);
            }
        }
        
        public static string Sheet_StatNone {
            get {
                return ResourceManager.GetString("Sheet_StatNone", resourceCulture);
            }
        }
        
        public static string Sheet_StatNumber {
            get {
                return ResourceManager.GetString("Sheet_StatNumber", resourceCulture);
            }
        }
        
        public static string Sheet_StatParameter {
            get {
                return ResourceManager.GetString("Sheet_StatParameter", resourceCulture);
            }
        }
        
        public static string Sheet_StatPctGated {
            get {
                return ResourceManager.GetString("Sheet_StatPctGated", resourceCulture);
            }
        }
        
        public static string Sheet_StatPctPrtGated {
            get {
                return ResourceManager.GetString("Sheet_StatPctPrtGated", resourceCulture);
            }
        }
        
        public static string Sheet_StatPctTotal {
            get {
                return ResourceManager.GetString("Sheet_StatPctTotal", resourceCulture);
            }
        }
        
        public static string Sheet_StatsExportHeaderPrefix {
            get {
                return ResourceManager.GetString("Sheet_StatsExportHeaderPrefix", resourceCulture);
            }
        }
        
        public static string Sheet_StatsExportSheetHeader {
            get {
                return ResourceManager.GetString("Sheet_StatsExportSheetHeader", resourceCulture);
            }
        }
        
        public static string Sheet_StatsExportText {
            get {
                return ResourceManager.GetString("Sheet_StatsExportText", resourceCulture);
            }
        }
        
        public static string Sheet_StatShowTheAllGate {
            get {
                return ResourceManager.GetString("Sheet_StatShowTheAllGate", resourceCulture);
            }
        }
        
        public static string Sheet_StatShowTitle {
            get {
                return ResourceManager.GetString("Sheet_StatShowTitle", resourceCulture);
            }
        }
        
        public static string Sheet_StatStdDev {
            get {
                return ResourceManager.GetString("Sheet_StatStdDev", resourceCulture);
            }
        }
        
        public static string Sheet_StatsVisible {
            get {
                return ResourceManager.GetString("Sheet_StatsVisible", resourceCulture);
            }
        }
        
        public static string Sheet_StopConditionEvents {
            get {
                return ResourceManager.GetString("Sheet_StopConditionEvents", resourceCulture);
            }
        }
        
        public static string Sheet_StopConditionsRibbonGroup {
            get {
                return ResourceManager.GetString("Sheet_StopConditionsRibbonGroup", resourceCulture);
            }
        }
        
        public static string Sheet_StopConditionTime {
            get {
                return ResourceManager.GetString("Sheet_StopConditionTime", resourceCulture);
            }
        }
        
        public static string Sheet_SwapAxesActionDescription {
            get {
                return ResourceManager.GetString("Sheet_SwapAxesActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_SwapAxesButtonText {
            get {
                return ResourceManager.GetString("Sheet_SwapAxesButtonText", resourceCulture);
            }
        }
        
        public static string Sheet_TablesRibbonGroup {
            get {
                return ResourceManager.GetString("Sheet_TablesRibbonGroup", resourceCulture);
            }
        }
        
        public static string Sheet_TextItemHint {
            get {
                return ResourceManager.GetString("Sheet_TextItemHint", resourceCulture);
            }
        }
        
        public static string Sheet_TextListFinalSeparatorFormat {
            get {
                return ResourceManager.GetString("Sheet_TextListFinalSeparatorFormat", resourceCulture);
            }
        }
        
        public static string Sheet_TextListSeparatorFormat {
            get {
                return ResourceManager.GetString("Sheet_TextListSeparatorFormat", resourceCulture);
            }
        }
        
        public static string Sheet_Title {
            get {
                return ResourceManager.GetString("Sheet_Title", resourceCulture);
            }
        }
        
        public static string Sheet_TitleBoxLabel {
            get {
                return ResourceManager.GetString("Sheet_TitleBoxLabel", resourceCulture);
            }
        }
        
        public static string Sheet_TitleInputGateFormat {
            get {
                return ResourceManager.GetString("Sheet_TitleInputGateFormat", resourceCulture);
            }
        }
        
        public static string Sheet_ToggleMaximizedActionDescription {
            get {
                return ResourceManager.GetString("Sheet_ToggleMaximizedActionDescription", resourceCulture);
            }
        }
        
        public static string Sheet_ToolHeaderTab {
            get {
                return ResourceManager.GetString("Sheet_ToolHeaderTab", resourceCulture);
            }
        }
        
        public static string Sheet_ToolsRibbonGroup {
            get {
                return ResourceManager.GetString("Sheet_ToolsRibbonGroup", resourceCulture);
            }
        }
        
        public static string Sheet_ToolTipForDisplayMaxValue {
            get {
                return ResourceManager.GetString("Sheet_ToolTipForDisplayMaxValue", resourceCulture);
            }
        }
        
        public static string Sheet_ToolTipForDisplayMinValue {
            get {
                return ResourceManager.GetString("Sheet_ToolTipForDisplayMinValue", resourceCulture);
            }
        }
        
        public static string Sheet_TopMargin {
            get {
                return ResourceManager.GetString("Sheet_TopMargin", resourceCulture);
            }
        }
        
        public static string Sheet_TransformNamePlusScale {
            get {
                return ResourceManager.GetString("Sheet_TransformNamePlusScale", resourceCulture);
            }
        }
        
        public static string Sheet_TreeBarGate {
            get {
                return ResourceManager.GetString("Sheet_TreeBarGate", resourceCulture);
            }
        }
        
        public static string Sheet_TreePlotBarNameWithNumber {
            get {
                return ResourceManager.GetString("Sheet_TreePlotBarNameWithNumber", resourceCulture);
            }
        }
        
        public static string Sheet_TreePlotColorPageError {
            get {
                return ResourceManager.GetString("Sheet_TreePlotColorPageError", resourceCulture);
            }
        }
        
        public static string Sheet_TreeStats {
            get {
                return ResourceManager.GetString("Sheet_TreeStats", resourceCulture);
            }
        }
    }
}
