using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.Output;
using ApplicationResources = SELRODEX.Kaluza.UI.Properties.Resources;
using ApplicationSettings = SELRODEX.Kaluza.UI.Properties.Settings;
using PlotResources = SELRODEX.Kaluza.Plot.Properties.Resources;
using CorrelationSeries = SELRODEX.Kaluza.Model.CorrelationSeries;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Presents a comparison plot, which shows one correlation statistic across every data set of
    /// the protocol, one plot series per configured correlation series.
    /// </summary>
    public class ComparisonPlotSheetItemPresenter : PlotSheetItemPresenter
    {
        /// <summary>
        /// The fields below are cached by UpdatePropertiesFromModel and read later by
        /// ApplyPlotSettings, so a model change needs a refresh before it shows in the plot.
        /// </summary>
        private ChartType ComparisonPlotType;
        private bool ComputeYAxisLimits;
        private int FractionalNumberDecimalDigits;
        private bool IsNormalized;
        private bool IsSelected;
        private int PercentValueDecimalDigits;
        private bool ShowGrid;
        private bool ShowLegend;
        private bool ShowNewSeriesLink;
        private bool ShowTickMarks;
        private bool ShowYAxisLabel;
        private bool UseFractionalNumberGroupSeparator;
        private bool UseWholeNumberGroupSeparator;
        private PlotTitleSettings TitleSettings;
        private double YAxisMaximum;
        private double YAxisMinimum;

        #region Properties

        public CorrelationStatistic Statistic { get; private set; }

        public bool IsUsingBlackBackground { get; private set; }

        public TextFormat AxisFormat { get; private set; }

        public TextFormat TitleFormat { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the sheet supports the active tool.
        /// </summary>
        public override bool SupportsActiveTool
        {
            // Tools outside SupportedTools are reported as unsupported while this item is active.
            get { return SupportedTools.Contains(Host.CurrentSheetToolType); }
        }

        private HashSet<SheetTool> SupportedTools = new HashSet<SheetTool>
                                              {
                                                  SheetTool.Selection,
                                                  SheetTool.Annotation,
                                                  SheetTool.BasicLine,
                                                  SheetTool.ArrowLine,
                                                  SheetTool.RectangleFrame,
                                              };
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ComparisonPlotSheetItemPresenter" /> class.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="node">The node.</param>
        public ComparisonPlotSheetItemPresenter(ISheetItemHost host, SheetItemNode node)
            : base(host, node)
        {
            TitleSettings = new PlotTitleSettings();
        }

        /// <summary>
        /// Creates an appropriate view for this presenter.
        /// </summary>
        /// <returns>
        /// A newly created view framework element for display.
        /// </returns>
        protected internal override BaseSheetItemView CreateView()
        {
            return PlotSheetItemView.AcquireView();
        }

        /// <summary>
        /// Creates the interaction tool for this presenter.
        /// </summary>
        /// <returns>
        /// A newly created interaction tool instance.
        /// </returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        protected internal override BaseTool CreateInteractionTool()
        {
            // Only interactive and print modes are handled; any other mode throws.
            switch (Host.InteractionMode)
            {
                case InteractionMode.Interactive:
                    return new ComparisonPlotSheetItemInteractionTool(View);

                case InteractionMode.Print:
                    // Print output gets no interaction tool, so callers must allow a null result.
                    return null;

                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Update properties cached from the underlying model.
        /// </summary>
        protected override void UpdatePropertiesFromModel()
        {
            // The node item is assumed to be a CorrelationSheetItem; any other type leaves item
            // null and the next line throws.
            var item = Node.Item as CorrelationSheetItem;

            // Update properties from model.
            ComparisonPlotType = item.ChartType;
            // One model flag drives automatic scaling of both Y-axis limits, not just the maximum.
            ComputeYAxisLimits = item.ComputeYAxisMaximum;
            // Any normalization method other than None counts as normalized, which changes both
            // the Y-axis label and the exported statistic name.
            IsNormalized = item.NormalizationMethod != CorrelationNormalizationMethod.None;
            IsSelected = item.IsSelected;
            ShowGrid = item.ShowGrid;
            ShowLegend = item.ShowLegend;
            // The add-series link is offered only interactively and only while the series count is
            // below CorrelationSeriesCollection.MaximumSeriesCount, so it disappears once the
            // limit is reached.
            ShowNewSeriesLink = (Host.InteractionMode == Sheet.InteractionMode.Interactive) && (item.CorrelationSeries.Count < CorrelationSeriesCollection.MaximumSeriesCount);
            ShowTickMarks = item.ShowTickMarks;
            ShowYAxisLabel = item.ShowYAxisLabel;
            IsUsingBlackBackground = item.IsHighContrast;
            AxisFormat = item.AxisFormat;
            TitleFormat = item.TitleFormat;

            Statistic = item.CorrelationStatistic;
            YAxisMaximum = item.YAxisMaximum;
            YAxisMinimum = item.YAxisMinimum;

            // Update properties from application settings.
            FractionalNumberDecimalDigits = ApplicationSettings.Default.User_Options_Statistics_Float_NumberDecimalPlaces;
            // Number formatting comes from the user's application settings, not the sheet item, so
            // those options apply to every comparison plot.
            PercentValueDecimalDigits = ApplicationSettings.Default.User_Options_Statistics_Percent_NumberDecimalPlaces;
            UseFractionalNumberGroupSeparator = ApplicationSettings.Default.User_Options_Statistics_Float_UseThousandsSeparator;
            UseWholeNumberGroupSeparator = ApplicationSettings.Default.User_Options_Statistics_Integer_UseThousandsSeparator;

            // Update title settings.
            item.Accept(TitleSettings);
        }

        /// <summary>
        /// Applies view settings to the plot display derived from the data in the underlying model.
        /// </summary>
        /// <param name="plot">The plot to configure.</param>
        protected internal override void ApplyPlotSettings(PlotControl plot)
        {
            var source = Node.Item as CorrelationSheetItem;

            // Set PlotType.
            plot.PlotType = PlotType.Correlation;

            // Get reference to the plot layer.
            var target = plot.PlotSurface.PlotLayer as CorrelationPlot;

            // Update black background settings.
            plot.PlotSurface.UpdatePlotSurfaceDisplay(IsUsingBlackBackground);

            // Set text format.
            plot.PlotSurface.XAxis1.ApplyAxisTextFormat(AxisFormat);
            plot.PlotSurface.YAxis1.ApplyAxisTextFormat(AxisFormat);
            plot.PlotSurface.Title.ApplyTitleTextFormat(TitleFormat);
            plot.PlotSurface.Legend.ApplyLegendTextFormat(AxisFormat);

            // Set interactivity.
            plot.Highlight = IsSelected && Host.InteractionMode == InteractionMode.Interactive;
            // Rollover is enabled only interactively; the legend and add-series label copy this
            // value below.
            plot.IsRolloverEnabled = Host.InteractionMode == InteractionMode.Interactive;

            // Set plot control properties.
            target.IsComputeEngineVisible = IsSheetItemDisplayed;
            target.ChartType = ComparisonPlotType;
            target.CorrelationStatistic = Statistic;
            plot.ShowStats = source.ShowStatistics;

            // Set statistics plot control properties.
            var statistics = plot.StatisticsSurface.Plot;
            statistics.FractionalNumberDecimalDigits = FractionalNumberDecimalDigits;
            statistics.PercentValueDecimalDigits = PercentValueDecimalDigits;
            statistics.UseFractionalNumberGroupSeparator = UseFractionalNumberGroupSeparator;
            statistics.UseWholeNumberGroupSeparator = UseWholeNumberGroupSeparator;

            // Set normalization parameters.
            target.CorrelationNormalizationMethod = source.NormalizationMethod;
            // The reference index chooses which data set the other values are normalized against.
            target.ReferenceIndex = source.NormalizationReferenceIndex;

            // Set scaling
            target.AutoScale = ComputeYAxisLimits;
            // Manual limits are passed on even when AutoScale is on, so they take effect as soon
            // as it is turned off.
            target.ScaleMaximum = YAxisMaximum;
            target.ScaleMinimum = YAxisMinimum;

            // Set grid properties.
            plot.PlotSurface.ShowGrid = ShowGrid;
            plot.PlotSurface.GridLayer.HorizontalGridType = PlotGridType.Coarse;

            // Set legend properties.
            plot.PlotSurface.ShowLegend = ShowLegend;
            plot.PlotSurface.Legend.Highlight = plot.Highlight;
            plot.PlotSurface.Legend.IsRolloverEnabled = plot.IsRolloverEnabled;
            if (ShowNewSeriesLink)
            {
                plot.PlotSurface.Legend.ShowLabels = true;
                plot.PlotSurface.Legend.Label.Text = ApplicationResources.Sheet_AddComparisonSeries;
                plot.PlotSurface.Legend.LabelOrientation = LabelOrientation.Bottom;
                plot.PlotSurface.Legend.Label.Highlight = plot.Highlight;
                plot.PlotSurface.Legend.Label.IsRolloverEnabled = plot.IsRolloverEnabled;
            }
            else
                plot.PlotSurface.Legend.ShowLabels = false;

            // Set axis properties.
            var x = plot.PlotSurface.XAxis1 as ScaledAxis;
            var y = plot.PlotSurface.YAxis1 as ScaledAxis;
            if (x != null)
            {
                x.Highlight = false;
                x.IsRolloverEnabled = false;
                x.Line.ShowTicks = ShowTickMarks;
                // A custom X label that is empty hides the label entirely instead of falling back
                // to the default text.
                x.Labels[0].Visibility = source.UseCustomXAxisLabel && string.IsNullOrEmpty(source.XAxisLabel) ? Visibility.Collapsed : Visibility.Visible;
                x.Labels[0].Text = source.UseCustomXAxisLabel ? source.XAxisLabel : PlotResources.CorrelationPlotXAxisLabel;
            }
            if (y != null)
            {
                y.Line.ShowTicks = ShowTickMarks;
                // The Y label text is always regenerated, even when hidden, so it stays current if
                // it is shown again.
                y.Labels[0].Visibility = ShowYAxisLabel ? Visibility.Visible : Visibility.Collapsed;
                y.Labels[0].Text = CreateYAxisLabel();
            }

            // Adjust the number of series in the plot to match the number of series that is
            // stored in this presenters' model object. For every series that is missing, expand
            // the series collection within the Plot.  For each extra series that is left over,
            // remove it from the series collection.
            for (var n = 0; n < source.CorrelationDataSets.Count; n++)
            {
                // get a reference to the correlation data set properties
                var dataSet = source.CorrelationDataSets[n];
                // get a reference to the model data set
                var model = source.Protocol.DataSetRefs.Find(n).DataSet;
                // get a reference plot analysis to plot correlation data set measurements
                CorrelationAnalysis analysis;
                // Plot analyses are reused by index and created only when missing, so each
                // analysis stays matched to the data set at the same position.
                if (target.CorrelationAnalyses.Count <= n)
                    analysis = target.AddCorrelationAnalysis();
                else
                    analysis = target.CorrelationAnalyses[n];
                // set the axis label to be the data sets display name
                analysis.AxisLabel = dataSet.UseCustomTitle ? dataSet.Title : model.DisplayName;
                // A data set whose display name has an error is flagged so the plot can mark its
                // axis entry.
                analysis.IsError = model.DisplayNameError != null;
                analysis.AnalysisId = model.EngineID;
            }
            // Remove any extra series above what is specified by the number of correlation datasets
            while(source.CorrelationDataSets.Count < target.CorrelationAnalyses.Count) 
                target.RemoveCorrelationAnalysis();

            // configure the plot settings that are stored within the source correlation series
            for(var k = 0; k < source.CorrelationSeries.Count; k++)
            {
                // add any extra series to the correlation plot to show the specified number of series
                if(target.CorrelationSeries.Count <= k)
                    target.AddCorrelationSeries();
                // configure the plot settings of the source series to the provided plot series
                this.ConfigurePlotSeries(source.CorrelationSeries[k], target.CorrelationSeries[k]);
            }

            // Remove any extra series above what is specified by the number of correlation series
            for (var k = target.CorrelationSeries.Count; k > source.CorrelationSeries.Count;k-- )
                target.RemoveCorrelationSeries(k - 1);

            // get the nowrap setting
            var noWrap = ApplicationSettings.Default.User_Options_Title_NoWrap_In_ReportSheet && Host as ReportSheetPresenter != null;

            // NoWrap is applied only when the user option is set and the host is a report sheet.
            TitleSettings.ApplySettings(plot, noWrap);

            // base classes can apply overrides as appropriate
            base.ApplyPlotSettings(plot);
        }

        /// <summary>
        /// Configures the plot settings stored within the source correlation series.
        /// </summary>
        /// <param name="source">The source correlation series.</param>
        /// <param name="target">The target plot series to display the plot settings.</param>
        public void ConfigurePlotSeries(CorrelationSeries source, Plot.CorrelationSeries target)
        {
            // configure the correlation plot series label property
            target.Label = CreateSeriesLabel(source);
            // configure the correlation plot point color property
            target.Stroke = source.LineColor.BrushFromPatternColor();

            // apply the plot settings to the correlation plot series parameter axes
            for (var i = 0; i < target.Parameters.Count; i++)
            {
                // get a reference to the currently displayed data set
                var dataSetRef = this.Protocol.DataSetRefs.Find(i);
                // create an axis setting from the source measurement and plot scale
                var settings = new AxisSettings(String.IsNullOrEmpty(source.Measurement) ? null : dataSetRef.Protocol.Measurements[source.Measurement], source.Scale);
                
                // set the correlation series axis plot settings
                target.Parameters[i].AxisParameter.Label = CreateSeriesTransformLabel(source);
                // Each plot parameter is paired with the data set at the same index; this assumes
                // the plot has no more parameters than the protocol has data sets.
                target.Parameters[i].AxisParameter.Index = settings.Index;

                // configure the axis scale and transform for each dataset
                settings.ConfigureAxisScaleAndRangeForDataSet(target.Parameters[i].AxisParameter, dataSetRef.DataSet);

                // lookup the gate by name for the conventional plot
                Gate gate = null;
                // An empty gate name means ungated; a named gate that cannot be found for this
                // data set is marked InvalidGate instead of silently becoming ungated.
                if (!String.IsNullOrEmpty(source.InputGate))
                    gate = this.Protocol.Gates.Find(dataSetRef, source.InputGate);
                // Did we find a gate?
                if (String.IsNullOrEmpty(source.InputGate) || gate != null)
                    target.Parameters[i].GateId = GateEngineIdentifiers.GetCheckedEngineID(gate, dataSetRef);
                else
                    target.Parameters[i].GateId = GateEngineIdentifiers.InvalidGate;
                // The gate name is kept even when the lookup fails, so the missing gate can still
                // be named.
                target.Parameters[i].GateName = source.InputGate;
            }
        }

        /// <summary>
        /// Builds a label from the protocol-level measurement and scale, so it is the same for
        /// every data set; a null measurement gives the undefined-layer text.
        /// </summary>
        public static String CreateSeriesTransformLabel(CorrelationSeries series)
        {
            if(series.Measurement != null)
            {
                // create a transformation that is not dataset specific
                var settings = new CompositeAxisSettings(series.Protocol, series.Measurement, series.Scale);
                // create a plot series axis label from the transform
                return settings.GenerateLabel(series.ShowTransformationNameInTitle, series.ShowTransformationDescriptionInTitle, series.ShowTransformationScaleInTitle);
            }
            else
            {
                // default with undefined layer if no measurement configured
                return ApplicationResources.Sheet_UndefinedLayer;
            }
        }

        private static String SeriesInputGateText(CorrelationSeries series)
        {
            return !String.IsNullOrEmpty(series.InputGate) ? series.InputGate : ApplicationResources.Sheet_Ungated;
        }

        /// <summary>
        /// Parameter statistics show the transform label, with the gate name prefixed when
        /// requested. Other statistics show only the gate name, or an empty string when the gate is
        /// hidden.
        /// </summary>
        public static String CreateSeriesAutoFormattedLabel(CorrelationSeries series)
        {
            var gate = SeriesInputGateText(series);
            var trans = CreateSeriesTransformLabel(series);

            if (series.Owner.Owner.CorrelationStatistic.IsParameterStatistic())
            {
                if (series.ShowInputGateNameInTitle)
                {
                    return String.Format(CultureInfo.CurrentCulture, ApplicationResources.Sheet_OverlayLayerLabel_InputGateAndTitle, gate, trans);
                }
                return trans;
            }
            if (series.ShowInputGateNameInTitle)
            {
                return gate;
            }
            return string.Empty;
        }

        /// <summary>
        /// A custom title replaces only the transform part; the gate prefix still follows
        /// ShowInputGateNameInTitle.
        /// </summary>
        public static String CreateSeriesLabel(CorrelationSeries series)
        {
            // check if we need to use a custom label for the series
            if (series.UseCustomTitle)
            {
                if (series.ShowInputGateNameInTitle)
                {
                    // insert the gate name and the custom label
                    var gate = SeriesInputGateText(series);
                    return String.Format(CultureInfo.CurrentCulture, ApplicationResources.Sheet_OverlayLayerLabel_InputGateAndTitle, gate, series.Title);
                }
                // just use the custom title specified
                return series.Title;
            }
            // otherwise fall back to auto format
            return CreateSeriesAutoFormattedLabel(series);
        }

        /// <summary>
        /// Exports the displayed statistics associated with this sheet item.
        /// </summary>
        /// <returns>
        /// A statistics accumulation input containing the exported statistics.
        /// </returns>
        public override StatisticsAccumulationInput ExportStatistics()
        {
            // Comparison plots export only through ExportComparison; this method and
            // ExportInformation return null.
            return null;
        }

        /// <summary>
        /// Exports the sheet item information associated with the displayed statistics from this sheet item.
        /// </summary>
        /// <returns>
        /// A statistics accumulation input containing the exported sheet information.
        /// </returns>
        public override StatisticsAccumulationInput ExportInformation()
        {
            return null;
        }

        /// <summary>
        /// Exports the sheet information comparison associated with this sheet item.
        /// </summary>
        /// <returns>
        /// A statistics accumulation input of the sheet information.
        /// </returns>
        public override StatisticsAccumulationInput ExportComparison()
        {
            // Header rows give the protocol name, the sheet name and the statistic name, which is
            // wrapped in the normalized format when normalization is on; the plot layer supplies
            // the data rows.
            var comparisonData = new List<KeyValuePair<string, string>>();
            comparisonData.Add(new KeyValuePair<string, string>(ApplicationResources.Sheet_StatsExportHeaderPrefix.FormatExportString(true),
                View.Presenter.Protocol.Name.FormatExportString(true)));
            comparisonData.Add(new KeyValuePair<string, string>(ApplicationResources.Sheet_StatsExportSheetHeader.FormatExportString(true),
                View.Presenter.Node.Sheet.Name.FormatExportString(true)));
            if (IsNormalized)
            {
                comparisonData.Add(new KeyValuePair<string, string>(ApplicationResources.Sheet_Export_ComparisonPlotStatisticColumnHeader.FormatExportString(true),
                    String.Format(CultureInfo.CurrentCulture, ApplicationResources.Sheet_Format_NormalizedStatistic, Statistic.ExportDescription()).FormatExportString(true)));
            }
            else
                comparisonData.Add(new KeyValuePair<string, string>(
                    ApplicationResources.Sheet_Export_ComparisonPlotStatisticColumnHeader.FormatExportString(true),
                    Statistic.ExportDescription().FormatExportString(true)));
            return new StatisticsAccumulationInput(View.PlotDisplay.PlotSurface.PlotLayer.Export(true), comparisonData);
        }

        private String CreateYAxisLabel()
        {
            if (IsNormalized)
                return String.Format(CultureInfo.CurrentCulture, ApplicationResources.Sheet_Format_NormalizedStatistic, Statistic.Description());
            else
                return Statistic.Description();
        }
    }
}
