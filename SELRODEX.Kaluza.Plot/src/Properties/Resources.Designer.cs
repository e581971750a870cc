namespace SELRODEX.Kaluza.Plot.Properties
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Runtime.CompilerServices.CompilerGenerated]
    public class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("SELRODEX.Kaluza.Plot.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string AxisDefaultLabelFormat { get { return ResourceManager.GetString("AxisDefaultLabelFormat", resourceCulture); } }
        public static string AxisLogBase { get { return ResourceManager.GetString("AxisLogBase", resourceCulture); } }
        public static string CellCycle_Algorithm { get { return ResourceManager.GetString("CellCycle_Algorithm", resourceCulture); } }
        public static string CellCycle_AllEvents { get { return ResourceManager.GetString("CellCycle_AllEvents", resourceCulture); } }
        public static string CellCycle_CV { get { return ResourceManager.GetString("CellCycle_CV", resourceCulture); } }
        public static string CellCycle_Diploid { get { return ResourceManager.GetString("CellCycle_Diploid", resourceCulture); } }
        public static string CellCycle_FitModel_Fox { get { return ResourceManager.GetString("CellCycle_FitModel_Fox", resourceCulture); } }
        public static string CellCycle_FitModel_Watson { get { return ResourceManager.GetString("CellCycle_FitModel_Watson", resourceCulture); } }
        public static string CellCycle_G1 { get { return ResourceManager.GetString("CellCycle_G1", resourceCulture); } }
        public static string CellCycle_G1Mean { get { return ResourceManager.GetString("CellCycle_G1Mean", resourceCulture); } }
        public static string CellCycle_G2 { get { return ResourceManager.GetString("CellCycle_G2", resourceCulture); } }
        public static string CellCycle_G2Mean { get { return ResourceManager.GetString("CellCycle_G2Mean", resourceCulture); } }
        public static string CellCycle_Ratio { get { return ResourceManager.GetString("CellCycle_Ratio", resourceCulture); } }
        public static string CellCycle_S { get { return ResourceManager.GetString("CellCycle_S", resourceCulture); } }
        public static string CellCycleFailedMessage { get { return ResourceManager.GetString("CellCycleFailedMessage", resourceCulture); } }
        public static string CorrelationDataSetIndexFormat { get { return ResourceManager.GetString("CorrelationDataSetIndexFormat", resourceCulture); } }
        public static string CorrelationPlotXAxisLabel { get { return ResourceManager.GetString("CorrelationPlotXAxisLabel", resourceCulture); } }
        public static string CorrelationPlotYAxisLabel { get { return ResourceManager.GetString("CorrelationPlotYAxisLabel", resourceCulture); } }
        public static string CountAxisLabel { get { return ResourceManager.GetString("CountAxisLabel", resourceCulture); } }
        public static string DefaultParameterLabel { get { return ResourceManager.GetString("DefaultParameterLabel", resourceCulture); } }
        public static string EditCopyCommand { get { return ResourceManager.GetString("EditCopyCommand", resourceCulture); } }
        public static string EditCutCommand { get { return ResourceManager.GetString("EditCutCommand", resourceCulture); } }
        public static string EditDeleteRowCommand { get { return ResourceManager.GetString("EditDeleteRowCommand", resourceCulture); } }
        public static string EditExpressionCommand { get { return ResourceManager.GetString("EditExpressionCommand", resourceCulture); } }
        public static string EditPasteCommand { get { return ResourceManager.GetString("EditPasteCommand", resourceCulture); } }
        public static string ErrorCodeToolTipFormat { get { return ResourceManager.GetString("ErrorCodeToolTipFormat", resourceCulture); } }
        public static string ErrorValue { get { return ResourceManager.GetString("ErrorValue", resourceCulture); } }
        public static string FormulaEditorHelpText { get { return ResourceManager.GetString("FormulaEditorHelpText", resourceCulture); } }
        public static string GateLabelComma { get { return ResourceManager.GetString("GateLabelComma", resourceCulture); } }
        public static string GateLabelDelimiter { get { return ResourceManager.GetString("GateLabelDelimiter", resourceCulture); } }
        public static string GateLabelNumber { get { return ResourceManager.GetString("GateLabelNumber", resourceCulture); } }
        public static string GateLabelPctGated { get { return ResourceManager.GetString("GateLabelPctGated", resourceCulture); } }
        public static string GateLabelPctTotal { get { return ResourceManager.GetString("GateLabelPctTotal", resourceCulture); } }
        public static string GateOutOfPlot { get { return ResourceManager.GetString("GateOutOfPlot", resourceCulture); } }
        public static string InformationPlotAddKeywordsLink { get { return ResourceManager.GetString("InformationPlotAddKeywordsLink", resourceCulture); } }
        public static string InformationPlotAddStatisticsLink { get { return ResourceManager.GetString("InformationPlotAddStatisticsLink", resourceCulture); } }
        public static string InformationPlotFormulaHelpFormat { get { return ResourceManager.GetString("InformationPlotFormulaHelpFormat", resourceCulture); } }
        public static string InternalErrorInFormula { get { return ResourceManager.GetString("InternalErrorInFormula", resourceCulture); } }
        public static string InvalidInputGateError { get { return ResourceManager.GetString("InvalidInputGateError", resourceCulture); } }
        public static string InvalidParameterError { get { return ResourceManager.GetString("InvalidParameterError", resourceCulture); } }
        public static string LeveyJennings_Tooltip_Acquring_Time { get { return ResourceManager.GetString("LeveyJennings_Tooltip_Acquring_Time", resourceCulture); } }
        public static string LeveyJennings_Tooltip_Dataset { get { return ResourceManager.GetString("LeveyJennings_Tooltip_Dataset", resourceCulture); } }
        public static string LeveyJennings_Tooltip_DataSetComment { get { return ResourceManager.GetString("LeveyJennings_Tooltip_DataSetComment", resourceCulture); } }
        public static string LeveyJennings_Tooltip_HitPoint { get { return ResourceManager.GetString("LeveyJennings_Tooltip_HitPoint", resourceCulture); } }
        public static string LeveyJennings_Tooltip_IndexValue { get { return ResourceManager.GetString("LeveyJennings_Tooltip_IndexValue", resourceCulture); } }
        public static string LeveyJennings_Tooltip_Value { get { return ResourceManager.GetString("LeveyJennings_Tooltip_Value", resourceCulture); } }
        public static string LeveyJenningsYAxisLabel { get { return ResourceManager.GetString("LeveyJenningsYAxisLabel", resourceCulture); } }
        public static string NormalizedCorrelationToolTipFormat { get { return ResourceManager.GetString("NormalizedCorrelationToolTipFormat", resourceCulture); } }
        public static string OverlayParameterLabelGateFormat { get { return ResourceManager.GetString("OverlayParameterLabelGateFormat", resourceCulture); } }
        public static string OverlayParameterLabelUngated { get { return ResourceManager.GetString("OverlayParameterLabelUngated", resourceCulture); } }
        public static string PercentAxisLabel { get { return ResourceManager.GetString("PercentAxisLabel", resourceCulture); } }
        public static string PercentMaxAxisLabel { get { return ResourceManager.GetString("PercentMaxAxisLabel", resourceCulture); } }
        public static string PlotLayoutFailure { get { return ResourceManager.GetString("PlotLayoutFailure", resourceCulture); } }
        public static string PlotMemoryFailure { get { return ResourceManager.GetString("PlotMemoryFailure", resourceCulture); } }
        public static string RadarPlotAxisLabel { get { return ResourceManager.GetString("RadarPlotAxisLabel", resourceCulture); } }
        public static string ShowFixCount { get { return ResourceManager.GetString("ShowFixCount", resourceCulture); } }
        public static string ShowFixPercentage { get { return ResourceManager.GetString("ShowFixPercentage", resourceCulture); } }
        public static string StatisticsColumnTitleAbsCnt { get { return ResourceManager.GetString("StatisticsColumnTitleAbsCnt", resourceCulture); } }
        public static string StatisticsColumnTitleAll { get { return ResourceManager.GetString("StatisticsColumnTitleAll", resourceCulture); } }
        public static string StatisticsColumnTitleDataSet { get { return ResourceManager.GetString("StatisticsColumnTitleDataSet", resourceCulture); } }
        public static string StatisticsColumnTitleDescription { get { return ResourceManager.GetString("StatisticsColumnTitleDescription", resourceCulture); } }
        public static string StatisticsColumnTitleGate { get { return ResourceManager.GetString("StatisticsColumnTitleGate", resourceCulture); } }
        public static string StatisticsColumnTitleGptPctGated { get { return ResourceManager.GetString("StatisticsColumnTitleGptPctGated", resourceCulture); } }
        public static string StatisticsColumnTitleHPXCv { get { return ResourceManager.GetString("StatisticsColumnTitleHPXCv", resourceCulture); } }
        public static string StatisticsColumnTitleHPYCv { get { return ResourceManager.GetString("StatisticsColumnTitleHPYCv", resourceCulture); } }
        public static string StatisticsColumnTitleInputGate { get { return ResourceManager.GetString("StatisticsColumnTitleInputGate", resourceCulture); } }
        public static string StatisticsColumnTitleKeyword { get { return ResourceManager.GetString("StatisticsColumnTitleKeyword", resourceCulture); } }
        public static string StatisticsColumnTitleLogic { get { return ResourceManager.GetString("StatisticsColumnTitleLogic", resourceCulture); } }
        public static string StatisticsColumnTitleMarker { get { return ResourceManager.GetString("StatisticsColumnTitleMarker", resourceCulture); } }
        public static string StatisticsColumnTitleNumber { get { return ResourceManager.GetString("StatisticsColumnTitleNumber", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLinearAM { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLinearAM", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLinearCV { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLinearCV", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLinearGM { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLinearGM", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLinearHPCV { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLinearHPCV", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLinearMax { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLinearMax", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLinearMedian { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLinearMedian", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLinearMedianBin { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLinearMedianBin", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLinearMin { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLinearMin", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLinearMode { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLinearMode", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLinearStd { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLinearStd", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogAM { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogAM", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogCV { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogCV", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogGM { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogGM", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogHPCV { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogHPCV", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogicleAM { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogicleAM", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogicleCV { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogicleCV", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogicleGM { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogicleGM", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogicleHPCV { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogicleHPCV", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogicleMax { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogicleMax", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogicleMedian { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogicleMedian", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogicleMedianBin { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogicleMedianBin", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogicleMin { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogicleMin", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogicleMode { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogicleMode", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogicleStd { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogicleStd", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogMax { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogMax", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogMedian { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogMedian", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogMedianBin { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogMedianBin", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogMin { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogMin", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogMode { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogMode", resourceCulture); } }
        public static string StatisticsColumnTitleParameterLogStd { get { return ResourceManager.GetString("StatisticsColumnTitleParameterLogStd", resourceCulture); } }
        public static string StatisticsColumnTitlePctGated { get { return ResourceManager.GetString("StatisticsColumnTitlePctGated", resourceCulture); } }
        public static string StatisticsColumnTitlePctTotal { get { return ResourceManager.GetString("StatisticsColumnTitlePctTotal", resourceCulture); } }
        public static string StatisticsColumnTitleTitle { get { return ResourceManager.GetString("StatisticsColumnTitleTitle", resourceCulture); } }
        public static string StatisticsColumnTitleValue { get { return ResourceManager.GetString("StatisticsColumnTitleValue", resourceCulture); } }
        public static string StatisticsColumnTitleXArithmeticMean { get { return ResourceManager.GetString("StatisticsColumnTitleXArithmeticMean", resourceCulture); } }
        public static string StatisticsColumnTitleXAxis { get { return ResourceManager.GetString("StatisticsColumnTitleXAxis", resourceCulture); } }
        public static string StatisticsColumnTitleXCv { get { return ResourceManager.GetString("StatisticsColumnTitleXCv", resourceCulture); } }
        public static string StatisticsColumnTitleXGeometricMean { get { return ResourceManager.GetString("StatisticsColumnTitleXGeometricMean", resourceCulture); } }
        public static string StatisticsColumnTitleXMax { get { return ResourceManager.GetString("StatisticsColumnTitleXMax", resourceCulture); } }
        public static string StatisticsColumnTitleXMedian { get { return ResourceManager.GetString("StatisticsColumnTitleXMedian", resourceCulture); } }
        public static string StatisticsColumnTitleXMedianBin { get { return ResourceManager.GetString("StatisticsColumnTitleXMedianBin", resourceCulture); } }
        public static string StatisticsColumnTitleXMin { get { return ResourceManager.GetString("StatisticsColumnTitleXMin", resourceCulture); } }
        public static string StatisticsColumnTitleXMode { get { return ResourceManager.GetString("StatisticsColumnTitleXMode", resourceCulture); } }
        public static string StatisticsColumnTitleXStdev { get { return ResourceManager.GetString("StatisticsColumnTitleXStdev", resourceCulture); } }
        public static string StatisticsColumnTitleYArithmeticMean { get { return ResourceManager.GetString("StatisticsColumnTitleYArithmeticMean", resourceCulture); } }
        public static string StatisticsColumnTitleYAxis { get { return ResourceManager.GetString("StatisticsColumnTitleYAxis", resourceCulture); } }
        public static string StatisticsColumnTitleYCv { get { return ResourceManager.GetString("StatisticsColumnTitleYCv", resourceCulture); } }
        public static string StatisticsColumnTitleYGeometricMean { get { return ResourceManager.GetString("StatisticsColumnTitleYGeometricMean", resourceCulture); } }
        public static string StatisticsColumnTitleYMax { get { return ResourceManager.GetString("StatisticsColumnTitleYMax", resourceCulture); } }
        public static string StatisticsColumnTitleYMedian { get { return ResourceManager.GetString("StatisticsColumnTitleYMedian", resourceCulture); } }
        public static string StatisticsColumnTitleYMedianBin { get { return ResourceManager.GetString("StatisticsColumnTitleYMedianBin", resourceCulture); } }
        public static string StatisticsColumnTitleYMin { get { return ResourceManager.GetString("StatisticsColumnTitleYMin", resourceCulture); } }
        public static string StatisticsColumnTitleYMode { get { return ResourceManager.GetString("StatisticsColumnTitleYMode", resourceCulture); } }
        public static string StatisticsColumnTitleYStdev { get { return ResourceManager.GetString("StatisticsColumnTitleYStdev", resourceCulture); } }
        public static string StatisticsFormatDefault { get { return ResourceManager.GetString("StatisticsFormatDefault", resourceCulture); } }
        public static string StatisticsFormatFractionalNumber { get { return ResourceManager.GetString("StatisticsFormatFractionalNumber", resourceCulture); } }
        public static string StatisticsFormatFractionalNumberWithGroupSeparator { get { return ResourceManager.GetString("StatisticsFormatFractionalNumberWithGroupSeparator", resourceCulture); } }
        public static string StatisticsFormatWholeNumber { get { return ResourceManager.GetString("StatisticsFormatWholeNumber", resourceCulture); } }
        public static string StatisticsFormatWholeNumberWithGroupSeparator { get { return ResourceManager.GetString("StatisticsFormatWholeNumberWithGroupSeparator", resourceCulture); } }
        public static string StatisticsValueNA { get { return ResourceManager.GetString("StatisticsValueNA", resourceCulture); } }
        public static string ToolTipStaggeredGateCanStaggered { get { return ResourceManager.GetString("ToolTipStaggeredGateCanStaggered", resourceCulture); } }
        public static string TreeBranchAxisLabel { get { return ResourceManager.GetString("TreeBranchAxisLabel", resourceCulture); } }
        public static string TreeLeafAxisLabel { get { return ResourceManager.GetString("TreeLeafAxisLabel", resourceCulture); } }
        public static string TreePlotAllLabel { get { return ResourceManager.GetString("TreePlotAllLabel", resourceCulture); } }
        public static string TreePlotNegativeBranch { get { return ResourceManager.GetString("TreePlotNegativeBranch", resourceCulture); } }
        public static string TreePlotPositiveBranch { get { return ResourceManager.GetString("TreePlotPositiveBranch", resourceCulture); } }
        public static string UndefinedFormulaParameter { get { return ResourceManager.GetString("UndefinedFormulaParameter", resourceCulture); } }
    }
}
