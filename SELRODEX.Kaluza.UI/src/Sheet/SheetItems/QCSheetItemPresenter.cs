/*
 * Shows a QC sheet item as a Levey-Jennings plot and keeps the plot in step with the sheet model
 * and the analysis model. UpdatePropertiesFromModel copies the item's evaluated index, boundary
 * settings and preference settings into private fields, and creates default settings on the item
 * when it has none. ApplyPlotSettings reads those fields: it configures the plot layer and axes,
 * picks which data sets to plot, and adds one analysis per data set, keyed by its worklist index.
 * It then fills each analysis's labels, dates and QC values, flags out-of-limit points and orders
 * the analyses by the protocol's data set order. When the analysis model changes, only the
 * per-data-set values behind the legend statistics are refreshed. Every worklist lookup goes
 * through the first worklist entry.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.Globalization;
using System.Xml.Linq;
using System.Windows;
using DevComponents.WpfRibbon;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Documents;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;
using System.Linq;
using System.Text.RegularExpressions;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System.Resources;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Pane;

using SELRODEX.Kaluza.Compute;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Each path through the ApplyPlotSettings override below fills the Levey-Jennings layer first
    /// and calls the base implementation after that.
    /// </summary>
    public class QCSheetItemPresenter : PlotSheetItemPresenter
    {
        /// <summary>
        /// The alarm fields are copied from the boundary setting. They go both to the plot layer
        /// and to the boundary calculation that sets each analysis's IsError flag.
        /// </summary>
        private LJPlotAlarmType AlarmType;
        private double? AlarmBoundary;
        private double? AlarmStandard;
        /// <summary>
        /// This is false while the evaluated index is incomplete, as tested in
        /// UpdatePropertiesFromModel. Otherwise it holds the saved AutoScale flag.
        /// </summary>
        private bool AutoComputeYAxisScale;
        /// <summary>
        /// These number-format options are reloaded from the user's statistics settings on every
        /// model update.
        /// </summary>
        private int FractionalNumberDecimalDigits;
        private ColorPattern QCLineColor { get; set; }
        private ColorPattern QCBoundaryColor { get; set; }
        private ColorPattern QCMeanColor { get; set; }
        private bool IsSelected;
        /// <summary>
        /// Decides whether each point's axis label is its parsed date and time or its one-based
        /// worklist position.
        /// </summary>
        private AxisDisplayMode _AxisDisplayMode { get; set; }
        /// <summary>
        /// Taken from the sheet item. When the item has none, a new QCIndex is created and also
        /// stored back on the item, so both refer to the same index.
        /// </summary>
        public QCIndex EvaluateIndex { get; private set; }
        /// <summary>
        /// Statistics display options from the preference setting. This may be null, which hides
        /// the legend.
        /// </summary>
        private StatisticsSummary _StatSummary { get; set; }

        public TextFormat AxisFormat { get; private set; }

        public TextFormat TitleFormat { get; private set; }

        private int PercentValueDecimalDigits;
        /// <summary>
        /// Manual Y scale limits, copied from the boundary setting and passed to the layer's
        /// YScaleMaximum and YScaleMinimum.
        /// </summary>
        public double YAxisMaximum { get; set; }

        public double YAxisMinimum { get; set; }

        private bool UseFractionalNumberGroupSeparator;

        private bool UseWholeNumberGroupSeparator;

        /// <summary>
        /// True only while the host's current tool is in SupportedTools, which holds Selection
        /// alone.
        /// </summary>
        public override bool SupportsActiveTool
        {
            get { return SupportedTools.Contains(Host.CurrentSheetToolType); }
        }

        /// <summary>
        /// Date range that limits which data sets are plotted, used only when FollowByDataSetRange
        /// is false. A null range applies no date filter at all.
        /// </summary>
        private TimeInterval FilterTime;
        private ColorPattern ColorInAlarmBoundary;
        private ColorPattern ColorAboveAlarmBoundary;
        private ColorPattern ColorDataSetComment;

        private HashSet<SheetTool> SupportedTools = new HashSet<SheetTool>
            (
                new[]
                    {
                        SheetTool.Selection,
                    }
            );
        /// <summary>
        /// Metadata keys looked up in each data set. A data set is plotted only if its $DATE value
        /// parses with the invariant culture.
        /// </summary>
        private string DateKeyWords = "$DATE";
        private string BeginTimeKeyWords = "$BTIM";

        /// <summary>
        /// Number of QC lines passed to the plot. The default boundary settings derive the alarm
        /// and SD boundaries from the user-setting counterpart of this value.
        /// </summary>
        private int QCLineNumber;
        /// <summary>
        /// When true, the stored FilterTime is ignored, and every data set whose date parses is a
        /// candidate.
        /// </summary>
        private bool FollowByDataSetRange;

        public QCSheetItemPresenter(ISheetItemHost host, SheetItemNode node)
            : base(host, node)
        {

        }

        protected internal override BaseSheetItemView CreateView()
        {
            return PlotSheetItemView.AcquireView();
        }

        /// <summary>
        /// A direct cast, so it throws InvalidCastException if the base model is not an
        /// AnalysisModel.
        /// </summary>
        public AnalysisModel Model
        {
            get
            {
                return (AnalysisModel)base.Model;
            }
        }

        /// <summary>
        /// The handler added here is removed in OnUnlinked. The two must stay paired, or the
        /// presenter keeps receiving model events, and the model's event keeps a reference to it,
        /// after unlinking.
        /// </summary>
        protected override void OnLinked(EventArgs e)
        {
            Model.AfterChanged += Model_AfterChanged;
            base.OnLinked(e);
        }

        protected override void OnUnlinked(EventArgs e)
        {
            Model.AfterChanged -= Model_AfterChanged;
            base.OnUnlinked(e);

        }

        public new PlotSheetItemView View
        {
            get
            {
                return base.View;
            }
        }


        bool InAfterChanged;
        /// <summary>
        /// Refreshes only the QC values and legend statistics, not the data set selection or axes.
        /// It expects the view's plot layer to be the LeveyJenningsPlot that ApplyPlotSettings
        /// configured.
        /// </summary>
        private void Model_AfterChanged(object sender, EventArgs e)
        {

            // Changes that arrive while the presenter is not linked to its view and model are
            // ignored.
            if (!IsMVPLinked)
            {
                return;
            }

            //reentrant and concurrence detection guard
            if (InAfterChanged)
            {
                return;
            }

            try
            {
                // The flag is set before any plot work, so a change raised during the refresh
                // returns at the guard above. The finally block clears it even if the refresh
                // throws.
                InAfterChanged = true;

                LeveyJenningsPlot qcPlot = View.PlotDisplay.PlotSurface.PlotLayer as LeveyJenningsPlot;

                // Same sequence as the end of ApplyPlotSettings: write the parameter values,
                // assign the summary, update the legend statistics, then request a redraw.
                UpdatePlotParameterEvent(qcPlot);

                qcPlot.StatSummary = _StatSummary;
                qcPlot.UpdateLegendStatistic();
                qcPlot.Invalidate();

            }
            finally
            {
                InAfterChanged = false;
            }



        }

        /// <summary>
        /// Interactive mode gets the QC interaction tool and print mode gets no tool. Any other
        /// mode throws InvalidOperationException.
        /// </summary>
        internal protected override BaseTool CreateInteractionTool()
        {
            switch (Host.InteractionMode)
            {
                case InteractionMode.Interactive:
                    return new QCSheetItemInteractionTool(View);
                case InteractionMode.Print:
                    return null;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Takes a snapshot of the QC sheet item into fields. A missing index or missing settings
        /// are created and written back to the item, so after the first call the item always has
        /// both. Node.Item is cast with "as", so a non-QC item makes the first member access throw
        /// NullReferenceException.
        /// </summary>
        protected override void UpdatePropertiesFromModel()
        {
            base.UpdatePropertiesFromModel();

            QCSheetItem qcPlotModel = Node.Item as QCSheetItem;

            EvaluateIndex = qcPlotModel.EvaluatedIndex;

            if (EvaluateIndex == null)
            {
                EvaluateIndex = new QCIndex();
                qcPlotModel.EvaluatedIndex = EvaluateIndex;
            }


            // Default preferences, created only when the item has no settings. Blue (0,0,255) is
            // used for in-boundary points, comments, QC lines and boundary lines, red for points
            // above the boundary and green for the mean line. All statistics start hidden.
            if (qcPlotModel.QCSettings == null)
            {
                qcPlotModel.QCSettings = new QCLJPlotSettings();

                //add preference setting object
                LJPlotPreferenceSetting perferenceSetting = new LJPlotPreferenceSetting();
                perferenceSetting.ColorInAlarmBoundary = new ColorPattern((byte)0, (byte)0, (byte)255);
                perferenceSetting.ColorAboveAlarmBoundary = new ColorPattern((byte)255, (byte)0, (byte)0);
                perferenceSetting.DataSetCommentColor = new ColorPattern((byte)0, (byte)0, (byte)255);

                perferenceSetting.QCLineColor = new ColorPattern((byte)0, (byte)0, (byte)255);
                perferenceSetting.BoundaryColor = new ColorPattern((byte)0, (byte)0, (byte)255);
                perferenceSetting.MeanColor = new ColorPattern((byte)0, (byte)255, (byte)0);

                perferenceSetting.FilterTime = null;
                // The line count, the follow-data-set-range flag and the axis mode come from
                // application settings. The axis mode is stored as a number and cast to
                // AxisDisplayMode.
                perferenceSetting.QCLineNumber = UI.Properties.Settings.Default.QCLineNumber;
                perferenceSetting.FollowByDataSetRange = UI.Properties.Settings.Default.FollowByDataSetRange;
                perferenceSetting.AxisDisplayMode = (AxisDisplayMode)UI.Properties.Settings.Default.AxisDisplayMode;

                //below for update LJplot statistics
                perferenceSetting.StatSummary = new StatisticsSummary();
                perferenceSetting.StatSummary.ShowLJPlotStatistics = false;

                perferenceSetting.StatSummary.ShowMean = false;
                perferenceSetting.StatSummary.ShowSD = false;
                perferenceSetting.StatSummary.ShowCV = false;
                perferenceSetting.StatSummary.ShowMax = false;
                perferenceSetting.StatSummary.ShowMin = false;


                qcPlotModel.QCSettings.PerferenceSetting = perferenceSetting;

                //add boundary setting
                LJPlotBoundarySetting boundarySetting = new LJPlotBoundarySetting
                {
                    AlarmType = LJPlotAlarmType.Mean,
                    AlarmBoundaryValue = (UI.Properties.Settings.Default.QCLineNumber - 1) / 2,
                    SDBoundaryValue = (UI.Properties.Settings.Default.QCLineNumber - 1) / 2,
                    AutoScale = UI.Properties.Settings.Default.AutoComputeYAxisScale,
                    MinScale = UI.Properties.Settings.Default.YAxisMinimum,
                    MaxScale = UI.Properties.Settings.Default.YAxisMaximum,
                };

                // The alarm and SD boundaries in these defaults are both (QCLineNumber - 1) / 2.
                // With a setting of 7, both become 3.
                qcPlotModel.QCSettings.BoundarySetting = boundarySetting;
            }

            LJPlotBoundarySetting qcBoundarySetting = qcPlotModel.QCSettings.BoundarySetting;

            // The index counts as incomplete when it has no type, or when a hardware index or a
            // parameter-based statistic has no parameter name. Auto-scale is forced off in that
            // case. ApplyPlotSettings uses the same test to choose its dates-only path.
            if (EvaluateIndex.IndexType == null
                || ((EvaluateIndex.IndexType.IsHardwareIndex && string.IsNullOrEmpty(EvaluateIndex.ParameterName))
                 || ((!EvaluateIndex.IndexType.IsHardwareIndex && QCIndexType.IsParameterStatistic(EvaluateIndex.IndexType.StatisticIndex))
                        && string.IsNullOrEmpty(EvaluateIndex.ParameterName))))
            {
                AutoComputeYAxisScale = false;
            }
            else
            {
                AutoComputeYAxisScale = qcBoundarySetting.AutoScale;
            }

            // Alarm and scale values are copied unconditionally, so the stored min and max still
            // reach the layer when auto-scale is forced off.
            AlarmType = qcBoundarySetting.AlarmType;
            AlarmBoundary = qcBoundarySetting.AlarmBoundaryValue;
            AlarmStandard = qcBoundarySetting.AlarmCustomValue;
            YAxisMaximum = qcBoundarySetting.MaxScale;
            YAxisMinimum = qcBoundarySetting.MinScale;

            // FilterTime may be null here. UpdateQCSheetItemFilterTime later writes a range onto
            // the sheet item, not onto this field, so the field only picks it up on the next call.
            LJPlotPreferenceSetting qcPreferenceSetting = qcPlotModel.QCSettings.PerferenceSetting;
            FilterTime = qcPreferenceSetting.FilterTime;
            ColorInAlarmBoundary = qcPreferenceSetting.ColorInAlarmBoundary;
            ColorAboveAlarmBoundary = qcPreferenceSetting.ColorAboveAlarmBoundary;
            ColorDataSetComment = qcPreferenceSetting.DataSetCommentColor;
            QCLineColor = qcPreferenceSetting.QCLineColor;
            QCMeanColor = qcPreferenceSetting.MeanColor;
            QCBoundaryColor = qcPreferenceSetting.BoundaryColor;
            QCLineNumber = qcPreferenceSetting.QCLineNumber;
            FollowByDataSetRange = qcPreferenceSetting.FollowByDataSetRange;
            _AxisDisplayMode = qcPreferenceSetting.AxisDisplayMode;
            _StatSummary = qcPreferenceSetting.StatSummary;

            AxisFormat = qcPlotModel.AxisFormat;
            TitleFormat = qcPlotModel.TitleFormat;

            FractionalNumberDecimalDigits = UI.Properties.Settings.Default.User_Options_Statistics_Float_NumberDecimalPlaces;
            PercentValueDecimalDigits = UI.Properties.Settings.Default.User_Options_Statistics_Percent_NumberDecimalPlaces;

            UseFractionalNumberGroupSeparator = UI.Properties.Settings.Default.User_Options_Statistics_Float_UseThousandsSeparator;
            UseWholeNumberGroupSeparator = UI.Properties.Settings.Default.User_Options_Statistics_Integer_UseThousandsSeparator;
        }


        /// <summary>
        /// Replaces the item's index with a fixed one (hardware voltage of "FL1") and its settings
        /// with fixed values: alarm boundary 3, auto-scale on, and a 0 to 100 scale.
        /// </summary>
        private static void Test_ConstructSetting(QCSheetItem qcPlotModel)
        {
            //Add QCIndex to qcPlotModel
            QCIndex qcIndex = new QCIndex();
            qcIndex.ParameterName = "FL1";
            qcIndex.IndexType = new QCIndexType();
            qcIndex.IndexType.IsHardwareIndex = true;
            qcIndex.IndexType.HardwareIndex = HardwareQCIndex.Voltage;
            qcIndex.ParameterScale = null;
            qcIndex.InputGateName = null;
            qcPlotModel.EvaluatedIndex = qcIndex;

            //Add a QCLJPLotSettings instance
            QCLJPlotSettings qcLJPlotSettings = new QCLJPlotSettings();

            //add preference setting object
            LJPlotPreferenceSetting perferenceSetting = new LJPlotPreferenceSetting();
            perferenceSetting.ColorInAlarmBoundary = new ColorPattern((byte)0, (byte)0, (byte)255);
            perferenceSetting.ColorAboveAlarmBoundary = new ColorPattern((byte)255, (byte)0, (byte)0);
            perferenceSetting.DataSetCommentColor = new ColorPattern((byte)0, (byte)0, (byte)255);

            perferenceSetting.FilterTime = null;
            perferenceSetting.QCLineNumber = 7;
            perferenceSetting.FollowByDataSetRange = true;
            perferenceSetting.AxisDisplayMode = AxisDisplayMode.Time;

            //below for update LJplot statistics
            perferenceSetting.StatSummary.ShowLJPlotStatistics = false;

            perferenceSetting.StatSummary.ShowMean = false;
            perferenceSetting.StatSummary.ShowSD = false;
            perferenceSetting.StatSummary.ShowCV = false;
            perferenceSetting.StatSummary.ShowMax = false;
            perferenceSetting.StatSummary.ShowMin = false;

            qcLJPlotSettings.PerferenceSetting = perferenceSetting;

            //add boundary setting
            LJPlotBoundarySetting boundarySetting = new LJPlotBoundarySetting
            {
                AlarmType = LJPlotAlarmType.Mean,
                AlarmBoundaryValue = 3,
                AutoScale = true,
                MinScale = 0,
                MaxScale = 100,
            };

            qcLJPlotSettings.BoundarySetting = boundarySetting;

            qcPlotModel.QCSettings = qcLJPlotSettings;
        }

        /// <summary>
        /// Does nothing until an evaluated index exists. It then sets appearance, axes and labels.
        /// Next it rebuilds the layer's analyses along one of two paths: a dates-only path for an
        /// incomplete index, or a filtered path that also computes values and error flags.
        /// </summary>
        internal protected override void ApplyPlotSettings(PlotControl plot)
        {
            if (EvaluateIndex == null)
            {
                return;
            }

            QCSheetItem qcPlotModel = Node.Item as QCSheetItem;

            plot.PlotType = PlotType.LeveyJennings;

            //get corresponding layer : leveyJenningsplot instance
            LeveyJenningsPlot leveyJenningsPlot = plot.PlotSurface.PlotLayer as LeveyJenningsPlot;
            // The layer receives the protocol's analysis model and a callback. Through the
            // callback it passes a worklist index, and SwitchDatasetAction turns that into a
            // selection action.
            leveyJenningsPlot.Model = qcPlotModel.Protocol.Analysis.Model;
            //association command method for updating AnalyisModel and SheetItemModel instead of in Presenter


            leveyJenningsPlot.SwitchDatasetAction = SwitchDatasetAction;

            plot.PlotSurface.UpdatePlotSurfaceDisplay(false);

            plot.PlotSurface.XAxis1.ApplyAxisTextFormat(AxisFormat);
            plot.PlotSurface.YAxis1.ApplyAxisTextFormat(AxisFormat);
            plot.PlotSurface.Title.ApplyTitleTextFormat(TitleFormat);

            // Highlight and rollover are enabled only in interactive mode, so printed output is
            // never highlighted.
            plot.Highlight = IsSelected && Host.InteractionMode == InteractionMode.Interactive;
            plot.IsRolloverEnabled = Host.InteractionMode == InteractionMode.Interactive;
            leveyJenningsPlot.IsComputeEngineVisible = IsSheetItemDisplayed;

            leveyJenningsPlot.EvaluateIndex = EvaluateIndex;

            //update LJplot statistics
            if (_StatSummary != null && _StatSummary.ShowLJPlotStatistics
                && (_StatSummary.ShowMean
                || _StatSummary.ShowSD
                || _StatSummary.ShowCV
                || _StatSummary.ShowMin
                || _StatSummary.ShowMax))
            {
                // The legend appears only when statistics are enabled and at least one of mean,
                // SD, CV, min or max is selected.
                plot.PlotSurface.ShowLegend = true;
            }
            else
            {
                plot.PlotSurface.ShowLegend = false;
            }

            plot.PlotSurface.Legend.Highlight = plot.Highlight;
            plot.PlotSurface.Legend.IsRolloverEnabled = plot.IsRolloverEnabled;

            // Scale and alarm values go to the layer exactly as loaded by
            // UpdatePropertiesFromModel.
            leveyJenningsPlot.AutoScale = AutoComputeYAxisScale;
            leveyJenningsPlot.YScaleMaximum = YAxisMaximum;
            leveyJenningsPlot.YScaleMinimum = YAxisMinimum;


            leveyJenningsPlot.AlarmType = AlarmType;
            leveyJenningsPlot.AlarmBoundary = AlarmBoundary;
            leveyJenningsPlot.AlarmStandard = AlarmStandard;


            leveyJenningsPlot.ColorInAlarmBoundary = ColorInAlarmBoundary;
            leveyJenningsPlot.ColorAboveAlarmBoundary = ColorAboveAlarmBoundary;
            leveyJenningsPlot.ColorDataSetComment = ColorDataSetComment;

            leveyJenningsPlot.QCLineColor = QCLineColor;
            leveyJenningsPlot.QCOffsetSDLineColor = QCBoundaryColor;
            leveyJenningsPlot.QCMeanLineColor = QCMeanColor;
            leveyJenningsPlot.QCLineNumber = QCLineNumber;


            // Each colour is passed both as a pattern and as a brush built from that pattern.
            leveyJenningsPlot.QCLineStoke = QCLineColor.BrushFromPatternColor();
            leveyJenningsPlot.QCOffsetSDLineStoke = QCBoundaryColor.BrushFromPatternColor();
            leveyJenningsPlot.QCMeanLineStoke = QCMeanColor.BrushFromPatternColor();
            leveyJenningsPlot.ColorAboveAlarmBoundaryStoke = ColorAboveAlarmBoundary.BrushFromPatternColor();
            leveyJenningsPlot.ColorInAlarmBoundaryStoke = ColorInAlarmBoundary.BrushFromPatternColor();
            leveyJenningsPlot.ColorDataSetCommentStoke = ColorDataSetComment.BrushFromPatternColor();

            plot.PlotSurface.ShowGrid = false;

            // Axes are looked up with "as", so a missing or differently typed axis just skips its
            // block below.
            ScaledAxis xAxis = plot.PlotSurface.XAxis1 as ScaledAxis;
            ScaledAxis yAxis = plot.PlotSurface.YAxis1 as ScaledAxis;
            LabeledAxis xAxis2 = plot.PlotSurface.XAxis2 as LabeledAxis;

            if (xAxis != null)
            {
                xAxis.Highlight = false;
                xAxis.IsRolloverEnabled = false;

                xAxis.Line.ShowTicks = true;

                // The primary X axis title is hidden. The secondary X axis carries the index
                // description instead.
                xAxis.Labels[0].Visibility = Visibility.Collapsed;

                // Only a discrete-value X axis receives the date-or-position display mode.
                LJPlotDiscreteVaueAxis axixsMode = xAxis as LJPlotDiscreteVaueAxis;
                if (axixsMode != null)
                {
                    axixsMode.Line.AxisMode = _AxisDisplayMode;
                }
            }

            if (xAxis2 != null)
            {
                xAxis2.Highlight = true;
                xAxis2.IsRolloverEnabled = true;
                xAxis2.Labels[0].Visibility = Visibility.Visible;

                // How the secondary X label is chosen. With no type, it shows the gate label,
                // using the ungated text when no gate is set. A hardware index shows the parameter
                // name or the undefined text. A custom index hides the label. A statistic shows
                // the gate label, with the parameter name (or the undefined text) appended
                // directly, without a separator, for parameter statistics.
                if (EvaluateIndex.IndexType == null)
                {
                    string gateName = EvaluateIndex.InputGateName == null ? PlotConstants.UngatedLabel : EvaluateIndex.InputGateName;
                    string gateLabel = string.Format(PlotConstants.OverlayParameterLabelGateFormat, gateName);
                    xAxis2.Labels[0].Text = gateLabel;
                }
                else if (EvaluateIndex.IndexType.IsHardwareIndex)
                {
                    string hardWareLabel = string.Empty;
                    if (string.IsNullOrEmpty(EvaluateIndex.ParameterName))
                    {
                        hardWareLabel = SELRODEX.Kaluza.UI.Properties.Resources.Sheet_UndefinedLayer;
                    }
                    else
                    {
                        hardWareLabel = EvaluateIndex.ParameterName;
                    }
                    xAxis2.Labels[0].Text = hardWareLabel;
                }
                else if (EvaluateIndex.IndexType.CustomQcIndex != null)
                {
                    xAxis2.Labels[0].Visibility = Visibility.Collapsed;
                }
                else
                {
                    string gateName = EvaluateIndex.InputGateName == null ? PlotConstants.UngatedLabel : EvaluateIndex.InputGateName;
                    string gateLabel = string.Format(PlotConstants.OverlayParameterLabelGateFormat, gateName);

                    if (!QCIndexType.IsParameterStatistic(EvaluateIndex.IndexType.StatisticIndex))
                    {
                        xAxis2.Labels[0].Text = gateLabel;
                        xAxis2.Labels[0].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(EvaluateIndex.ParameterName))
                        {
                            gateLabel += EvaluateIndex.ParameterName;
                        }
                        else
                        {
                            gateLabel += SELRODEX.Kaluza.UI.Properties.Resources.Sheet_UndefinedLayer;
                        }
                        xAxis2.Labels[0].Text = gateLabel;
                        xAxis2.Labels[0].Visibility = Visibility.Visible;
                    }
                }
            }

            if (yAxis != null)
            {
                yAxis.Line.ShowTicks = true;
                // The Y label is the custom index name, or else the Description() of the hardware
                // or statistic enum value. The default Levey-Jennings label is used when there is
                // no index type.
                if (EvaluateIndex.IndexType != null)
                {
                    string labelYAxis = string.Empty;
                    if (EvaluateIndex.IndexType.CustomQcIndex != null)
                    {
                        labelYAxis = EvaluateIndex.IndexType.CustomQcIndex.Name;
                    }
                    else if (EvaluateIndex.IndexType.IsHardwareIndex)
                    {
                        labelYAxis = EvaluateIndex.IndexType.HardwareIndex.Description();
                    }
                    else
                    {
                        labelYAxis = EvaluateIndex.IndexType.StatisticIndex.Description();
                    }
                    yAxis.Labels[0].Text = labelYAxis;
                }
                else
                {
                    yAxis.Labels[0].Text = PlotConstants.DefaultLeveyJenningsYAxisLabel;
                }

                yAxis.Highlight = true;
                yAxis.Labels[0].Visibility = Visibility.Visible;
            }


            // The time filter applies only when FollowByDataSetRange is false. A null FilterTime
            // means no date filter either way.
            DataSetRefCollection dataSetRefList = qcPlotModel.Protocol.DataSetRefs;
            List<DataSet> legalDataSetList = new List<DataSet>();
            TimeInterval timeInterval = null;
            if (FollowByDataSetRange == false)
            {
                timeInterval = FilterTime;
            }
            else
            {
                timeInterval = null;
            }

            // Dates-only path for an incomplete index. Every data set with a parseable $DATE gets
            // a point, and no parameter name, ShowInLJPlot or time filter is applied. No QC values
            // or error flags are computed, and the method returns after the base settings without
            // refreshing the legend statistics.
            if (EvaluateIndex.IndexType == null
                || (((!EvaluateIndex.IndexType.IsHardwareIndex && QCIndexType.IsParameterStatistic(EvaluateIndex.IndexType.StatisticIndex))
                        && string.IsNullOrEmpty(EvaluateIndex.ParameterName))
                     || (EvaluateIndex.IndexType.IsHardwareIndex && string.IsNullOrEmpty(EvaluateIndex.ParameterName))))
            {
                leveyJenningsPlot.ClearLeveyJenningsAnalysis();
                legalDataSetList.AddRange(dataSetRefList.Select(d => d.DataSet));
                for (int i = 0; i < legalDataSetList.Count; i++)
                {
                    DataSet dataSet = legalDataSetList[i];

                    string dateValue = null;
                    if (dataSet.Metadata.ContainsKey(DateKeyWords))
                    {
                        dateValue = dataSet.Metadata[DateKeyWords];
                    }
                    string timeValue = null;
                    if (dataSet.Metadata.ContainsKey(BeginTimeKeyWords))
                    {
                        timeValue = dataSet.Metadata[BeginTimeKeyWords];
                    }

                    // Data sets without a $DATE keyword, or with a $DATE value that cannot be
                    // parsed, get no point, as on the filtered path below.
                    DateTime time;
                    if (dateValue != null && DateTime.TryParse(dateValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                    {
                        // The worklist index identifies the analysis. In position mode the label
                        // is that index plus one, so index 0 is shown as "1".
                        int workListIndex = GetWorklistIndex(dataSet);
                        LeveyJenningsAnalysis leveyJenningsAnalysis = leveyJenningsPlot.AddLeveyJenningsAnalysis(workListIndex);
                        // The label uses the current culture's formatting, while $DATE is parsed
                        // with the invariant culture.
                        string axisLabel = time.ToString();
                        leveyJenningsAnalysis.Date = time;
                        if (_AxisDisplayMode == AxisDisplayMode.Time)
                        {
                            leveyJenningsAnalysis.AxisLabel = axisLabel;
                        }
                        else
                        {
                            leveyJenningsAnalysis.AxisLabel = (workListIndex + 1).ToString();
                        }
                    }
                }

                // Sort into protocol order first, then compute axis values, then derive the
                // sheet's filter range from the plotted dates.
                SortLJPlotAnalysisByWorkListOrder(qcPlotModel.Protocol.DataSetRefs, leveyJenningsPlot);
                leveyJenningsPlot.UpdateAnalysisAxisValue();
                UpdateQCSheetItemFilterTime(leveyJenningsPlot);

                base.ApplyPlotSettings(plot);

                return;
            }

            //By Filter Time
            if (timeInterval == null)
            {
                // Without a time filter, a data set qualifies when its $DATE value parses.
                foreach (DataSetRef dataSetRef in dataSetRefList)
                {
                    if (dataSetRef.DataSet.Metadata.ContainsKey(DateKeyWords))
                    {
                        string dateValue = dataSetRef.DataSet.Metadata[DateKeyWords];
                        DateTime time;
                        bool isValidDateTime = DateTime.TryParse(dateValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
                        if (isValidDateTime)
                        {
                            legalDataSetList.Add(dataSetRef.DataSet);
                        }
                    }
                }
            }
            else
            {
                // With a time filter, the parsed date must also fall inside the interval.
                foreach (DataSetRef dataSetRef2 in dataSetRefList)
                {
                    if (dataSetRef2.DataSet.Metadata.ContainsKey(DateKeyWords))
                    {
                        string dateValue = dataSetRef2.DataSet.Metadata[DateKeyWords];
                        DateTime time;
                        bool isValidDateTime = DateTime.TryParse(dateValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
                        if (isValidDateTime && timeInterval.InRange(time))
                        {
                            legalDataSetList.Add(dataSetRef2.DataSet);
                        }
                    }
                }
            }

            // For hardware indexes and parameter statistics, only data sets with a $PnN key (for
            // example "$P3N") whose value compares equal to the evaluated parameter name are kept.
            // The loop runs backwards, so removals do not shift entries not yet visited.
            if ((!EvaluateIndex.IndexType.IsHardwareIndex && QCIndexType.IsParameterStatistic(EvaluateIndex.IndexType.StatisticIndex)) || EvaluateIndex.IndexType.IsHardwareIndex)
            {
                string pNpatternString = @"\$P\d{1,}N";
                for (int j = legalDataSetList.Count - 1; j >= 0; j--)
                {
                    DataSet dataSet = legalDataSetList[j];
                    bool isContainsFcsKeyWords = false;
                    foreach (string key in dataSet.Metadata.Keys)
                    {
                        if (Invariant.Compare(leveyJenningsPlot.EvaluateIndex.ParameterName, dataSet.Metadata[key], true) == 0
                            && Regex.IsMatch(key, pNpatternString))
                        {
                            isContainsFcsKeyWords = true;
                            break;
                        }
                    }
                    if (!isContainsFcsKeyWords)
                    {
                        legalDataSetList.Remove(dataSet);
                    }
                }
            }

            // Then drops the data sets whose QC settings have ShowInLJPlot turned off.
            FilterDataSetNotShowInLJPlot(legalDataSetList);

            // The analyses are rebuilt from scratch, one per remaining data set, each identified
            // by its worklist index.
            leveyJenningsPlot.ClearLeveyJenningsAnalysis();
            for (int j = 0; j < legalDataSetList.Count; j++)
            {
                DataSet dataSet = legalDataSetList[j];
                int workListIndex = GetWorklistIndex(dataSet);
                leveyJenningsPlot.AddLeveyJenningsAnalysis(workListIndex);
            }
            // Values must be written to QCResult before the error flags are computed, because
            // UpdateLeveyJenningsAnalysisError reads them back. The filter range is derived last
            // from the dates the parameter update sets.
            UpdateLeveyJenningsParameter(leveyJenningsPlot);
            SortLJPlotAnalysisByWorkListOrder(qcPlotModel.Protocol.DataSetRefs, leveyJenningsPlot);
            UpdateLeveyJenningsAnalysisError(leveyJenningsPlot);
            leveyJenningsPlot.UpdateAnalysisAxisValue();
            UpdateQCSheetItemFilterTime(leveyJenningsPlot);

            // After the base settings, the legend values are refreshed in the same order as in
            // Model_AfterChanged.
            base.ApplyPlotSettings(plot);

            UpdatePlotParameterEvent(leveyJenningsPlot);
            leveyJenningsPlot.StatSummary = _StatSummary;
            leveyJenningsPlot.UpdateLegendStatistic();
            leveyJenningsPlot.Invalidate();
        }

        /// <summary>
        /// Walks backwards, so removing an entry does not skip the next one.
        /// </summary>
        private static void FilterDataSetNotShowInLJPlot(List<DataSet> dataSetList)
        {
            for (int i = dataSetList.Count - 1; i >= 0; i--)
            {
                DataSet _CurrentDataSet = dataSetList[i];
                if (!_CurrentDataSet.QCDataSetSettings.ShowInLJPlot)//remove the data do not show in LJplot
                {
                    dataSetList.Remove(_CurrentDataSet);
                }
            }
        }

        /// <summary>
        /// Does nothing when the worklist is empty, the index is negative, or the index is already
        /// the selected child. Otherwise it executes a QCSelectDataSetAction on the model with the
        /// new index and the previously selected child, or null when no child is selected.
        /// </summary>
        private void SwitchDatasetAction(int worklistIndex)
        {
            AnalysisModel analysis = this.Model;
            if (analysis.Worklist.Count > 0)
            {
                if (worklistIndex < 0)
                {
                    return;
                }
                WorklistEntry selectedChild = null;
                int selecterfChildIndex = CommonUtilities.GetSelectedChildIndex(Model);
                if (selecterfChildIndex == worklistIndex)
                {
                    return;
                }
                if (selecterfChildIndex >= 0)
                {
                    selectedChild = analysis.Worklist[0].Children[selecterfChildIndex];
                }
                QCSelectDataSetAction selectDataSetAction = new QCSelectDataSetAction(worklistIndex, selectedChild);
                analysis.Execute(selectDataSetAction);
            }
        }

        /// <summary>
        /// Returns -1 for a null data set. Otherwise it returns the data set's position in the
        /// first worklist entry.
        /// </summary>
        private int GetWorklistIndex(DataSet dataSet)
        {
            if (dataSet == null)
            {
                return -1;
            }
            int worklistIndex = this.Model.Worklist[0].IndexOfDataSet(dataSet);
            return worklistIndex;
        }


        /// <summary>
        /// Fills the filter only when none is stored and at least two analyses exist. The range
        /// runs from the earliest to the latest Date: dates 3, 1 and 2 give the interval 1 to 3.
        /// </summary>
        private void UpdateQCSheetItemFilterTime(LeveyJenningsPlot plotLayer)
        {
            var qcSheetItem = Node.Item as QCSheetItem;

            if (qcSheetItem.QCSettings.PerferenceSetting.FilterTime == null && plotLayer.LJPlotAnalyses.Count > 1)
            {
                List<LeveyJenningsAnalysis> leveyJenningsNodeList = plotLayer.LJPlotAnalyses.OrderBy(a => a.Date).ToList();
                TimeInterval timeInterval = new TimeInterval(leveyJenningsNodeList[0].Date, leveyJenningsNodeList[leveyJenningsNodeList.Count - 1].Date);
                qcSheetItem.QCSettings.PerferenceSetting.FilterTime = timeInterval;
            }
        }

        /// <summary>
        /// Rebuilds the layer's list in protocol data set order, taking for each ref the first
        /// analysis with a matching worklist index. Analyses with no matching ref are dropped, and
        /// a ref without an analysis adds nothing.
        /// </summary>
        public void SortLJPlotAnalysisByWorkListOrder(DataSetRefCollection DataSetRefList, LeveyJenningsPlot plotLayer)
        {
            IList<LeveyJenningsAnalysis> listOrderByWorkList = new List<LeveyJenningsAnalysis>();
            foreach (var dataSetRef in DataSetRefList)
            {
                int workListIndex = GetWorklistIndex(dataSetRef.DataSet);
                LeveyJenningsAnalysis leveyJenningsAnalysis = plotLayer.LJPlotAnalyses.FirstOrDefault(a => a.QCWorklistIndex == workListIndex);
                if (leveyJenningsAnalysis != null)
                {
                    listOrderByWorkList.Add(leveyJenningsAnalysis);
                }
            }
            plotLayer.LJPlotAnalyses.Clear();
            foreach (var leveyJenningsAnalysis in listOrderByWorkList)
            {
                plotLayer.LJPlotAnalyses.Add(leveyJenningsAnalysis);
            }
        }


        /// <summary>
        /// Finds the $PnN key whose value matches the parameter name, drops its final character and
        /// appends a placeholder, so "$P3N" becomes "$P3{0}". A matching key must exist: with none,
        /// the key stays empty and Substring(0, -1) throws ArgumentOutOfRangeException.
        /// </summary>
        private string GetFcsParameterPerfix(string parameterName, int qcworklistindex)
        {
            QCSheetItem qcplotinfo = Node.Item as QCSheetItem;
            DataSetRef dataSetRef = this.Model.Worklist[0].Protocol.DataSetRefs.Find(qcworklistindex);
            var dataSet = dataSetRef.DataSet;
            string keywords = string.Empty;
            string pNpatternString = @"\$P\d{1,}N";
            foreach (string key in dataSet.Metadata.Keys)
            {
                if (Invariant.Compare(parameterName, dataSet.Metadata[key], true) == 0
                    && Regex.IsMatch(key, pNpatternString))
                {
                    keywords = key;
                    break;
                }
            }
            string gainKeywords = keywords.Substring(0, keywords.Length - 1);

            gainKeywords += "{0}";
            return gainKeywords;

        }

        /// <summary>
        /// Fills the placeholder, turning "$P3{0}" into "$P3G" for gain and "$P3V" for voltage.
        /// </summary>
        private void GetFcsGVKeywords(string parameterName, int qcworklistindex, out string gainKeywords, out string voltageKeywords)
        {
            string perfix = GetFcsParameterPerfix(parameterName, qcworklistindex);
            gainKeywords = Invariant.Format(perfix, "G");
            voltageKeywords = Invariant.Format(perfix, "V");
        }

        /// <summary>
        /// The first loop sets the name, comment, date and label of every analysis. DateTime.Parse
        /// throws on a missing or invalid $DATE, but ApplyPlotSettings only keeps data sets whose
        /// date already parsed. The second loop writes the gain or voltage value into each data
        /// set's QC result.
        /// </summary>
        private void UpdateLeveyJenningsHardwareParameter(LeveyJenningsPlot plotLayer)
        {
            QCSheetItem qcplotinfo = Node.Item as QCSheetItem;
            DataSetRefCollection dataSetRefList = this.Model.Worklist[0].Protocol.DataSetRefs;

            foreach (LeveyJenningsAnalysis plotLayerAnalysis in plotLayer.LJPlotAnalyses)
            {
                DataSetRef dataSetRef = dataSetRefList.Find(plotLayerAnalysis.QCWorklistIndex);
                string dateValue = null;
                if (dataSetRef.DataSet.Metadata.ContainsKey(DateKeyWords))
                {
                    dateValue = dataSetRef.DataSet.Metadata[DateKeyWords];
                }
                string timeValue = null;
                if (dataSetRef.DataSet.Metadata.ContainsKey(BeginTimeKeyWords))
                {
                    timeValue = dataSetRef.DataSet.Metadata[BeginTimeKeyWords];
                }
                plotLayerAnalysis.DataSetName = dataSetRef.DataSet.Name;
                plotLayerAnalysis.DataSetComment = dataSetRef.DataSet.QCDataSetSettings.Comment;
                DateTime time = DateTime.Parse(dateValue, CultureInfo.InvariantCulture);
                string axisLabel = time.ToString();
                plotLayerAnalysis.Date = time;

                if (_AxisDisplayMode == AxisDisplayMode.Time)
                {
                    plotLayerAnalysis.AxisLabel = axisLabel;
                }
                else
                {
                    plotLayerAnalysis.AxisLabel = (plotLayerAnalysis.QCWorklistIndex + 1).ToString();
                }
            }

            foreach (LeveyJenningsAnalysis plotLayerAnalysis in plotLayer.LJPlotAnalyses)
            {
                DataSetRef dataSetRef = dataSetRefList.Find(plotLayerAnalysis.QCWorklistIndex);
                // QC-locked data sets are skipped, so their stored QC value is left unchanged.
                if (!dataSetRef.DataSet.IsQCLocked)//Skip the locked dataset
                {
                    string voltKeywords;
                    string gainKeywords;
                    GetFcsGVKeywords(plotLayer.EvaluateIndex.ParameterName,
                       plotLayerAnalysis.QCWorklistIndex, out gainKeywords, out voltKeywords);

                    string gain = string.Empty;
                    string voltage = string.Empty;

                    //Get G/V
                    if (dataSetRef.DataSet.Metadata.ContainsKey(gainKeywords))
                    {
                        gain = dataSetRef.DataSet.Metadata[gainKeywords];
                    }
                    if (dataSetRef.DataSet.Metadata.ContainsKey(voltKeywords))
                    {
                        voltage = dataSetRef.DataSet.Metadata[voltKeywords];
                    }
                    // The value stays NaN for hardware indexes other than gain and voltage, and
                    // NaN is stored as the result.
                    double value = double.NaN;
                    switch (plotLayer.EvaluateIndex.IndexType.HardwareIndex)
                    {
                        case HardwareQCIndex.Gain:
                            value = Invariant.ParseDouble(gain);
                            break;
                        case HardwareQCIndex.Voltage:
                            value = Invariant.ParseDouble(voltage);
                            break;
                    }
                    // Adds a result the first time this index is evaluated for the data set, and
                    // updates the existing one after that.
                    if (!dataSetRef.DataSet.QCResult.ContainsKey(plotLayer.EvaluateIndex))
                    {
                        dataSetRef.DataSet.QCResult.AddQCValue(dataSetRef, plotLayer.EvaluateIndex.Clone(), value);
                    }
                    else
                    {
                        dataSetRef.DataSet.QCResult.UpdateQCValue(dataSetRef, plotLayer.EvaluateIndex.Clone(), value);
                    }
                }

            }
        }

        /// <summary>
        /// Sets only names, comments, dates and labels; no QC result is written here. The error
        /// check and the legend read whatever QCResult already holds for the index.
        /// </summary>
        private void UpdateLeveyJenningsStatisticsParameter(LeveyJenningsPlot plotLayer)
        {
            DataSetRefCollection dataSetRefList = this.Model.Worklist[0].Protocol.DataSetRefs;

            foreach (LeveyJenningsAnalysis plotLayerAnalysis in plotLayer.LJPlotAnalyses)
            {
                DataSetRef dataSetRef = dataSetRefList.Find(plotLayerAnalysis.QCWorklistIndex);
                string dateValue = null;
                if (dataSetRef.DataSet.Metadata.ContainsKey(DateKeyWords))
                {
                    dateValue = dataSetRef.DataSet.Metadata[DateKeyWords];
                }
                string timeValue = null;
                if (dataSetRef.DataSet.Metadata.ContainsKey(BeginTimeKeyWords))
                {
                    timeValue = dataSetRef.DataSet.Metadata[BeginTimeKeyWords];
                }
                plotLayerAnalysis.DataSetName = dataSetRef.DataSet.Name;
                plotLayerAnalysis.DataSetComment = dataSetRef.DataSet.QCDataSetSettings.Comment;
                DateTime time = DateTime.Parse(dateValue, CultureInfo.InvariantCulture);
                string axisLabel = time.ToString();
                plotLayerAnalysis.Date = time;

                if (_AxisDisplayMode == AxisDisplayMode.Time)
                {
                    plotLayerAnalysis.AxisLabel = axisLabel;
                }
                else
                {
                    plotLayerAnalysis.AxisLabel = (plotLayerAnalysis.QCWorklistIndex + 1).ToString();
                }
            }
        }

        /// <summary>
        /// Calls the layer's UpdatePlotParameter first, then the hardware or statistics update.
        /// Nothing happens when the index has no type.
        /// </summary>
        private void UpdateLeveyJenningsParameter(LeveyJenningsPlot plotLayer)
        {
            if (plotLayer.EvaluateIndex.IndexType != null)
            {
                plotLayer.UpdatePlotParameter();
                if (plotLayer.EvaluateIndex.IndexType.IsHardwareIndex)
                {
                    UpdateLeveyJenningsHardwareParameter(plotLayer);
                }
                else
                {
                    UpdateLeveyJenningsStatisticsParameter(plotLayer);
                }
            }
        }

        /// <summary>
        /// Marks each analysis whose QC value lies outside the alarm limits, the test the plot
        /// uses to draw a point in the alarm colour, so that its axis label is shown as an error.
        /// </summary>
        private void UpdateLeveyJenningsAnalysisError(LeveyJenningsPlot plotLayer)
        {
            QCSheetItem qcSheetItem = Node.Item as QCSheetItem;
            DataSetRefCollection dataSetRefList = this.Model.Worklist[0].Protocol.DataSetRefs;
            // Values are collected in the layer's current order, so values[i] belongs to
            // LJPlotAnalyses[i]. A missing result becomes NaN, and because any comparison with NaN
            // is false, such a point is never marked.
            List<double> values = new List<double>();
            foreach (LeveyJenningsAnalysis plotLayerAnalysis in plotLayer.LJPlotAnalyses)
            {
                DataSetRef dataSetRef = dataSetRefList.Find(plotLayerAnalysis.QCWorklistIndex);
                double? value = dataSetRef.DataSet.QCResult == null ? null : dataSetRef.DataSet.QCResult.GetValue(dataSetRef, qcSheetItem.EvaluatedIndex);
                values.Add(value.HasValue ? value.Value : double.NaN);
            }
            // The lower and upper limits come from the calculator, using the alarm type, standard
            // and boundary loaded from the settings.
            LeveyJenningsBoundaryCalculate boundaryCalculate = new LeveyJenningsBoundaryCalculate(values, AlarmType);
            boundaryCalculate.AlarmStandard = AlarmStandard;
            boundaryCalculate.AlarmBoundary = AlarmBoundary;
            double lowerValue;
            double upperValue;
            boundaryCalculate.CalculateBoundaryValue(out lowerValue, out upperValue);
            for (int i = 0; i < values.Count; i++)
            {
                plotLayer.LJPlotAnalyses[i].IsError = values[i] > upperValue || values[i] < lowerValue;
            }
        }

        /// <summary>
        /// Resets every statistics and hardware parameter to NaN. Then, for worklist indexes below
        /// the protocol's data set count, it reads the QC result for the sheet item's evaluated
        /// index. With 5 refs, a parameter at index 5 stays NaN.
        /// </summary>
        public void UpdatePlotParameterEvent(LeveyJenningsPlot plotLayer)
        {
            QCSheetItem qcSheetItem = Node.Item as QCSheetItem;
            foreach (QCIndexStatisticsParameter statisticsParameter in plotLayer.StatisticsParameters)
            {
                statisticsParameter.Value = double.NaN;
                int indexOfAnalysis = statisticsParameter.QCWorklistIndex;
                if (indexOfAnalysis < this.Model.Worklist[0].Protocol.DataSetRefs.Count)
                {
                    DataSetRef editDataSetRef = this.Model.Worklist[0].Protocol.DataSetRefs.Find(statisticsParameter.QCWorklistIndex);
                    if (editDataSetRef.DataSet.QCResult != null)
                    {
                        double? qcValue = editDataSetRef.DataSet.QCResult.GetValue(editDataSetRef, qcSheetItem.EvaluatedIndex);
                        statisticsParameter.Value = qcValue.HasValue ? qcValue.Value : double.NaN;
                    }

                }
            }
            foreach (QCIndexHardWareParameter hardwareParameter in plotLayer.HardwareParameters)
            {
                // Same reset-then-read rule as above, applied to the hardware parameters.
                hardwareParameter.Value = double.NaN;
                int indexOfAnalysis = hardwareParameter.QCWorklistIndex;
                if (indexOfAnalysis < this.Model.Worklist[0].Protocol.DataSetRefs.Count)
                {
                    DataSetRef editDataSetRef = this.Model.Worklist[0].Protocol.DataSetRefs.Find(hardwareParameter.QCWorklistIndex);
                    if (editDataSetRef.DataSet.QCResult != null)
                    {
                        double? qcValue = editDataSetRef.DataSet.QCResult.GetValue(editDataSetRef, qcSheetItem.EvaluatedIndex);
                        hardwareParameter.Value = qcValue.HasValue ? qcValue.Value : double.NaN;
                    }
                }
            }
        }
    }
}
