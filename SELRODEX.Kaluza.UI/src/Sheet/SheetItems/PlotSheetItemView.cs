/*
 * Hosts a plot inside a sheet item and forwards its routed events, commands and mouse input to the
 * current plot interaction tool, doing nothing when no such tool is set. Views come from a static
 * pool: AcquireView pops or builds one, OnLinked attaches command bindings and handlers, and
 * OnUnlinked detaches them and hands the view to ReleaseView, which resets its plot settings and
 * pushes it back. RefreshOverride sizes and configures the plot from the presenter, and plot error
 * events refresh the error adorner from the combined error list.
 */
namespace SELRODEX.Kaluza.UI.Sheet.SheetItems {
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;

  using Kaluza.Core;
  using Plot;

  /// <summary>Interaction logic for PlotSheetItemView.xaml</summary>
  public partial class PlotSheetItemView : BaseSheetItemView {
    /// <summary>
    /// Fixed plot scale used instead of auto-scaling while the presenter is maximized.
    /// </summary>
    private const double Maximized_Scale_Factor = 2.0f;
    /// <summary>
    /// This is only the initial capacity of the stack of idle views; the stack can grow past it.
    /// </summary>
    private const int Default_Pool_Size = 64;
    private const int Max_Pool_Size = 1024;
    /// <summary>
    /// Counts views handed out and not yet released, not the views sitting in the pool.
    /// </summary>
    private static int AllocatedViews = 0;
    static readonly Stack<PlotSheetItemView> AvailableViews = new Stack<PlotSheetItemView>(Default_Pool_Size);


    /// <summary>
    /// Class handlers run for every instance, routing the information plot's formula and row events
    /// to the presenter carried in each event's Tag.
    /// </summary>
    static PlotSheetItemView() {
      EventManager.RegisterClassHandler(typeof (PlotSheetItemView),
                                        InformationPlot.FormulaChangedEvent,
                                        new EventHandler<FormulaChangedEventArgs>(FormulaChanged));
      EventManager.RegisterClassHandler(typeof (PlotSheetItemView),
                                        InformationPlot.RowDeletedEvent,
                                        new EventHandler<RowDeletedEventArgs>(RowDeleted));
    }

    /// <summary>
    /// The constructor is private so instances come only through AcquireView, and these handlers
    /// are added once and stay for the view's whole pooled life.
    /// </summary>
    private PlotSheetItemView() {
      InitializeComponent();
      // Respond to events from the PlotSurface
      AddHandler(Axis.HitAxisEvent, new EventHandler<HitAxisRoutedEventArgs>(PlotAxisHit));
      AddHandler(PlotTitle.HitTitleEvent, new EventHandler<HitTitleRoutedEventArgs>(PlotTitleHit));
      AddHandler(Legend.HitLegendEvent, new EventHandler<HitLegendRoutedEventArgs>(PlotLegendHit));
      AddHandler(PlotLayer.HitPlotEvent, new EventHandler<HitPlotRoutedEventArgs>(PlotSurfaceHit));
      AddHandler(PlotLayer.TrackHandleEvent, new EventHandler<TrackHandleRoutedEventArgs>(TrackPlotItem));
      AddHandler(LogicleAxis.TrackThumbEvent, new EventHandler<TrackThumbRoutedEventArgs>(TrackLogicleThumb));
      AddHandler(PlotControl.PlotErrorEvent, new EventHandler<RoutedEventArgs>(PlotError));
      AddHandler(PlotControl.ResetPlotErrorEvent, new EventHandler<RoutedEventArgs>(ResetPlotError));
      AddHandler(RangeBase.ValueChangedEvent, new RoutedPropertyChangedEventHandler<double>(SliderValueChanged));
      AddHandler(Thumb.DragStartedEvent, new RoutedEventHandler(ThumbDragStarted));
      AddHandler(Thumb.DragCompletedEvent, new RoutedEventHandler(ThumbDragCompleted));
    }


    public new static PlotSheetItemView AcquireView() {
      // The check runs before the increment: with 1024 views out, the call still succeeds and the
      // count becomes 1025, and only the next call throws.
      if (AllocatedViews > Max_Pool_Size) {
        throw new InvalidOperationException();
      }
      AllocatedViews++;
      if (AvailableViews.Count > 0) {
        return AvailableViews.Pop();
      }
      return new PlotSheetItemView();
    }

    /// <summary>
    /// Resets what a plot may have changed, including the maximize transform and title font
    /// overrides, so a reused view starts from defaults.
    /// </summary>
    public new static void ReleaseView(PlotSheetItemView view) {
      if (view == null) {
        throw new ArgumentNullException("view");
      }
      // The counter drops on every call, so each view should be released once per acquisition.
      AllocatedViews--;
      //Remove transform applied by plot at maximize
      view.DisplayContent.ClearValue(LayoutTransformProperty);
      view.ClearValue(LayoutTransformProperty);
      view.SelectionAdorner = null;
      view.PlotDisplay.AutoScale = true;
      view.PlotDisplay.PlotType = PlotType.Undefined;
      view.PlotDisplay.ShowBorder = false;
      view.PlotDisplay.ShowPlot = true;
      view.PlotDisplay.ShowStats = false;
      view.PlotDisplay.StatisticsSurface.Plot.HideEmptyRows = false;
      if (view.PlotDisplay.PlotSurface.Title != null) {
        view.PlotDisplay.PlotSurface.Title.ClearValue(PlotTitle.FontFamilyProperty);
        view.PlotDisplay.PlotSurface.Title.ClearValue(PlotTitle.FontSizeProperty);
        view.PlotDisplay.PlotSurface.Title.ClearValue(PlotTitle.ForegroundProperty);
        view.PlotDisplay.PlotSurface.Title.ClearValue(PlotTitle.FontWeightProperty);
      }
      AvailableViews.Push(view);
    }

