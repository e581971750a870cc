using SELRODEX.Kaluza.Plot.Properties;

using System;
using System.Windows;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// This class specifies default values and set of constants.
    /// </summary>
    public static class PlotConstants
    {
        /// <summary>
        /// Min/max point values are located at this many device units from the edge of the plot.
        /// </summary>
        public static readonly double RaggedMargin;

        /// <summary>
        /// Default font family.
        /// </summary>
        public static FontFamily DefaultFontFamily { get { return _DefaultFontFamily; } }
        /// <summary>
        /// Default font family
        /// </summary>
        private static readonly FontFamily _DefaultFontFamily = new FontFamily("Trebuchet MS");

        /// <summary>
        /// Plot width in 1/96" units.
        /// </summary>
        public static readonly double NominalPlotWidth = 240;

        /// <summary>
        /// Plot height in 1/96" units.
        /// </summary>
        public static readonly double NominalPlotHeight = 240;

        /// <summary>
        /// Events are read from Fcsdata files in chunks whose size equals the smaller of the total number of events and this value. (A constant for tuning performance.)
        /// </summary>
        public static readonly int PlotDataBufferSize = 1024 * 1024 * 4;

        /// <summary>
        /// The default thickness of plot axes.
        /// </summary>
        public static readonly double DefaultStrokeThickness = 1.0;

        /// <summary>
        /// The default value of minimum compensation slider value.
        /// </summary>
        public static readonly double DefaultCompensationSliderMinimum = Settings.Default.CompensationSliderDefaultMin;

        /// <summary>
        /// The default value of maximum compensation slider value.
        /// </summary>
        public static readonly double DefaultCompensationSliderMaximum = Settings.Default.CompensationSliderDefaultMax;

        /// <summary>
        /// The value to scale the axis slider
        /// </summary>
        public static readonly double AxisSliderScale = Settings.Default.AxisSliderScale;

        /// <summary>
        /// The default value of axis slider.
        /// </summary>
        public static readonly double DefaultAxisSliderOffset = Settings.Default.AxisSliderDefaultOffset;
        
        /// <summary>
        /// The default value of the number of decimal digits in compensation slider value.
        /// </summary>
        public static readonly int DefaultCompensationNumberDecimalDigits = Settings.Default.StatisticsDefaultCompensationNumberDecimalDigits;

        /// <summary>
        /// Maximum number of data bands in the density plot. (Zero value causes none to be displayed.)
        /// </summary>
        public static readonly int MaxDensityDataBands = Settings.Default.MaxDataBands;

        /// <summary>
        /// Default number of data bands in the density plot.
        /// </summary>
        public static readonly int DefaultDensityDataBands = Settings.Default.DefaultDataBands;

        /// <summary>
        /// The default width of a square with sides up to 1024, considered to be inside of the plot. (An event is in a gate if it is inside this square.)
        /// </summary>
        public static readonly double DefaultGatingSpaceLogicalWidth = 1024;

        /// <summary>
        /// The default height of a square with sides up to 1024, considered to be inside of the plot. (An event is in a gate if it is inside this square.)
        /// </summary>
        public static readonly double DefaultGatingSpaceLogicalHeight = 1024;

        /// <summary>
        /// The default precision (number of decimal digits) used for calculations within this square, instead of double.
        /// Used to avoid round-off errors while computing events in/out of a gate.
        /// </summary>
        public static readonly int DefaultGatingSpaceLogicalPrecision = 2;

        /// <summary>
        /// The default width of a grab handle.
        /// </summary>
        public static readonly double DefaultGrabHandleWidth = 5;

        /// <summary>
        /// The default height of a grab handle.
        /// </summary>
        public static readonly double DefaultGrabHandleHeight = 5;

        /// <summary>
        /// Default buffer between control and parent.
        /// </summary> 
        public static readonly double DefaultLabelMargin = Settings.Default.AxisDefaultLabelMargin;

        /// <summary>
        /// Default border thickness in density, histogram, curve and bar plot
        /// </summary> 
        public static readonly double DefaultBorderThickness = 0.5;

        /// <summary>
        /// Default border radius in density, histogram, curve and bar plot
        /// </summary>
        public static readonly double DefaultBorderRadius = 3;

        /// <summary>
        /// The maximum number of label rows along an axis.
        /// </summary>
        public static readonly int MaximumLabelRows = Settings.Default.MaximumLabelRows;

        /// <summary>
        /// This string marks a gate name ("label") in a batch of gates of a plot.
        /// </summary>
        public static readonly string GateLabelDelimiter = Resources.GateLabelDelimiter;

        /// <summary>
        /// Within a gate label, the items are identified by the character specified (this character).
        /// </summary>
        public static readonly string GateLabelComma = Resources.GateLabelComma;

        /// <summary>
        /// Label for number.
        /// </summary>
        public static readonly string NumberGateLabel = Resources.GateLabelNumber;

        /// <summary>
        /// Label for percent of total events.
        /// </summary>
        public static readonly string PercentTotalGateLabel = Resources.GateLabelPctTotal;

        /// <summary>
        /// Label for percent of gated events.
        /// </summary>
        public static readonly string PercentGatedGateLabel = Resources.GateLabelPctGated;

        /// <summary>
        /// Specifies default minimum of the percent-typed axis in a histogram plot.
        /// </summary>
        public static readonly double DefaultPercentScaleMinimum = Settings.Default.PercentAxisMin;

        /// <summary>
        /// Specifies default maximum of the percent-typed axis in a histogram plot.
        /// </summary>
        public static readonly double DefaultPercentScaleMaximum = Settings.Default.PercentAxisMax;

        /// <summary>
        /// Specifies default maximum of the percent-max type axis in a histogram plot.
        /// </summary>
        public static readonly double DefaultPercentMaxScaleMaximum = 102;

        /// <summary>
        /// Specifies default maximum limit of the percent-max-typed axis in a histogram plot.
        /// </summary>
        public static readonly double DefaultPercentMaxMaximumLimit = 100;

        /// <summary>
        /// Specifies default object label for the percent-typed axis in a histogram plot.
        /// </summary>
        public static readonly string DefaultPercentScaleLabel = Resources.PercentAxisLabel;

        /// <summary>
        /// Specifies default object label for the percent-max type axis in a histogram plot.
        /// </summary>
        public static readonly string DefaultPercentMaxScaleLabel = Resources.PercentMaxAxisLabel;

        /// <summary>
        /// Specifies default minimum of the count-typed axis in a histogram plot.
        /// </summary>
        public static readonly double DefaultCountScaleMinimum = Settings.Default.CountAxisMin;

        /// <summary>
        /// Specifies default maximum of the count-typed axis in a histogram plot.
        /// </summary>
        public static readonly double DefaultCountScaleMaximum = Settings.Default.CountAxisMax;

        /// <summary>
        /// Specifies default object label for the count-typed axis in a histogram plot.
        /// </summary>
        public static readonly string DefaultCountScaleLabel = Resources.CountAxisLabel;

        /// <summary>
        /// Specifies default width of the filter window for computing median in a histogram plot.
        /// </summary>
        public static readonly int DefaultMeanFilterWidth = Settings.Default.HistogramDefaultFilterWidth;

        /// <summary>
        /// See the comment for <c>PhysicalToLogicalHorzPixelDataCoder</c>.
        /// </summary>
        public static readonly int DefaultHistogramBinCount = (int) Kaluza.Core.Constants.MaximumLogicalValue;

        /// <summary>
        /// Specifies default scale margin value for housekeeping in the histogram plot.
        /// </summary>
        public static readonly double DefaultScaleMargin = Settings.Default.HistogramDefaultScaleMargin;

        /// <summary>
        /// Specifies default size of the image plot.
        /// </summary>
        public static readonly int DefaultImageSize = Settings.Default.ImagePlotDefaultSize;

        /// <summary>
        /// Specifies default dpi of the image plot.
        /// </summary>
        public static readonly double DefaultImageDpi = Settings.Default.ImagePlotDpi;

        /// <summary>
        /// Specifies default depth, in bytes per pixel, for the image plot.
        /// </summary>
        public static readonly int DefaultImageDepth = Settings.Default.ImagePlotDepth;

        /// <summary>
        /// The format string for an overlay parameter label. Must be hand editted to specify required item order in case culture specific formating rules differ.
        /// </summary>
        public static readonly string OverlayParameterLabelGateFormat = Resources.OverlayParameterLabelGateFormat;

        /// <summary>
        /// The string to be used in parameter label to represent an ungated input.
        /// </summary>
        public static readonly string UngatedLabel = Resources.OverlayParameterLabelUngated;

        /// <summary>
        /// Default parameter label.
        /// </summary>
        public static readonly string DefaultParameterLabel = Resources.DefaultParameterLabel;

        /// <summary>
        /// Specifies the default radar plot size.
        /// </summary>
        public static readonly int DefaultRadarImageSize = Settings.Default.RadarPlotDefaultSize;

        /// <summary>
        /// Specifies default zoom value for the radar plot.
        /// </summary>
        public static readonly double DefaultZoom = 1;

        /// <summary>
        /// Specifies initial animation rate value for the radar plot.
        /// </summary>
        public static readonly double DefaultAnimationRate = 1;

        /// <summary>
        /// Specifies default highlight thickness for the radar plot.
        /// </summary>
        public static readonly double DefaultHighlightThickness = Settings.Default.RadarPlotDefaultHighlightThickness;

        /// <summary>
        /// Specifies default handle radius for the radar plot.
        /// </summary>
        public static readonly double DefaultHandleRadius = Settings.Default.RadarPlotDefaultHandleRadius;

        /// <summary>
        /// Specifies default highlight handle radius for the radar plot.
        /// </summary>
        public static readonly double DefaultHighlightHandleRadius = Settings.Default.RadarPlotDefaultHighlightRadius;

        /// <summary>
        /// Specifies default label offset for the radar plot.
        /// </summary>
        public static readonly double DefaultLabelOffset = Settings.Default.RadarPlotDefaultLabelOffset;

        /// <summary>
        /// Specifies default axis length for the radar plot.
        /// </summary>
        public static readonly double DefaultAxisLength = Settings.Default.RadarPlotDefaultAxisLength;

        /// <summary>
        /// Specifies animation timer interval for the radar plot in milli seconds.
        /// </summary>
        public static readonly int AnimationTimerDuration = Settings.Default.RadarPlotAnimationTimerDuration;

        /// <summary>
        /// Specifies default object label for Y-labels along the radar plot axis.
        /// </summary>
        public static readonly string DefaultRadarPlotLabel = Resources.RadarPlotAxisLabel;

        /// <summary>
        /// This string marks a positive branch of a pair of branches of a gate of a tree plot.
        /// </summary>
        public static readonly string PositiveTreeBranchLabel = Resources.TreePlotPositiveBranch;

        /// <summary>
        /// This string marks a negative branch of a pair of branches of a gate of a tree plot.
        /// </summary>
        public static readonly string NegativeTreeBranchLabel = Resources.TreePlotNegativeBranch;

        /// <summary>
        /// Specifies default indentation in a tree plot.
        /// </summary>
        public static readonly double DefaultTreeBranchIndent = 20;

        /// <summary>
        /// Specifies default object label for Y-labels along the tree plot axis.
        /// </summary>
        public static readonly string DefaultTreeBranchAxisLabel = Resources.TreeBranchAxisLabel;

        /// <summary>
        /// Specifies the text of the "All" label in a tree plot axis.
        /// </summary>
        public static readonly string AllGateLabel = Resources.TreePlotAllLabel;

        /// <summary>
        /// Specifies the text of the leaf axis in a tree plot.
        /// </summary>
        public static readonly string LeafAxisLabel = Resources.TreeLeafAxisLabel;

        /// <summary>
        /// Specifies the scanline depth at which to start subsampling (and then if the input rate increases).
        /// This is also a number of events/pixel above which the screen risks becoming black in a density graph.
        /// </summary>
        public static readonly double ScaleUpThreshold = Settings.Default.PlotScaleUpThreshold;

        /// <summary>
        /// Specifies the scanline depth at which to end subsampling (and then if the input rate decreases).
        /// This is settings dependent, as percentage of ScaleUpThreshold.
        /// </summary>
        public static readonly double ScaleDownThreshold = Settings.Default.PlotScaleDownThreshold;

        /// <summary>
        /// Specifies default initial value of a subsampling factor.
        /// The subsampling factor is a number of data bands when drawing a Density graph.
        /// </summary>
        public static readonly double DefaultScale = 1.0;

        // Z-Index of graph layer, other layers needs to use this constants to define their index.
        /// <summary>
        /// Z-index used for tick lines that are drawn on top of the plot.
        /// </summary> 
        public static readonly int AxisZIndex = Settings.Default.AxisZIndex;

        /// <summary>
        /// Z-index for the plot grid layer.
        /// </summary>
        public static readonly int GridLayerZIndex = AxisZIndex - 1;

        /// <summary>
        /// Z-index for the background of a plot area (not the axes).
        /// </summary>
        public static readonly int BackgroundLayerZIndex = GridLayerZIndex - 1;

        /// <summary>
        /// Z-index for plot layer.
        /// </summary>
        public static readonly int PlotLayerZIndex = AxisZIndex + 1;

        /// <summary>
        /// Z-index for plot indicator.
        /// </summary>
        public static readonly int PlotIndicatorZindex = PlotLayerZIndex + 1;

        /// <summary>
        /// Z-index for gate layer.
        /// </summary>
        public static readonly int GateLayerZIndex = PlotIndicatorZindex + 1;

        /// <summary>
        /// Z-index used for tick lines that are drawn on top of the plot when ragged edges are used.
        /// </summary> 
        public static readonly int RaggedAxisZIndex = GateLayerZIndex + 1;

        /// <summary>
        /// A string token to display for a value that is not available.
        /// </summary>
        public static readonly string NaValue = Resources.StatisticsValueNA;

        /// <summary>
        /// A string token to display for an internal error.
        /// </summary>
        public static readonly string ErrorValue = Resources.ErrorValue;

        /// <summary>
        /// If a given format does not apply, falls back to this format to display values.
        /// </summary>
        public static readonly string DefaultValueFormat = Resources.StatisticsFormatDefault;

        /// <summary>
        /// Number format using a whole number with no group separator as part of the visual formatting.
        /// </summary>
        public static readonly string WholeNumberFormat = Resources.StatisticsFormatWholeNumber;

        /// <summary>
        /// Number format using a whole number with a number group separator as part of the visual formatting.
        /// </summary>
        public static readonly string WholeNumberWithGroupSeparatorFormat = Resources.StatisticsFormatWholeNumberWithGroupSeparator;

        /// <summary>
        /// Number format using a fractional number with no decimal label as part of the visual formatting.
        /// </summary>
        public static readonly string FractionalNumberFormat = Resources.StatisticsFormatFractionalNumber;

        /// <summary>
        /// Number format using a fractional number and a decimal/number group separator as part of the visual formatting.
        /// </summary>
        public static readonly string FractionalNumberWithGroupSeparatorFormat = Resources.StatisticsFormatFractionalNumberWithGroupSeparator;

        /// <summary>
        /// The default usage of a number group separator for fractional numbers.
        /// </summary>
        public static readonly bool DefaultUseFractionalNumberGroupSeparator = true;

        /// <summary>
        /// The default usage of a number group separator for whole numbers.
        /// </summary>
        public static readonly bool DefaultUseWholeNumberGroupSeparator = true;

        /// <summary>
        /// The default number of decimal digits to display for fractional numbers.
        /// </summary>
        public static readonly int DefaultFractionalNumberDecimalDigits = Settings.Default.StatisticsDefaultFractionalNumberDecimalDigits;

        /// <summary>
        /// The default number of decimal digits to display for percent values.
        /// </summary>
        public static readonly int DefaultPercentValueDecimalDigits = Settings.Default.StatisticsDefaultPercentValueDecimalDigits;

        /// <summary>
        /// Name of input gate that isnt a real gate.
        /// </summary>
        public static readonly string InputGateName = Resources.StatisticsColumnTitleAll;

        /// <summary>
        /// Name of grandparent gate used for percent calculation.
        /// </summary>
        public static readonly string GrandparentGateName = "GPGate";

        /// <summary>
        /// The width margin around a statistics data item.
        /// </summary>
        public static readonly double DefaultColumnMargin = Settings.Default.StatisticsDefaultColumnMargin;

        /// <summary>
        /// The height margin around a statistics data item.
        /// </summary>
        public static readonly double DefaultRowMargin = Settings.Default.StatisticsDefaultRowMargin;

        /// <summary>
        /// The mimimum width of a statistics table column.
        /// </summary>
        public static readonly double DefaultMinColumnWidth = Settings.Default.StatisticsDefaultMinColumnWidth;

        /// <summary>
        /// The default slop used by mouse handlers to differentiate click vs. drag events.
        /// </summary>
        public static readonly double DefaultClickSlop = Settings.Default.DefaultClickSlop;

        /// <summary>
        /// Display as INDENT + LEVEL (used for statistics).
        /// </summary>
        public static readonly double LogicColumnIndent = Settings.Default.StatisticsLogicColumnIndent;
        
        /// <summary>
        /// Scale for tick label relative to parent's tick size.
        /// </summary>
        public static readonly double DefaultTickLabelScale = Settings.Default.AxisDefaultTickLabelScale;

        /// <summary>
        /// Scale facctor for exponent (see how used to see why it's clarified specificially for exponent).
        /// </summary>
        public static readonly double DefaultExponentScale = Settings.Default.AxisExponentScale;

        /// <summary>
        /// Offset for exponent.
        /// </summary>
        public static readonly double DefaultExponentOffset = Settings.Default.AxisExponentOffset;

        /// <summary>
        /// Default size for large ticks.
        /// </summary>
        public static readonly double DefaultLargeTickSize = Settings.Default.AxisDefaultLargeTickSize;

        /// <summary>
        /// Default size for small ticks.
        /// </summary>
        public static readonly double DefaultSmallTickSize = Settings.Default.AxisDefaultSmallTickSize;

        /// <summary>
        /// Theshold value used to clutch values that are close to zero to be considered zero.
        /// </summary>
        public static readonly double ZeroThreshold = Settings.Default.AxisZeroThreshold;

        /// <summary>
        /// Minimum physical tick step.
        /// </summary>
        public static readonly double MinimumPhysicalLargeTickStep = Settings.Default.AxisMinPhysicalLargeTickStep;

        /// <summary>
        /// Minimum exponent for tick label.
        /// </summary>
        public static readonly double MinimumTickLabelLengthPosition = Math.Pow(10, Settings.Default.AxisMinTickLabelLength - 1);

        /// <summary>
        /// Default display range for axes.
        /// </summary>
        public static readonly double DefaultAxisDisplayRange = 1024;

        /// <summary>
        /// Default value for log axis max.
        /// </summary>
        public static readonly double DefaultLogAxisMaxValue = 1024;

        /// <summary>
        /// Default number of decades or log axis.
        /// </summary>
        public static readonly double DefaultLogAxisDecades = 4.0;

        /// <summary>
        /// Min value to be displayed in the SiCyto case, this is mainly to keep the display crisp and
        /// clearly visible in the same regions as of SI Cyto.
        /// </summary>
        public static readonly double DefaultLogAxisMinValueInLegacyMode = DefaultLogAxisMaxValue / Math.Pow(10, DefaultLogAxisDecades);

        /// <summary>
        /// Default value for axis offset
        /// </summary>
        public static readonly double DefaultLinearAxisOffset = 0;

        /// <summary>
        /// Default number of decades or the logicle axis.
        /// </summary>
        public static readonly double DefaultLogicleAxisDecades = 4.5;

        /// <summary>
        /// Default min value for logicle axis.
        /// </summary>
        public static readonly double DefaultLogicleAxisMinValue = 0;

        /// <summary>
        /// Parameter "barLen" is used to compute the horizontal scale at the view side of a pixel within a logicle-typed axis.
        /// If the bar length is 100, the horizontal scale for a pixel at the left side of the point, where edge hor.coordinate=200, is computed as if a pixel in the range from 199.8 to 199.9 is wide. (199.9)*100-200*100= -0.1*100.
        /// I.e., the corresponding horizontal scale value is the bar length times -0.1. Therefore, may set the default logicle bar length value to -0.1.
        /// </summary>
        public static readonly double DefaultNegativeWidth = 0.1;

        /// <summary>
        /// Default format string for tick labels.
        /// </summary>
        public static readonly string DefaultTickLabelFormat = Kaluza.Plot.Properties.Resources.AxisDefaultLabelFormat;

        /// <summary>
        /// Default base for log plots.
        /// </summary>
        public static readonly string LogTickLabelBase = Resources.AxisLogBase;

        /// <summary>
        /// Dialog string for axis layout failure.
        /// </summary>
        public static readonly string LayoutFailure = Resources.PlotLayoutFailure;

        /// <summary>
        /// Dialog string for out of memory.
        /// </summary>
        public static readonly string MemoryFailure = Resources.PlotMemoryFailure;

        /// <summary>
        /// Specifies a title of the Gate column in a statistics table.
        /// </summary>
        public static readonly string GateColumnTitle = Resources.StatisticsColumnTitleGate;

        /// <summary>
        /// Specifies a title of the Symbol column in a statistics table.
        /// </summary>
        public static readonly string MarkerColumnTitle = Resources.StatisticsColumnTitleMarker;

        /// <summary>
        /// Specifies a title of the Number column in a statistics table.
        /// </summary>
        public static readonly string NumberColumnTitle = Resources.StatisticsColumnTitleNumber;

        /// <summary>
        /// Specifies a title of the %Total column in a statistics table.
        /// </summary>
        public static readonly string PctTotalColumnTitle = Resources.StatisticsColumnTitlePctTotal;

        /// <summary>
        /// Specifies a title of the %Gated column in a statistics table.
        /// </summary>
        public static readonly string PctGatedColumnTitle = Resources.StatisticsColumnTitlePctGated;

        /// <summary>
        /// Specifies a title of the Geometric parent %Gated column in a statistics table.
        /// </summary>
        public static readonly string GptPctGatedColumnTitle = Resources.StatisticsColumnTitleGptPctGated;

        /// <summary>
        /// Specifies a title of the #.PctGated column in a statistics table.
        /// </summary>
        public static readonly string AbsCntColumnTitle = Resources.StatisticsColumnTitleAbsCnt;

        /// <summary>
        /// Specifies a title of the Median column in a statistics table.
        /// </summary>
        public static readonly string XMedianColumnTitle = Resources.StatisticsColumnTitleXMedian;

        /// <summary>
        /// Specifies a title of the Mediam Bin column in a statistics table.
        /// </summary>
        public static readonly string XMedianBinColumnTitle = Resources.StatisticsColumnTitleXMedianBin;

        /// <summary>
        /// Specifies a title of the Mean column in a statistics table.
        /// </summary>
        public static readonly string XArithmeticMeanColumnTitle = Resources.StatisticsColumnTitleXArithmeticMean;

        /// <summary>
        /// Specifies a title of the Mode column in a statistics table.
        /// </summary>
        public static readonly string XModeColumnTitle = Resources.StatisticsColumnTitleXMode;

        /// <summary>
        /// Specifies a title of the Std Dev column in a statistics table.
        /// </summary>
        public static readonly string XStdevColumnTitle = Resources.StatisticsColumnTitleXStdev;

        /// <summary>
        /// Specifies a title of the CV (rCV) column in a statistics table.
        /// </summary>
        public static readonly string XCvColumnTitle = Resources.StatisticsColumnTitleXCv;

        /// <summary>
        /// Specifies a title of the HPCV (rcvHP) column in a statistics table.
        /// </summary>
        public static readonly string XHpcvColumnTitle = Resources.StatisticsColumnTitleHPXCv;

        /// <summary>
        /// Specifies a title of the Min column in a statistics table.
        /// </summary>
        public static readonly string XMinColumnTitle = Resources.StatisticsColumnTitleXMin;

        /// <summary>
        /// Specifies a title of the Max column in a statistics table.
        /// </summary>
        public static readonly string XMaxColumnTitle = Resources.StatisticsColumnTitleXMax;

        /// <summary>
        /// Specifies a title of the gMean column in a statistics table.
        /// </summary>
        public static readonly string XGeometricMeanColumnTitle = Resources.StatisticsColumnTitleXGeometricMean;

        /// <summary>
        /// Specifies a title of the Median column in a statistics table.
        /// </summary>
        public static readonly string YMedianColumnTitle = Resources.StatisticsColumnTitleYMedian;

        /// <summary>
        /// Specifies a title of the Mediam Bin column in a statistics table.
        /// </summary>
        public static readonly string YMedianBinColumnTitle = Resources.StatisticsColumnTitleYMedianBin;

        /// <summary>
        /// Specifies a title of the Mean column in a statistics table.
        /// </summary>
        public static readonly string YArithmeticMeanColumnTitle = Resources.StatisticsColumnTitleYArithmeticMean;

        /// <summary>
        /// Specifies a title of the Mode column in a statistics table.
        /// </summary>
        public static readonly string YModeColumnTitle = Resources.StatisticsColumnTitleYMode;

        /// <summary>
        /// Specifies a title of the Std Dev column in a statistics table.
        /// </summary>
        public static readonly string YStdevColumnTitle = Resources.StatisticsColumnTitleYStdev;

        /// <summary>
        /// Specifies a title of the CV (rCV) column in a statistics table.
        /// </summary>
        public static readonly string YCvColumnTitle = Resources.StatisticsColumnTitleYCv;

        /// <summary>
        /// Specifies a title of the HPCV (rcvHP) column in a statistics table.
        /// </summary>
        public static readonly string YHpcvColumnTitle = Resources.StatisticsColumnTitleHPYCv;

        /// <summary>
        /// Specifies a title of the Min column in a statistics table.
        /// </summary>
        public static readonly string YMinColumnTitle = Resources.StatisticsColumnTitleYMin;

        /// <summary>
        /// Specifies a title of the Max column in a statistics table.
        /// </summary>
        public static readonly string YMaxColumnTitle = Resources.StatisticsColumnTitleYMax;

        /// <summary>
        /// Specifies a title of the gMean column in a statistics table.
        /// </summary>
        public static readonly string YGeometricMeanColumnTitle = Resources.StatisticsColumnTitleYGeometricMean;

        /// <summary>
        /// Specifies a title of the Logic column in a statistics table.
        /// </summary>
        public static readonly string LogicColumnTitle = Resources.StatisticsColumnTitleLogic;

        /// <summary>
        /// Specifies a title of the DataSet column in a statistics table.
        /// </summary>
        public static readonly string DataSetColumnTitle = Resources.StatisticsColumnTitleDataSet;

        /// <summary>
        /// Specifies a title of the InputGate column in a statistics table.
        /// </summary>
        public static readonly string InputGateColumnTitle = Resources.StatisticsColumnTitleInputGate;

        /// <summary>
        /// Specifies a title of the X axis column in a statistics table.
        /// </summary>
        public static readonly string XAxisColumnTitle = Resources.StatisticsColumnTitleXAxis;

        /// <summary>
        /// Specifies a title of the Y axis column in a statistics table.
        /// </summary>
        public static readonly string YAxisColumnTitle = Resources.StatisticsColumnTitleYAxis;

        /// <summary>
        /// G1 title.
        /// </summary>
        public static readonly string G1Title = Resources.CellCycle_G1;

        /// <summary>
        /// G2 title.
        /// </summary>
        public static readonly string G2Title = Resources.CellCycle_G2;

        /// <summary>
        /// S title.
        /// </summary>
        public static readonly string STitle = Resources.CellCycle_S;

        /// <summary>
        /// CV title.
        /// </summary>
        public static readonly string CVTitle = Resources.CellCycle_CV;

        /// <summary>
        /// Ratio title.
        /// </summary>
        public static readonly string RatioTitle = Resources.CellCycle_Ratio;

        /// <summary>
        /// All events title.
        /// </summary>
        public static readonly string AllEventsTitle = Resources.CellCycle_AllEvents;

        /// <summary>
        /// Diploid title.
        /// </summary>
        public static readonly string DiploidTitle = Resources.CellCycle_Diploid;

        /// <summary>
        /// G1 mean title.
        /// </summary>
        public static readonly string G1MeanTitle = Resources.CellCycle_G1Mean;

        /// <summary>
        /// G2 mean title.
        /// </summary>
        public static readonly string G2MeanTitle = Resources.CellCycle_G2Mean;

        /// <summary>
        /// Specifies a title of the Title column in a statistics table.
        /// </summary>
        public static readonly string TitleColumnTitle = Resources.StatisticsColumnTitleTitle;

        /// <summary>
        /// Specifies a title of the Description column in a statistics table.
        /// </summary>
        public static readonly string DescriptionColumnTitle = Resources.StatisticsColumnTitleDescription;

        /// <summary>
        /// Specifies a title of the Keyword column in a statistics table.
        /// </summary>
        public static readonly string KeywordColumnTitle = Resources.StatisticsColumnTitleKeyword;

        /// <summary>
        /// Specifies a title of the Value column in a statistics table.
        /// </summary>
        public static readonly string ValueColumnTitle = Resources.StatisticsColumnTitleValue;

        /// <summary>
        /// Depth (in device units) of the RC end.
        /// </summary>
        public static readonly double RaggedDepth = 8;

        /// <summary>
        /// (Width of the RC plot / total width of ragged bars) * period = number of device units covered by R bars.
        /// </summary>
        public static readonly double RaggedPeriod = 20;

        /// <summary>
        /// Distance in device units between endpoint of horizontal axis and and the left edge of a scale handle's bounding rectangle.
        /// </summary>
        public static readonly double PivotHandleOffset = 16;

        /// <summary>
        /// The distance in device units between an edge of a scale handle and the farthest visual element.
        /// </summary>
        public static readonly double ScaleHandleMargin = 8;

        /// <summary>
        /// Default labels for axes of a correlation analysis plot.
        /// </summary>
        public static readonly string DefaultCorrelationAnalysisAxisLabel = Resources.CorrelationPlotXAxisLabel;

        /// <summary>
        /// Default labels for axes of a correlation analysis plot.
        /// </summary>
        public static readonly string DefaultCorrelationSeriesAxisLabel = Resources.CorrelationPlotYAxisLabel;

        /// <summary>
        /// Default labels for axes of a Levey Jennings plot.
        /// </summary>
        public static readonly string DefaultLeveyJenningsYAxisLabel = Resources.LeveyJenningsYAxisLabel;

        /// <summary>
        /// The use Y axis property tooltip format.
        /// </summary>
        public static readonly string NormalizedCorrelationToolTipFormat = Resources.NormalizedCorrelationToolTipFormat;

        /// <summary>
        /// The radius of a data point symbol in device unit.
        /// </summary>
        public static readonly double CorrelationDataPointRadius = Settings.Default.CorrelationDataPointRadius;

        /// <summary>
        /// A format used to specify index of each data set in LJ plot.
        /// </summary>
        public static readonly string CorrelationDataSetIndexFormat = Resources.CorrelationDataSetIndexFormat;

        /// <summary>
        /// Specifies the scaling of the tick label in a Tree Plot.
        /// Default scale is 85%
        /// </summary>
        public static readonly double TreeBranchTickLabelScale = 0.85D;
            
        // Link labels for no keys or statistics
        public static readonly string InformationPlotAddKeywordsLink = Resources.InformationPlotAddKeywordsLink;
        /// <summary>
        /// Shown next to the add-keywords link above; the two are separate resource strings, so
        /// each one is localized without touching the other.
        /// </summary>
        public static readonly string InformationPlotAddStatisticsLink = Resources.InformationPlotAddStatisticsLink;

        // Return value and tooltip definitions
        public static readonly string InternalErrorInFormula = Resources.InternalErrorInFormula;
        /// <summary>
        /// Read from resources like the rest of this group, so the placeholders in this format come
        /// from the localized text and not from code. Any call that formats with it must pass as
        /// many arguments as the resource asks for.
        /// </summary>
        public static readonly string ErrorCodeToolTipFormat = Resources.ErrorCodeToolTipFormat;
        /// <summary>
        /// Localized message for a gate input that is not valid. Like the other strings in this
        /// class it is read once, when the type is first used.
        /// </summary>
        public static readonly string InvalidInputGateError = Resources.InvalidInputGateError;
        /// <summary>
        /// Localized message for a parameter that is not valid. It is grouped with the other return
        /// values and tooltip strings.
        /// </summary>
        public static readonly string InvalidParameterError = Resources.InvalidParameterError;

        // Formula Editor definitions
        public static readonly string FormulaEditorHelpText = Resources.FormulaEditorHelpText;
        /// <summary>
        /// The formula editor command strings all come from resources so that menus follow the UI
        /// culture. Because each field is static readonly, it keeps the culture that was in effect
        /// the first time PlotConstants was touched, and later culture changes do not reach it.
        /// </summary>
        public static readonly string EditCutCommand = Resources.EditCutCommand;
        /// <summary>
        /// Copy command text. It comes from the same resource set as cut and paste, so all three
        /// are localized together.
        /// </summary>
        public static readonly string EditCopyCommand = Resources.EditCopyCommand;
        /// <summary>
        /// Paste command text. Like the other editor commands it is fixed once the type has been
        /// initialized.
        /// </summary>
        public static readonly string EditPasteCommand = Resources.EditPasteCommand;
        /// <summary>
        /// Command text for deleting a formula row. It is read from resources like the other editor
        /// commands.
        /// </summary>
        public static readonly string EditDeleteRowCommand = Resources.EditDeleteRowCommand;
        /// <summary>
        /// Command text for editing an expression. This is the last of the formula editor command
        /// strings.
        /// </summary>
        public static readonly string EditExpressionCommand = Resources.EditExpressionCommand;

        // Information Plot definitions
        public static readonly string InformationPlotFormulaHelpFormat = Resources.InformationPlotFormulaHelpFormat;
        
        /// <summary>
        /// Default font size in WPF device-independent units (1/96 inch), so 12.0 is 12/96 = 0.125
        /// inch. It goes with DefaultFontFamily, which is declared near the top of the class.
        /// </summary>
        public static readonly double DefaultFontSize = 12.0;

        /// <summary>
        /// Undefined formula parameter coming from unset assignment.
        /// </summary>
        public static readonly string UndefinedFormulaParameter = Resources.UndefinedFormulaParameter;

        /// <summary>
        /// Default event color.
        /// </summary>
        public static readonly int DefaultEventColor = unchecked((int)0xFF7F7F7F); // opaque gray

        /// <summary>
        /// The default name of the move cursor.
        /// </summary>
        public static readonly string MoveCursor = "Move";

        /// <summary>
        /// The default name of the hand cursor.
        /// </summary>
        public static readonly string HandCursor = "Hand";

        /// <summary>
        /// The default name of the rotate cursor.
        /// </summary>
        public static readonly string RotateCursor = "Rotate";

        /// <summary>
        /// The default name of the cross cursor.
        /// </summary>
        public static readonly string CrossCursor = "Cross";

        /// <summary>
        /// The default name of the arrow cursor.
        /// </summary>
        public static readonly string ArrowCursor = "Arrow";

        /// <summary>
        /// Bi North east south west cursor.
        /// </summary>
        public static readonly string SizeNeswCursor = "SizeNESW";

        /// <summary>
        /// Bi North South cursor.
        /// </summary>
        public static readonly string SizeNsCursor = "SizeNS";

        /// <summary>
        /// Bi North west south east cursor.
        /// </summary>
        public static readonly string SizeNwseCursor = "SizeNWSE";

        /// <summary>
        /// Bi East west cursor.
        /// </summary>
        public static readonly string SizeEwCursor = "SizeEW";

        /// <summary>
        /// Default width of mouseOverLabel of angled view as percentage of plot width.
        /// </summary>
        public static readonly double DefaultOverlayAngledViewWidthPercentage = 0.25;

        /// <summary>
        /// Width of label for parameters in-plot.
        /// </summary>
        public static readonly double OverlayInPlotLabelPercentage = 0.7;

        /// <summary>
        /// Angle of display of flanking scales from primary scale.
        /// </summary>
        public static readonly double DefaultOverlayAngledViewAngle = 30;

        /// <summary>
        /// Default width of angled view thumb.
        /// </summary>
        public static readonly double DefaultOverlayAngledViewThumbWidth = 6.0;

        /// <summary>
        /// Default height of angled view thumb.
        /// </summary>
        public static readonly double DefaultOverlayAngledViewThumbHeight = 6.0;
       
        /// <summary>
        /// Default height of Angled view label as percentage of plot height.
        /// </summary>
        public static readonly double DefaultOverlayAngledViewHightPercentage = 0.65;

        /// <summary>
        /// Default height of angled view y offset allowed from the axis. 
        /// </summary>
        public static readonly double DefaultOverlayAngledViewYoffsetLimit = 5.0;

        /// <summary>
        /// Angled Thumb name.
        /// </summary>
        public static readonly string AngledViewThumbName = "AngledViewThumb";

        /// <summary>
        /// Graph z index.
        /// </summary>
        public static readonly int GraphLayerZIndex = RaggedAxisZIndex + 1;
    }
}
