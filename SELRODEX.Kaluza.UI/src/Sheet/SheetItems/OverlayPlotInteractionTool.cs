namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;
    using Actions;
    using Common.Controls;
    using Plot;
    using PlotElementUpdaters;
    using System;
    using Core;
    using Model;

    /// <summary>
    /// Behavior of an overlay plot that provides interaction capability.
    /// </summary>
    /// <remarks>
    /// Data point mouse over is not provided as it is not consistent with the type of data being presented.
    /// </remarks>
    internal class OverlayPlotInteractionTool : AxisTrackingInteractionTool
    {
        /// <summary>
        /// Gets the presenter containing the models that will be modified by each action.
        /// </summary>
        private OverlayPlotSheetItemPresenter Presenter { get; set; }

        /// <summary>
        /// Dialog that allow the users to configure the overlay layer.
        /// </summary>
        private OverlayLayerConfigurationDisplay ActiveLayerConfiguration;

        /// <summary>
        /// Menu used to select a data set to use the as the axis.
        /// </summary>
        private AxisParameterSelectionMenu ScaleMenu;

        OverlayDotLayerConfigDisplay DotActiveLayerConfiguration;

        /// <summary>
        /// Initializes a new instance of the OverlayPlotInteractionTool class.
        /// </summary>
        /// <param name="view">The view for the overlay.</param>
        public OverlayPlotInteractionTool(PlotSheetItemView view)
            : base(view)
        {
            Presenter = view.Presenter as OverlayPlotSheetItemPresenter;
            ScaleMenu = new AxisParameterSelectionMenu();
            // Only one histogram scale can be chosen at a time. Axis items are hidden because this
            // menu only picks a scale.
            ScaleMenu.SelectionMode = SELRODEX.Kaluza.UI.Sheet.SelectionMode.SingleSelection;
            ScaleMenu.ShowHistogramScale = true;
            ScaleMenu.ShowOverlayHistogramScale = true;
            ScaleMenu.ShowAxes = false;
            PlotSurface ov_plot = view.PlotDisplay.PlotSurface;
            if (ov_plot != null)
            {
                // Angled-histogram handle drags on the plot surface are routed to
                // Overlayplot_AngledThumbChangedEvent.
                ov_plot.AngledThumbChangedEvent += new EventHandler<AngledThumbRoutedEventArgs>(Overlayplot_AngledThumbChangedEvent);
            }
        }

        /// <summary>
        /// Creates the class used to track mouse movement to update an individual plot element.
        /// </summary>
        /// <param name="handle">The handle of the element that may be altered in future mouse interactions.</param>
        /// <param name="newItem">Indicates that the current element has been newly added with the mouse down.</param>
        /// <returns>Updater object, or null if no tracking should occur for this element.</returns>
        /// <remarks>
        /// The performance of the ChangedEvent is adequate because it is rare for more than one of an element to be showing
        /// at a time, which is very influential on how deep the visual tree may be, and at which index the class is in.
        /// </remarks>
        protected override IPlotElementUpdater CreatePlotElementTracker(PlotElementHandle handle, bool newItem)
        {
            // Annotations and marker gate regions get overlay-specific updaters. Every other
            // handle falls through to the base tracker.
            if (handle.HandleType == PlotElementHandleType.Label)
            {
                return new LabelUpdater(this, handle);
            }
            else if (handle is MarkerGateHandle && handle.HandleType == PlotElementHandleType.Vertex)
            {
                return new MarkerGateUpdater(this, handle, true);
            }

            // Assume that gates added at the time the mouse is down need two up events
            // to finish them; first to finish adding the gate, and then second to use it on the plot
            return base.CreatePlotElementTracker(handle, newItem);
        }

        /// <inheritdoc/>
        public override void OnPlotAxisHit(HitAxisRoutedEventArgs e)
        {
            // Scale is a new local on each hit, so the callback below is created again each time
            // the menu opens.
            BinScaleSelection Scale = null;
            // The base class gets first chance. The scale menu only opens if the base left the
            // event unhandled.
            base.OnPlotAxisHit(e);
            if (!e.Handled)
            {
                if (e.Location == HitAxisLocation.Label)
                {
                    if (e.Axis == PlotAxis.Y1)
                    {
                        ScaleMenu.SelectedHistogramScale = Presenter.Item.YAxisScale;
                        ScaleMenu.HistogramScaleSelected = Scale ?? (Scale = new BinScaleSelection(selectedScale => {
                            var selection = SheetItemSelection.FromActiveSheet(View.Model);
                            View.Model.Execute(new SetHistogramScaleAction(selection, selectedScale));
                        }));

                        var axis = (View.PlotDisplay.PlotSurface.YAxis1 as ScaledAxis);
                        // The rectangle has zero width and sits at the right edge of the first
                        // tick label, so the menu opens to the left of it.
                        var rect = new Rect(axis.Labels[0].ActualWidth, 0, 0, axis.Labels[0].ActualHeight);
                        ScaleMenu.Display(axis.Labels[0], rect, PlacementMode.Left);
                        e.Handled = true;
                    }
                }
            }
        }

        /// <inheritdoc/>
        public override void OnPlotLegendHit(HitLegendRoutedEventArgs e)
        {
            // The sheet item is selected before any layer action runs on it.
            UpdateSheetItemSelection(true);

            SheetItemSelection selection = new SheetItemSelection((BaseSheetItemPresenter)View.Presenter);
            OverlayGraphicType OverlayTodraw = Presenter.Item.OverlayGraphicType;

            // Index −1 means the legend box itself was clicked rather than a layer entry. A new
            // layer with the default data set, no gate and an undefined axis is added before the
            // menu opens.
            if (e.Index == -1)
            {
                var action = new AddOverlayLayerAction(selection, Presenter.Protocol.DataSetRefs.Default, null, new AxisSettings(null, Scale.Unknown));
                this.Model.Execute(action);
            }

            // Show layer configuration
			ShowMenu(e, OverlayTodraw);
			e.Handled = true;
        }

        private void ShowMenu(HitLegendRoutedEventArgs e, OverlayGraphicType overlayType)
        {
			OverlayLayerSelection selectedLayer = null;
			// For the legend box, the menu opens for the first layer in the list. For an entry, it
			// uses that layer's index.
			if (e.Index == -1)
			{
				// if user clicked on the overlay legend box
				selectedLayer = OverlayLayerSelection.CreateOverlayLayerSelection(Presenter.Item.OverlayLayers[0]);
			}
			else
			{
				// if user clicked on a specific overlay item
				selectedLayer = OverlayLayerSelection.CreateOverlayLayerSelection(Presenter.Item.OverlayLayers[e.Index]);
			}
            // Histogram overlays use the layer configuration menu. All other graphic types use the
            // 2D dot configuration.
            if(overlayType == OverlayGraphicType.Histogram)
            {
                ShowConfigurationMenu(selectedLayer, e.Element);
            }
            else {
                ShowDotConfigurationMenu(selectedLayer, e.Element);
            }
		}

        /// <inheritdoc/>
        public override void OnPlotTitleHit(HitTitleRoutedEventArgs e)
        {
            // Title clicks are consumed so no other handler acts on them.
            e.Handled = true;
        }

        ///<inheritdoc/>
        public void Overlayplot_AngledThumbChangedEvent(object sender, AngledThumbRoutedEventArgs e)
        {
            SheetItemSelection selection = new SheetItemSelection((BaseSheetItemPresenter)View.Presenter);
            OverlayGraphicType OverlayTodraw = Presenter.Item.OverlayGraphicType;
            OverlayHistogramType OverlayHistType = Presenter.Item.OverlayHistogramType;
            // Handle drags only change the model for angled histogram overlays. All other overlays
            // ignore them.
            if (OverlayTodraw == OverlayGraphicType.Histogram && OverlayHistType == OverlayHistogramType.Stagger)
            {
                var angleFactors = new PointM(e.OffsetX, e.OffsetY);
                // StartsNewInteraction is passed through so the action can tell the start of a
                // drag from its continuation.
                View.Model.Execute(new SetOverlayHistogramAngledThumb(selection, angleFactors, e.StartsNewInteraction));
            }
        }

        /// <summary>
        /// Update the open layer configuration menu, if any.
        /// </summary>
        public override void Update()
        {
            // Only the histogram layer menu is refreshed. The dot configuration menu is not
            // tracked here.
            if (ActiveLayerConfiguration != null)
                ActiveLayerConfiguration.Update();
        }

        /// <summary>
        /// Create a new settings change action to apply logicle transformation settings.
        /// </summary>
        /// <param name="axis">The axis to represent.</param>
        /// <param name="width">The width applied to the logicle transformation.</param>
        /// <param name="newInteraction">Whether to create a new interaction.</param>
        /// <returns>The new action.</returns>
        protected override IAction CreateAxisTrackingAction(LogicleAxis axis, double width, bool newInteraction)
        {
            var layerNames = new HashSet<string>();

            // Upward axes collect Y measurements and rightward axes collect X measurements. Any
            // other orientation yields an empty set.
            if (axis.Orientation == AxisOrientation.Left)
            {
                AddMeasurementNameY(layerNames);
            }
            else if (axis.Orientation == AxisOrientation.Bottom)
            {
                AddMeasurementName(layerNames);
            }

            // The HashSet stores each measurement name once, even when several layers share it.
            return new SetLogicleTransformOptionsAction(SheetItemSelection.FromActiveSheet(View.Model), layerNames, null, null, null, width, newInteraction);
        }

        /// <summary>
        /// Construct a new set of measurement names to use for the selection of an action for change to the active layer.
        /// </summary>
        /// <param name="measurementNames">Set of measurement names to add the layer measurements to.</param>
        private void AddMeasurementName(HashSet<string> measurementNames)
        {
            // Capture which layers are involved with this change
            foreach (var overlayLayer in Presenter.Item.OverlayLayers.Where(layer => layer != null)) {
                // Only layers with a valid measurement on a logicle X scale take part in the width
                // change.
                if (overlayLayer.Measurement != null && overlayLayer.Measurement.IsValid && overlayLayer.Scale == Scale.Logicle) {
                    measurementNames.Add(overlayLayer.Measurement.Name);
                }
            }
        }

        /// <summary>
        /// Construct a new set of measurement names to use for the selection of an action for change to the active layer.
        /// </summary>
        /// <param name="measurementNames">Set of measurement names to add the layer measurements to.</param>
        private void AddMeasurementNameY(HashSet<string> measurementNames)
        {
            // Capture which layers are involved with this change
            foreach (var overlayLayer in Presenter.Item.OverlayLayers.Where(layer => layer != null)) {
                // Only layers with a valid Y measurement on a logicle Y scale take part in the
                // width change.
                if (overlayLayer.MeasurementY != null && overlayLayer.MeasurementY.IsValid && overlayLayer.ScaleY == Scale.Logicle) {
                    measurementNames.Add(overlayLayer.MeasurementY.Name);
                }
            }
        }

        /// <summary>
        /// The method to create a new action to display configuration result.
        /// </summary>
        /// <param name="selectedLayer">The new settings</param>
        /// <param name="target">The visual item where the target was defined.</param>
        private void ShowConfigurationMenu(OverlayLayerSelection selectedLayer, FrameworkElement target)
        {
            // The instance is kept so Update can refresh it until its Closed event fires.
            ActiveLayerConfiguration = new OverlayLayerConfigurationDisplay(Host, selectedLayer);
            ActiveLayerConfiguration.Closed += LayerConfigurationClosed;
            ActiveLayerConfiguration.Display(target, PlacementMode.Bottom);
        }

        /// <summary>
        /// The method to release references held by the configuration menu.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">Event arguments.</param>
        private void LayerConfigurationClosed(object sender, EventArgs e)
        {
            // Releasing the reference here means a later Update does nothing once the menu is
            // closed.
            if (ActiveLayerConfiguration != null)
            {
                ActiveLayerConfiguration.Closed -= LayerConfigurationClosed;
                ActiveLayerConfiguration = null;
            }
        }

        /// <summary>
        /// The method to create a new action to display configuration result.
        /// </summary>
        /// <param name="selectedLayer">The new settings</param>
        /// <param name="target">The visual item where the target was defined.</param>
        private void ShowDotConfigurationMenu(OverlayLayerSelection selectedLayer, FrameworkElement target)
        {
            // The dot configuration display is not subscribed to a Closed event and is not
            // refreshed by Update.
            DotActiveLayerConfiguration = new OverlayDotLayerConfigDisplay(View.Presenter, selectedLayer);
            // Configure and show the display
            var Menu = new EnhancedContextMenu();
            Menu.AdditionalContentTitle = Properties.Resources.Sheet_Overlay_2D_LayerConfiguration;
            Menu.AdditionalContent = DotActiveLayerConfiguration;
            Menu.IsMovable = true;


            // Use a dispatcher to allow controls to be initialized before measuring them in the method
            PlacementMode placementMode = PlacementMode.Bottom;
            var placementTarget = target;
            // Opening is deferred so the content can initialise before the pop-up measures it.
            Menu.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => {
                placementTarget.ContextMenu = Menu;
                Menu.Placement = placementMode;
                Menu.PlacementTarget = placementTarget;
                Menu.IsOpen = true;
            }));
        }
    }
}