    /// <summary>
    /// The view starts as not draggable while the tracking tool is mid-track, then lets the tool
    /// change that answer through the event args.
    /// </summary>
    public override bool CanBeDragged {
      get {
        var tracker = Tool as PlotTrackingTool;
        var isTracking = tracker != null && tracker.CurrentInteraction.IsTracking;
        var args = new CanDragSheetItemEventArgs(!isTracking);
        if (Tool != null) {
          Tool.OnCanDragSheetItem(args);
        }
        return args.CanBeDragged;
      }
    }

    public PlotControl PlotDisplay {
      get { return _PlotDisplay; }
    }

    public override int ErrorMessageCount {
      get {
        // Example: plot errors holding 1 and 3 messages plus 2 base messages give 6.
        var plotErrors = _PlotDisplay.Errors.Sum(ex => ex.Messages.Count);
        var commentErrors = base.ErrorMessageCount;
        return commentErrors + plotErrors;
      }
    }

    public override IEnumerable<KaluzaMessage> ErrorMessages {
      get {
        // Base messages come first, then each plot error's messages in order; the capacity reuses
        // the combined count.
        var errors = new List<KaluzaMessage>(ErrorMessageCount);
        errors.AddRange(base.ErrorMessages);
        foreach (var plotError in _PlotDisplay.Errors) {
          errors.AddRange(plotError.Messages);
        }
        return errors;
      }
    }

    public PlotSheetItemPresenter Presenter {
      get { return (PlotSheetItemPresenter) base.Presenter; }
    }

    /// <summary>
    /// Hides the base property and yields null when the base tool is not a PlotInteractionTool,
    /// which turns every forwarding handler below into a no-op.
    /// </summary>
    public new PlotInteractionTool Tool {
      get { return base.Tool as PlotInteractionTool; }
      set { base.Tool = value; }
    }


    protected override void Dispose(bool disposing) {
      if (disposing) {
        PlotDisplay.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// These are attached per link because OnUnlinked removes them before the view returns to the
    /// pool.
    /// </summary>
    protected override void OnLinked(EventArgs e) {
      //set up event handlers
      foreach (var cmd in SheetCommands.ToolCommands) {
        CommandBindings.Add(new CommandBinding(cmd, ExecuteCommand, CanExecuteCommand));
      }
      RequestBringIntoView += RequestedIntoView;
      // Fires when PlotDisplay holds mouse capture and a button is pressed elsewhere, so the tool
      // sees clicks outside the captured plot.
      Mouse.AddPreviewMouseDownOutsideCapturedElementHandler(PlotDisplay, MouseDownOutsideCapture);
      base.OnLinked(e);
    }

    protected override void OnUnlinked(EventArgs e) {
      //clear event handlers
      CommandBindings.Clear();
      RequestBringIntoView -= RequestedIntoView;
      Mouse.RemovePreviewMouseDownOutsideCapturedElementHandler(PlotDisplay, MouseDownOutsideCapture);
      base.OnUnlinked(e);
      // Runs last, after the base unlink, so the view is back in the pool once unlinking finishes.
      ReleaseView(this);
    }

    private void CanExecuteCommand(object sender, CanExecuteRoutedEventArgs e) {
      if (Tool != null) {
        Tool.OnCanExecuteCommand(e);
      }
    }

    private void ExecuteCommand(object sender, ExecutedRoutedEventArgs e) {
      if (Tool != null) {
        Tool.OnExecuteCommand(e);
      }
    }

    private void MouseDownOutsideCapture(object sender, MouseButtonEventArgs e) {
      if (Tool != null) {
        Tool.OnMouseDownOutsideCapture(e);
      }
    }

    protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
      if (Tool != null) {
        Tool.OnPreviewMouseDown(e);
      }
    }

    private void PlotAxisHit(object sender, HitAxisRoutedEventArgs e) {
      if (Tool != null) {
        Tool.OnPlotAxisHit(e);
      }
    }

    private void PlotLegendHit(object sender, HitLegendRoutedEventArgs e) {
      if (Tool != null) {
        Tool.OnPlotLegendHit(e);
      }
    }

    private void PlotSurfaceHit(object sender, HitPlotRoutedEventArgs e) {
      if (Tool != null) {
        Tool.OnPlotSurfaceHit(e);
      }
    }

    private void PlotTitleHit(object sender, HitTitleRoutedEventArgs e) {
      if (Tool != null) {
        Tool.OnPlotTitleHit(e);
      }
    }

    private void RequestedIntoView(object sender, RequestBringIntoViewEventArgs e) {
      if (Tool != null) {
        Tool.OnBringItemIntoView(e);
      }
    }

    private void TrackLogicleThumb(object sender, TrackThumbRoutedEventArgs e) {
      if (Tool != null) {
        Tool.OnTrackLogicleThumb(e);
      }
    }

    private void TrackPlotItem(object sender, TrackHandleRoutedEventArgs e) {
      if (Tool != null) {
        Tool.OnTrackPlotItem(e);
      }
    }

    private void SliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
      if (Tool != null) {
        Tool.OnSliderValueChanged(e);
      }
    }

