/*
 * Provides plot layers that are backed by a compute engine analysis. ComputedPlot keeps a
 * compute-engine-visible flag and an export flag in private fields. When bindings are initialized,
 * it binds both flags two-way to its statistics plot and gate layer. Its static helpers look up,
 * create and delete analyses, plots, gates and statistics in the current engine, and they return
 * null or false when a piece is missing. SimpleComputedPlot adds an analysis id, a read-only plot
 * id and an input gate id. It registers with ComputeEngineDataManager, creates its engine plot and
 * base gate in UpdateComputeEngineDefinitions, and deletes them when the analysis id changes or on
 * dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot {
  public class ComputedPlot : PlotLayer {
    /// <summary>
    /// The validate callback accepts false at any time, but accepts true only while
    /// KaluzaComputeEngine.Current is set. Setting true with no engine is therefore rejected by the
    /// property system before the changed callback runs.
    /// </summary>
    public static readonly DependencyProperty IsComputeEngineVisibleProperty = DependencyProperty.Register(
      nameof(IsComputeEngineVisible),
      typeof(bool),
      typeof(ComputedPlot),
      new FrameworkPropertyMetadata(false, new PropertyChangedCallback(IsComputeEngineVisiblePropertyChangedCallback)),
      (value) => (!(bool)value || KaluzaComputeEngine.Current != null));

    public static readonly DependencyProperty IsExportProperty = DependencyProperty.Register(
      nameof(IsExport),
      typeof(bool),
      typeof(ComputedPlot),
      new FrameworkPropertyMetadata(false, new PropertyChangedCallback(IsExportPropertyChangedCallback)));

    /// <summary>
    /// Mirrors the dependency property so the getter avoids GetValue. It is written only by the
    /// changed callback, so bindings and SetValue calls keep it in step.
    /// </summary>
    private bool _IsComputeEngineVisible;
    public bool IsComputeEngineVisible {
      get { return _IsComputeEngineVisible; }
      set {
        SetValue(IsComputeEngineVisibleProperty, value);
      }
    }
    /// <summary>
    /// The field is updated at once, but the visibility refresh is queued on the dispatcher. The
    /// condition is checked when the action runs, so it sees the export and UI flags as they are
    /// then, not at the moment of the change.
    /// </summary>
    private static void IsComputeEngineVisiblePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
      var plot = (ComputedPlot)d;
      plot._IsComputeEngineVisible = (bool)eventArgs.NewValue;
      plot.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
        if (!plot.IsExport && plot.IsUserInterfaceVisible) {
          plot.OnVisibleChanged();
        }
      }));
    }

    private bool _IsExport;
    public bool IsExport {
      get { return _IsExport; }
      set { SetValue(IsExportProperty, value); }
    }
    /// <summary>
    /// The refresh runs when the engine view is hidden or the UI is hidden. For example, with both
    /// visible, toggling IsExport stores the value but queues no OnVisibleChanged call.
    /// </summary>
    private static void IsExportPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
      var plot = (ComputedPlot)d;
      plot._IsExport = (bool)eventArgs.NewValue;
      plot.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
        if (!plot.IsComputeEngineVisible || !plot.IsUserInterfaceVisible) {
          plot.OnVisibleChanged();
        }
      }));
    }

    /// <summary>
    /// Checks both arguments before the surface builds the plot with a fresh Grid and a fresh
    /// GateLayer.
    /// </summary>
    internal static void ConstructPlot(PlotSurface plotSurface, ComputedPlot plot) {
      if (plotSurface == null) {
        throw new ArgumentNullException(nameof(plotSurface));
      }
      if (plot == null) {
        throw new ArgumentNullException(nameof(plot));
      }
      plotSurface.ConstructPlot(new Grid(), plot, new GateLayer());
    }

    /// <summary>
    /// These layer accessors forward to Parent and yield null while the plot is unattached. The
    /// Legend setter throws instead.
    /// </summary>
    internal GateLayer GateLayer {
      get {
        if (Parent == null) {
          return null;
        }
        return Parent.GateLayer;
      }
    }

    internal PlotIndicatorLayer IndicatorLayer {
      get {
        if (Parent == null) {
          return null;
        }
        return Parent.IndicatorLayer;
      }
    }

    internal Legend Legend {
      get {
        if (Parent == null) {
          return null;
        }
        return Parent.Legend;
      }
      set {
        if (Parent == null) {
          throw new InvalidOperationException();
        }
        Parent.Legend = value;
      }
    }

    internal Grid GridLayer {
      get {
        if (Parent == null) {
          return null;
        }
        return Parent.GridLayer;
      }
    }

    /// <summary>
    /// Parent is dereferenced without a check, so bindings must only be initialized once the plot
    /// is attached. Each child gets the current flag value before its two-way binding is made, so
    /// both ends start equal.
    /// </summary>
    internal override void InitializeBindings() {
      base.InitializeBindings();

      Visibility = (Parent.ShowPlot)
        ? Visibility.Visible
        : Visibility.Collapsed;
      this.BindTwoWay(
        VisibilityProperty,
        Parent,
        PlotSurface.ShowPlotProperty.Name,
        new BooleanToVisibilityConverter());

      var statisticsPlot = StatisticsPlot;
      if (statisticsPlot != null) {
        statisticsPlot.IsComputeEngineVisible = IsComputeEngineVisible;
        statisticsPlot.BindTwoWay(
          StatisticsPlot.IsComputeEngineVisibleProperty,
          this,
          IsComputeEngineVisibleProperty.Name);

        statisticsPlot.IsExport = IsExport;
        statisticsPlot.BindTwoWay(
          StatisticsPlot.IsExportProperty,
          this,
          IsExportProperty.Name);
      }

      var gateLayer = GateLayer;
      if (gateLayer != null) {
        gateLayer.IsComputeEngineVisible = IsComputeEngineVisible;
        gateLayer.BindTwoWay(
          GateLayer.IsComputeEngineVisibleProperty,
          this,
          IsComputeEngineVisibleProperty.Name);

        gateLayer.IsExport = IsExport;
        gateLayer.BindTwoWay(
          GateLayer.IsExportProperty,
          this,
          IsExportProperty.Name);
      }
    }

    /// <summary>
    /// After the bindings are removed, the child flags are forced back to false so a detached
    /// statistics plot or gate layer does not keep this plot's state.
    /// </summary>
    internal override void ClearBindings() {
      base.ClearBindings();

      var statisticsPlot = StatisticsPlot;
      if (statisticsPlot != null) {
        BindingOperations.ClearBinding(
          statisticsPlot,
          StatisticsPlot.IsComputeEngineVisibleProperty);
        statisticsPlot.IsComputeEngineVisible = false;

        BindingOperations.ClearBinding(
          statisticsPlot,
          StatisticsPlot.IsExportProperty);
        statisticsPlot.IsExport = false;
      }

      var gateLayer = GateLayer;
      if (gateLayer != null) {
        BindingOperations.ClearBinding(
          gateLayer,
          GateLayer.IsComputeEngineVisibleProperty);
        gateLayer.IsComputeEngineVisible = false;

        BindingOperations.ClearBinding(
          gateLayer,
          GateLayer.IsExportProperty);
        gateLayer.IsExport = false;
      }
    }

    /// <summary>
    /// Seeds the mirror fields from the registered defaults, because the changed callbacks fire
    /// only on an actual change.
    /// </summary>
    public ComputedPlot() {
      _IsComputeEngineVisible = (bool)GetValue(IsComputeEngineVisibleProperty);
      _IsExport = (bool)GetValue(IsExportProperty);
    }

    /// <summary>
    /// Resetting both flags goes through SetValue, which fires the callbacks and queues their
    /// dispatcher actions. False always passes the visibility validation, even with no engine.
    /// </summary>
    protected override void Dispose(bool disposing) {
      base.Dispose(disposing);
      if (!disposing) {
        return;
      }
      IsExport = false;
      IsComputeEngineVisible = false;
    }

    /// <summary>
    /// Short-circuits, so a missing engine or a null id gives false before any lookup.
    /// </summary>
    internal static bool IsAnalysis(int? analysisId) {
      return (KaluzaComputeEngine.Current != null
        && analysisId != null
        && KaluzaComputeEngine.Current.Analyses.Contains((int)analysisId));
    }

    /// <summary>
    /// Most helpers below build on this lookup. Each of them returns null or false whenever the
    /// engine, the analysis or the id is missing.
    /// </summary>
    internal static IComputeEngineAnalysis GetAnalysis(int? analysisId) {
      return (KaluzaComputeEngine.Current != null
        && analysisId != null
        && KaluzaComputeEngine.Current.Analyses.Contains((int)analysisId))
        ? KaluzaComputeEngine.Current.Analyses[(int)analysisId]
        : null;
    }

    /// <summary>
    /// Accepts indices from 0 up to ParameterCount minus one. With 4 parameters, indices 0 to 3
    /// pass, while 4, -1 and null fail.
    /// </summary>
    internal static bool IsValidParameterIndex(int? analysisId, int? parameterIndex) {
      var analysis = GetAnalysis(analysisId);
      return (analysis != null
        && parameterIndex != null
        && 0 <= parameterIndex
        && parameterIndex < analysis.DataSet.ParameterCount);
    }

    /// <summary>
    /// Falls back to PlotConstants.DefaultEventColor when the analysis cannot be found.
    /// </summary>
    internal static int GetDefaultEventColor(int? analysisId) {
      var analysis = GetAnalysis(analysisId);
      return ((analysis != null)
        ? analysis.Protocol.DefaultEventColor
        : PlotConstants.DefaultEventColor);
    }

    internal static bool SetComputeEnginePlotGate(int? analysisId, int? plotId, int? gateId) {
      return SetComputeEnginePlotGate(GetPlot(analysisId, plotId), gateId);
    }
    /// <summary>
    /// The gate is checked against the plot's own analysis, not a caller-supplied one. The method
    /// returns true only if SetBaseGate completes. Kaluza exceptions are swallowed and yield false;
    /// any other exception propagates.
    /// </summary>
    internal static bool SetComputeEnginePlotGate(IComputeEnginePlot plot, int? gateId) {
      if (plot != null && IsValidGateId(plot.Protocol.Analysis.Id, gateId)) {
        try {
          plot.SetBaseGate((int)gateId);
          return true;
        } catch (Exception ex) {
          if (!KaluzaException.IsKaluzaException(ex)) {
            throw;
          }
        }
      }
      return false;
    }

    internal static IComputeEngineStatistics GetStatistics(int? analysisId, int? statId) {
      IComputeEngineAnalysis analysis;
      return ((analysis = GetAnalysis(analysisId)) != null
        && statId != null
        && analysis.Protocol.Statistics.Contains((int)statId))
        ? analysis.Protocol.Statistics[(int)statId]
        : null;
    }

    /// <summary>
    /// Yields null when no analysis matches, so callers must check the result.
    /// </summary>
    public static IComputeEngineStatistics CreateStatistics(int? analysisId) {
      IComputeEngineAnalysis analysis;
      return ((analysis = GetAnalysis(analysisId)) != null)
        ? analysis.Protocol.CreateStatistics()
        : null;
    }

    /// <summary>
    /// Returns the result of Remove. An exception that maps to a KaluzaException is logged and
    /// yields false; anything else is rethrown. DeletePlot and DeleteGate follow the same pattern.
    /// </summary>
    public static bool DeleteStatistics(int? analysisId, int? statId) {
      IComputeEngineAnalysis analysis;
      if ((analysis = GetAnalysis(analysisId)) != null && statId != null) {
        try {
          return analysis.Protocol.Statistics.Remove((int)statId);
        } catch (Exception ex) {
          var kaluzaException = KaluzaException.GetKaluzaExceptionFromGenericException(ex);
          if (kaluzaException == null) {
            throw;
          }
          ExceptionLoggerUtilities.AppendExceptionToLogFile(kaluzaException);
        }
      }
      return false;
    }

    internal static bool IsPlot(int? analysisId, int? plotId) {
      IComputeEngineAnalysis analysis;
      return ((analysis = GetAnalysis(analysisId)) != null
        && plotId != null
        && analysis.Protocol.Plots.Contains((int)plotId));
    }

    internal static IComputeEnginePlot GetPlot(int? analysisId, int? plotId) {
      IComputeEngineAnalysis analysis;
      return ((analysis = GetAnalysis(analysisId)) != null
        && plotId != null
        && analysis.Protocol.Plots.Contains((int)plotId))
        ? analysis.Protocol.Plots[(int)plotId]
        : null;
    }

    internal static IComputeEnginePlot CreatePlot(int? analysisId, ComputeEnginePlotType plotType, int size) {
      IComputeEngineAnalysis analysis;
      return ((analysis = GetAnalysis(analysisId)) != null)
        ? analysis.Protocol.CreatePlot(plotType, size)
        : null;
    }

    internal static bool DeletePlot(int? analysisId, int? plotId) {
      IComputeEngineAnalysis analysis;
      if ((analysis = GetAnalysis(analysisId)) != null && plotId != null) {
        try {
          return analysis.Protocol.Plots.Remove((int)plotId);
        } catch (Exception ex) {
          var kaluzaException = KaluzaException.GetKaluzaExceptionFromGenericException(ex);
          if (kaluzaException == null) {
            throw;
          }
          ExceptionLoggerUtilities.AppendExceptionToLogFile(kaluzaException);
        }
      }
      return false;
    }

    /// <summary>
    /// Ungated counts as valid for any existing analysis without a lookup in Gates. GetGate, by
    /// contrast, returns null for it unless Gates contains that id.
    /// </summary>
    internal static bool IsValidGateId(int? analysisId, int? gateId) {
      if (gateId == null) {
        return false;
      }
      var analysis = GetAnalysis(analysisId);
      return (analysis != null
        && (gateId == ComputeEngineConstants.Ungated
          || analysis.Protocol.Gates.Contains((int)gateId)));
    }

    internal static IComputeEngineGate GetGate(int? analysisId, int? gateId) {
      IComputeEngineAnalysis analysis;
      return ((analysis = GetAnalysis(analysisId)) != null
        && gateId != null
        && analysis.Protocol.Gates.Contains((int)gateId))
        ? analysis.Protocol.Gates[(int)gateId]
        : null;
    }

    internal static IComputeEngineGate CreateGate(int? analysisId, ComputeEngineGateType gateType, bool isMarker) {
      IComputeEngineAnalysis analysis;
      return ((analysis = GetAnalysis(analysisId)) != null)
        ? analysis.Protocol.CreateGate(gateType, isMarker)
        : null;
    }

    internal static bool DeleteGate(int? analysisId, int? gateId) {
      IComputeEngineAnalysis analysis;
      if ((analysis = GetAnalysis(analysisId)) != null && gateId != null) {
        try {
          return analysis.Protocol.Gates.Remove((int)gateId);
        } catch (Exception ex) {
          var kaluzaException = KaluzaException.GetKaluzaExceptionFromGenericException(ex);
          if (kaluzaException == null) {
            throw;
          }
          ExceptionLoggerUtilities.AppendExceptionToLogFile(kaluzaException);
        }
      }
      return false;
    }

    /// <summary>
    /// Base defaults: the update reports success and the delete does nothing. Derived plots
    /// override both.
    /// </summary>
    public virtual bool UpdateComputeEngineDefinitions() {
      return true;
    }

    public virtual void DeleteComputeEngineDefinitions() {
    }

    /// <summary>
    /// Any point inside the measured rectangle hits this layer, even where nothing is drawn. With a
    /// width of 200, x = 199.5 hits here, while x = 200 falls through to the base test.
    /// </summary>
    protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters) {
      var hitPoint = hitTestParameters.HitPoint;
      if (0 <= hitPoint.X && hitPoint.X < MeasuredSize.Width &&
          0 <= hitPoint.Y && hitPoint.Y < MeasuredSize.Height) {
        return new PointHitTestResult(this, hitPoint);
      }
      return base.HitTestCore(hitTestParameters);
    }

    /// <summary>
    /// The visitor walks this layer through Accept, reading values via StatisticsPlot, and then
    /// produces the string table.
    /// </summary>
    public override string[,] Export(bool includeHeaders) {
      var visitor = new ExportStatisticsValuesVisitor(StatisticsPlot, includeHeaders);
      Accept(visitor);
      return visitor.GetExportData();
    }
    /// <summary>
    /// After base handling, all measures are invalidated so the layout reflects the new visibility.
    /// </summary>
    protected override void OnVisibleChanged(EventArgs e) {
      base.OnVisibleChanged(e);
      InvalidateAllMeasures();
    }

    public override void Invalidate() {
      base.Invalidate();
    }
  }

  /// <summary>
  /// Owns at most one engine plot, identified by AnalysisId and PlotId, and feeds it the input gate
  /// as its base gate. It receives data callbacks and errors as an IComputeEngineDataHost.
  /// </summary>
  public class SimpleComputedPlot : ComputedPlot, IComputeEngineDataHost {
    public static readonly DependencyProperty AnalysisIdProperty = DependencyProperty.Register(
      "AnalysisId",
      typeof(int?),
      typeof(SimpleComputedPlot),
      new FrameworkPropertyMetadata(null, new PropertyChangedCallback(AnalysisIdPropertyChangedCallback)));

    private int? _AnalysisId;
    public int? AnalysisId {
      get { return _AnalysisId; }
      set { SetValue(AnalysisIdProperty, value); }
    }
    /// <summary>
    /// Deletes the existing definitions before the new id is stored, so Plot still resolves against
    /// the old analysis and the old engine plot is removed. The follow-up reaction is deferred to
    /// the dispatcher and receives the old id.
    /// </summary>
    private static void AnalysisIdPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
      var plot = (SimpleComputedPlot)d;
      plot.DeleteComputeEngineDefinitions();
      plot._AnalysisId = (int?)eventArgs.NewValue;
      plot.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
        plot.OnAnalysisIdChanged((int?)eventArgs.OldValue);
      }));
    }

    /// <summary>
    /// PlotId can only be set by this class. The setter writes the field first and then publishes
    /// it through the read-only key.
    /// </summary>
    private static readonly DependencyPropertyKey PlotIdPropertyKey = DependencyProperty.RegisterReadOnly(
      nameof(PlotId),
      typeof(int?),
      typeof(SimpleComputedPlot),
      new FrameworkPropertyMetadata(null));
    private int? _PlotId;
    public int? PlotId {
      get { return _PlotId; }
      private set {
        _PlotId = value;
        SetValue(PlotIdPropertyKey, PlotId);
      }
    }

    /// <summary>
    /// Defaults to Ungated. Unlike the analysis id callback, this one reacts synchronously.
    /// </summary>
    public static readonly DependencyProperty InputGateIdProperty = DependencyProperty.Register(
      nameof(InputGateId),
      typeof(int?),
      typeof(SimpleComputedPlot),
      new FrameworkPropertyMetadata(ComputeEngineConstants.Ungated, new PropertyChangedCallback(InputGateIdPropertyChangedCallback)));
    private int? _InputGateId;
    public int? InputGateId {
      get { return _InputGateId; }
      set { SetValue(InputGateIdProperty, value); }
    }
    private static void InputGateIdPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
      var plot = (SimpleComputedPlot)d;
      plot._InputGateId = (int?)eventArgs.NewValue;
      plot.OnInputGateIdChanged((int?)eventArgs.OldValue);
    }

    /// <summary>
    /// Collects errors reported through OnComputeEngineUnhandledError. HasErrors and Errors read
    /// from it, and ClearErrors empties it.
    /// </summary>
    private readonly PlotErrorContainer _ErrorContainer;

    /// <summary>
    /// Registration with ComputeEngineDataManager happens in the constructor and is undone in
    /// Dispose.
    /// </summary>
    public SimpleComputedPlot() {
      _ErrorContainer = new PlotErrorContainer();
      _AnalysisId = (int?)GetValue(AnalysisIdProperty);
      _InputGateId = (int?)GetValue(InputGateIdProperty);
      ComputeEngineDataManager.Add(this);
    }

    /// <summary>
    /// The base disposal resets the flags first. Then the engine plot is deleted and the host is
    /// unregistered.
    /// </summary>
    protected override void Dispose(bool disposing) {
      base.Dispose(disposing);
      if (!disposing) {
        return;
      }
      DeleteComputeEngineDefinitions();
      ComputeEngineDataManager.Remove(this);
    }

    internal IComputeEngineAnalysis Analysis {
      get {
        return GetAnalysis(AnalysisId);
      }
    }

    /// <summary>
    /// Returns an empty string rather than null while the plot is unattached.
    /// </summary>
    internal string DataSetName {
      get { 
        if (Parent == null) {
          return string.Empty;
        }
        return Parent.Title.DataSet.Text;
      }
    }

    internal IComputeEnginePlot Plot {
      get {
        return GetPlot(AnalysisId, PlotId);
      }
    }

    internal bool IsInputGateDefined {
      get {
        return IsValidGateId(AnalysisId, InputGateId);
      }
    }

    /// <summary>
    /// Passes the analysis id on to the statistics plot, copying it before binding, as the base
    /// class does for the flags.
    /// </summary>
    internal override void InitializeBindings() {
      base.InitializeBindings();

      var statisticsPlot = StatisticsPlot;
      if (statisticsPlot == null) {
        return;
      }

      statisticsPlot.AnalysisId = AnalysisId;
      statisticsPlot.BindTwoWay(
        StatisticsPlot.AnalysisIdProperty,
        this,
        AnalysisIdProperty.Name);
    }

    /// <summary>
    /// Nulls the statistics plot's analysis id once it is unbound.
    /// </summary>
    internal override void ClearBindings() {
      base.ClearBindings();

      var statisticsPlot = StatisticsPlot;
      if (statisticsPlot == null) {
        return;
      }
      BindingOperations.ClearBinding(
        statisticsPlot,
        StatisticsPlot.AnalysisIdProperty);
      statisticsPlot.AnalysisId = null;
    }

    public override bool HasErrors {
      get { return _ErrorContainer.HasErrors; }
    }

    public override IEnumerable<KaluzaException> Errors {
      get { return _ErrorContainer.Errors; }
    }

    protected virtual void OnAnalysisIdChanged(int? oldAnalysisId) {
      Invalidate();
      OnChanged();
    }

    protected virtual void OnInputGateIdChanged(int? oldInputGateId) {
      Invalidate();
      OnChanged();
    }

    /// <summary>
    /// The base version throws. UpdateComputeEngineDefinitions calls it whenever the analysis
    /// exists, so derived plots used with an engine must override it.
    /// </summary>
    internal virtual void CreateComputeEnginePlotDefinition() {
      throw new InvalidOperationException();
    }

    internal bool IsValidParameterIndex(int? parameterIndex) {
      return IsValidParameterIndex(AnalysisId, parameterIndex);
    }

    /// <summary>
    /// Returns false when the plot already exists. Otherwise it creates the plot and throws if the
    /// engine returns none. It then records the new id and registers the plot with this host in the
    /// manager.
    /// </summary>
    protected bool CreateComputeEnginePlotDefinition(ComputeEnginePlotType plotType, int size) {
      var plot = GetPlot(AnalysisId, PlotId);
      if (plot != null) {
        return false;
      }
      plot = CreatePlot(AnalysisId, plotType, size);
      if (plot == null) {
        throw new InvalidOperationException();
      }
      PlotId = plot.Id;
      ComputeEngineDataManager.Add(plot, this);
      return true;
    }

    /// <summary>
    /// With a gate id, the outcome is written to Title.IsGateValid. With a null id,
    /// SetComputeEnginePlotGate always gives false, so the title's existing flag is returned
    /// instead. With no Title, the raw outcome is returned.
    /// </summary>
    protected bool UpdateComputeEnginePlotGate() {
      var result = SetComputeEnginePlotGate(AnalysisId, PlotId, InputGateId);
      if (Title != null) {
        if (InputGateId != null) {
          Title.IsGateValid = result;
        } else {
          result = Title.IsGateValid;
        }
      }
      return result;
    }

    public void ClearErrors() {
      _ErrorContainer.Clear(this);
    }

    public virtual void InvalidateData() {
      Invalidate();
      OnChanged();
    }

    /// <summary>
    /// Always false here; this plot never reports a pending asynchronous result.
    /// </summary>
    public bool IsWaittingAsynResult {
      get {
        return false;
      }
    }

    /// <summary>
    /// Needs an existing analysis. It creates the definition if it is missing, then returns whether
    /// the base gate was set.
    /// </summary>
    public override bool UpdateComputeEngineDefinitions() {
      if (base.UpdateComputeEngineDefinitions() && IsAnalysis(AnalysisId)) {
        CreateComputeEnginePlotDefinition();
        return UpdateComputeEnginePlotGate();
      }
      return false;
    }

    /// <summary>
    /// PlotId is cleared even when the engine plot no longer exists. Deletion uses the plot's own
    /// analysis id. The base call is reached only when a plot was found.
    /// </summary>
    public override void DeleteComputeEngineDefinitions() {
      var plot = Plot;
      PlotId = null;
      if (plot == null) {
        return;
      }
      ComputeEngineDataManager.Remove(plot);
      DeletePlot(
        plot.Protocol.Analysis.Id,
        plot.Id);
      base.DeleteComputeEngineDefinitions();
    }

    /// <summary>
    /// No-op hook; derived plots override it to consume fetched data.
    /// </summary>
    public virtual void OnComputeEngineGetDataCompleted(ComputeEngineGetDataCompletedEventArgs e) {
    }

    /// <summary>
    /// Stores the engine error so HasErrors and Errors report it until ClearErrors is called.
    /// </summary>
    public void OnComputeEngineUnhandledError(Exception ex) {
      _ErrorContainer.Add(this, ex);
    }
  }
}
