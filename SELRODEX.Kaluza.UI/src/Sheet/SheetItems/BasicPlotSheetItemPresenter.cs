/*
 * Reads a histogram or scatter plot sheet item into cached display settings, then pushes those
 * settings onto a PlotControl. UpdatePropertiesFromModel sends the item down a histogram path or a
 * bivariate path, which fill axis, title, statistics, compensation, voltage and color settings.
 * ApplyPlotSettings later copies them to the plot layer picked by PlotType, then brings the gate
 * layer into line with the visible gates. The compensation and voltage slider handlers turn the
 * model's after-execute step off for the length of a drag, execute an action for each changed
 * value, and force a synchronization when the drag ends. ColorBandSettings holds the density color
 * bands in a fixed array of twenty entries.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
  /// <summary>
  /// Holds the display state of one plot sheet item. ApplyPlotSettings reads objects that only the
  /// update methods create, such as TitleSettings and Statistics, so an update must have run first.
  /// </summary>
  public class BasicPlotSheetItemPresenter : PlotSheetItemPresenter
  {
    
    #region Fields

    /// <summary>
    /// The time that the current compensation slider interaction started.
    /// </summary>
    private DateTime? CompensationInteractionStart;

    /// <summary>
    /// Tools that SupportsActiveTool accepts for scatter and density plots; unlike the histogram
    /// set it has the two-dimensional shape tools and lacks Linear and Vertical.
    /// </summary>
    private static readonly HashSet<SheetTool> SupportedBivariateTools = new HashSet<SheetTool>
    {
      SheetTool.Selection,
      SheetTool.Annotation,
      SheetTool.Rectangle,
      SheetTool.Polygon,
      SheetTool.Freehand,
      SheetTool.Quadrant,
      SheetTool.Hinged,
      SheetTool.Ellipse,
      SheetTool.ZoomIn,
      SheetTool.ZoomOut,
      SheetTool.PanTool,
      SheetTool.AutoGate,

      SheetTool.BasicLine,
      SheetTool.ArrowLine,
      SheetTool.RectangleFrame,
    };

    /// <summary>
    /// Tools accepted for histograms: Linear and Vertical take the place of the two-dimensional
    /// shape tools of the bivariate set.
    /// </summary>
    private static readonly HashSet<SheetTool> SupportedHistogramTools = new HashSet<SheetTool>
    {
      SheetTool.Selection,
      SheetTool.Annotation,
      SheetTool.Linear,
      SheetTool.Vertical,
      SheetTool.ZoomIn,
      SheetTool.ZoomOut,
      SheetTool.PanTool,
      SheetTool.AutoGate,

      SheetTool.BasicLine,
      SheetTool.ArrowLine,
      SheetTool.RectangleFrame,
    };

    /// <summary>
    /// Flag indicating if a Voltage slider interaction is in-flight, used
    /// to distinguish whether to create a new action or modify the outstanding one.
    /// </summary>
    private bool IsNewVoltageInteraction;

    /// <summary>
    /// The cached X axis label being displayed
    /// </summary>
    private string XAxisLabel;

    /// <summary>
    /// The cached Y axis label being displayed
    /// </summary>
    private string YAxisLabel;

    /// <summary>
    /// The cached grid settings for the axis being displayed
    /// </summary>
    private bool ShowGrid;

    /// <summary>
    /// The cached tick settings for the axis being displayed
    /// </summary>
    private bool ShowTicks;

    /// <summary>
    /// True only while ApplyPlotSettings runs; CompensationValueChanged and VoltageValueChanged
    /// return early while it is set, so a slider value change reported in that window executes no
    /// model action.
    /// </summary>
    private bool ApplyingSettings;

    #endregion Fields

    /// <summary>
    /// The four settings objects are created once here and are then updated in place; the
    /// compensation and voltage objects receive this presenter.
    /// </summary>
    public BasicPlotSheetItemPresenter(ISheetItemHost host, SheetItemNode node)
      : base(host, node)
    {
      ColorBandConfiguration = new ColorBandSettings();
      Compensation = new CompensationSettings(this);
      Voltage = new VoltageSettings(this);
      EventDisplaySettings = new EventDisplayInfoSetting();
    }


    /// <summary>
    /// Used to track active state of detector updates based on Acquisition state.
    /// Forcing an update on changes to Display Voltage Slider setting.
    /// </summary>
    /// <param name="e">EventArgs.</param>
    protected override void OnLinked(EventArgs e)
    {
      base.OnLinked(e);
      // The handler is attached only if the application is in acquisition at link time; OnUnlinked
      // detaches it without checking.
      if (ApplicationState.CurrentState.IsAcquisition)
        ApplicationState.CurrentState.PropertyChanged += ShowVoltageSlidersPropertyChanged;
    }

    /// <summary>
    /// Stoping detector update AcqReview state change handling
    /// </summary>
    /// <param name="e"></param>
    protected override void OnUnlinked(EventArgs e)
    {
      ApplicationState.CurrentState.PropertyChanged -= ShowVoltageSlidersPropertyChanged;
      base.OnUnlinked(e);
    }

    /// <summary>
    /// UI elements need directly updated when the Display Voltage Slider setting changes
    /// </summary>
    /// <param name="sender"> object that generated the event.</param>
    /// <param name="e"> Arguments that propagated with the event.</param>
    private void ShowVoltageSlidersPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Update runs again only when ShowVoltageSliders changes and acquisition is still the
      // current state; other property changes are ignored.
      if ((e.PropertyName == "ShowVoltageSliders") && ApplicationState.CurrentState.IsAcquisition)
        this.Update();
    }


    protected internal override BaseSheetItemView CreateView()
    {
      return PlotSheetItemView.AcquireView();
    }

    protected internal override BaseTool CreateInteractionTool()
    {
      // Interactive mode gets an interaction tool bound to this view, print mode gets no tool, and
      // any other mode throws InvalidOperationException.
      switch (this.Host.InteractionMode)
      {
        case InteractionMode.Interactive:
          return new BasicPlotSheetItemInteractionTool(this.View);
        case InteractionMode.Print:
          return null;
        default:
          throw new InvalidOperationException();
      }
    }

    public override bool SupportsActiveTool
    {
      get
      {
        // The set is chosen by PlotType, so the answer reflects the last model update; density and
        // scatter plots share the bivariate set.
        return PlotType == PlotType.Histogram
            ? SupportedHistogramTools.Contains(this.Host.CurrentSheetToolType)
            : SupportedBivariateTools.Contains(this.Host.CurrentSheetToolType);
      }
    }

    public ColorBandSettings ColorBandConfiguration
    {
      get;
      private set;
    }

    public EventDisplayInfoSetting EventDisplaySettings { get; private set; }

    public PlotColorMode ColorMode { get; private set; }

    public bool ColorEventEnabled { get; private set; }

    public IPlotGateList ColorEventList { get; private set; }

    public bool IsUsingBlackBackground { get; private set; }

    public TextFormat AxisFormat { get; private set; }
    
    public TextFormat ContentFormat { get; private set; }

    public TextFormat TitleFormat { get; private set; }

    public CompensationSettings Compensation { get; private set; }

    internal VoltageSettings Voltage { get; private set; }

    private BaseModel BModel
    {
      // Casts Model on each access, so it throws InvalidCastException if the model is not a
      // BaseModel.
      get { return (BaseModel)Model; }
    }

    /// <summary>
    /// Gets the identifier of the acquisition the event data comes from
    /// </summary>
    public int? DataSetId { get; private set; }

    public bool HighlightLabels { get; private set; }

    public HistogramSettings HistogramConfiguration { get; private set; }

    internal BinScale? HistogramScale
    {
      // Gives the item's Y axis scale when the node holds a HistogramPlotSheetItem and null for
      // any other item; both null branches lead to the same result.
      get { return (this.Node.Item as HistogramPlotSheetItem) != null ? (HistogramPlotSheetItem)Node.Item != null ? (BinScale?)((HistogramPlotSheetItem)Node.Item).YAxisScale : null : null; }
    }

    public int ImageSize { get; private set; }

    public int? InputGateId { get; private set; }

    public bool IsRolloverHighlightingEnabled { get; private set; }

    public PlotType PlotType { get; private set; }

    public StatisticsSettings Statistics { get; private set; }

    public PlotTitleSettings TitleSettings { get; private set; }

    public IPlotGateList VisibleGates
    {
      get
      {
        TransformationPlotSheetItem item = Node.Item as TransformationPlotSheetItem;
        // Null when the node's item is not a TransformationPlotSheetItem.
        return item != null ? item.VisibleGates : null;
      }
    }

    internal AxisSettings XAxisSettings { get; private set; }

    internal AxisSettings YAxisSettings { get; private set; }

    /// <summary>
    /// Collects the data set and input gate IDs, highlight flags, text formats, then the histogram
    /// or bivariate settings, and then event display settings, before the base update runs.
    /// </summary>
    protected override void UpdatePropertiesFromModel()
    {
      // The item must implement IDisplaysGatedEvents, because the next line dereferences the cast
      // result.
      IDisplaysGatedEvents displaysGatedEventsItem = Node.Item as IDisplaysGatedEvents;

      this.DataSetId = displaysGatedEventsItem.DataSetRef.DataSet.EngineID;
      // The input gate's engine ID is resolved against the item's data set reference.
      this.InputGateId = GateEngineIdentifiers.GetCheckedEngineID(displaysGatedEventsItem.InputGate, displaysGatedEventsItem.DataSetRef);

      // Label highlighting and rollover are switched on only in interactive mode, so print output
      // never has them; rollover also needs the Selection tool.
      this.HighlightLabels = this.Host.InteractionMode == InteractionMode.Interactive && Node.Item.IsSelected;
      this.IsRolloverHighlightingEnabled = this.Host.InteractionMode == InteractionMode.Interactive && Host.CurrentSheetToolType == SheetTool.Selection;

      this.AxisFormat = Node.Item.AxisFormat;
      this.TitleFormat = Node.Item.TitleFormat;
      this.ContentFormat = Node.Item.TextFormat;

      HistogramPlotSheetItem histogramItem;
      ScatterPlotSheetItem scatterItem;
      // Histogram is tested first; an item that is neither histogram nor scatter throws, so the
      // event display step below runs only for those two kinds.
      if ((histogramItem = Node.Item as HistogramPlotSheetItem) != null)
        UpdateHistogramSettings(histogramItem);
      else if ((scatterItem = Node.Item as ScatterPlotSheetItem) != null)
        UpdateBivariateSettings(scatterItem);
      else
        throw new InvalidOperationException("Incorrect model entry associated with sheet item");
      TransformationPlotSheetItem transformationPlotItem = Node.Item as TransformationPlotSheetItem;
      if (transformationPlotItem != null)
        EventDisplaySettings.Update(transformationPlotItem);

      base.UpdatePropertiesFromModel();
    }

    /// <summary>
    /// Fills single-axis settings; the Y axis settings and label are cleared, and the Y axis
    /// appearance is held in HistogramConfiguration instead.
    /// </summary>
    public void UpdateHistogramSettings(HistogramPlotSheetItem item)
    {
      PlotType = PlotType.Histogram;

      XAxisSettings = new AxisSettings(item.Axis);
      XAxisLabel = LabelUtilities.GenerateLabel(XAxisSettings, item.Axis.UseCustomLabel, item.Axis.ShowTransformationName, item.Axis.ShowTransformationDescription, item.Axis.ShowTransformationScale);

      YAxisSettings = null;
      YAxisLabel = null;

      // In ApplyPlotSettings, ShowGrid drives the horizontal grid lines and
      // HistogramConfiguration.ShowGridLines drives the vertical ones.
      ShowGrid = item.Axis.ShowGrid;
      ShowTicks = item.Axis.ShowTicks;

      TitleSettings = new PlotTitleSettings(XAxisSettings);
      TitleSettings.Visit(item);

      IsUsingBlackBackground = item.IsHighContrast;
      // The fill follows the input gate color only in Event mode with a color-enabled input gate;
      // for example, Event mode with no input gate falls back to Protocol.DefaultEventColor.
      bool colorHistEvents = item.ColorMode == SELRODEX.Kaluza.Model.ColorMode.Event && item.InputGate != null && item.InputGate.IsColorEnabled;

      Brush pStackedFillBrush = ColorPalette.BrushFromPatternColor(colorHistEvents ? item.InputGate.Color : Protocol.DefaultEventColor);

      // SmoothLevel and Opacity may be null; ApplyPlotSettings then leaves the histogram's
      // FilterWidth and Opacity as they were.
      HistogramConfiguration = new HistogramSettings
      {
        AutoComputeLimits = item.ComputeYAxisMaximum,
        ClipChannels = item.ClipHighLowChannels,
        FillBrush = pStackedFillBrush,
        Maximum = item.YAxisMaximum,
        Minimum = item.YAxisMinimum,
        Scale = item.YAxisScale,
        ShowGridLines = item.ShowGrid,
        ShowLabel = item.ShowYAxisLabel,
        ShowTickMarks = item.ShowTickMarks,
        SmoothData = item.SmoothData,
        ColorMode = item.ColorMode,
        SmoothLevel = item.SmoothLevel,
        Opacity = item.Opacity,
      };

      // Only X axis statistics are passed; the Y axis slot is null.
      Statistics = new StatisticsSettings(item.ShowStatistics, item.Statistics, item.Axis.Statistics, null, item);
      // Compensation is given no axes for a histogram, and voltage is given only the X axis.
      Compensation.Update(null, null);

      Voltage.Update(XAxisSettings, null);

      this.ColorEventEnabled = item.ColorEventEnabled;
      this.ColorEventList = item.ColorEventList;
    }

    public void UpdateBivariateSettings(ScatterPlotSheetItem item)
    {
      // ImageSize is set only on this path and is read only by the density and scatter layers.
      ImageSize = item.ImageSize.AsValue();

      XAxisSettings = new AxisSettings(item.XAxis);
      XAxisLabel = LabelUtilities.GenerateLabel(XAxisSettings, item.XAxis.UseCustomLabel, item.XAxis.ShowTransformationName, item.XAxis.ShowTransformationDescription, item.XAxis.ShowTransformationScale);

      YAxisSettings = new AxisSettings(item.YAxis);
      YAxisLabel = LabelUtilities.GenerateLabel(YAxisSettings, item.YAxis.UseCustomLabel, item.YAxis.ShowTransformationName, item.YAxis.ShowTransformationDescription, item.YAxis.ShowTransformationScale);

      // Grid and tick visibility for both axes come from the X axis alone; ConfigureGrid later
      // receives ShowGrid for both directions.
      ShowGrid = item.XAxis.ShowGrid;
      ShowTicks = item.XAxis.ShowTicks;

      TitleSettings = new PlotTitleSettings(XAxisSettings, YAxisSettings);
      TitleSettings.Visit(item);

      Compensation.Update(XAxisSettings, YAxisSettings);

      Voltage.Update(XAxisSettings, YAxisSettings);

      // Density mode produces a density plot; solid and event modes produce a scatter plot. Any
      // other mode throws before the settings that follow are updated.
      switch (item.ColorMode)
      {
        case SELRODEX.Kaluza.Model.ColorMode.Density:
          PlotType = PlotType.Density;
          // Color bands are refreshed only in density mode, and ColorMode keeps its earlier value.
          ColorBandConfiguration.Update(item);
          break;
        case SELRODEX.Kaluza.Model.ColorMode.Solid:
        case SELRODEX.Kaluza.Model.ColorMode.Event:
          PlotType = PlotType.Scatter;
          // In the scatter modes ColorBandConfiguration keeps its earlier values.
          ColorMode = item.ColorMode.AsPlotColorMode();
          break;
        default:
          throw new NotSupportedException();
      }

      IsUsingBlackBackground = item.IsHighContrast;

      Statistics = new StatisticsSettings(item.ShowStatistics, item.Statistics, item.XAxis.Statistics, item.YAxis.Statistics, item);
      // histogram's disabled here:

      HistogramConfiguration = null;
      
      this.ColorEventEnabled = item.ColorEventEnabled;
      this.ColorEventList = item.ColorEventList;
    }

    /// <summary>
    /// Pushes cached settings onto the plot: surface, title, compensation, voltage, statistics and
    /// text formats first, then the layer for PlotType, then gates, then the base class. Each cast
    /// of PlotLayer throws InvalidCastException unless the plot's layer already matches PlotType.
    /// </summary>
    protected internal override void ApplyPlotSettings(PlotControl plot)
    {
      // The flag is reset in finally, so an exception thrown while applying cannot leave slider
      // callbacks ignored for good.
      ApplyingSettings = true;
      try
      {
        plot.PlotType = PlotType;

        plot.PlotSurface.UpdatePlotSurfaceDisplay(IsUsingBlackBackground, ContentFormat);

        plot.Highlight = HighlightLabels;
        plot.IsRolloverEnabled = IsRolloverHighlightingEnabled;

        // True only when the user option is on and the host is a ReportSheetPresenter.
        bool TitleSetting = Settings.Default.User_Options_Title_NoWrap_In_ReportSheet && (this.Host as ReportSheetPresenter) != null;
        TitleSettings.ApplySettings(plot, TitleSetting);
        // Passes false while a compensation drag is in progress, because
        // CompensationInteractionStart is set then, and true otherwise.
        Compensation.ApplySettings(plot, !CompensationInteractionStart.HasValue);
        Voltage.ApplySettings(plot, true);
        Statistics.ApplySettings(plot);
        Statistics.ApplyACSettings(Node.Item, plot);
        plot.PlotSurface.ApplyContentTextFormat(ContentFormat, IsUsingBlackBackground);
        plot.PlotSurface.Title.ApplyTitleTextFormat(TitleFormat);
        EventDisplaySettings.ApplyDisplayEventInfoSettings(plot);

        switch (this.PlotType)
        {
          case PlotType.Histogram:
            Histogram histogram = (Histogram)plot.PlotSurface.PlotLayer;

            histogram.AnalysisId = this.DataSetId;
            histogram.InputGateId = this.InputGateId;
            // Compute engine visibility follows whether this sheet item is currently displayed.
            histogram.IsComputeEngineVisible = this.IsSheetItemDisplayed;

            // Only the X axis parameter is configured; the Y axis gets its text format directly on
            // the next line.
            this.ConfigureAxis(BivariateAxis.X, histogram.AxisParameters[0]);

            plot.PlotSurface.YAxis1.ApplyAxisTextFormat(AxisFormat);

            histogram.AxisScale = HistogramConfiguration.Scale;
            histogram.AutoScale = HistogramConfiguration.AutoComputeLimits;
            histogram.ScaleMaximum = HistogramConfiguration.Maximum;
            histogram.ClipChannels = HistogramConfiguration.ClipChannels;
            histogram.Smooth = HistogramConfiguration.SmoothData;
            // A null SmoothLevel or Opacity leaves the histogram's current value in place.
            if (HistogramConfiguration.SmoothLevel != null)
            {
              histogram.FilterWidth = HistogramConfiguration.SmoothLevel.Value;
            }
            if (HistogramConfiguration.Opacity != null)
            {
              histogram.Opacity = HistogramConfiguration.Opacity.Value;
            }

            ScaledAxis histogramYAxis = (ScaledAxis)plot.PlotSurface.YAxis1;
            histogramYAxis.ShowLabels = HistogramConfiguration.ShowLabel;
            histogramYAxis.Line.ShowTicks = HistogramConfiguration.ShowTickMarks;

            ConfigureGrid(plot, this.ShowGrid, HistogramConfiguration.ShowGridLines);

            histogram.Fill = HistogramConfiguration.FillBrush;
            histogram.ColorMode = HistogramConfiguration.ColorMode;
            histogram.ColorEventEnabled = this.ColorEventEnabled;
            // When color events are on, ColorEventList is copied into a new list on each apply and
            // is enumerated without a null check, so it must be set.
            if (histogram.ColorEventEnabled)
            {
              List<Gate> list = new List<Gate>();
              foreach (Gate list_gate in this.ColorEventList)
                list.Add(list_gate);
              histogram.DisabledGatesList = list;
            }
            break;

          case PlotType.Density:
            DensityPlot density = (DensityPlot)plot.PlotSurface.PlotLayer;

            density.AnalysisId = this.DataSetId;
            density.InputGateId = this.InputGateId;
            density.IsComputeEngineVisible = this.IsSheetItemDisplayed;
            density.MaxImageSize = this.ImageSize;

            ConfigureAxis(BivariateAxis.X, density.AxisParameters[0]);
            ConfigureAxis(BivariateAxis.Y, density.AxisParameters[1]);

            // Both grid directions follow the X axis ShowGrid setting.
            ConfigureGrid(plot, this.ShowGrid, this.ShowGrid);
            ColorBandConfiguration.ApplyColorBandSettings(density);
            break;

          case PlotType.Scatter:
            ScatterPlot scatter = (ScatterPlot)plot.PlotSurface.PlotLayer;

            scatter.AnalysisId = this.DataSetId;
            scatter.InputGateId = this.InputGateId;
            scatter.IsComputeEngineVisible = this.IsSheetItemDisplayed;
            scatter.MaxImageSize = this.ImageSize;

            ConfigureAxis(BivariateAxis.X, scatter.AxisParameters[0]);
            ConfigureAxis(BivariateAxis.Y, scatter.AxisParameters[1]);

            ConfigureGrid(plot, this.ShowGrid, this.ShowGrid);

            scatter.ColorMode = this.ColorMode;

            scatter.ColorEventEnabled = this.ColorEventEnabled;

            if (scatter.ColorEventEnabled)
            {
              List<Gate> list = new List<Gate>();
              foreach (Gate _gate in this.ColorEventList)
                list.Add(_gate);
              scatter.DisabledGatesList = list;
            }

            break;

          default:
            // Thrown for any PlotType value other than Histogram, Density or Scatter.
            throw new InvalidOperationException();
        }

        ApplyGateSettings(plot);

        base.ApplyPlotSettings(plot);
      }
      finally
      {
        ApplyingSettings = false;
      }
    }

    /// <summary>
    /// Copies one axis's label, index, scale and range into the layer's axis parameter, then styles
    /// the matching axis on View.PlotDisplay. The Y branch needs YAxisSettings, which only the
    /// bivariate update sets.
    /// </summary>
    private void ConfigureAxis(BivariateAxis axis, AxisParameter axisParameter)
    {
      AxisSettings settings;
      if (axis == BivariateAxis.X)
      {
        settings = this.XAxisSettings;
        axisParameter.Label = this.XAxisLabel;
      }
      else
      {
        settings = this.YAxisSettings;
        axisParameter.Label = this.YAxisLabel;
      }

      axisParameter.Index = settings.Index;
      settings.ConfigureAxisScaleAndRangeForDataSet(axisParameter, this.DataSet);

      ScaledAxis plotAxis = (ScaledAxis)(axis == BivariateAxis.X ? View.PlotDisplay.PlotSurface.XAxis1 : View.PlotDisplay.PlotSurface.YAxis1);
      // Labels show when the axis is not configured, or when it is configured with a non-empty
      // label; a configured axis with an empty label hides them.
      plotAxis.ShowLabels = !settings.IsConfigured || !string.IsNullOrEmpty(axisParameter.Label);
      plotAxis.Tag = settings;
      if (settings.IsConfigured)
      {
        plotAxis.ApplyAxisTextFormat(AxisFormat);

        plotAxis.Line.ShowTicks = ShowTicks;
      }
      else
      {
        // An unconfigured axis gets a null text format and no ticks, whatever ShowTicks holds.
        plotAxis.ApplyAxisTextFormat(null);

        plotAxis.Line.ShowTicks = false;
      }
    }

    private static void ConfigureGrid(PlotControl plotDisplay, bool xEnabled, bool yEnabled)
    {
      // The grid is on if either direction is on; for example (true, false) gives coarse
      // horizontal lines and no vertical lines.
      plotDisplay.PlotSurface.ShowGrid = xEnabled || yEnabled;
      plotDisplay.PlotSurface.GridLayer.HorizontalGridType = xEnabled ? PlotGridType.Coarse : PlotGridType.None;
      plotDisplay.PlotSurface.GridLayer.VerticalGridType = yEnabled ? PlotGridType.Coarse : PlotGridType.None;
    }

    /// <summary>
    /// Reconciles the gate layer with VisibleGates. Plot gates whose tagged model gate is no longer
    /// visible are removed, missing ones are built and added, and every visible gate is then
    /// configured through the mapping; configuration messages are shown on the view.
    /// </summary>
    private void ApplyGateSettings(PlotControl plotDisplay)
    {
      Dictionary<Gate, PlotGate> plotGateMapping = new Dictionary<Gate, PlotGate>();

      PlotGateConstructorVisitor constructorVisitor = new PlotGateConstructorVisitor(plotDisplay);
      PlotGateConfigurationVisitor configurationVisitor = new PlotGateConfigurationVisitor(plotGateMapping, this.Host.InteractionMode, this.XAxisSettings, this.YAxisSettings);

      List<PlotGate> plotGatesNotInModel = new List<PlotGate>();

      // Removal waits for a second loop, so the Gates collection is not changed while it is being
      // enumerated.
      foreach (PlotGate plotGate in plotDisplay.PlotSurface.GateLayer.Gates)
      {
        // A plot gate whose Tag is not a Gate yields null here and is removed unless VisibleGates
        // reports containing null.
        Gate gate = plotGate.Tag as Gate;
        if (this.VisibleGates.Contains(gate))
          plotGateMapping[gate] = plotGate;
        else
          plotGatesNotInModel.Add(plotGate);
      }

      foreach (PlotGate plotGate in plotGatesNotInModel)
        plotDisplay.PlotSurface.GateLayer.RemoveGate(plotGate);

      // Only gates without a plot gate are built; filling the mapping inside the loop changes no
      // enumerated collection, since Where iterates VisibleGates.
      foreach (Gate gate in this.VisibleGates.Where(sourceGate => !plotGateMapping.ContainsKey(sourceGate)))
      {
        gate.Accept(constructorVisitor);
        // The constructor visitor is reused, and its Result holds the plot gate for the gate just
        // visited.
        PlotGate plotGate = constructorVisitor.Result;
        plotGateMapping[gate] = plotGate;
        plotDisplay.PlotSurface.GateLayer.AddGate(plotGate);
      }

      // Every visible gate, new or reused, is configured using the mapping, the interaction mode
      // and both axis settings.
      foreach (Gate gate in this.VisibleGates)
        gate.Accept(configurationVisitor);

      foreach (KaluzaMessage message in configurationVisitor.Messages)
        this.View.AddModelErrorMessage(message);
    }

    /// <summary>
    /// Turns off the model's after-execute step and records the start time, which each generated
    /// compensation action receives and which makes ApplyPlotSettings pass false for compensation.
    /// </summary>
    public void StartCompensationSliderInteraction()
    {
      BModel.ShouldPerformAfterExecute = false;
      CompensationInteractionStart = DateTime.Now;
    }

    public void FinishCompensationSliderInteraction()
    {
      // After-execute is turned back on before one synchronization of the protocol owner's
      // worklist runs and linked compensation is updated.
      BModel.ShouldPerformAfterExecute = true;
      Model.Execute(new ForceSynchronization(new WorklistModelSelection(Compensation.XDetector.Protocol.Owner)));
      LinkedCompensation.Update(Compensation.XDetector.Protocol.Owner);

      // Cleared before the settings are applied again, so compensation is applied as it is outside
      // a drag.
      CompensationInteractionStart = null;
      Compensation.ApplySettings(View.PlotDisplay, true);
    }

    public void CompensationValueChanged(BivariateAxis axis, double newSpillover)
    {
      // Ignores changes reported while settings are being applied, while the sliders are hidden,
      // and when the new spillover is close to the current one by DoubleUtilities.AreClose.
      if (ApplyingSettings)
        return;
      if (!Compensation.ShowCompensationSliders)
        return;

      double currentSpillover = axis == BivariateAxis.X ? Compensation.SpilloverX : Compensation.SpilloverY;
      if (DoubleUtilities.AreClose(newSpillover, currentSpillover))
        return;

      // The start time, null outside a drag, goes to GenerateAction.
      Model.Execute(Compensation.GenerateAction(axis, newSpillover, CompensationInteractionStart));
    }

    internal void StartVoltageSliderInteraction()
    {
      BModel.ShouldPerformAfterExecute = false;
      // Marks the next voltage action as the first of this interaction.
      IsNewVoltageInteraction = true;
    }

    public void VoltageValueChanged(BivariateAxis axis, int newVoltage)
    {
      if (ApplyingSettings)
        return;

      if (!Voltage.ShowVoltageSliders)
        return;

      int currentVoltage = axis == BivariateAxis.X ? Voltage.X.Value : Voltage.Y.Value;
      // Voltages are compared as exact integers; an equal value executes nothing.
      if (newVoltage == currentVoltage)
        return;

      // The flag is passed and then cleared, so within one drag three changes pass true, false,
      // false.
      this.Model.Execute(Voltage.GenerateAction(axis, newVoltage, this.IsNewVoltageInteraction));
      this.IsNewVoltageInteraction = false;
    }

    /// <summary>
    /// Follows FinishCompensationSliderInteraction, but uses the X detector's protocol owner and
    /// updates linked detector settings; IsNewVoltageInteraction is set again only by
    /// StartVoltageSliderInteraction.
    /// </summary>
    internal void FinishVoltageSliderInteraction()
    {
      BModel.ShouldPerformAfterExecute = true;
      Model.Execute(new ForceSynchronization(new WorklistModelSelection(Voltage.X.Detector.Protocol.Owner)));
      LinkedDetectorSettings.Update(Voltage.X.Detector.Protocol.Owner);

      Voltage.ApplySettings(View.PlotDisplay, true);
    }
  }

  /// <summary>
  /// Holds density plot color bands in a fixed array; Update fills the leading entries from the
  /// item, and ApplyColorBandSettings copies NumberOfColorBand of them to a DensityPlot.
  /// </summary>
  public class ColorBandSettings
  {
    private const int Fixed_Band_Count = 20;
    private const int Default_Band_Count = 5;

    public ColorBandSettings()
    {
      AutoComputeBands = true;
      // Twenty entries are allocated, so band counts up to twenty fit in the array.
      ColorBands = new DataBand[Fixed_Band_Count];
      for (int i = 0; i < Fixed_Band_Count; i++)
      {
        ColorBands[i] = new DataBand();
      }
    }

    public bool AutoComputeBands { get; set; }

    public IList<DataBand> ColorBands { get; private set; }

    public DensityImageMode DisplayMode { get; set; }

    public bool ShowContours { get; set; }

    public int NumberOfColorBand { get; set; }

    public void Update(ScatterPlotSheetItem item)
    {
      AutoComputeBands = item.ComputeColorBands;
      NumberOfColorBand = item.ColorBandNum;
      DisplayMode = item.EventDisplayMode.AsDensityImageMode();
      ShowContours = item.ShowContours;

      // Above five bands, colors and thresholds come from the item's generator methods, into
      // arrays sized to the count; for example eight bands fill eight entries from GenerateColor
      // and GenerateRange.
      if (NumberOfColorBand > Default_Band_Count)
      {
        ColorPattern[] colorSelect = new ColorPattern[NumberOfColorBand];
        int[] thresholdSelect = new int[NumberOfColorBand];
        item.GenerateColor(ref colorSelect);
        item.GenerateRange(ref thresholdSelect);
        for (int i = 0; i < NumberOfColorBand; i++)
        {
          ColorBands[i].Color = colorSelect[i].Color;
          ColorBands[i].Threshold = (double)thresholdSelect[i];
        }
        return;
      }

      // With five or fewer bands all five default entries are copied whatever the count; for
      // example three bands still copy five entries, and Apply uses three of them.
      for (int i = 0; i < Default_Band_Count; i++)
      {
        ColorBands[i].Color = item.ColorBands[i].Color.Color;
        ColorBands[i].Threshold = (double)(item.ColorBands[i].Threshold);
      }
    }

    public void ApplyColorBandSettings(DensityPlot density)
    {
      density.AutoBand = this.AutoComputeBands;
      // Only the first NumberOfColorBand entries are copied, so density.DataBands must hold at
      // least that many.
      for (int i = 0; i < NumberOfColorBand; i++)
      {
        density.DataBands[i].Color = this.ColorBands[i].Color;
        density.DataBands[i].Threshold = (this.ColorBands[i].Threshold);
      }
      density.NumberOfColorBands = NumberOfColorBand;
      density.ImageMode = this.DisplayMode;
      density.ShowContours = ShowContours;
    }
  }
}
