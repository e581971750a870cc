/*
 * Turns mouse and keyboard input on a plot sheet item into edits of its elements: selecting and
 * dragging gates, annotations, markers and lines, creating new elements with the active sheet
 * tool, panning axes, stepping back through zoom markers and placing automatic gates.
 * PlotTrackingTool keeps one CurrentInteraction that moves from Idle, to a pressed button on a
 * handle, to tracking once the drag tolerance is passed or a new element is created, and back to
 * Idle on release, cancel, lost capture or an end or abort track event. While tracking,
 * OnTrackPlotItem forwards each track event to the IPlotElementUpdater built by
 * CreatePlotElementTracker, or to the pan manipulator when the pan tool is active. OnKeyDown,
 * OnMouseMove, OnPlotSurfaceHit and OnTrackPlotItem reset the tool state on failure and rethrow as
 * KaluzaException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters;
using SELRODEX.Kaluza.UI.Sheet.SheetItems.Pan;
using SELRODEX.Kaluza.Compute;
using DragDropUtilities = SELRODEX.Kaluza.UI.Common.DragDropUtilities;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
	// Moves/resizes plot elements (gates, annotations, etc.)
	internal class PlotTrackingTool : PlotInteractionTool
	{
		/// <summary>
		/// Pairs each handle with the selection of the same element; Handles[i] and Selections[i]
		/// describe the same item because GetSelectionHandles adds them together.
		/// </summary>
		protected struct SelectionHandles
		{
			public int Count { get { return Handles.Count; } }
			public IList<PlotElementHandle> Handles { get; set; }
			public IList<ISelection> Selections { get; set; }
		}

		#region Private Private Fields

		/// <summary>
		/// Updater that receives track events for the current drag; set when tracking starts and
		/// cleared by ResetTrackingTool or when OnTrackPlotItem sees an end or abort event. Null
		/// means track events are not applied to any element.
		/// </summary>
		private IPlotElementUpdater Tracker;
		/// <summary>
		/// Pan manipulator built on a pan-tool press for the plot type in view; it is kept after
		/// the pan ends and is replaced on the next pan-tool press.
		/// </summary>
		private IPanManipulator m_PlotPanManipulator;
		
		/// <summary>
		/// The current interaction state of the tool.
		/// </summary>
		public PlotInteractionInfo CurrentInteraction
		{
			get;
			private set;
		}

		// Whether the item should be allowed to bring itself into view when mouse capture is set, which will do unwanted scrolling in a scroll panel.
		private Boolean ItemCanMoveIntoView = true;

		/// <summary>
		/// Arrow-key step used when Control is not held; Fine_Adjustment is the step with Control
		/// held. Both are passed as offsets to MoveElementsUpdater.GenerateAction.
		/// </summary>
		private const Int32 Coarse_Adjustment = 8;
		private const Int32 Fine_Adjustment = 1;
		#endregion

		public PlotTrackingTool(PlotSheetItemView view)
			: base(view)
		{
			// Starts idle so the first left press can begin an interaction.
			this.CurrentInteraction = PlotInteractionInfo.Idle;
		}

		/// <summary>
		/// Returns the tool to its idle state after a failure: releases mouse capture, drops the
		/// tracker, lets the item scroll into view again and sets the model's
		/// ShouldPerformAfterExecute back to true. Each catch block calls it before rethrowing.
		/// </summary>
		protected virtual void ResetTrackingTool()
		{
			Mouse.Capture(null);
			this.CurrentInteraction = PlotInteractionInfo.Idle;
			this.ItemCanMoveIntoView = true;
			this.Tracker = null;

			// The model can be null here; the flag is restored only when a model exists.
			if (this.Model != null)
				this.Model.ShouldPerformAfterExecute = true;
		}

		/// <summary>
		/// Finds the innermost exception under any chain of nested TargetInvocationException and
		/// throws a KaluzaException for it, reusing its messages when it already is a
		/// KaluzaException and building a tracking-error message from its text otherwise. It throws
		/// on every path and never returns.
		/// </summary>
		protected internal static KaluzaException WrapInvocationExceptionSource(TargetInvocationException exception)
		{
			Exception currentException = exception.InnerException;
			while (currentException is TargetInvocationException)
				currentException = currentException.InnerException;

			KaluzaException kex = currentException as KaluzaException;
			if (kex != null)
				throw new KaluzaException(kex.Messages, kex);

			throw new KaluzaException(SheetMessages.PlotElementTrackingError(currentException.Message), currentException);
		}

		/// <summary>
		/// Collects handles and selections for every selected annotation, overlay marker, line and
		/// gate of the current sheet item, in that order, so they can be moved together. Gates tied
		/// by a quadrant, hinged, staggered or vertical constraint give one entry per constraint:
		/// the first selected gate sharing a constraint is kept and later ones are skipped. For a
		/// staggered constraint even the first gate is skipped unless IsCenterDoublication is set.
		/// Example: two selected gates sharing one quadrant constraint give a single gate handle.
		/// </summary>
		protected SelectionHandles GetSelectionHandles()
		{
			IList<PlotElementHandle> handles = new List<PlotElementHandle>();
			IList<ISelection> selections = new List<ISelection>();
			SheetItem item = this.View.Presenter.Node.Item;

			foreach (Annotation annotation in item.GetSelectedAnnotations())
			{
				PlotElementHandle handle = PlotElementHandleUtilities.GetPlotAnnotationHandle(this.View, annotation, false);
				handles.Add(handle);
				selections.Add(AnnotationSelection.CreateAnnotationSelection(annotation, this.View.Presenter));
			}
			foreach (OverlayMarker overlayMarker in item.GetSelectedOverlayMarkers())
			{
				PlotElementHandle handle = PlotElementHandleUtilities.GetPlotMarkerHandle(this.View, overlayMarker, false);
				handles.Add(handle);
				selections.Add(OverlayMarkerSelection.CreateOverlayMarkerSelection(this.View.Presenter, overlayMarker));
			}
			foreach (LineItem lineItem in item.GetSelectedLines())
			{
				PlotElementHandle handle = PlotElementHandleUtilities.GetPlotLineHandle(this.View, lineItem, false);
				handles.Add(handle);
				selections.Add(LineItemSelection.CreateLineItemSelection(lineItem, this.View.Presenter));
			}

			// Records constraints already handled so each shared constraint yields at most one
			// handle.
			List<GateConstraint> processed = new List<GateConstraint>();
			foreach (Gate gate in item.GetSelectedGates())
			{
				// Only the first constraint of these four kinds is considered; a gate with none of
				// them is always added.
				GateConstraint constraint = gate.Constraints.FirstOrDefault(c => c is QuadrantGateConstraint || c is HingedGateConstraint || c is StaggeredGateConstraint || c is VerticalGateConstraint);
				if (constraint != null)
				{
					if (processed.Contains(constraint))
						continue;

					processed.Add(constraint);

					StaggeredGateConstraint staggeredConstraint = constraint as StaggeredGateConstraint;
					if ((staggeredConstraint != null) && !staggeredConstraint.IsCenterDoublication)
						continue;
				}

				PlotElementHandle handle = PlotElementHandleUtilities.GetPlotGateHandle(this.View, gate, false);
				handles.Add(handle);
				// The gate is identified by worklist entry index, data set index and gate name.
				selections.Add(new GateSelection(this.View.Presenter, this.View.Presenter.Host.WorklistEntryIndex, gate.DataSetRef.Index, gate.Name));
			}

			return new SelectionHandles() { Handles = handles, Selections = selections };
		}

		/// <summary>
		/// Chooses the updater for a drag. A center handle moves the whole selection: it gathers
		/// all selected handles and passes the drag start, converted from display to logical
		/// coordinates, as the reference point. Other handles on annotations and lines get a
		/// dedicated updater; any other handle returns null, which leaves OnTrackPlotItem without
		/// an element to update unless a derived class overrides this.
		/// </summary>
		protected virtual IPlotElementUpdater CreatePlotElementTracker(PlotElementHandle handle, Boolean newItem)
		{
			if (handle.HandleType == PlotElementHandleType.Center)
			{
				SelectionHandles selectionHandles = this.GetSelectionHandles();

				return new MoveElementsUpdater(this, selectionHandles.Handles, selectionHandles.Selections,
					handle.DisplayToLogical(this.CurrentInteraction.StartingDisplayLocation));
			}

			Annotation annotation = handle.Element.Tag as Annotation;
			if (annotation != null)
				return new AnnotationUpdater(this, handle, newItem);

			LineItem lineItem = handle.Element.Tag as LineItem;
			if (lineItem != null)
				return new LineUpdater(this, handle, newItem);

			return null;
		}

		
		/// <summary>
		/// Maps the element created by an add action to the handle tracking starts from, checking
		/// gate, annotation, marker, zoom marker, line and cell cycle peak in that order and
		/// returning the first present. Returns null when the action produced none of them, which
		/// makes the caller reset to the default tool.
		/// </summary>
		protected PlotElementHandle HandleForNewElement(AddNewPlotItemAction newItemAction)
		{
			if (newItemAction.ResultGate != null)
				return PlotElementHandleUtilities.GetPlotGateHandle(View, newItemAction.ResultGate, true);

			if (newItemAction.ResultAnnotation != null)
				return PlotElementHandleUtilities.GetPlotAnnotationHandle(View, newItemAction.ResultAnnotation, true);

			if (newItemAction.ResultMarker != null)
				return PlotElementHandleUtilities.GetPlotMarkerHandle(View, newItemAction.ResultMarker, true);

			if (newItemAction.ResultZoomMarker != null)
				return PlotElementHandleUtilities.GetPlotZoomMarkerHandle(View, newItemAction.ResultZoomMarker);

			if (newItemAction.ResultLineItem != null)
				return PlotElementHandleUtilities.GetPlotLineHandle(this.View, newItemAction.ResultLineItem, true);

			if (newItemAction.CellCyclePeak != CellCyclePeakEnum.None)
				return PlotElementHandleUtilities.GetCellCyclePeakSelectHandle(View, newItemAction.CellCyclePeak, true);

			return null;
		}

		/// <summary>
		/// Only a center handle drags the whole selection; other handle types act on one element,
		/// so the caller first makes that element the sole selection.
		/// </summary>
		protected static Boolean MultipleHandlesCanBeTracked(PlotElementHandle handle)
		{
			return (handle.HandleType == PlotElementHandleType.Center);
		}

		#region Overrides of PlotInteractionTool

		/// <summary>
		/// Marking the request handled blocks the scroll that capturing the mouse would cause while
		/// a handle is pressed with the selection tool.
		/// </summary>
		public override void OnBringItemIntoView(RequestBringIntoViewEventArgs e)
		{
			e.Handled = !this.ItemCanMoveIntoView;
		}

		public override void OnCanDragSheetItem(CanDragSheetItemEventArgs e)
		{
			// The whole sheet item can be dragged only when the pressed handle is not trackable,
			// so dragging a plot element doesn't also move its sheet item.
			e.CanBeDragged = !this.CurrentInteraction.IsTrackable;
		}

		public override void OnCanExecuteCommand(CanExecuteRoutedEventArgs e)
		{
			// If something is being tracked, we only support file commands.

			if (this.CurrentInteraction.IsTracking)
			{
				// Marking the event handled stops other handlers from enabling further commands
				// while tracking.
				e.CanExecute = (e.Command == ApplicationCommands.New) ||
							   (e.Command == ApplicationCommands.Open) ||
							   (e.Command == ApplicationCommands.Save) ||
							   (e.Command == ApplicationCommands.SaveAs);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Any command executed during tracking cancels it. Delete is also marked handled so it
		/// doesn't remove the element whose tracking was just cancelled.
		/// </summary>
		public override void OnExecuteCommand(ExecutedRoutedEventArgs e)
		{
			if (this.CurrentInteraction.IsTracking)
			{
				if (e.Command == ApplicationCommands.Delete)
					e.Handled = true;

				this.CurrentInteraction.CancelTracking();
			}
		}

		public override void OnKeyDown(KeyEventArgs e)
		{
			try
			{
				// Cancel the current tracking operation.
				if (e.Key == Key.Escape && this.CurrentInteraction.IsTracking)
				{
					this.CurrentInteraction.CancelTracking();
					e.Handled = true;
					return;
				}

				// Translate selected items with the arrow keys.
				if (this.CurrentInteraction.IsIdle)
				{
					// Control held gives the fine step of 1, otherwise the coarse step of 8; keys
					// other than the four arrows return with the event unhandled.
					Int32 adjustment = ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.None) ?
						Coarse_Adjustment : Fine_Adjustment;

					Int32 xOffset = 0;
					Int32 yOffset = 0;
					switch (e.Key)
					{
						// Up uses a negative y offset and Down a positive one.
						case Key.Up: xOffset = 0; yOffset = -adjustment; break;
						case Key.Down: xOffset = 0; yOffset = adjustment; break;
						case Key.Left: xOffset = -adjustment; yOffset = 0; break;
						case Key.Right: xOffset = adjustment; yOffset = 0; break;
						default: return;
					}

					// Example: with two items selected and Right pressed without Control, one
					// executed action moves both by x offset 8 and y offset 0. With nothing
					// selected the key is left unhandled.
					SelectionHandles selectionHandles = this.GetSelectionHandles();
					if (selectionHandles.Count > 0)
					{
						// The start point is an empty Point here; the move comes from the offsets
						// passed to GenerateAction instead of a drag.
						MoveElementsUpdater updater = new MoveElementsUpdater(this, selectionHandles.Handles, selectionHandles.Selections, new Point());
						this.View.Model.Execute(updater.GenerateAction(true, xOffset, yOffset));
						e.Handled = true;
					}
				}
			}
			catch (KaluzaException)
			{
				// This catch pattern recurs in each input handler: KaluzaException is rethrown
				// unchanged, reflection wrappers are unwrapped by WrapInvocationExceptionSource,
				// and anything else becomes a KaluzaException with a tracking-error message,
				// always after ResetTrackingTool.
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

		/// <summary>
		/// A double-click during a left-button interaction ends the current tracking.
		/// </summary>
		private void MouseLeftButtonDoubleClickInPlot()
		{
			// Button is nullable; comparing it with Left is false when it has no value.
			if ((this.CurrentInteraction.Button == MouseButton.Left) && this.CurrentInteraction.Button.HasValue)
			{
				this.CurrentInteraction.EndTracking();
			}
		}

		/// <summary>
		/// Handles a single left press on the plot according to the active sheet tool. The
		/// selection tool arms a possible drag on the hit handle, the pan tool starts panning, auto
		/// gate places a gate, and every other tool creates an element through AddNewPlotItemAction
		/// and then either steps back one zoom level or starts tracking the new element at once.
		/// </summary>
		private void MouseLeftButtonDownInPlot(HitPlotRoutedEventArgs e)
		{
			if (!this.View.Presenter.SupportsActiveTool)
				return;

			// A tracking operation must have been completed before another can be initiated.
			if (!this.CurrentInteraction.IsIdle)
				return;

			// Scrolling into view is allowed only for a selection-tool press that hit no handle; a
			// press on a handle suppresses it through OnBringItemIntoView.
			this.ItemCanMoveIntoView = (this.View.Presenter.Host.CurrentSheetToolType == SheetTool.Selection) && e.Handle.IsEmpty;
			this.View.Focus();

			// We return early if we're not handling the event.
			switch (this.View.Presenter.Host.CurrentSheetToolType)
			{
				case SheetTool.Selection:
					{
						// A selection-tool press on empty plot space is left to other handlers.
						if (e.Handle.IsEmpty)
							return;

						// Control-click on a polygon vertex removes it.
						PolygonPlotGateHandle polygonHandle = e.Handle as PolygonPlotGateHandle;
						// If the vertex can't be deleted, the press falls through to normal
						// selection and dragging.
						if ((polygonHandle != null) && ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None) &&
							this.RemoveVertex(polygonHandle, polygonHandle.Index))
							return;

						// Selection is deferred when the pressed element is already selected, or
						// when a label is pressed on an already selected sheet item, so pressing
						// to drag a multiple selection keeps it; the deferred update runs on
						// release if no drag began.
						Boolean deferSelection = PlotInteractionTool.ElementIsSelected(e.Handle) ||
							((e.Handle.HandleType == PlotElementHandleType.Label) && this.View.Presenter.Node.Item.IsSelected);

						// Tracking doesn't start yet; OnMouseMove starts it once the pointer
						// passes the drag tolerance.
						this.CurrentInteraction = new PlotInteractionInfo(e.Button, e.Handle, deferSelection, e.DisplayPosition);
						// Capturing the subtree keeps move and release events coming to this view
						// while the pointer is outside it.
						Mouse.Capture(this.View, CaptureMode.SubTree);

						if (!this.CurrentInteraction.DeferSelectionUpdate)
						{
							if (this.CurrentInteraction.IsTrackable)
								this.SelectPlotItem(this.CurrentInteraction.Handle);
							else
								this.UpdateSheetItemSelection(false, true);
						}
						return;
					}
				case SheetTool.PanTool:
					{
						// Keep allow plot for panning.
						SheetItem sheetItem = this.View.Presenter.Node.Item;

						// A histogram pans only along X; the pan range runs up to the measurement
						// range, with the lower bound set for logicle and logarithmic scales and
						// left unset here for a linear scale.
						if (sheetItem is HistogramPlotSheetItem)
						{
							HistogramPlotSheetItem histogramPlotSheetItem = (HistogramPlotSheetItem)sheetItem;

							// Without a measurement on the axis there is nothing to pan and no pan
							// starts.
							if (histogramPlotSheetItem.Axis.Measurement == null)
								return;

							m_PlotPanManipulator = new AxisXPanManipulator(View);

							m_PlotPanManipulator.PanXScaleMax = (Single)histogramPlotSheetItem.Axis.Measurement.Range;
							
							if (histogramPlotSheetItem.Axis.Scale == Scale.Logicle)
							{
								LogicleScaleCoefficients logicleScaleCoeff = histogramPlotSheetItem.Axis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
								double range = histogramPlotSheetItem.Axis.Measurement.Range;
								// The lower pan bound is the world value at logical position 0 on
								// the logicle scale for this range, width and decades.
								double preValue = KaluzaMath.InverseLogicle(0, range, logicleScaleCoeff.Width, logicleScaleCoeff.Decades);
								m_PlotPanManipulator.PanXScaleMin = (Single)preValue;
							}
							else if (histogramPlotSheetItem.Axis.Scale == Scale.Logarithmic)
							{
								double range = histogramPlotSheetItem.Axis.Measurement.Range;

								LogarithmicScaleCoefficients logarithmicScaleCoeff = histogramPlotSheetItem.Axis.Measurement.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
								// The logarithmic lower bound is the range divided by ten to the
								// number of decades; for example a range of 100000 with 4 decades
								// gives 10.
								double preValue = range / Math.Pow(10, logarithmicScaleCoeff.Decades);
								m_PlotPanManipulator.PanXScaleMin = (Single)preValue;
							}
						}
						else if (sheetItem is ScatterPlotSheetItem)
						{
							// Scatter plots pan on both axes and need a measurement on each;
							// bounds are computed per axis as for the histogram, except that
							// logicle lower bounds are rounded to the nearest whole value.
							ScatterPlotSheetItem scatterPlotSheetItem = (ScatterPlotSheetItem)sheetItem;

							if (scatterPlotSheetItem.XAxis.Measurement == null || scatterPlotSheetItem.YAxis.Measurement == null)
								return;

							m_PlotPanManipulator = new AxisXYPanManipulator(View);

							m_PlotPanManipulator.PanXScaleMax = (Single)scatterPlotSheetItem.XAxis.Measurement.Range;
							m_PlotPanManipulator.PanYScaleMax = (Single)scatterPlotSheetItem.YAxis.Measurement.Range;

							if (scatterPlotSheetItem.XAxis.Scale == Scale.Logicle)
							{
								LogicleScaleCoefficients logicleScaleCoeff = scatterPlotSheetItem.XAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
								double range = scatterPlotSheetItem.XAxis.Measurement.Range;
								double preValue = Math.Round(KaluzaMath.InverseLogicle(0, range, logicleScaleCoeff.Width, logicleScaleCoeff.Decades));
								m_PlotPanManipulator.PanXScaleMin = (Single)preValue;
							}
							else if (scatterPlotSheetItem.XAxis.Scale == Scale.Logarithmic)
							{
								double range = scatterPlotSheetItem.XAxis.Measurement.Range;

								LogarithmicScaleCoefficients logarithmicScaleCoeff = scatterPlotSheetItem.XAxis.Measurement.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
								double preValue = range / Math.Pow(10, logarithmicScaleCoeff.Decades);
								m_PlotPanManipulator.PanXScaleMin = (Single)preValue;
							}

							if (scatterPlotSheetItem.YAxis.Scale == Scale.Logicle)
							{

								double range = scatterPlotSheetItem.YAxis.Measurement.Range;

								LogicleScaleCoefficients logicleScaleCoeff = (scatterPlotSheetItem.YAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients);
								double preValue = Math.Round(KaluzaMath.InverseLogicle(0, range, logicleScaleCoeff.Width, logicleScaleCoeff.Decades));
								m_PlotPanManipulator.PanYScaleMin = (Single)preValue;
							}
							else if (scatterPlotSheetItem.YAxis.Scale == Scale.Logarithmic)
							{
								double range = scatterPlotSheetItem.YAxis.Measurement.Range;

								LogarithmicScaleCoefficients logarithmicScaleCoeff = (scatterPlotSheetItem.YAxis.Measurement.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients);
								double preValue = range / Math.Pow(10, logarithmicScaleCoeff.Decades);
								m_PlotPanManipulator.PanYScaleMin = (Single)preValue;
							}

						}
						else
						{
							// Other plot kinds don't pan.
							return;
						}

						PlotLayer layer = View.PlotDisplay.PlotSurface.PlotLayer;
						Point pt = e.ButtonEventArgs.GetPosition(layer);
						// The pan starts from the press position in plot layer coordinates, and
						// the layer takes capture so later track events reach DoPanManipulator in
						// OnTrackPlotItem.
						m_PlotPanManipulator.StartPanManipulator(pt);
						Mouse.Capture(layer, CaptureMode.SubTree);

						// Okay deal with selection
						View.Presenter.Host.Sheet.ReplaceSheetItemSelection(View.Presenter.Node, View.Model);

						// Flags the event as a pan for whoever raised it.
						e.IsPanning = true;

						return;
					}
				case SheetTool.AutoGate:
					{
						// Auto gate handles the press entirely, including resetting the tool.
						this.HandleForAutoGate(e.LogicalPosition);
						return;
					}
				default: break;
			}

			// Start a new operation.
			SheetItemSelection selection = new SheetItemSelection(this.View.Presenter);
			// The add action is created at the logical press position; for ZoomOut its
			// ResultZoomOutItem is read below, for other tools the new element is read by
			// HandleForNewElement.
			AddNewPlotItemAction newItemAction = AddNewPlotItemAction.CreateActionForTool(this.View.Presenter.Host.CurrentSheetToolType, selection,
				e.LogicalPosition.X, e.LogicalPosition.Y);

			this.ExecuteCancellableOperation(newItemAction);

			// Handle zoom out operation
			if (this.View.Presenter.Host.CurrentSheetToolType == SheetTool.ZoomOut)
			{
				// Zoom out restores the axis limits saved in the last zoom marker and then removes
				// it, so each press undoes one zoom level. No marker means nothing to undo and the
				// operation is cancelled.
				SheetItem sheetItem = newItemAction.ResultZoomOutItem;
				ZoomInMarker zoomMarker = sheetItem.ZoomMarkers.GetLastMarker();

				if (zoomMarker == null)
				{
					this.CancelCurrentOperation();
					return;
				}
				
				if (zoomMarker is LinearZoomInMarker)
				{
					LinearZoomInMarker lzMarker = zoomMarker as LinearZoomInMarker;
					List<String> lzMarkerNames = new List<String>();
					lzMarkerNames.Add(lzMarker.Measurement.Name);

					// The restoring action must match the axis scale; logicle also needs the
					// measurement's current decades and width. A scale other than these three
					// restores nothing but the marker is still removed.
					if (lzMarker.CurrentAxis.Scale == Scale.Linear)
						this.ExecuteCancellableOperation(new SetLinearZoomAction(selection, lzMarkerNames,
							lzMarker.PreviousX0, lzMarker.PreviousX1, false));
					else if (lzMarker.CurrentAxis.Scale == Scale.Logarithmic)
						this.ExecuteCancellableOperation(new SetLogZoomAction(selection, lzMarkerNames,
							lzMarker.PreviousX0, lzMarker.PreviousX1, false));
					else if (lzMarker.CurrentAxis.Scale == Scale.Logicle)
						this.ExecuteCancellableOperation(new SetLogicleZoomAction(selection, lzMarkerNames,
							lzMarker.PreviousX0, lzMarker.PreviousX1, (lzMarker.CurrentAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients).Decades,
							(lzMarker.CurrentAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients).Width, false));
				}
				else if (zoomMarker is RectangleZoomInMarker)
				{
					RectangleZoomInMarker rzMarker = zoomMarker as RectangleZoomInMarker;
					List<String> rzMarkerNames = new List<String>();
					rzMarkerNames.Add(rzMarker.Measurement.Name);

					if (rzMarker.CurrentAxis.Scale == Scale.Linear)
						this.ExecuteCancellableOperation(new SetLinearZoomAction(selection, rzMarkerNames,
							rzMarker.PreviousX0, rzMarker.PreviousX1, false));
					else if (rzMarker.CurrentAxis.Scale == Scale.Logarithmic)
						this.ExecuteCancellableOperation(new SetLogZoomAction(selection, rzMarkerNames,
							rzMarker.PreviousX0, rzMarker.PreviousX1, false));
					else if (rzMarker.CurrentAxis.Scale == Scale.Logicle)
						this.ExecuteCancellableOperation(new SetLogicleZoomAction(selection, rzMarkerNames,
							rzMarker.PreviousX0, rzMarker.PreviousX1,
							(rzMarker.CurrentAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients).Decades,
							(rzMarker.CurrentAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients).Width, false));

					// A rectangle marker restores X first, then reuses the name list for the Y
					// measurement and restores Y the same way.
					rzMarkerNames.Clear();
					rzMarkerNames.Add(rzMarker.YAxisMeasurement.Name);

					if (rzMarker.CurrentYAxis.Scale == Scale.Linear)
						this.ExecuteCancellableOperation(new SetLinearZoomAction(selection, rzMarkerNames,
							rzMarker.PreviousY0, rzMarker.PreviousY1, false));
					else if (rzMarker.CurrentYAxis.Scale == Scale.Logarithmic)
						this.ExecuteCancellableOperation(new SetLogZoomAction(selection, rzMarkerNames,
							rzMarker.PreviousY0, rzMarker.PreviousY1, false));
					else if (rzMarker.CurrentYAxis.Scale == Scale.Logicle)
						this.ExecuteCancellableOperation(new SetLogicleZoomAction(selection, rzMarkerNames,
							rzMarker.PreviousY0, rzMarker.PreviousY1,
							(rzMarker.CurrentYAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients).Decades,
							(rzMarker.CurrentYAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients).Width, false));
				}

				sheetItem.ZoomMarkers.RemoveLastMarker();

				// Once the last marker is gone the default tool returns.
				if (sheetItem.ZoomMarkers.GetCount() == 0)
				{
					this.Host.ResetToDefaultTool();
					return;
				}
			}
			else
			{
				// Null means the action created no element to track.
				PlotElementHandle newHandle = this.HandleForNewElement(newItemAction);
				if (newHandle == null)
				{
					this.Host.ResetToDefaultTool();
					return;
				}

				// Select the new item before tracking it.
				this.SelectPlotItem(newHandle, true);

				// Unlike a selection-tool press, a new element starts tracking at once with the
				// press timestamp, with no drag tolerance and no deferred selection, so the
				// following drag goes straight to the new element's updater.
				this.CurrentInteraction = new PlotInteractionInfo(e.Button, newHandle, false, e.DisplayPosition);
				this.Tracker = this.CreatePlotElementTracker(newHandle, true);
				this.CurrentInteraction.StartTracking(e.ButtonEventArgs.Timestamp);
			}
		}

		/// <summary>
		/// Creates an automatic gate from the cluster outline held by the plot layer. Only
		/// histogram, scatter and density layers with measurements on the axes they use are
		/// accepted; otherwise the press is ignored and the tool is not reset. After the add
		/// action, auto gate mode is turned off and the outline, held in display coordinates, is
		/// converted to logical coordinates and then to world values through the item's axes before
		/// being set as the gate's points. A missing item or outline, or an empty outline, cancels
		/// the operation; in every accepted case the default tool is restored at the end.
		/// </summary>
		private void HandleForAutoGate(Point ptLogicalPoint)
		{
			if (!(View.PlotDisplay.PlotSurface.PlotLayer is Histogram) && !(View.PlotDisplay.PlotSurface.PlotLayer is ScatterPlot) && !(View.PlotDisplay.PlotSurface.PlotLayer is DensityPlot))
				return;

			// histogram with no x-measurement or scatter/density with one or no measurement on a axis
			if ((View.PlotDisplay.PlotSurface.PlotLayer is Histogram) && ((Histogram)View.PlotDisplay.PlotSurface.PlotLayer).AxisParameters[0].Measurement == null)
				return;
			if (View.PlotDisplay.PlotSurface.PlotLayer is ScatterPlot)
				if (((ScatterPlot)View.PlotDisplay.PlotSurface.PlotLayer).AxisParameters[0].Measurement == null || ((ScatterPlot)View.PlotDisplay.PlotSurface.PlotLayer).AxisParameters[1].Measurement == null)
					return;
			if (View.PlotDisplay.PlotSurface.PlotLayer is DensityPlot)
				if (((DensityPlot)View.PlotDisplay.PlotSurface.PlotLayer).AxisParameters[0].Measurement == null || ((DensityPlot)View.PlotDisplay.PlotSurface.PlotLayer).AxisParameters[1].Measurement == null)
					return;

			SheetItemSelection selection = new SheetItemSelection(this.View.Presenter);
			AddNewPlotItemAction newItemAction = AddNewPlotItemAction.CreateActionForTool(this.View.Presenter.Host.CurrentSheetToolType, selection,
				ptLogicalPoint.X, ptLogicalPoint.Y);

			this.ExecuteCancellableOperation(newItemAction);

			if (View.PlotDisplay.PlotSurface.PlotLayer is Histogram)
			{
				Histogram histoPlot = (Histogram)View.PlotDisplay.PlotSurface.PlotLayer;
				histoPlot.AutoGateMode = false;
				histoPlot.InvalidateVisual();

				if (newItemAction.SelectModelItem != null && histoPlot.ClusterOutline != null)
				{
					SheetItem item = newItemAction.SelectModelItem;
					List<PointM> pm = new List<PointM>();
					foreach (Point pt in histoPlot.ClusterOutline)
					{
						// Histograms convert only X to world values; Y stays in logical
						// coordinates.
						Point logPt = histoPlot.DisplayToLogical(pt);

						logPt.X = item.GetXAxis().LogicalToWorld(logPt.X);

						PointM ptm = new PointM(logPt);
						pm.Add(ptm);
					}
					if (pm.Count > 0)
					{
						GateSelection gateSelection = new GateSelection(newItemAction.ResultGate);
						Model.Execute(new SetAutoGatePointsAction(gateSelection, pm.ToArray(), histoPlot.AutoGateToolInstance));
					}
					else
					{
						this.CancelCurrentOperation();
					}
				}
				else
				{
					this.CancelCurrentOperation();
				}
			}
			else if (View.PlotDisplay.PlotSurface.PlotLayer is ScatterPlot || View.PlotDisplay.PlotSurface.PlotLayer is DensityPlot)
			{
				// Scatter and density layers share ImageParameterPlot, so one branch serves both
				// and converts both coordinates.
				ImageParameterPlot scatterPlot = (ImageParameterPlot)View.PlotDisplay.PlotSurface.PlotLayer;
				scatterPlot.AutoGateMode = false;
				scatterPlot.InvalidateVisual();

				if (newItemAction.SelectModelItem != null && scatterPlot.ClusterOutline != null)
				{
					SheetItem item = newItemAction.SelectModelItem;
					List<PointM> pm = new List<PointM>();
					foreach (Point pt in scatterPlot.ClusterOutline)
					{
						Point logPt = scatterPlot.DisplayToLogical(pt);
						logPt.X = item.GetXAxis().LogicalToWorld(logPt.X);
						logPt.Y = item.GetYAxis().LogicalToWorld(logPt.Y);

						PointM ptm = new PointM(logPt);
						pm.Add(ptm);
					}
					if (pm.Count > 0)
					{
						GateSelection gateSelection = new GateSelection(newItemAction.ResultGate);
						Model.Execute(new SetAutoGatePointsAction(gateSelection, pm.ToArray(), scatterPlot.AutoGateToolInstance));
					}
					else
					{
						this.CancelCurrentOperation();
					}
				}
				else
				{
					this.CancelCurrentOperation();
				}
			}
			this.Host.ResetToDefaultTool();
		}

		/// <summary>
		/// Deletes the vertex at index from the polygon gate when the handle allows it and reports
		/// whether it did, so the caller knows the press was used.
		/// </summary>
		private Boolean RemoveVertex(PolygonPlotGateHandle handle, Int32 index)
		{
			if (handle.CanDelete)
			{
				RemovePolygonGateVertexAction action = new RemovePolygonGateVertexAction(new GateSelection(new Gate[] { handle.Element.Tag as Gate }), index);
				this.ExecuteCancellableOperation(action);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Completes a left press: applies a deferred selection, returns to idle unless a drag
		/// turned into tracking, releases capture and re-enables scrolling into view. A tracking
		/// interaction stays active until OnTrackPlotItem receives its end or abort event. With the
		/// pan tool and no left-button interaction, it ends the pan instead.
		/// </summary>
		private void MouseLeftButtonUpInPlot(HitPlotRoutedEventArgs e)
		{
			if ((this.CurrentInteraction.Button == MouseButton.Left) && this.CurrentInteraction.Button.HasValue)
			{
				// Handle a deferred click type of selection.
				if (this.CurrentInteraction.DeferSelectionUpdate)
				{
					if (this.CurrentInteraction.IsTrackable)
					{
						this.SelectPlotItem(this.CurrentInteraction.Handle);
					}
					else
					{
						this.UpdateSheetItemSelection(false, true);
					}
				}

				/* If tracking hasn't been started, we discard the annotation handle, so 
				 * we don't have to delete the element on a subsequent delete action. */
				if (!this.CurrentInteraction.IsTracking)
				{
					this.CurrentInteraction = PlotInteractionInfo.Idle;
				}

				this.View.ReleaseMouseCapture();

				this.ItemCanMoveIntoView = true;
			}
			else if (this.View.Presenter.Host.CurrentSheetToolType == SheetTool.PanTool && m_PlotPanManipulator != null)
			{
				// End the panning operation.
				PlotLayer layer = View.PlotDisplay.PlotSurface.PlotLayer;

				// Ends the pan and releases the capture the plot layer took on the press.
				m_PlotPanManipulator.EndPanManipulator();
				layer.ReleaseMouseCapture();

				this.ItemCanMoveIntoView = true;
			}
		}

		public override void OnLostMouseCapture(MouseEventArgs e)
		{
			// Only interactions that hold capture drop to idle, so losing capture during a drag or
			// pending press abandons it.
			if (this.CurrentInteraction.ExpectsMouseCapture)
				this.CurrentInteraction = PlotInteractionInfo.Idle;

			base.OnLostMouseCapture(e);
		}

		/// <summary>
		/// Decides whether a pending left press becomes a drag. Once the pointer passes the drag
		/// tolerance from the press location, deferred selection is cancelled; a trackable handle
		/// without Alt starts tracking, while Alt or an untrackable handle abandons the interaction
		/// and releases capture.
		/// </summary>
		public override void OnMouseMove(MouseEventArgs e)
		{
			try
			{
				// We only care about mouse movements if we're deferring a decision on whether to start any tracking.
				if (this.CurrentInteraction.Button == MouseButton.Left && this.CurrentInteraction.Button.HasValue &&
					!this.CurrentInteraction.IsTracking)
				{
					Point currentPosition = MousePosition.CurrentScreenPoint;

					Boolean dragToleranceExceeded = DragDropUtilities.DragDropManager.DragToleranceExceeded(currentPosition, this.CurrentInteraction.StartLocation);
					if (dragToleranceExceeded)
					{
						// Okay, we're dragging. Ignore previous mouse-down location.
						this.CurrentInteraction.DeferSelectionUpdate = false;

						// Handle whether alt is down to start a drag.
						Boolean altIsDown = (Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.None;
						if (!altIsDown)
						{
							if (this.CurrentInteraction.IsTrackable)
							{
								// A center handle moves every selected element, so the selection
								// is left as is; other handles first become the only selection.
								if (!MultipleHandlesCanBeTracked(this.CurrentInteraction.Handle))
								{
									// Prepare for tracking by selecting the plot item and eliminating other selections.
									this.SelectPlotItem(this.CurrentInteraction.Handle, true);
								}

								// The tracker is created before StartTracking so the first track
								// event has an updater.
								this.Tracker = CreatePlotElementTracker(this.CurrentInteraction.Handle, false);
								this.CurrentInteraction.StartTracking(e.Timestamp);
							}
							else
							{
								// Abort tracking operation.
								this.View.ReleaseMouseCapture();
								this.CurrentInteraction = PlotInteractionInfo.Idle;
							}
						}
						else
						{
							// Abort tracking operation.
							this.View.ReleaseMouseCapture();
							this.CurrentInteraction = PlotInteractionInfo.Idle;
						}
					}
				}

				base.OnMouseMove(e);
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

		/// <summary>
		/// While any interaction is active the right press is swallowed; the pan tool ignores right
		/// presses entirely.
		/// </summary>
		public override void OnMouseRightButtonDown(MouseButtonEventArgs e)
		{
			// Don't process the second event of a possible double-click.
			if (!this.CurrentInteraction.IsIdle)
			{
				e.Handled = true;
				return;
			}

			if (this.View.Presenter.Host.CurrentSheetToolType == SheetTool.PanTool)
			{
				e.Handled = true;
				return;
			}

			this.ItemCanMoveIntoView = true;

			// If we didn't hit anything, we do a right-click in sheet item.
			PlotElementHandle handle = this.View.PlotDisplay.PlotSurface.GateLayer.HitTest(e.GetPosition(this.View.PlotDisplay.PlotSurface.GateLayer));
			if (handle != PlotElementHandle.Empty)
			{
				if (!PlotInteractionTool.ElementIsSelected(handle))
					this.SelectPlotItem(handle);

				this.CurrentInteraction = new PlotInteractionInfo(e.ChangedButton, handle, false, e.GetPosition(handle.Element.Layer));
				e.Handled = true;
			}
			else
			{
				this.CurrentInteraction = new PlotInteractionInfo(e.ChangedButton, PlotElementHandle.Empty, false, new Point(-1, -1));
			}

			Mouse.Capture(this.View, CaptureMode.SubTree);

			// Any right press that gets this far turns auto gate mode off and redraws the layer.
			if (this.View.PlotDisplay.PlotSurface.PlotLayer is Histogram)
			{
				Histogram histoPlot = (Histogram)this.View.PlotDisplay.PlotSurface.PlotLayer;
				histoPlot.AutoGateMode = false;
				histoPlot.InvalidateVisual();
			}
			else if (this.View.PlotDisplay.PlotSurface.PlotLayer is ScatterPlot || this.View.PlotDisplay.PlotSurface.PlotLayer is DensityPlot)
			{
				ImageParameterPlot scatterPlot = (ImageParameterPlot)this.View.PlotDisplay.PlotSurface.PlotLayer;
				scatterPlot.AutoGateMode = false;
				scatterPlot.InvalidateVisual();
			}
		}

		public override void OnMouseRightButtonUp(MouseButtonEventArgs e)
		{
			if (this.View.Presenter.Host.CurrentSheetToolType == SheetTool.PanTool)
			{
				e.Handled = true;
				return;
			}

			// Only a right press recorded by OnMouseRightButtonDown is completed here; a right
			// release without one is swallowed.
			if ((this.CurrentInteraction.Button == MouseButton.Right) && this.CurrentInteraction.Button.HasValue)
			{
				this.CurrentInteraction = PlotInteractionInfo.Idle;
				this.View.ReleaseMouseCapture();
			}
			else
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// A press with click count 1 starts an interaction, any higher count is a double-click,
		/// and a release finishes the interaction; the event is marked handled whenever no
		/// exception occurs.
		/// </summary>
		public override void OnPlotSurfaceHit(HitPlotRoutedEventArgs e)
		{
			try
			{
				if (e.ButtonState == MouseButtonState.Pressed)
				{
					if (e.ClickCount == 1)
						this.MouseLeftButtonDownInPlot(e);
					else
						this.MouseLeftButtonDoubleClickInPlot();
				}
				else
				{
					this.MouseLeftButtonUpInPlot(e);
				}

				e.Handled = true;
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

		/// <summary>
		/// Forwards each track event to the element updater, or to the pan manipulator when there
		/// is no updater, the pan tool is active and the view allows panning.
		/// </summary>
		public override void OnTrackPlotItem(TrackHandleRoutedEventArgs e)
		{
			try
			{
				try
				{
					if (this.Tracker != null)
					{
						this.Tracker.TrackPlotElement(e);
					}
					else if (this.View.Presenter.Host.CurrentSheetToolType == SheetTool.PanTool && (m_PlotPanManipulator != null) && View.PanEnable)
					{
						Point ptDisplayPos = e.TrackingPosition;

						m_PlotPanManipulator.DoPanManipulator(ptDisplayPos);
					}

					e.Handled = true;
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
			finally
			{
				// Runs even after a failure, so an end or abort event always clears the tracker
				// and returns to idle.
				if ((e.EventType == TrackEventType.AbortTracking) ||
					(e.EventType == TrackEventType.EndTracking))
				{
					this.Tracker = null;
					this.CurrentInteraction = PlotInteractionInfo.Idle;
				}
			}
		}

		#endregion
	}
}
