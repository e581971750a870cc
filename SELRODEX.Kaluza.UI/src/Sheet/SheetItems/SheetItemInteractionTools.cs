/*
 * Turns user interaction with the axes and elements of a plot into sheet actions.
 * AxisTrackingInteractionTool records which logicle axis thumb is being dragged. It turns each
 * tracking event into a cancellable operation built by the subclass's CreateAxisTrackingAction.
 * While an axis is tracked, it blocks right clicks, dragging of the sheet item and most commands.
 * TrackedAxis and InteractionStarted are the shared state, and every failing handler clears them
 * through ResetTrackingTool before rethrowing. BasicPlotSheetItemInteractionTool adds an axis
 * label menu for changing the axis parameter or histogram scale, forwards voltage and compensation
 * slider drags to the presenter, and picks the updater used for each plot element handle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Reflection;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// A ISheetItemInteractionTool for client interaction with the axes of a plot sheet item.
    /// </summary>
    internal abstract class AxisTrackingInteractionTool : PlotTrackingTool
    {
        #region Axis Properties
        /// <summary>
        /// Gets or sets the axis that is currently being interacted with by the user.
        /// A null value indicates that no axis is currently being tracked.
        /// </summary>
        private LogicleAxis TrackedAxis
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether a user interaction has been initiated. If false, no user
        /// interaction has been started. If true, a user interaction has started, meaning that
        /// a cancellable opeartion has been created and is currently executing.
        /// </summary>
        private bool InteractionStarted
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the AxisTrackingInteractionTool class.
        /// </summary>
        /// <param name="view">The sheet item view that owns this ISheetItemInteractionTool.</param>
        protected AxisTrackingInteractionTool(PlotSheetItemView view)
            : base(view)
        {
        }

        #region ISheetItemInteractionTool Members
        /// <inheritdoc />
        public override void OnPlotAxisHit(HitAxisRoutedEventArgs e)
        {
            // Only a hit that arrives while no interaction is running can start thumb tracking;
            // hits during a running operation are ignored here.
            if (!InteractionStarted)
            {
                UpdateSheetItemSelection(false);
                // Only thumb hits start tracking here; label hits fall through unhandled, and the
                // subclass checks Location itself after calling this method.
                if (e.Location == HitAxisLocation.Thumb)
                {
                    try
                    {
                        // A hit whose source is not a LogicleAxis starts nothing and raises no
                        // error.
                        LogicleAxis axis = e.OriginalSource as LogicleAxis;
                        if (axis != null)
                        {
                            // Focusing the view sends keyboard input, such as the Escape handled
                            // in OnKeyDown, to this view during the drag.
                            View.Focus();
                            // From this point right clicks, dragging of the sheet item and all
                            // commands except New, Open, Save and SaveAs are blocked until
                            // TrackedAxis is cleared.
                            TrackedAxis = axis;
                            axis.StartThumbTracking(e.ButtonEventArgs.GetPosition(axis), e.ButtonEventArgs.Timestamp);
                        }
                    }
                    catch (KaluzaException)
                    {
                        // The same three catches appear in each handler that can fail: the state
                        // is reset first so a half-started drag leaves nothing blocked, a
                        // KaluzaException is rethrown unchanged, an invocation exception goes
                        // through WrapInvocationExceptionSource, and anything else is wrapped in a
                        // KaluzaException with a tracking error message.
                        ResetTrackingTool();
                        throw;
                    }
                    catch (TargetInvocationException ex)
                    {
                        ResetTrackingTool();
                        throw WrapInvocationExceptionSource(ex);
                    }
                    catch (Exception ex)
                    {
                        ResetTrackingTool();
                        throw new KaluzaException(SheetMessages.PlotElementTrackingError(ex.Message), ex);
                    }
                }
            }
        }
        #endregion

        #region PlotElementTrackingTool Members
        /// <inheritdoc />
        protected override void ResetTrackingTool()
        {
            // Subclasses that keep their own tracking state override this, clear that state and
            // then chain here, so one call returns the whole tool to idle.
            TrackedAxis = null;
            base.ResetTrackingTool();
            InteractionStarted = false;
        }
        #endregion

        /// <inheritdoc />
        public override void OnCanExecuteCommand(CanExecuteRoutedEventArgs e)
        {
            if (TrackedAxis != null)
            {
                // While a thumb is tracked, only New, Open, Save and SaveAs may run; every other
                // command is disabled, and the event is marked handled so the base tool cannot
                // enable it.
                e.CanExecute = e.Command == ApplicationCommands.New ||
                               e.Command == ApplicationCommands.Open ||
                               e.Command == ApplicationCommands.Save ||
                               e.Command == ApplicationCommands.SaveAs;
                e.Handled = true;
                return;
            }

            base.OnCanExecuteCommand(e);
        }

        #region ISheetItemInteractionTool Members
        /// <inheritdoc />
        public override void OnTrackLogicleThumb(TrackThumbRoutedEventArgs e)
        {
            try
            {
                // Marked handled before any work, so the event stops here even when a later step
                // throws.
                e.Handled = true;
                LogicleAxis axis = e.OriginalSource as LogicleAxis;
                // The InvalidOperationException raised below is caught by the generic catch and
                // surfaces as a KaluzaException with a tracking error message.
                if (axis == null)
                    throw new InvalidOperationException();

                switch (e.EventType)
                {
                    // BeginTracking only records the axis and returns the host to its default
                    // tool; no operation exists until the first Tracking or button-up event.
                    case TrackEventType.BeginTracking:
                        TrackedAxis = axis;
                        UpdateSheetItemSelection(true);
                        Host.ResetToDefaultTool();
                        break;
                    case TrackEventType.Tracking:
                        TrackedAxis = axis;
                        // The newInteraction flag is true only for the first action of a drag. For
                        // example, on the first move InteractionStarted is false, so true is
                        // passed and the flag is then set; on the second move false is passed, so
                        // the subclass can tell a new operation from an update of the running one.
                        ExecuteCancellableOperation(CreateAxisTrackingAction(axis, e.NegativeWidth, !InteractionStarted));
                        InteractionStarted = true;
                        break;
                    case TrackEventType.TrackingButtonUp:
                        TrackedAxis = axis;
                        // Button-up applies the latest width just as a Tracking step does, then
                        // tells the axis to stop thumb tracking.
                        ExecuteCancellableOperation(CreateAxisTrackingAction(axis, e.NegativeWidth, !InteractionStarted));
                        InteractionStarted = true;
                        axis.StopThumbTracking();
                        break;
                    case TrackEventType.EndTracking:
                        TrackedAxis = null;
                        // A drag that moved commits its final action through
                        // FinishCancellableOperation; if no Tracking event came first,
                        // newInteraction is still true, so the commit is a single new action.
                        if (e.HasMoved)
                        {
                            FinishCancellableOperation(CreateAxisTrackingAction(axis, e.NegativeWidth, !InteractionStarted));
                        }
                        else
                        {
                            // A drag that never moved commits nothing: a preview operation begun
                            // by earlier events is cancelled, and if none began the host simply
                            // returns to its default tool.
                            if (InteractionStarted)
                                CancelCurrentOperation();
                            else
                                Host.ResetToDefaultTool();
                        }

                        // Cleared last, after the action above has read it, so the next drag
                        // starts a new interaction.
                        InteractionStarted = false;
                        break;
                    case TrackEventType.AbortTracking:
                        // Abort never commits; it cancels a running operation or resets the host,
                        // then clears the state in the same way as a drag that did not move.
                        TrackedAxis = null;
                        if (InteractionStarted)
                            CancelCurrentOperation();
                        else
                            Host.ResetToDefaultTool();
                        InteractionStarted = false;
                        break;
                    default:
                        throw new InvalidOperationException();
                }
            }
            catch (KaluzaException)
            {
                ResetTrackingTool();
                throw;
            }
            catch (TargetInvocationException ex)
            {
                ResetTrackingTool();
                throw WrapInvocationExceptionSource(ex);
            }
            catch (Exception ex)
            {
                ResetTrackingTool();
                throw new KaluzaException(SheetMessages.PlotElementTrackingError(ex.Message), ex);
            }
        }

        /// <inheritdoc />
        public override void OnCanDragSheetItem(CanDragSheetItemEventArgs e)
        {
            // The sheet item can be dragged only when the current interaction is not trackable and
            // no axis thumb is being tracked.
            e.CanBeDragged = !CurrentInteraction.IsTrackable && TrackedAxis == null;
        }

        /// <inheritdoc />
        public override void OnKeyDown(KeyEventArgs e)
        {
            try
            {
                // Escape during thumb tracking asks the axis to cancel and is consumed here; all
                // other keys, and Escape when no axis is tracked, go to the base handler.
                if (e.Key == Key.Escape && TrackedAxis != null)
                {
                    TrackedAxis.CancelThumbTracking();
                    e.Handled = true;
                    return;
                }
            }
            catch (KaluzaException)
            {
                ResetTrackingTool();
                throw;
            }
            catch (TargetInvocationException ex)
            {
                ResetTrackingTool();
                throw WrapInvocationExceptionSource(ex);
            }
            catch (Exception ex)
            {
                ResetTrackingTool();
                throw new KaluzaException(SheetMessages.PlotElementTrackingError(ex.Message), ex);
            }

            base.OnKeyDown(e);
        }

        /// <inheritdoc />
        public override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // While a thumb is tracked, right button presses are swallowed so the base handling
            // does not run in the middle of a drag.
            if (TrackedAxis != null)
            {
                e.Handled = true;
                return;
            }

            base.OnMouseRightButtonDown(e);
        }

        /// <inheritdoc />
        public override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // The button-up is swallowed under the same condition as the button-down, so no half
            // of a right click reaches the base tool.
            if (TrackedAxis != null)
            {
                e.Handled = true;
                return;
            }

            base.OnMouseRightButtonUp(e);
        }
        #endregion

        /// <summary>
        /// Creates an action (<see cref="IAction"/>) that performs the correct
        /// modification on the sheet for the given axis.
        /// </summary>
        /// <param name="axis">The axis that is being tracked.</param>
        /// <param name="width">The width as determined by the actions of the user.</param>
        /// <param name="newInteraction">A value indicating whether this action is the
        /// start of a new interaction.</param>
        /// <returns>An <see cref="IAction"/> which, when performed, will modify the
        /// sheet based on the given parameters.</returns>
        protected abstract IAction CreateAxisTrackingAction(LogicleAxis axis, double width, bool newInteraction);
    }

    /// <summary>
    /// An <see cref="SELRODEX.Kaluza.UI.Sheet.SheetItems.ISheetItemInteractionTool"/> for tracking plot items for an <see cref="BasicPlotSheetItem"/>.
    /// </summary>
    internal class BasicPlotSheetItemInteractionTool : AxisTrackingInteractionTool
    {
        #region Properties
        /// <summary>
        /// The display that is shown when the user right clicks on a parameter axis.
        /// </summary>
        private AxisParameterSelectionMenu AxisSelectionDisplay;

        /// <summary>
        /// A reference to the sheet item presenter that owns this sheet item.
        /// </summary>
        private readonly BasicPlotSheetItemPresenter Presenter;

        /// <summary>
        /// Gets or sets the slider scale that is actively being tracked, or
        /// null when there is no active slider.
        /// </summary>
        private BivariateAxis? ActiveSliderAxis
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the BasicPlotSheetItemInteractionTool class.
        /// </summary>
        /// <param name="view">The sheet item view that owns this tool.</param>
        public BasicPlotSheetItemInteractionTool(PlotSheetItemView view)
            : base(view)
        {
            // The as cast yields null for any other presenter type, and the members below use
            // Presenter without a check, so this tool expects a BasicPlotSheetItemPresenter.
            Presenter = view.Presenter as BasicPlotSheetItemPresenter;
            // One menu instance is created here and reused; DisplayAxisTransformMenu reconfigures
            // all of its settings on every label click.
            AxisSelectionDisplay = new AxisParameterSelectionMenu();
        }

        #region AxisTrackingInteractionTool Members
        /// <inheritdoc />
        protected override void ResetTrackingTool()
        {
            // Slider state is cleared first, then the axis tracking state is cleared through the
            // base reset.
            ActiveSliderAxis = null;
            base.ResetTrackingTool();
        }
        #endregion

        #region ISheetItemInteractionTool Members
        /// <inheritdoc />
        public override void OnPlotAxisHit(HitAxisRoutedEventArgs e)
        {
            // The base handles thumb hits first; a label menu opens only if that left the event
            // unhandled and the hit was on a label.
            base.OnPlotAxisHit(e);

            if (e.Handled || e.Location != HitAxisLocation.Label)
                return;

            // Any axis other than X1 is treated as the Y axis.
            BivariateAxis axis = e.Axis == PlotAxis.X1 ? BivariateAxis.X : BivariateAxis.Y;
            DisplayAxisTransformMenu(axis);

            e.Handled = true;
        }

        /// <summary>
        /// Display the menu that allows the user to select a new <see cref="AxisSettings"/>
        /// for the selected <see cref="BivariateAxis"/>.
        /// </summary>
        /// <param name="axis">The axis for which the user is changing the settings.</param>
        private void DisplayAxisTransformMenu(BivariateAxis axis)
        {
            Rect placementTarget;
            FrameworkElement referenceElement;
            PlacementMode placement;

            // The X menu opens below the first X label and hides histogram scales; the Y menu
            // opens to the left of the first Y label and offers them.
            if (axis == BivariateAxis.X)
            {
                referenceElement = ((LabeledAxis)View.PlotDisplay.PlotSurface.XAxis1).Labels[0];
                placement = PlacementMode.Bottom;
                placementTarget = Rect.Empty;
                AxisSelectionDisplay.ShowHistogramScale = false;
                AxisSelectionDisplay.ShowOverlayHistogramScale = false;
                AxisSelectionDisplay.SelectedAxes = new List<AxisSettings> { Presenter.XAxisSettings };
                AxisSelectionDisplay.DataSetRef = Presenter.DataSetRef;
            }
            else
            {
                referenceElement = ((LabeledAxis)View.PlotDisplay.PlotSurface.YAxis1).Labels[0];
                // For a label 20 units wide and 80 high, this is a rectangle at (20, 0) that is 80
                // wide and 0 high, relative to the label.
                placementTarget = new Rect(referenceElement.ActualWidth, 0, referenceElement.ActualHeight, 0);
                placement = PlacementMode.Left;
                AxisSelectionDisplay.ShowHistogramScale = true;
                AxisSelectionDisplay.ShowOverlayHistogramScale = false;
                // With no Y axis settings, the menu preselects the presenter's histogram scale and
                // no axis; otherwise it preselects the Y axis and no scale.
                if (Presenter.YAxisSettings != null)
                {
                    AxisSelectionDisplay.DataSetRef = Presenter.DataSetRef;
                    AxisSelectionDisplay.SelectedHistogramScale = null;
                    AxisSelectionDisplay.SelectedAxes = new List<AxisSettings> { Presenter.YAxisSettings };
                }
                else
                {
                    AxisSelectionDisplay.DataSetRef = Presenter.DataSetRef;
                    AxisSelectionDisplay.SelectedHistogramScale = Presenter.HistogramScale;
                    AxisSelectionDisplay.SelectedAxes = null;
                }
            }

            AxisSelectionDisplay.ShowAxes = true;
            AxisSelectionDisplay.SelectionMode = SelectionMode.SingleSelection;
            AxisSelectionDisplay.AvailableMeasurements = Presenter.DataSetRef.Protocol.Measurements;
            // The selection is captured once when the menu opens, so both callbacks act on the
            // items that were selected at that moment.
            SheetItemSelection selection = SheetItemSelection.FromActiveSheet(View.Model);

            // Both callbacks are replaced on every display, so a pick always applies to the axis
            // of the most recent label click, and it runs as an action through View.Model.Execute.
            AxisSelectionDisplay.AxisSelected = (AxisSettings selectedAxis) =>
                View.Model.Execute(new SetAxisParameterAction(selection, axis, selectedAxis.Measurement.Name, selectedAxis.Scale));

            AxisSelectionDisplay.HistogramScaleSelected = (BinScale selectedScale) =>
                View.Model.Execute(new SetHistogramScaleAction(selection, selectedScale));

            AxisSelectionDisplay.Display(referenceElement, placementTarget, placement);
        }

        /// <inheritdoc />
        protected override IAction CreateAxisTrackingAction(LogicleAxis axis, double width, bool newInteraction)
        {
            // The axis Tag is expected to hold AxisSettings; its measurement name picks the
            // transform to change, and width is the NegativeWidth reported by the tracking event.
            AxisSettings settings = axis.Tag as AxisSettings;
            return new SetLogicleTransformOptionsAction(
                SheetItemSelection.FromActiveSheet(View.Model), 
                new[] { settings.Measurement.Name }, null,
                width,
                newInteraction);
        }

        /// <inheritdoc />
        public override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // Besides axis tracking, right clicks are also swallowed while a slider is dragged or
            // when the sheet is a QC read-only plot sheet.
            if (ActiveSliderAxis != null || Presenter.Host.Sheet.IsQCReadOnlyPlotSheet)
            {
                e.Handled = true;
                return;
            }
            
            base.OnMouseRightButtonDown(e);
        }

        /// <inheritdoc />
        public override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            if (ActiveSliderAxis != null || Presenter.Host.Sheet.IsQCReadOnlyPlotSheet)
            {
                e.Handled = true;
                return;
            }

            base.OnMouseRightButtonUp(e);
        }

        /// <inheritdoc />
        public override void OnSliderDragStarted(RoutedEventArgs e)
        {
            // The slider is located by walking up from the event source to its enclosing
            // LabeledAxis; events from anywhere else are ignored.
            LabeledAxis axis = (e.OriginalSource as DependencyObject).FindVisualParent<LabeledAxis>();

            if (axis == null)
                return;

            Presenter.Host.ResetToDefaultTool();

            // Orientation picks the slider kind and axis: Top and Left are voltage, Bottom and
            // Right are compensation; Top and Bottom map to X, Left and Right to Y. Voltage values
            // are cast to int, so a slider at 512.7 sends 512.
            switch (axis.Orientation)
            {
                case AxisOrientation.Top:
                    ActiveSliderAxis = BivariateAxis.X;
                    Presenter.StartVoltageSliderInteraction();
                    // The current slider value is sent right after the interaction starts, so the
                    // presenter has a value before the first change arrives.
                    Presenter.VoltageValueChanged(ActiveSliderAxis.Value, (int)axis.Slider.Value);
                    break;
                case AxisOrientation.Left:
                    ActiveSliderAxis = BivariateAxis.Y;
                    Presenter.StartVoltageSliderInteraction();
                    Presenter.VoltageValueChanged(ActiveSliderAxis.Value, (int)axis.Slider.Value);
                    break;
                case AxisOrientation.Bottom:
                    ActiveSliderAxis = BivariateAxis.X;
                    Presenter.StartCompensationSliderInteraction();
                    Presenter.CompensationValueChanged(ActiveSliderAxis.Value, axis.Slider.Value);
                    break;
                case AxisOrientation.Right:
                    ActiveSliderAxis = BivariateAxis.Y;
                    Presenter.StartCompensationSliderInteraction();
                    Presenter.CompensationValueChanged(ActiveSliderAxis.Value, axis.Slider.Value);
                    break;
            }
        }

        /// <inheritdoc />
        public override void OnSliderDragCompleted(RoutedEventArgs e)
        {
            LabeledAxis axis = (e.OriginalSource as DependencyObject).FindVisualParent<LabeledAxis>();

            if (axis == null)
                return;

            // Each orientation finishes the same kind of interaction that OnSliderDragStarted
            // began for it and clears the active slider; any other orientation leaves the state
            // unchanged.
            switch (axis.Orientation)
            {
                case AxisOrientation.Top:
                    ActiveSliderAxis = null;
                    Presenter.FinishVoltageSliderInteraction();
                    break;
                case AxisOrientation.Left:
                    ActiveSliderAxis = null;
                    Presenter.FinishVoltageSliderInteraction();
                    break;
                case AxisOrientation.Bottom:
                    ActiveSliderAxis = null;
                    Presenter.FinishCompensationSliderInteraction();
                    break;
                case AxisOrientation.Right:
                    ActiveSliderAxis = null;
                    Presenter.FinishCompensationSliderInteraction();
                    break;
            }
        }

        /// <inheritdoc />
        public override void OnSliderValueChanged(RoutedPropertyChangedEventArgs<double> e)
        {
            // Value changes are forwarded for every change whether or not a drag is active, using
            // the same orientation mapping and int cast as at drag start.
            LabeledAxis axis = (e.OriginalSource as DependencyObject).FindVisualParent<LabeledAxis>();

            if (axis == null)
                return;

            switch (axis.Orientation)
            {
                case AxisOrientation.Top:
                    Presenter.VoltageValueChanged(BivariateAxis.X, (int)e.NewValue);
                    break;
                case AxisOrientation.Left:
                    Presenter.VoltageValueChanged(BivariateAxis.Y, (int)e.NewValue);
                    break;
                case AxisOrientation.Bottom:
                    Presenter.CompensationValueChanged(BivariateAxis.X, e.NewValue);
                    break;
                case AxisOrientation.Right:
                    Presenter.CompensationValueChanged(BivariateAxis.Y, e.NewValue);
                    break;
            }
        }
        #endregion

        #region PlotElementTrackingTool Members
        /// <inheritdoc />
        protected override IPlotElementUpdater CreatePlotElementTracker(PlotElementHandle handle, bool newItem)
        {
            // Handle type is checked first: labels, scale edges and scale vertices, and centers
            // each get a fixed updater; every other handle is resolved from the type of the
            // element's Tag.
            object result = null;
            switch (handle.HandleType)
            {
                case PlotElementHandleType.Label:
                    result = new LabelUpdater(this, handle);
                    break;
                case PlotElementHandleType.ScaleEdge:
                case PlotElementHandleType.ScaleVertex:
                    result = new PolygonScaleUpdater(this, handle);
                    break;
                case PlotElementHandleType.Center:
                    result = base.CreatePlotElementTracker(handle, newItem);
                    break;
                default:
                    // The gate type checks are separate ifs rather than else-ifs, so a gate that
                    // matched more than one of these types would end with the last matching
                    // updater.
                    Gate gate = handle.Element.Tag as Gate;
                    if (gate != null)
                    {
                        if (gate is EllipticalGate)
                            result = new EllipticalGateUpdater(this, handle, newItem);
                        if (gate is LinearGate)
                            result = new LinearGateUpdater(this, handle, newItem);
                        if (gate is RectangularGate)
                            result = new RectangularGateUpdater(this, handle, newItem);
                        if (gate is PolygonalGate)
                        {
                            PolygonalGate polygon = (PolygonalGate)gate;
                            // The freehand tool takes priority over any constraint, and a hinged
                            // constraint is checked before a staggered one.
                            if (Presenter.Host.CurrentSheetToolType == SheetTool.Freehand)
                                result = new FreehandGateUpdater(this, handle);
                            else if (polygon.HingedGateConstraint != null)
                                result = new HingedGateUpdater(this, handle, newItem);
                            else if (polygon.StaggeredGateConstraint != null)
                                result = new StaggeredGateUpdater(this, handle, newItem);
                            else
                            {
                                // New Polygon gate render/track all plot elements
                                if (PlotElementHandleType.Pivot == handle.HandleType)
                                {
                                    // A pivot handle on a plain polygon gate gets a scale updater
                                    // and returns at once, bypassing the shared result.
                                    return new PolygonScaleUpdater(this, handle);
                                }
                                else
                                {
                                    result = new PolygonalGateUpdater(this, handle, newItem);
                                }
                            }
                        }
                    }
                    else
                    {
                        ZoomInMarker zoomInMarker = handle.Element.Tag as ZoomInMarker;
                        if (zoomInMarker != null)
                        {
                            result = new ZoomMarkerUpdater(this, handle, newItem);
                        }
                        else
                        {
                            // A handle whose Tag is neither a gate nor a zoom marker falls back to
                            // the base tracker.
                            result = base.CreatePlotElementTracker(handle, newItem);
                        }
                    }
                    break;
            }
            // Every branch assigns to one object-typed variable, and the as cast returns it as an
            // updater.
            return result as IPlotElementUpdater;
        }
        #endregion
    }
}
