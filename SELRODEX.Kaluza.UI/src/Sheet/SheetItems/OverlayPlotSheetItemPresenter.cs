/*
 * Presents an overlay plot sheet item by copying its model state onto a plot control in two
 * stages. UpdatePropertiesFromModel reads the item into cached title, statistics, per-layer and
 * text-format settings. ApplyPlotSettings then pushes those caches onto a PlotControl. It picks
 * the plot type from the graphic type, aligns the plot's overlay parameters with the layers by
 * index, and matches histogram marker gates to model markers by reference. ApplyPlotSettings reads
 * TitleSettings, StatisticsSettings and AssistiveText, so OnLinked and a model update must both
 * run before it. A centred adorner shows assistive text only while the item has no layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Resources;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{

    public class OverlayPlotSheetItemPresenter : PlotSheetItemPresenter
    {
        /// <summary>
        /// Rebuilt on every model update by letting the item visit a fresh instance, then applied
        /// to the plot in ApplyPlotSettings.
        /// </summary>
        private PlotTitleSettings TitleSettings;
        /// <summary>
        /// Carries a Y statistics scale only for non-histogram graphic types; histograms pass null
        /// for it.
        /// </summary>
        private StatisticsSettings StatisticsSettings;
        /// <summary>
        /// Exists only between OnLinked and OnUnlinked, and is shown or hidden in ApplyPlotSettings
        /// according to the layer count.
        /// </summary>
        private AssistiveTextAdorner AssistiveText;

        public OverlayPlotSheetItemPresenter(ISheetItemHost host, SheetItemNode node) : base(host, node)
        {
            // Created once and afterwards only cleared and refilled, so callers holding this list
            // see each update.
            this.OverlayParameters = new List<OverlayLayerSettings>();
        }

        internal OverlaySheetItem Item
        {
            get
            {
                // Returns null when the node's item is not an OverlaySheetItem.
                return this.Node.Item as OverlaySheetItem;
            }
        }

        public IList<OverlayLayerSettings> OverlayParameters { get; private set; }

        /// <summary>
        /// Replaced with a new list on each model update, holding one fill colour per layer in
        /// layer order.
        /// </summary>
        internal IList<ColorPattern> LayerColors { get; private set; }
        public bool IsUsingBlackBackground { get; private set; }
        public TextFormat AxisFormat { get; private set; }
        public TextFormat ContentFormat { get; private set; }
        public TextFormat TitleFormat { get; private set; }

        /// <summary>
        /// The Marker tool appears only in this set, so markers can be placed only on an overlaid
        /// histogram.
        /// </summary>
        private HashSet<SheetTool> SupportedTools = new HashSet<SheetTool>() { SheetTool.Selection, SheetTool.Annotation, SheetTool.Marker, SheetTool.BasicLine, SheetTool.ArrowLine, SheetTool.RectangleFrame };
        private HashSet<SheetTool> NotOverlaidViewSupportedTools = new HashSet<SheetTool>() { SheetTool.Selection, SheetTool.Annotation, SheetTool.BasicLine, SheetTool.ArrowLine, SheetTool.RectangleFrame };

        public override bool SupportsActiveTool
        {
            get
            {
                // For example, with Marker active an overlaid histogram reports true, while a Dot
                // plot or a staggered histogram reports false.
                if (Item.OverlayHistogramType == OverlayHistogramType.Overlaid && Item.OverlayGraphicType == OverlayGraphicType.Histogram)
                {
                    return this.SupportedTools.Contains(this.Host.CurrentSheetToolType);
                }
                return this.NotOverlaidViewSupportedTools.Contains(this.Host.CurrentSheetToolType);
            }
        }

        public int ImageSize { get; private set; }

        protected internal override BaseTool CreateInteractionTool()
        {
            // Print mode gets no interaction tool, and any other mode besides Interactive throws.
            switch (this.Host.InteractionMode)
            {
                case InteractionMode.Interactive:
                    return new OverlayPlotInteractionTool(this.View);
                case InteractionMode.Print:
                    return null;
                default:
                    throw new InvalidOperationException();
            }
        }

        protected internal override BaseSheetItemView CreateView()
        {
            return PlotSheetItemView.AcquireView();
        }

        protected override void OnLinked(EventArgs e)
        {
            // The adorner attaches to View, so it is built before the base link logic runs.
            this.AssistiveText = new AssistiveTextAdorner(this.View);
            base.OnLinked(e);
        }

        protected override void OnUnlinked(EventArgs e)
        {
            // Removes the adorner from the view's adorner layer so it does not outlive the link.
            this.AssistiveText.Detach();
            base.OnUnlinked(e);
        }

        protected override void UpdatePropertiesFromModel()
        {
            // A new instance each time keeps title values from an earlier model state from
            // carrying over.
            this.TitleSettings = new PlotTitleSettings();
            this.Item.Accept(TitleSettings);
            this.ImageSize = Item.ImageSize.AsValue();
            this.AxisFormat = this.Item.AxisFormat;
            this.TitleFormat = this.Item.TitleFormat;
            this.ContentFormat = this.Item.TextFormat;

            if (this.Item.OverlayGraphicType != OverlayGraphicType.Histogram)
            {
                StatisticsSettings = new StatisticsSettings(Item.ShowStatistics, Item.Statistics, Item.ScaleStatistics, Item.ScaleStatisticsY, this.Item);
            }
            else
            {
                StatisticsSettings = new StatisticsSettings(Item.ShowStatistics, Item.Statistics, Item.ScaleStatistics, null, this.Item);
            }

            // The list is rebuilt so its count always equals the current layer count, which
            // ApplyPlotSettings relies on when matching plot parameters by index.
            this.OverlayParameters.Clear();
            this.LayerColors = new List<ColorPattern>(this.Item.OverlayLayers.Count);
            foreach (OverlayLayer layer in this.Item.OverlayLayers)
            {
                // Writes the item's image size and graphic type into each layer model before its
                // settings are captured.
                layer.ImageSize = this.Item.ImageSize.AsValue();
                layer.OverlayGraphicType = Item.OverlayGraphicType;
                OverlayLayerSettings parameter = new OverlayLayerSettings(layer,this.Item.Alpha);
                if (this.Item.OverlayGraphicType == OverlayGraphicType.Density)
                {
                    parameter.UpdateForDensityLayer();
                }
                this.OverlayParameters.Add(parameter);
                this.LayerColors.Add(layer.FillColor);
            }
            this.IsUsingBlackBackground = this.Item.IsHighContrast;

            // Base processing runs only after all overlay caches are filled.
            base.UpdatePropertiesFromModel();
        }

        protected internal override void ApplyPlotSettings(PlotControl plot)
        {
            // A graphic type outside these three cases leaves PlotType as it was.
            switch (this.Item.OverlayGraphicType)
            {
                case OverlayGraphicType.Histogram:
                    plot.PlotType = PlotType.Overlay;
                    break;
                case OverlayGraphicType.Dot:
                    plot.PlotType = PlotType.Overlay_2D;
                    break;
                case OverlayGraphicType.Density:
                    plot.PlotType = PlotType.Overlay_Density;
                    break;
            }
            plot.PlotSurface.UpdatePlotSurfaceDisplay(this.IsUsingBlackBackground, this.ContentFormat);
            plot.Highlight = this.Host.InteractionMode == InteractionMode.Interactive && this.Node.Item.IsSelected;
            plot.IsRolloverEnabled = this.Host.InteractionMode == InteractionMode.Interactive;

            OverlayPlot plotModel = plot.PlotSurface.PlotLayer as OverlayPlot;
            // A staggered histogram always hides the grid, ignoring ShowGrid, and passes the
            // item's angled thumb offsets to the plot model.
            if (Item.OverlayHistogramType == OverlayHistogramType.Stagger)
            {
                plot.PlotSurface.ShowGrid = false;
                plotModel.ThumbChangeXOffsetRatio = Item.AngledThumbOffsetRatio.X;
                plotModel.ThumbChangeYOffsetRatio = Item.AngledThumbOffsetRatio.Y;
            }
            else
            {
                plot.PlotSurface.ShowGrid = this.Item.ShowGrid;
            }
            plot.PlotSurface.ShowLegend = this.Item.ShowLegend && this.Item.OverlayLayers.Count > 0;
            plotModel.ShowLegendInPlot = this.Item.ShowLegendInPlot;
            plotModel.IsComputeEngineVisible = IsSheetItemDisplayed;
            plotModel.OverlayHistogramType = Item.OverlayHistogramType;
            plotModel.OverlayGraphicType = Item.OverlayGraphicType;
            plotModel.MaxImageSize = ImageSize;

            // Titles stay unwrapped only when the user option is set and the host is a report
            // sheet.
            bool noWrapTitle = Settings.Default.User_Options_Title_NoWrap_In_ReportSheet && this.Host as ReportSheetPresenter != null;
            this.TitleSettings.ApplySettings(plot, noWrapTitle);

            plot.PlotSurface.ApplyContentTextFormat(this.ContentFormat, this.IsUsingBlackBackground);
            plot.PlotSurface.XAxis1.ApplyAxisTextFormat(this.AxisFormat);
            plot.PlotSurface.YAxis1.ApplyAxisTextFormat(this.AxisFormat);
            plot.PlotSurface.Title.ApplyTitleTextFormat(this.TitleFormat);
            // The legend uses the axis text format, not the content format.
            plot.PlotSurface.Legend.ApplyLegendTextFormat(this.AxisFormat);

            // In interactive mode the legend shows even with no layers, so the user can add the
            // first one. In print mode it needs at least one layer. The add-layer label also needs
            // interactive mode and fewer layers than MaximumLayerCount.
            bool canShowLegendLabels = Item.ShowLegend && (Item.OverlayLayers.Count > 0 || Host.InteractionMode == InteractionMode.Interactive);
            bool canAddLayer = canShowLegendLabels && Item.OverlayLayers.Count < OverlayLayerCollection.MaximumLayerCount
                                && Host.InteractionMode == InteractionMode.Interactive;
            plot.PlotSurface.ShowLegend = canShowLegendLabels;

            plot.PlotSurface.Legend.Highlight = plot.Highlight;
            plot.PlotSurface.Legend.IsRolloverEnabled = plot.IsRolloverEnabled;
            if (canAddLayer)
            {
                plot.PlotSurface.Legend.ShowLabels = true;
                plot.PlotSurface.Legend.Label.Text = Properties.Resources.Sheet_AddOverlayLayer;
                plot.PlotSurface.Legend.LabelOrientation = LabelOrientation.Bottom;
                plot.PlotSurface.Legend.Label.Highlight = plot.Highlight;
                plot.PlotSurface.Legend.Label.IsRolloverEnabled = plot.IsRolloverEnabled;
            }
            else
            {
                plot.PlotSurface.Legend.ShowLabels = false;
            }

            this.StatisticsSettings.ApplySettings(plot);

            // X label choice: a custom label shows only if it is non-empty. Otherwise the first
            // layer's measurement description is used when every layer shares that measurement.
            // Otherwise the label is collapsed.
            ScaledAxis x = plot.PlotSurface.XAxis1 as ScaledAxis;
            x.Line.ShowTicks = Item.ShowTickMarks;
            if (Item.UseCustomXAxisLabel)
            {
                var isLabelVisible = !String.IsNullOrEmpty(Item.XAxisLabel);
                XAxisConfiguration(x, Item.XAxisLabel, isLabelVisible);
            }
            else if (IsXAxisLabelShown(Item))
            {
                var isLabelVisible = true;
                var text = Item.OverlayLayers[0].Measurement.Description;
                XAxisConfiguration(x, text, isLabelVisible);
            }
            else
            {
                x.Labels[0].Visibility = System.Windows.Visibility.Collapsed;
            }

            // AxisScale is set only for histograms, while AutoScale and ScaleMaximum are set for
            // every type.
            plotModel.AutoScale = Item.ComputeYAxisMaximum;
            if (this.Item.OverlayGraphicType == OverlayGraphicType.Histogram)
            {
                plotModel.AxisScale = this.Item.YAxisScale;
            }
            plotModel.ScaleMaximum = Item.YAxisMaximum;

            ScaledAxis y = plot.PlotSurface.YAxis1 as ScaledAxis;
            y.Line.ShowTicks = Item.ShowTickMarks;
            // Histograms use only ShowYAxisLabel. Other types pick the custom Y label through
            // UseCustomXAxisLabel, the same flag as the X axis, and otherwise fall back to a
            // shared MeasurementY description.
            if (Item.OverlayGraphicType == OverlayGraphicType.Histogram)
            {
                y.Labels[0].Visibility = Item.ShowYAxisLabel ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (Item.UseCustomXAxisLabel)
            {
                var isLabelVisible = !String.IsNullOrEmpty(Item.YAxisLabel);
                YAxisConfiguration(y, Item.YAxisLabel, isLabelVisible, false);
            }
            else if (IsYAxisLabelShown(Item))
            {
                var text = Item.OverlayLayers[0].MeasurementY.Description;
                YAxisConfiguration(y, text, true, false);
            }
            else
            {
                y.Labels[0].Visibility = System.Windows.Visibility.Collapsed;
            }

            // Hidden rather than collapsed, so the text appears only on an empty overlay.
            this.AssistiveText.Visibility = this.OverlayParameters.Count > 0 ? Visibility.Hidden : Visibility.Visible;

            // Plot parameters are reused by index and added when the plot has fewer. For example,
            // with 3 settings and 1 existing parameter, index 0 is updated and two are added.
            OverlayParameter p;
            for (int i = 0; i < this.OverlayParameters.Count; i++)
            {
                if (plotModel.OverlayParameters.Count <= i)
                {
                    p = plotModel.AddOverlayParameter();
                }
                else
                {
                    p = plotModel.OverlayParameters[i];
                }
                this.OverlayParameters[i].ApplySettings(p);
                if (Item.OverlayGraphicType == OverlayGraphicType.Density)
                {
                    this.OverlayParameters[i].ApplyForDensitySettings(p);
                }
            }

            // Trims plot parameters down to the layer count. For example, 5 parameters and 3
            // layers means two removals.
            while (Item.OverlayLayers.Count < plotModel.OverlayParameters.Count)
            {
                plotModel.RemoveOverlayParameter();
            }
            // Marker gates are synchronised only for histograms.
            if (this.Item.OverlayGraphicType == OverlayGraphicType.Histogram)
            {
                this.ApplyOverlayMarkerSettings(plot);
            }

            base.ApplyPlotSettings(plot);
        }

        /// <summary>
        /// Only the first Y label is configured. The scale menu flag is set explicitly on each
        /// call.
        /// </summary>
        private static void YAxisConfiguration(ScaledAxis yAxis, string text, bool isVisiblity, bool showScaleMenu)
        {
            yAxis.Labels[0].Text = text;
            yAxis.Labels[0].Highlight = false;
            yAxis.Labels[0].IsRolloverEnabled = true;
            yAxis.Labels[0].Visibility = isVisiblity ? Visibility.Visible : Visibility.Collapsed;
            yAxis.ShowScaleMenu = showScaleMenu;
        }

        private static void XAxisConfiguration(ScaledAxis xAxis, string text, bool isVisiblity)
        {
            xAxis.Labels[0].Highlight = false;
            xAxis.Labels[0].IsRolloverEnabled = true;
            xAxis.Labels[0].Text = text;
            xAxis.Labels[0].Visibility = isVisiblity ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Returns true only when there is at least one layer and every layer's Measurement equals
        /// the first layer's non-null Measurement. A null first measurement gives false. Layers
        /// measuring A, A, B fail at the third.
        /// </summary>
        private static bool IsXAxisLabelShown(OverlaySheetItem item)
        {
            Measurement isXAxisMeasurement = null;

            if (item.OverlayLayers.Count == 0)
            {
                return false;
            }

            for (int i = 0; i < item.OverlayLayers.Count; i++)
            {
                var layer = item.OverlayLayers[i];
                if (isXAxisMeasurement == null)
                {
                    isXAxisMeasurement = layer.Measurement;
                }
                if (isXAxisMeasurement == null ||
                    !isXAxisMeasurement.Equals(layer.Measurement))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Mirrors IsXAxisLabelShown using MeasurementY: the result is true only for a non-empty
        /// list whose layers all share the first layer's non-null Y measurement.
        /// </summary>
        private static bool IsYAxisLabelShown(OverlaySheetItem item)
        {
            Measurement isYAxisMeasurement = null;

            if (item.OverlayLayers.Count == 0)
            {
                return false;
            }

            for (int i = 0; i < item.OverlayLayers.Count; i++)
            {
                var layer = item.OverlayLayers[i];
                if (isYAxisMeasurement == null)
                {
                    isYAxisMeasurement = layer.MeasurementY;
                }
                if (isYAxisMeasurement == null ||
                    !isYAxisMeasurement.Equals(layer.MeasurementY))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Walks model markers and plot gates in step, treating a gate as matching when its Tag is
        /// the same marker object. For example, markers [A,B] with gates [A,X,B] update A, remove X
        /// and update B. Markers [A,B] with gates [B] remove B and then append new gates for A and
        /// B.
        /// </summary>
        private void ApplyOverlayMarkerSettings(PlotControl plot)
        {
            GateLayer gateLayer = plot.PlotSurface.GateLayer;
            int i, plotIndex;

            // First, remove any extra gates.
            for (i = 0, plotIndex = 0; i < this.Item.Markers.Count && plotIndex < gateLayer.Gates.Count; )
            {
                OverlayMarker markerModel = this.Item.Markers[i];
                MarkerGate plotMarker = gateLayer.Gates[plotIndex] as MarkerGate;

                // Matching is by reference, so an equal but distinct marker object does not match.
                if (ReferenceEquals(markerModel, plotMarker.Tag))
                {
                    // A gate exists for this marker: simply update it.
                    this.UpdatePlotMarker(plotMarker, markerModel);
                    i++;
                    plotIndex++;
                    continue;
                }

                // Otherwise, this gate does not exist on the sheet item.  Delete it.
                gateLayer.RemoveGate(plotIndex);
                // Leave i alone, since the plot gate was removed, not the sheet
                // item.
            }

            // Second, remove any extra plot entries.
            while (plotIndex < gateLayer.Gates.Count)
            {
                // Any gates left after the model markers run out have no marker and are removed.
                gateLayer.RemoveGate(plotIndex);
            }

            // Third, add missing gates to the end
            while (i < this.Item.Markers.Count)
            {
                // Each marker not yet matched gets a new gate appended, in model order.
                MarkerGate plotMarker = gateLayer.CreateMarkerGate();
                this.UpdatePlotMarker(plotMarker, this.Item.Markers[i++]);
                gateLayer.AddGate(plotMarker);
            }
        }

        private void UpdatePlotMarker(MarkerGate plotMarker, OverlayMarker markerModel)
        {
            // Gates highlight only in interactive mode, and only for selected markers.
            plotMarker.Highlight = this.Host.InteractionMode == InteractionMode.Interactive && markerModel.IsSelected;
            plotMarker.Label = markerModel.Name;
            plotMarker.LabelOffsetX = markerModel.LabelOffset.X;
            plotMarker.LabelOffsetY = markerModel.LabelOffset.Y;
            plotMarker.X0 = markerModel.X0;
            plotMarker.X1 = markerModel.X1;
            plotMarker.Y = markerModel.Y;
            // Storing the model marker in Tag is what lets the next synchronisation pass match
            // this gate by reference.
            plotMarker.Tag = markerModel;
            plotMarker.ShowName = markerModel.ShowName;
            plotMarker.ShownInStats = markerModel.IsShownInStatsPane;
        }

        /// <summary>
        /// An adorner with one Border child that places itself on the adorned view's adorner layer
        /// when constructed and leaves it on Detach.
        /// </summary>
        private sealed class AssistiveTextAdorner : System.Windows.Documents.Adorner
        {
            private System.Windows.Documents.AdornerLayer HostLayer;
            private PlotSheetItemView HostView;
            private Border AssistiveTextDisplay;
            private TextBlock Text;

            public AssistiveTextAdorner(PlotSheetItemView adornedView)
                : base(adornedView)
            {
                this.Text = new TextBlock()
                {
                    Foreground = SystemColors.HighlightTextBrush,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    MinWidth = 120,
                    Text = Properties.Resources.Sheet_OverlayAssistiveText,
                    TextTrimming = TextTrimming.None,
                    TextWrapping = TextWrapping.WrapWithOverflow,
                };
                this.Text.SetValue(Themes.FontThemeProperty, FontThemes.Heading);

                // DownOnly lets the Viewbox shrink the text to fit but never enlarge it beyond 500
                // wide.
                var root = new Viewbox()
                {
                    Child = this.Text,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    MaxWidth = 500.0,
                    Stretch = Stretch.Uniform,
                    StretchDirection = StretchDirection.DownOnly,
                };

                this.AssistiveTextDisplay = new Border()
                {
                    Child = root,
                    IsHitTestVisible = false,
                    Margin = new System.Windows.Thickness(0),
                    Style = AllStyles.FindResource<Style>(adornedView, "bdrInstructionalTextStyle"),
                };

                // Registering the visual child, together with VisualChildrenCount and
                // GetVisualChild, is what lets WPF render and lay out the border.
                this.AddVisualChild(this.AssistiveTextDisplay);

                this.HostView = adornedView;
                this.HostLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(adornedView);
                this.HostLayer.Add(this);
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Size MeasureOverride(Size constraint)
            {
                // Measures against the plot layer's rendered size rather than the constraint. The
                // text width is capped at the smaller of 500 and the plot width, so a plot 300
                // wide gives 300.
                Size plotSize = this.HostView.PlotDisplay.PlotSurface.PlotLayer.RenderSize;
                this.Text.MaxWidth = Math.Min(500, plotSize.Width);

                this.AssistiveTextDisplay.Measure(plotSize);
                return this.AssistiveTextDisplay.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                this.AssistiveTextDisplay.Arrange(new Rect(finalSize));
                return finalSize;
            }

            protected override Visual GetVisualChild(int index)
            {
                // The index is ignored because there is exactly one child.
                return this.AssistiveTextDisplay;
            }

            public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
            {
                PlotLayer plot = this.HostView.PlotDisplay.PlotSurface.PlotLayer;
                Point topLeft = plot.TranslatePoint(new Point(0, 0), this.HostView);
                // Centres the text over the plot layer. For example, a plot at (10,20) sized
                // 400x300 with text sized 200x50 gives x = 10+100 = 110 and y = 20+125 = 145.
                double x = topLeft.X + (plot.RenderSize.Width - this.AssistiveTextDisplay.RenderSize.Width) / 2.0;
                double y = topLeft.Y + (plot.RenderSize.Height - this.AssistiveTextDisplay.RenderSize.Height) / 2.0;

                // The centring translation is combined with the base adorner transform.
                return new GeneralTransformGroup()
                {
                    Children =
                    {
                        new TranslateTransform(x, y),
                        base.GetDesiredTransform(transform)
                    }
                };
            }

            public void Detach()
            {
                this.HostLayer.Remove(this);
            }
        }
    }
}
