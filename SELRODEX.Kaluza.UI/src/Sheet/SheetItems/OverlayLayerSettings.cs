namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    using System.Collections.Generic;
    using System.Windows.Media;
    using Kaluza.Plot;
    using Common;
    using Model;
    using Plot;

    /// <summary>
    /// Gathers up settings and pre-builds resources for a overlay layer.
    /// </summary>
    /// <remarks>
    /// This can be refreshed if the item is changed without wanting to rebuild its resources from scratch
    /// </remarks>
    public class OverlayLayerSettings
    {
        /// <summary>
        /// The layer whose settings are cached. ApplySettings reads several values from it directly
        /// instead of from the cache.
        /// </summary>
        public OverlayLayer Layer { get; private set; }

        /// <summary>
        /// Gets the axis settings object for the overlay layer.
        /// </summary>
        public AxisSettings Axis { get; private set; }
		
		/// <summary>
		/// The Y axis settings are always built, but ApplySettings only uses them when the plot is
		/// not a histogram overlay.
		/// </summary>
		public AxisSettings AxisY { get; private set; }

        /// <summary>
        /// Gets the cached fill brush.
        /// </summary>
        public Brush FillBrush { get; private set; }

        /// <summary>
        /// Gets the cached stroke brush.
        /// </summary>
        public Brush StrokeBrush { get; private set; }

        /// <summary>
        /// Gets the style of path to draw.
        /// </summary>
        public DashStyle LineDashStyle { get; private set; }

        /// <summary>
        /// Taken from the layer's SmoothLevel.
        /// </summary>
        public int FilterWidth { get; private set; }

        /// <summary>
        /// Gets the width of the line.
        /// </summary>
        public double LineThickness { get; private set; }

        /// <summary>
        /// Gets the data bands to color the layer.
        /// </summary>
        public IList<DataBand> ColorBands { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the bands will be computed automatically.
        /// </summary>
        public bool AutoComputeBands { get; set; }

        /// <summary>
        /// The number of color bands.
        /// </summary>
        public int NumberOfColorBand = 10;

        /// <summary>
        /// Initializes a new instance of the OverlayLayerSettings class.
        /// </summary>
        /// <param name="layer">The layer containing the configuration to cache.</param>
        /// <param name="opacity">The opacity used to create the fill and stroke brushes from the owner.</param>
        public OverlayLayerSettings(OverlayLayer layer, byte opacity)
        {
            Layer = layer;
            Axis = new AxisSettings(layer.Measurement, layer.Scale);
            AxisY = new AxisSettings(layer.MeasurementY, layer.ScaleY);
            // Both brushes take their alpha from layer.Alpha.
            opacity = layer.Alpha;
            FillBrush = ColorPalette.BrushFromPatternColorAndAlpha(layer.FillColor, opacity);
            // The outline colour depends on whether the owning sheet item is in high-contrast
            // mode, which means a black background.
            StrokeBrush = CreateOutlineBrush(layer.FillColor, opacity, layer.Owner.Owner.IsHighContrast);
            LineDashStyle = ConvertLineStyleToDashStyle(layer.LineStyle);
            LineThickness = layer.LineThickness;
            FilterWidth = layer.SmoothLevel;
        }

        /// <summary>
        /// The method for updating settings of overlay layer for density plot.
        /// </summary>
        public void UpdateForDensityLayer()
        {
            // The colour and range arrays are sized to ColorBandsNum before GenerateColor and
            // GenerateRange fill them, so all three arrays have the same length.
            AutoComputeBands = Layer.AutoBands;
            NumberOfColorBand = Layer.ColorBandsNum;
            ColorBands = new DataBand[NumberOfColorBand];
            var colors = new ColorPattern[NumberOfColorBand];
            var ranges = new int[NumberOfColorBand];

            //// Create colors and ranges
            Layer.GenerateColor(ref colors);
            Layer.GenerateRange(ref ranges);

            //// Capture the color and range
            for (int i = 0; i < NumberOfColorBand; i++)
            {
                // Band i pairs colour i with threshold i.
                ColorBands[i] = new DataBand();
                ColorBands[i].Color = colors[i].Color;
                ColorBands[i].Threshold = ranges[i];
            }
        }

        /// <summary>
        /// The method that copies the configured density layer settings into the plot parameter.
        /// </summary>
        /// <param name="parameter">The histogram parameter to configure.</param>
        public void ApplyForDensitySettings(OverlayParameter parameter)
        {
            //// Capture axis values
            parameter.AutoBand = AutoComputeBands;
            // The loop requires parameter.DataBands to hold at least NumberOfColorBand entries,
            // and UpdateForDensityLayer to have filled ColorBands with at least that many bands.
            parameter.NumberOfColorBand = NumberOfColorBand;

            //// Capture bands
            for (int i = 0; i < NumberOfColorBand; i++)
            {
                parameter.DataBands[i].Color = ColorBands[i].Color;
                parameter.DataBands[i].Threshold = ColorBands[i].Threshold;
            }
        }

        private static DashStyle ConvertLineStyleToDashStyle(LineStyle lineStyle)
        {
            // LineStyle.Solid and any value not listed below map to a solid line.
            var dashStyle = DashStyles.Solid;
            switch (lineStyle)
            {
                case LineStyle.Dotted:
                    dashStyle = DashStyles.Dot;
                    break;
                case LineStyle.Dashed:
                    dashStyle = DashStyles.Dash;
                    break;
                case LineStyle.DashDot:
                    dashStyle = DashStyles.DashDot;
                    break;
                case LineStyle.DashDotDot:
                    dashStyle = DashStyles.DashDotDot;
                    break;
            }

            return dashStyle;
        }

        /// <summary>
        /// The method that creates a brush by combining the RGB of a color with an alpha
        /// </summary>
        /// <param name="baseColor">The color to use as the RGB and will be overridden with the alpha value provided.</param>
        /// <param name="opacity">The alpha value to use.</param>
        /// <returns>The created brush.</returns>
        public static System.Windows.Media.Brush CreateFillBrush(ColorPattern baseColor, byte opacity)
        {
            // Only the RGB of the pattern colour is kept. Its alpha is replaced by opacity.
            Color fillColor = ColorPalette.IntToColor(baseColor.Color);
            fillColor.A = opacity;
            return new SolidColorBrush(fillColor);
        }

        /// <summary>
        /// The method that creates a brush by creating a contrast color of the provided base color with the specified opacity.
        /// </summary>
        /// <param name="baseColor">The color to return a contrasting color.</param>
        /// <param name="opacity">The alpha value to use.</param>
        /// <param name="blackBackground">Value indicating whether the graphic will be drawn on a black background.</param>
        /// <returns>The created brush.</returns>
        public static System.Windows.Media.Brush CreateOutlineBrush(ColorPattern baseColor, byte opacity, bool blackBackground)
        {
            Color fillColor = ColorPalette.IntToColor(baseColor.Color);
            // The colour moves towards 230 grey on black backgrounds and towards black otherwise,
            // in proportion to opacity. Example: opacity 128 gives about 0.502. A red channel of
            // 30 becomes 30 + 200 × 0.502 = 130 on black. A red channel of 200 becomes 200 − 100.4
            // = 99 (truncated) on white. Results stay between the original channel and the target,
            // so they fit in a byte.
            double normalizedOpacity = (int)opacity / 255.0;

            if (blackBackground) {
                fillColor.R = (byte)(fillColor.R + (230 - fillColor.R) * normalizedOpacity);
                fillColor.G = (byte)(fillColor.G + (230 - fillColor.G) * normalizedOpacity);
                fillColor.B = (byte)(fillColor.B + (230 - fillColor.B) * normalizedOpacity);
            }
            else {
                fillColor.R = (byte)(fillColor.R - fillColor.R * normalizedOpacity);
                fillColor.G = (byte)(fillColor.G - fillColor.G * normalizedOpacity);
                fillColor.B = (byte)(fillColor.B - fillColor.B * normalizedOpacity);
            }

            return new SolidColorBrush(fillColor);
        }

        /// <summary>
        /// Apply this layer's settings to a specified value.
        /// </summary>
        /// <param name="plotParam">The parameters to apply to.</param>
        public void ApplySettings(OverlayParameter plotParam)
        {
            // The data set may be null. The null-conditional reads below then leave the engine ID
            // and names null.
            var dataSet = Layer.DataSetRef.DataSet;
            
			ApplySettingsAxisParameter(plotParam.AxisParameter, Axis);
            // The axis parameter is filled in first, and then its scale and range are configured
            // for the data set.
            Axis.ConfigureAxisScaleAndRangeForDataSet(plotParam.AxisParameter, dataSet);
			
            //// Insert axis Y info only if not histogram overlay
			if (plotParam.Plot.OverlayGraphicType != OverlayGraphicType.Histogram) {
				ApplySettingsAxisParameter(plotParam.AxisParameterY, AxisY, true);
				AxisY.ConfigureAxisScaleAndRangeForDataSet(plotParam.AxisParameterY, dataSet);
			}

            plotParam.ClipChannels = Layer.ClipHighLowChannels;

            plotParam.AnalysisId = dataSet?.EngineID;
            plotParam.DataSetName = dataSet?.DisplayName;
            plotParam.DataSetNameError = dataSet?.DisplayNameError;
            plotParam.ShowDataSetName = Layer.ShowDataSetNameInTitle;

            // The gate engine ID is resolved against the layer's own data set reference.
            plotParam.Gate = GateEngineIdentifiers.GetCheckedEngineID(Layer.InputGate, Layer.DataSetRef);
            plotParam.GateName = Layer.InputGate?.Name;
            plotParam.ShowGateName = Layer.ShowInputGateNameInTitle;
            plotParam.Fill = FillBrush;
            plotParam.Stroke = StrokeBrush;
            plotParam.Smooth = Layer.SmoothData;

            plotParam.MaxImageSize = Layer.ImageSize;

            plotParam.Fill = FillBrush;
            plotParam.Stroke = StrokeBrush;
            plotParam.LineStyle = LineDashStyle;
            plotParam.FilterWidth = FilterWidth;
            plotParam.StrokeThickness = LineThickness;
            plotParam.HighlightThickness = LineThickness;
            plotParam.IsVisible = Layer.IsVisible;
        }

        /// <summary>
        /// The label and the measurement come from the layer's X or Y fields depending on isY.
        /// Index and Tag come from the axis settings passed in.
        /// </summary>
        private void ApplySettingsAxisParameter(AxisParameter axisParameter, AxisSettings axis, bool isY = false)
        {
            axisParameter.Index = axis.Index;
            axisParameter.Label = LabelUtilities.GenerateOverlayAxisLabel(axis, Layer, isY);
            axisParameter.Tag = axis;
            axisParameter.Measurement = isY ? Layer.MeasurementY : Layer.Measurement;
            axisParameter.ModeType = Layer.Protocol.CurrentMode;
        }
    }
}