    private void ThumbDragStarted(object sender, RoutedEventArgs e) {
      if (Tool != null) {
        Tool.OnSliderDragStarted(e);
      }
    }

    private void ThumbDragCompleted(object sender, RoutedEventArgs e) {
      if (Tool != null) {
        Tool.OnSliderDragCompleted(e);
      }
    }

    private static void FormulaChanged(object sender, FormulaChangedEventArgs e) {
      // The cast throws if Tag is not an information plot presenter.
      var presenter = (InformationPlotSheetItemPresenter) e.Tag;
      presenter.FormulaChanged(e.RowIndex, e.ColumnIndex, e.Text);
    }

    private static void RowDeleted(object sender, RowDeletedEventArgs e) {
      var presenter = (InformationPlotSheetItemPresenter) e.Tag;
      presenter.RowDeleted(e.RowIndex);
    }

    /// <summary>
    /// Plot errors feed ErrorMessages, so both raising and resetting them refresh the adorner text.
    /// </summary>
    private void PlotError(object sender, RoutedEventArgs e) {
      if (ErrorAdorner != null) {
        ErrorAdorner.UpdateText();
      }
    }

    private void ResetPlotError(object sender, RoutedEventArgs e) {
      if (ErrorAdorner != null) {
        ErrorAdorner.UpdateText();
      }
    }

    /// <summary>
    /// Sets the plot size directly; the parameters come in height-then-width order.
    /// </summary>
    public override void Resize(double height, double width) {
      PlotDisplay.PlotHeight = height;
      PlotDisplay.PlotWidth = width;
    }

    protected override void RefreshOverride() {
      // When maximized, clearing the explicit size lets the plot size itself, and auto-scale is
      // turned off for the fixed factor. Otherwise the presenter's size drives the plot with
      // auto-scale on.
      if (Presenter.IsMaximized) {
        PlotDisplay.ClearValue(PlotControl.PlotHeightProperty);
        PlotDisplay.ClearValue(PlotControl.PlotWidthProperty);
        PlotDisplay.AutoScale = false;
        PlotDisplay.Scale = Maximized_Scale_Factor;
      } else {
        PlotDisplay.PlotHeight = Presenter.Height;
        PlotDisplay.PlotWidth = Presenter.Width;
        PlotDisplay.AutoScale = true;
      }
      // Linked status mirrors the item behind the presenter's node, while fixed number and
      // rollover are switched off on every refresh.
      PlotDisplay.PlotSurface.Status.Linked = Presenter.Node.Item.IsLinked;
      PlotDisplay.PlotSurface.Status.ShowFixedNumber = false;
      PlotDisplay.PlotSurface.Status.IsRolloverEnabled = false;
      // In print mode both status images are collapsed; interactive mode shows the
      // gate-out-of-plot image but leaves the linked image as it was.
      if (Presenter.Host.InteractionMode != InteractionMode.Print) {
        PlotDisplay.PlotSurface.Status.GateOutOfPlotImage.Visibility = Visibility.Visible;
      } else {
        PlotDisplay.PlotSurface.Status.GateOutOfPlotImage.Visibility = Visibility.Collapsed;
        PlotDisplay.PlotSurface.Status.LinkedImage.Visibility = Visibility.Collapsed;
      }
      if (PlotDisplay.PlotSurface.PlotType == PlotType.Overlay) {
        var overlay = PlotDisplay.PlotSurface.PlotLayer as OverlayPlot;
        overlay.PlotViewInteractionMode = Presenter.Host.InteractionMode != InteractionMode.Print
                                            ? PlotViewInteractionMode.Interactive
                                            : PlotViewInteractionMode.Print;
      }
      // This runs after the defaults above, so any of them the presenter sets again takes its
      // value.
      Presenter.ApplyPlotSettings(PlotDisplay);
      // Only when the status is visible and a gate layer exists is the status bar forced on and
      // the gate-out-of-plot flag recomputed.
      if (PlotDisplay.PlotSurface.Status.Visibility == Visibility.Visible && PlotDisplay.PlotSurface.GateLayer != null) {
        if (!PlotDisplay.PlotSurface.ShowStatus) {
          PlotDisplay.PlotSurface.ShowStatus = true;
        }
        PlotDisplay.PlotSurface.Status.GateOutOfPlot = PlotDisplay.PlotSurface.GateLayer.HasGateOutOfPlot();
      }
    }
  }
}
