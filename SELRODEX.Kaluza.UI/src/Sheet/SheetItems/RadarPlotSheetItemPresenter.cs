using System;
using System.Collections.Generic;
using System.Linq;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;

using TextFormat = SELRODEX.Kaluza.Model.TextFormat;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    ///   Represents a controller for the radar plot sheet item.
    /// </summary>
    public class RadarPlotSheetItemPresenter : PlotSheetItemPresenter
    {
        #region Fields

        /// <summary>
        ///   Defines the sheet tools supported by the radar plot sheet item.
        /// </summary>
        private static readonly HashSet<SheetTool> SupportedTools = new HashSet<SheetTool>()
                                                                        {
                                                                            SheetTool.Selection,
                                                                            SheetTool.Annotation,
                                                                            SheetTool.Ellipse,
                                                                            SheetTool.Freehand,
                                                                            SheetTool.Polygon,
                                                                            SheetTool.Rectangle,
                                                                            SheetTool.BasicLine,
                                                                            SheetTool.ArrowLine,
                                                                            SheetTool.RectangleFrame
                                                                        };

		/// <summary>
		///   Defines the sheet item axis settings list in use by the radar plot sheet item.
		/// </summary>
		private readonly List<RadarAxisSettings> _Axes = new List<RadarAxisSettings>();

		/// <summary>
		///   Defines the scale label distance text for each axis.
		/// </summary>
		private readonly Dictionary<RadarAxisSettings, string> AxisLabels = 
		  new Dictionary<RadarAxisSettings, string>(RadarAxisSettings.MeasurementNameAndScaleComparer);

        #endregion

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref = "RadarPlotSheetItemPresenter"/> class
        ///   A radar plot presenter.
        /// </summary>
        /// <param name="host">Defines the host containing this sheet item.</param>
        /// <param name="node">Defines the node for this sheet item.</param>
        public RadarPlotSheetItemPresenter(ISheetItemHost host, SheetItemNode node) : base(host, node)
        {
        }

        #endregion

        #region Other Properties

        /// <summary>
        /// Gets the input data set identifier. The data set identifier is null if there is no input analysis.
        /// </summary>
        public int? DataSetID { get; private set; }

        /// <summary>
        /// Gets the input gate identifier. The gate identifier is null if there is no gate.
        /// </summary>
        public int? InputGateID { get; private set; }

        /// <summary>
        ///   Gets the horizontal origin for the plot's transformation.
        /// </summary>
        public double OriginX { get; set; }

        /// <summary>
        ///   Gets the vertical origin for the plot's transformation.
        /// </summary>
        public double OriginY { get; set; }

        /// <summary>
        ///   Gets the maximum image size that this plot can load for display.
        /// </summary>
        public ImageSize ImageSize { get; set; }

        /// <summary>
        ///   Gets the statistics settings for this plot.
        /// </summary>
        public StatisticsSettings Statistics { get; private set; }

        /// <summary>
        /// Gets the gates for the sheet item.
        /// </summary>
        public IPlotGateList VisibleGates 
        {
            get
            {
                // Null when the node holds some other item type; callers in this class iterate the
                // result without a check.
                var radarModel = Node.Item as RadarPlotSheetItem;
                
                if(radarModel == null)
                {
                    return null;
                }

                return radarModel.VisibleGates;
            }
        }

        /// <summary>
        ///   Gets the animation rate for the radar plot.
        /// </summary>
        public double AnimationRate { get; private set; }

        /// <summary>
        ///   Gets the color mode for image parameters in this plot.
        /// </summary>
        public PlotColorMode ColorMode { get; private set; }

        /// <summary>
        ///   Gets a value indicating whether the sheet item is using a black background.
        /// </summary>
        public bool IsUsingBlackBackground { get; private set; }

        /// <summary>
        ///   Gets a value indicating whether the sheet item should highlight labels of selected images.
        /// </summary>
        public bool HighlightLabels { get; private set; }

        /// <summary>
        ///   Gets a value indicating whether the sheet item has rollover enabled for its axes.
        /// </summary>
        public bool IsRolloverHighlightingEnabled { get; private set; }

        /// <summary>
        ///   Gets a value indicating whether the sheet item should display its labels when selected.
        /// </summary>
        public bool IsTransformationLabelDisplayed { get; private set; }

        /// <summary>
        /// Gets the preferred text format for the title.
        /// </summary>
        public PlotTitleSettings TitleSettings { get; private set; }

        /// <summary>
        ///   Gets the zoom value for the radar plot.
        /// </summary>
        public double Zoom { get; private set; }

        /// <summary>
        /// Gets the preferred text format for the axis labels and measurements if the sheetitem is black background 
        /// or if the plot supports separate styling from the plot defaults. 
        /// To change the default format of the axis labels and measurements if the sheetitem is not black background and 
        /// the plot does not support separate styling, please alter the settings in the PlotSurface Properties Editor.
        /// </summary>
        public TextFormat ContentFormat { get; private set; }

        /// <summary>
        /// Gets the preferred text format for the title.
        /// </summary>
        public TextFormat TitleFormat { get; private set; }

        /// <summary>
        ///   Gets the axes that are to be displayed in this sheet item.
        /// </summary>
        public IList<RadarAxisSettings> Axes
        {
            get
            {
                return _Axes;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a value indicating whether this sheet item supports the active tool in the sheet.
        /// </summary>
        public override bool SupportsActiveTool
        {
            get
            {
                // Tools outside this set are reported unsupported for radar plots.
                return SupportedTools.Contains(Host.CurrentSheetToolType);
            }
        }

        /// <summary>
        /// Creates a new view for the radar plot sheet item.
        /// </summary>
        /// <returns>A new plot sheet item view.</returns>
        protected internal override BaseSheetItemView CreateView()
        {
            return PlotSheetItemView.AcquireView();
        }

        /// <summary>
        /// Creates the interaction tool for the current mode.
        /// </summary>
        /// <returns>
        /// The new plot interaction tool, <see langword="null" /> if the mode is unknown.
        /// </returns>
        protected internal override BaseTool CreateInteractionTool()
        {
            switch (Host.InteractionMode)
            {
                case InteractionMode.Interactive:
                    // Only interactive mode gets a tool; print mode has none and any other mode
                    // throws.
                    return new RadarPlotInteractionTool(View);
                case InteractionMode.Print:
                    return null;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        ///   Updates the presenter's properties from the radar plot sheet item model.
        /// </summary>
        protected override void UpdatePropertiesFromModel()
        {
            var radarModel = Node.Item as RadarPlotSheetItem;

            DataSetID = DataSet.EngineID;
            // The input gate identifier is resolved against this data set reference.
            InputGateID = GateEngineIdentifiers.GetCheckedEngineID(radarModel.InputGate, DataSetRef);
            OriginX = radarModel.Origin.X;
            OriginY = radarModel.Origin.Y;
            ImageSize = radarModel.ImageSize;
            Statistics = new StatisticsSettings(radarModel.ShowStatistics, radarModel.Statistics, radarModel);
            AnimationRate = radarModel.AnimationRate;
            ColorMode = radarModel.ColorMode.AsPlotColorMode();
            // Label highlighting and rollover are interactive-only so printed output never shows
            // selection state.
            HighlightLabels = radarModel.IsSelected && Host.InteractionMode == InteractionMode.Interactive;
            IsRolloverHighlightingEnabled = Host.InteractionMode == InteractionMode.Interactive && Host.CurrentSheetToolType == SheetTool.Selection;
            IsTransformationLabelDisplayed = Host.InteractionMode == InteractionMode.Interactive;
            IsUsingBlackBackground = radarModel.IsHighContrast;
            TitleFormat = radarModel.TitleFormat;
            ContentFormat = radarModel.TextFormat;
            TitleSettings = new PlotTitleSettings();
            TitleSettings.Visit(radarModel);
            Zoom = radarModel.Zoom;

            // Both collections are rebuilt from scratch each update, so axes removed from the
            // model vanish here too.
            Axes.Clear();
            AxisLabels.Clear();

            foreach (RadarPlotAxis modelAxis in radarModel.Axes)
            {
                var axisSettings = new RadarAxisSettings(modelAxis);
                Axes.Add(axisSettings);
                // Add throws on duplicates, so the model must not hold two axes with the same
                // measurement name and scale.
                AxisLabels.Add(
                    axisSettings,
                    LabelUtilities.GenerateLabel(axisSettings, radarModel.UseCustomLabel, radarModel.ShowTransformationName, radarModel.ShowTransformationDescription, radarModel.ShowTransformationScale));
            }

            base.UpdatePropertiesFromModel();
        }

        /// <summary>
        ///   Applies the settings for this sheet item to the plot locally in preparation for loading a new plot into the view.
        /// </summary>
        /// <param name="plot">A reference to the plot control to set.</param>
        protected internal override void ApplyPlotSettings(PlotControl plot)
        {
            plot.PlotType = PlotType.Radar;
            var radarPlot = plot.PlotSurface.PlotLayer as RadarPlot;
            radarPlot.IsComputeEngineVisible = IsSheetItemDisplayed;
            radarPlot.AnalysisId = DataSetID;
            radarPlot.InputGateId = InputGateID;
            Statistics.ApplySettings(plot);

            // Origin is truncated to whole plot offsets, e.g. 12.9 becomes 12.
            radarPlot.OffsetX = (int) OriginX;
            radarPlot.OffsetY = (int) OriginY;
            radarPlot.MaxImageSize = ImageSize.AsValue();
            radarPlot.AnimationRate = AnimationRate;
            radarPlot.ColorMode = ColorMode;
            
      		plot.PlotSurface.UpdatePlotSurfaceDisplay(IsUsingBlackBackground, ContentFormat);

            plot.Highlight = HighlightLabels;
            plot.IsRolloverEnabled = IsRolloverHighlightingEnabled;

            var axis = plot.PlotSurface.XAxis1 as LabeledAxis;
            axis.ShowLabels = IsTransformationLabelDisplayed;

            // Title height fits its content only inside a report sheet when the no-wrap user
            // option is on.
            bool fitHeightToContent = Properties.Settings.Default.User_Options_Title_NoWrap_In_ReportSheet && Host as ReportSheetPresenter != null;
            TitleSettings.ApplySettings(plot, fitHeightToContent);

            radarPlot.Zoom = Zoom;

            plot.PlotSurface.ApplyContentTextFormat(ContentFormat, IsUsingBlackBackground);
            plot.PlotSurface.Title.ApplyTitleTextFormat(TitleFormat);
			// Axes are applied before gates because the gate configuration visitor is given the
			// axis list.
			ApplyAxisSettings(radarPlot);
            ApplyGateSettings(plot);

            // The base settings run last, after all radar-specific state is in place.
            base.ApplyPlotSettings(plot);
        }

        private void ApplyAxisSettings(RadarPlot radarPlot)
        {
            // Keyed by measurement name and scale so existing plot axes are reused for matching
            // settings instead of recreated, keeping their live animation state.
            Dictionary<RadarAxisSettings, AxisParameter> unmatchedAxesLookup =
                new Dictionary<RadarAxisSettings, AxisParameter>(radarPlot.AxisParameters.Count,
                                                                 RadarAxisSettings.MeasurementNameAndScaleComparer);

            foreach (AxisParameter axis in radarPlot.AxisParameters)
            {
                // Each plot axis tag must be a RadarAxisSettings set earlier by ApplySettings; two
                // tags with the same measurement and scale would make Add throw.
                unmatchedAxesLookup.Add((RadarAxisSettings)axis.Tag, axis);
            }

            AxisParameter axisParameter;
            foreach (RadarAxisSettings axisSetting in Axes)
            {
                if (unmatchedAxesLookup.ContainsKey(axisSetting))
                {
                    axisParameter = unmatchedAxesLookup[axisSetting];
                    // Removing the match leaves only plot axes with no setting, which are deleted
                    // below.
                    unmatchedAxesLookup.Remove(axisSetting);
                }
                else
                {
                    axisParameter = radarPlot.AddAxisParameter();
                }

                ApplySettings(axisParameter, axisSetting);
            }

            foreach (KeyValuePair<RadarAxisSettings, AxisParameter> unmatchedAxisSetting in unmatchedAxesLookup)
            {
                radarPlot.RemoveAxisParameter(unmatchedAxisSetting.Value);
            }

            unmatchedAxesLookup.Clear();
        }

        public void ApplySettings(AxisParameter axis, RadarAxisSettings settings)
        {
            // The angle is only overwritten when the plot axis or the setting is not animating, or
            // outside interactive mode; otherwise the running animation keeps its current angle.
            if (!axis.IsAnimating || !settings.IsAnimating || Host.InteractionMode != InteractionMode.Interactive)
            {
                // Animation is enabled only in interactive mode, so printing always uses the fixed
                // stored angle.
                axis.IsAnimating = settings.IsAnimating && Host.InteractionMode == InteractionMode.Interactive;
                axis.Angle = settings.Angle;
            }

            axis.Index = settings.Index;
            // The label lookup uses the measurement and scale comparer, so it finds labels for
            // settings built in the last model update.
            axis.Label = AxisLabels[settings];
            axis.Length = settings.Length;
            axis.Range = settings.Range;
            // The tag is what the next pass uses to match this plot axis back to its setting.
            axis.Tag = settings;
            axis.Scale = settings.Scale;

            for (int i = 0; i < settings.Coefficients.Count; i++)
            {
                // Coefficients are copied by index, so the plot axis must have at least as many
                // coefficient slots as the setting.
                axis.Coefficients[i] = settings.Coefficients[i];
            }
        }

        private void ApplyGateSettings(PlotControl plotDisplay)
        {
            var plotGateMapping = new Dictionary<Gate, PlotGate>();
            var constructor = new PlotGateConstructorVisitor(plotDisplay);
            var modifier = new PlotGateConfigurationVisitor(plotGateMapping, Host.InteractionMode, Axes);
            var orphanedGates = new List<PlotGate>();

            foreach (var gate in plotDisplay.PlotSurface.GateLayer.Gates)
            {
                var modelGate = gate.Tag as Gate;

                // Plot gates whose model gate is no longer visible are collected, then removed
                // after the loop so the gate collection is not modified while enumerated.
                if (VisibleGates.Contains(modelGate))
                {
                    plotGateMapping[modelGate] = gate;
                }
                else
                {
                    orphanedGates.Add(gate);
                }
            }

            foreach (var gate in orphanedGates)
            {
                plotDisplay.PlotSurface.GateLayer.RemoveGate(gate);
            }

            // Only visible gates without a plot gate yet are constructed, so existing plot gates
            // keep their identity.
            foreach (var gate in VisibleGates.Where(sourceGate => !plotGateMapping.ContainsKey(sourceGate)))
            {
                gate.Accept(constructor);
                var newGate = constructor.Result;
                plotGateMapping[gate] = newGate;
                plotDisplay.PlotSurface.GateLayer.AddGate(newGate);
            }

            foreach (var gate in VisibleGates)
            {
                // Every visible gate, new or reused, is reconfigured so its plot gate reflects
                // current model and axes.
                gate.Accept(modifier);
            }

            foreach (var message in modifier.Messages)
            {
                // Configuration problems are shown on the view rather than thrown.
                View.AddModelErrorMessage(message);
            }
        }
        #endregion
    }
}
