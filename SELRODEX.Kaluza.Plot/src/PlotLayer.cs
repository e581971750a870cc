using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.MicroMvvm;

namespace SELRODEX.Kaluza.Plot {
	/// <summary>
	/// Base class for plot layer controls.
	/// </summary>
	public partial class PlotLayer : Canvas, IDisposable, IPlotErrorHost {

		/// <summary>
		/// Set when the layer's visual parent changes; null when that parent is not a PlotSurface,
		/// and cleared by Dispose.
		/// </summary>
		private PlotSurface _Parent;
		/// <summary>
		/// The private fields mirror the dependency properties so the getters avoid a GetValue
		/// lookup; the changed callbacks keep them in step.
		/// </summary>
		private bool _Highlight;
		private bool _IsRolloverEnabled;
		private double _ClickSlop;
		private double _Scale;
		private bool _ShowBorder;

		/// <summary>
		///		show "All channels" item
		///		(a change is reported through Changed, so that the statistics rows follow it)
		/// </summary>
		public bool ShowTheAllItem { get { return _ShowTheAllItem; } set { if (_ShowTheAllItem != value) { _ShowTheAllItem = value; OnChanged(); } } }
		private bool _ShowTheAllItem;

		/// <summary>
		/// Shares the property with PlotControl through AddOwner, so the one-way bindings in
		/// InitializeBindings can bind it to the parent under the same name.
		/// </summary>
		public static readonly DependencyProperty HighlightProperty = PlotControl.HighlightProperty.AddOwner(
			typeof(PlotLayer), new FrameworkPropertyMetadata(false,
				new PropertyChangedCallback(HighlightPropertyChangedCallback)));

		/// <summary>
		/// AffectsRender makes a change in rollover state redraw the layer. This property defaults
		/// to true, whereas Highlight and ShowBorder default to false.
		/// </summary>
		public static readonly DependencyProperty IsRolloverEnabledProperty = PlotControl.IsRolloverEnabledProperty.AddOwner(
			typeof(PlotLayer), new FrameworkPropertyMetadata(true,
				FrameworkPropertyMetadataOptions.AffectsRender,
				new PropertyChangedCallback(IsRolloverEnabledPropertyChangedCallback)));

		public static readonly DependencyProperty ScaleProperty = PlotControl.ScaleProperty.AddOwner(
			typeof(PlotLayer), new FrameworkPropertyMetadata(PlotConstants.DefaultScale,
				new PropertyChangedCallback(ScalePropertyChangedCallback)));

		public static readonly DependencyProperty ShowBorderProperty = PlotControl.ShowBorderProperty.AddOwner(
			typeof(PlotLayer), new FrameworkPropertyMetadata(false,
				new PropertyChangedCallback(ShowBorderPropertyChangedCallback)));

		public static readonly RoutedEvent HitPlotEvent = EventManager.RegisterRoutedEvent("HitPlot", RoutingStrategy.Bubble, typeof(EventHandler<HitPlotRoutedEventArgs>), typeof(PlotLayer));
		public static readonly RoutedEvent TrackHandleEvent = EventManager.RegisterRoutedEvent("TrackHandle", RoutingStrategy.Bubble, typeof(EventHandler<TrackHandleRoutedEventArgs>), typeof(PlotLayer));

		public event EventHandler Changed;
		public event EventHandler VisibleChanged;
		public event EventHandler<HitPlotRoutedEventArgs> HitPlot {
			add { this.AddHandler(PlotLayer.HitPlotEvent, value); }
			remove { this.RemoveHandler(PlotLayer.HitPlotEvent, value); }
		}
		public event EventHandler<TrackHandleRoutedEventArgs> TrackHandle {
			add { this.AddHandler(PlotLayer.TrackHandleEvent, value); }
			remove { this.RemoveHandler(PlotLayer.TrackHandleEvent, value); }
		}

		/// <summary>
		/// Overrides Visibility metadata for this type only, keeping the inherited default value
		/// while adding a changed callback that raises VisibleChanged.
		/// </summary>
		static PlotLayer() {
			PropertyMetadata visibilityMetadata = UIElement.VisibilityProperty.GetMetadata(typeof(PlotLayer));
			UIElement.VisibilityProperty.OverrideMetadata(
				typeof(PlotLayer),
				new FrameworkPropertyMetadata(visibilityMetadata.DefaultValue, new PropertyChangedCallback(VisibilityPropertyChangedCallback)));
		}

		/// <summary>
		/// Plot layer constructor.
		/// </summary>
		public PlotLayer() {
			// Fields are seeded from the property defaults because the changed callbacks do not
			// run for a default value.
			_Highlight = (bool)GetValue(HighlightProperty);
			_IsRolloverEnabled = (bool)GetValue(IsRolloverEnabledProperty);
			_ClickSlop = PlotConstants.DefaultClickSlop;
			_Scale = (double)GetValue(ScaleProperty);
			_ShowBorder = (bool)GetValue(ShowBorderProperty);

			// Load XAML
			InitializeComponent();

			// Tracker
			Tracker = new Tracker(new PlotLayerTrackerHost(this));

			// Bounding box (i.e. border)
			PlotUtilities.BindTwoWay(
				this.BoundingBox,
				UIElement.VisibilityProperty,
				this,
				PlotLayer.ShowBorderProperty.Name,
				new BooleanToVisibilityConverter());

			// Drawing outside the measured area is clipped, so layers stacked on one surface do
			// not paint over each other's edges.
			ClipToBounds = true;
			MeasuredSize = new Size(0, 0);

			ShowTheAllItem = true;
		}

		/// <summary>
		/// Recursively checks if ancestors of a DependencyObject
		/// are ScrollBar class objects.
		/// </summary>
		/// <param name="child"></param>
		/// <returns></returns>
		public static bool ParentIsScrollBar(DependencyObject child) {
			DependencyObject parentObject = VisualTreeHelper.GetParent(child);

			// Reaching the root without meeting a ScrollBar means the element is not inside one.
			if (parentObject == null) {
				return false;
			}

			// The search stops at the layer itself, so a ScrollBar that holds the whole layer does
			// not count.
			if (parentObject is PlotLayer) {
				return false;
			}

			if (parentObject is ScrollBar) {
				return true;
			}

			return ParentIsScrollBar(parentObject);
		}

		/// <summary>
		/// The finalizer calls Dispose(false), which only drops the parent reference.
		/// </summary>
		~PlotLayer() {
			Dispose(false);
		}

		/// <summary>
		/// Gets the parent plot surface.
		/// </summary>
		public PlotSurface Parent {
			get { return _Parent; }
		}

		/// <summary>
		/// Gets the plot type the layer renders.
		/// </summary>
		public virtual PlotType PlotType {
			get { return (Parent == null) ? PlotType.Undefined : Parent.PlotType; }
		}

		internal double NominalPlotWidth {
			get {
				if (Parent != null) {
					// Assumes Parent.Parent is not null whenever Parent is set.
					double plotWidth = Parent.Parent.PlotWidth;

					// NaN or infinite plot sizes (auto or unbounded) fall back to the nominal
					// constant, so MeasureSize always gets a finite size.
					if (!double.IsNaN(plotWidth) && !double.IsInfinity(plotWidth)) {
						return plotWidth;
					}
				}

				return PlotConstants.NominalPlotWidth;
			}
		}

		internal double NominalPlotHeight {
			get {
				if (Parent != null) {
					double plotHeight = Parent.Parent.PlotHeight;

					if (!double.IsNaN(plotHeight) && !double.IsInfinity(plotHeight)) {
						return plotHeight;
					}
				}

				return PlotConstants.NominalPlotHeight;
			}
		}

		internal PlotTitle Title {
			get { return (Parent == null) ? null : Parent.Title; }
		}

		/// <summary>
		/// Gets the tracker associated with the plot layer.
		/// </summary>
		public Tracker Tracker { get; private set; }

		internal PlotElementHandle TrackingHandle { get; set; }

		/// <summary>
		/// Gets a value indicating whether the plot layer has errors.
		/// </summary>
		public virtual bool HasErrors {
			get { return false; }
		}

		/// <summary>
		/// Gets the errors on the plot layer.
		/// </summary>
		public virtual IEnumerable<KaluzaException> Errors {
			get { return PlotErrorContainer.Empty; }
		}

		/// <summary>
		/// Gets the actual size of the rendered plot.
		/// </summary>
		public Size MeasuredSize { get; set; }

		internal StatisticsPlot StatisticsPlot {
			get { return (Parent == null) ? null : Parent.StatisticsPlot; }
		}

		/// <summary>
		/// True if the content size is variable, false if it is fixed.
		/// </summary>
		/// 
		/// <remarks>
		/// CAUTION: This property is somewhat misleadingly named. It should really be called
		/// "is dependent", in the sense that the content size depends on the layout. See
		/// RenderIdentityCache, where the "is dependent" state is tracked.
		/// </remarks>
		internal virtual bool IsContentSizeVariable {
			get { return false; }
		}

		internal double ClickSlop {
			get { return _ClickSlop; }
			set {
				// Zero is allowed and means no slop; a negative value throws, and the old value is
				// kept.
				if (value < 0) {
					throw new ArgumentOutOfRangeException("value");
				}

				_ClickSlop = value;
			}
		}

		public bool IsUserInterfaceVisible {
			get { return (Visibility == Visibility.Visible); }
		}

		public bool Highlight {
			get { return _Highlight; }
			set { SetValue(HighlightProperty, value); }
		}

		private static void HighlightPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
			PlotLayer layer = (PlotLayer)d;

			layer._Highlight = (bool)eventArgs.NewValue;

			// OnHighlightChanged is queued rather than called directly, so it runs after the
			// current property change and layout pass. Several changes in a row each queue one
			// call.
			layer.Dispatcher.BeginInvoke(
				DispatcherPriority.Normal,
				new Action(layer.OnHighlightChanged));
		}

		public bool IsRolloverEnabled {
			get { return _IsRolloverEnabled; }
			set { SetValue(IsRolloverEnabledProperty, value); }
		}

		private static void IsRolloverEnabledPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
			PlotLayer layer = (PlotLayer)d;

			layer._IsRolloverEnabled = (bool)eventArgs.NewValue;
		}

		public double Scale {
			get { return _Scale; }
			set { SetValue(ScaleProperty, value); }
		}

		private static void ScalePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
			PlotLayer layer = (PlotLayer)d;

			layer._Scale = (double)eventArgs.NewValue;
			layer.OnScaleChanged();
		}

		public bool ShowBorder {
			get { return _ShowBorder; }
			set { SetValue(ShowBorderProperty, value); }
		}

		private static void ShowBorderPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
			PlotLayer layer = (PlotLayer)d;

			layer._ShowBorder = (bool)eventArgs.NewValue;
		}

		private static void VisibilityPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
			PlotLayer layer = (PlotLayer)d;
			// Queued for the same reason as the highlight change; each visibility change raises
			// VisibleChanged once and then Changed.
			layer.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(layer.OnVisibleChanged));
		}

		internal virtual void InitializeAxes() {
		}

		internal virtual void InitializeBindings() {
			// Values are copied before binding, so the layer holds the parent's state even before
			// the bindings first update. This needs Parent to be non-null.
			Highlight = Parent.Highlight;
			IsRolloverEnabled = Parent.IsRolloverEnabled;
			Scale = Parent.Scale;

			PlotUtilities.BindOneWay(this, PlotLayer.HighlightProperty, Parent, PlotLayer.HighlightProperty.Name);
			PlotUtilities.BindOneWay(this, PlotLayer.IsRolloverEnabledProperty, Parent, PlotLayer.IsRolloverEnabledProperty.Name);
			PlotUtilities.BindOneWay(this, PlotLayer.ScaleProperty, Parent, PlotLayer.ScaleProperty.Name);
		}

		internal virtual void ClearBindings() {
			BindingOperations.ClearBinding(this, PlotLayer.HighlightProperty);
			BindingOperations.ClearBinding(this, PlotLayer.IsRolloverEnabledProperty);
			BindingOperations.ClearBinding(this, PlotLayer.ScaleProperty);
		}

		internal void TrackElementHandle(PlotElementHandle handle, Point anchor, int timestamp) {
			if (handle == null) {
				throw new ArgumentNullException("handle");
			}

			// Only one handle can be tracked at a time; an empty handle cannot be tracked.
			if (handle.IsEmpty || Tracker.IsTracking) {
				throw new InvalidOperationException();
			}

			TrackingHandle = handle;

			Tracker.Anchor = anchor;
			// Origin is the anchor converted into the handle's logical coordinates; move amounts
			// are measured from it.
			Tracker.Origin = TrackingHandle.DisplayToLogical(anchor);
			Rect handleRectangle = TrackingHandle.HandleRectangle;
			// A rectangle spanning the full Int32 range marks a handle with no bounds. It is
			// replaced by a zero-size rectangle at the origin.
			if (handleRectangle == new Rect(Int32.MinValue, Int32.MinValue, Int32.MaxValue, Int32.MaxValue)) {
				Tracker.HandleRectangle = new Rect(Tracker.Origin, Tracker.Origin);
			} else {
				Tracker.HandleRectangle = handleRectangle;
			}
			Tracker.IsStarted = TrackingHandle.Element.IsTracking;

			// The current mouse position is read here rather than reusing the anchor, because the
			// pointer may already have moved since the press.
			Point displayPosition = Mouse.GetPosition(this);
			Point logicalPosition = TrackingHandle.DisplayToLogical(displayPosition);

			Tracker.Begin(logicalPosition, displayPosition, timestamp);
		}

		/// <summary>
		/// Stops tracking of the plot layer element handle.
		/// </summary>
		public void StopTrackingElementHandle() {
			Tracker.End();
		}

		/// <summary>
		/// Cancels tracking of the plot layer element handle.
		/// </summary>
		public void CancelTrackingElementHandle() {
			Tracker.Cancel();
		}

		/// <summary>
		/// Called by a plot layer when it encounters an error in rendering.
		/// </summary>
		public void OnPlotError() {
			PlotSurface parent = Parent;

			if (parent != null) {
				parent.OnPlotError();
			}
		}

		/// <summary>
		/// Reset any plot error that previously occured.
		/// </summary>
		public void OnResetPlotError() {
			PlotSurface parent = Parent;

			if (parent != null) {
				parent.OnResetPlotError();
			}
		}

		/// <summary>
		/// When attached, the whole surface is invalidated so that sibling layers measure again as
		/// well; a detached layer only invalidates itself.
		/// </summary>
		internal void InvalidateAllMeasures() {
			if (Parent != null) {
				Parent.InvalidateAllMeasures();
			} else {
				this.Invalidate();
			}
		}

		/// <summary>
		/// Raises the <see cref="Changed"/> event.
		/// </summary>
		public void OnChanged() {
			OnChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Raises the <see cref="VisibleChanged"/> event.
		/// </summary>
		public void OnVisibleChanged() {
			OnVisibleChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Instructs the plot layer to visit another object.
		/// </summary>
		/// <param name="visitor">The visitor object.</param>
		public virtual void Accept(IPlotLayerVisitor visitor) {
			// The base layer has no visitor support; subclasses that take part in visiting must
			// override this.
			throw new NotSupportedException();
		}

		internal virtual Size MeasureOverrideInternal(Size constraint) {
			MeasuredSize = MeasureSize(constraint);

			foreach (UIElement child in Children) {
				// The border rectangle is skipped here; MeasureOverride sizes and measures it
				// after MeasuredSize is known.
				if (!Object.ReferenceEquals(child, BoundingBox)) {
					child.Measure(MeasuredSize);
				}
			}

			return MeasuredSize;
		}

		/// <summary>
		/// Measures the size of the ink of the plot layer.
		/// </summary>
		/// <param name="constraint">An upper bound on the size of the result.</param>
		/// <returns>
		/// If the supplied constraint has NaN or Infinity components, the result will have the
		/// nominal width or height instead.
		/// </returns>
		protected virtual Size MeasureSize(Size constraint) {
			// Results are floored to whole units. For example, a width constraint of 300.7
			// measures as 300, and an infinite width becomes NominalPlotWidth.
			return new Size(
				Math.Floor((Double.IsInfinity(constraint.Width)) ? NominalPlotWidth : constraint.Width),
				Math.Floor((Double.IsInfinity(constraint.Height)) ? NominalPlotHeight : constraint.Height));
		}

		internal virtual Size ArrangeOverrideInternal(Size arrangeSize) {
			return base.ArrangeOverride(arrangeSize);
		}

		/// <summary>
		/// Renders the plot layer.
		/// </summary>
		/// <param name="dc">The DrawingContext.</param>
		protected virtual void Draw(DrawingContext dc) {
		}

		internal virtual void UpdateRolloverHighlights(MouseEventArgs e, bool leave) {
			PlotElementHandle handle = leave ? PlotElementHandle.Empty : MouseHitTest(e.GetPosition(this));
			UpdateRolloverHighlights(handle);
		}

		internal virtual void UpdateRolloverHighlights(PlotElementHandle handle) {
			
			// An empty handle sets no rollover flag, but the cursor is still updated below. A
			// handle with no cursor clears any cursor that was set before.
			if (!handle.IsEmpty) {
				handle.Element.Rollover = true;
			}

			string cursor = handle.Cursor;

			if (String.IsNullOrEmpty(cursor)) {
				PlotControl.CursorProvider.ClearCursor(this);
			} else {
				PlotControl.CursorProvider.SetCursor(this, cursor);
			}
		}

		/// <summary>
		/// Hit test the rendering of the plot layer.
		/// </summary>
		/// <param name="displayPoint">Position.</param>
		/// <returns></returns>
		public virtual PlotElementHandle HitTest(Point displayPoint) {
			return PlotElementHandle.Empty;
		}

		/// <summary>
		/// Performs application-defined tasks associated with
		/// freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		/// <param name="disposing">Called explicitly by caller.</param>
		protected virtual void Dispose(bool disposing) {
			// Only the parent reference is released, so this is safe to run from the finalizer.
			_Parent = null;
		}

		/// <summary>
		/// Raises the <see cref="Changed"/> event.
		/// </summary>
		/// <param name="e">An EventArgs containing event data.</param>
		protected virtual void OnChanged(EventArgs e) {
			if (Changed != null) {
				Changed(this, e);
			}
		}

		protected virtual void OnHitPlot(HitPlotRoutedEventArgs e) {
			RaiseEvent(e);
		}

		protected virtual void OnTrackHandle(TrackHandleRoutedEventArgs e) {
			RaiseEvent(e);
		}

		internal virtual void BeforeStartTracking(PlotElementHandle trackingHandle) {
		}

		internal virtual void AfterStopTracking(PlotElementHandle trackingHandle) {
		}

		/// <summary>
		/// Invalidate the plot layer.
		/// </summary>
		public virtual void Invalidate() {
			InvalidateMeasure();
			InvalidateVisual();
		}

		/// <summary>
		/// Exports plot data
		/// </summary>
		/// <returns>data string if the plot supports exporting, null if not</returns>
		public virtual string[,] Export(bool includeHeaders) {
			return null;
		}

		/// <summary>
		/// Raises the <see cref="VisibleChanged"/> event.
		/// </summary>
		/// <param name="e">An EventArgs containing event data.</param>
		protected virtual void OnVisibleChanged(EventArgs e) {
			if (VisibleChanged != null) {
				VisibleChanged(this, e);
			}

			OnChanged();
		}

		/// <summary>
		/// Called when the highlight state of the plot layer changes.
		/// </summary>
		protected virtual void OnHighlightChanged() {
		}

		protected virtual void OnScaleChanged() {
			// Invalidation is queued at Input priority rather than done at once, so several scale
			// changes in a row do not each force an immediate relayout.
			Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(this.Invalidate));
		}

		protected override Size MeasureOverride(Size constraint) {
			MeasureOverrideInternal(constraint);

			// The border takes the layer's measured size, so it outlines exactly the area the
			// content was measured to.
			BoundingBox.Width = MeasuredSize.Width;
			BoundingBox.Height = MeasuredSize.Height;
			BoundingBox.Measure(MeasuredSize);

			return MeasuredSize;
		}

		protected override Size ArrangeOverride(Size arrangeSize) {
			Size size = ArrangeOverrideInternal(arrangeSize);

			// nop

			return size;
		}

		protected override void OnRender(DrawingContext dc) {
			try {
				OnRenderInternal(dc);
			} catch (Exception exception) {
				// Only errors that convert to a KaluzaException are reported to the surface and
				// swallowed. Any other exception is rethrown with its stack kept.
				KaluzaException kaluzaException = KaluzaException.GetKaluzaExceptionFromGenericException(exception);

				if (kaluzaException == null) {
					throw;
				}

				OnPlotError();
			}
		}

		protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters) {
			Point point = hitTestParameters.HitPoint;

			PlotElementHandle handle = MouseHitTest(point);

			// Any point over a plot element counts as a hit, even where nothing is painted there,
			// so rollover and clicks work on thin or transparent elements.
			if (!handle.IsEmpty) {
				return new PointHitTestResult(this, point);
			}

			// Call the base hit test

			return base.HitTestCore(hitTestParameters);
		}

		protected override void OnMouseEnter(MouseEventArgs e) {
			base.OnMouseEnter(e);
			UpdateRolloverHighlights(e, false);
		}

		protected override void OnMouseLeave(MouseEventArgs e) {
			base.OnMouseLeave(e);
			UpdateRolloverHighlights(e, true);
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);

			UpdateRolloverHighlights(e, false);

			Point displayPosition = e.GetPosition(this);

			// With no handle being tracked, moves are forwarded as tracking events only while a
			// pan is under way; the vector is empty and the timestamp is -1.
			if (TrackingHandle == null) {
				if (IsPanning) {
					OnTrackHandle(new TrackHandleRoutedEventArgs(TrackEventType.Tracking, this, PlotElementHandle.Empty, displayPosition, new Vector(), true, -1, Keyboard.Modifiers)); 
				}
				return;
			}

			Point logicalPosition = TrackingHandle.DisplayToLogical(displayPosition);

			Tracker.UpdatePosition(logicalPosition, displayPosition, TrackEventType.Tracking, e.Timestamp);
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
			base.OnMouseLeftButtonDown(e);

			// If a handler lower in the tree already took the press, this layer neither tracks nor
			// raises HitPlot.
			if (e.Handled) {
				return;
			}

			Point displayPosition = e.GetPosition(this);
			PlotElementHandle handle = MouseHitTest(displayPosition);

			if (!handle.IsEmpty) {
				e.Handled = true;

				// Mouse down tracking

				if (TrackingHandle != null) {
					Point logicalPosition = TrackingHandle.DisplayToLogical(displayPosition);
					Tracker.UpdatePosition(logicalPosition, displayPosition, TrackEventType.TrackingButtonDown, e.Timestamp);

					// Hit-testing again after the tracker update lets HitPlot report the element
					// now under the pointer, which may differ from the tracked handle.
					handle = HitTest(displayPosition);
				}
			}

			// Hit plot event
			HitPlotRoutedEventArgs eventArgs = new HitPlotRoutedEventArgs(e, this, handle);
			OnHitPlot(eventArgs);
			// The HitPlot handlers decide whether a pan starts; mouse moves and button-up read
			// this flag later.
			IsPanning = eventArgs.IsPanning;
		}

		private bool IsPanning { get; set; }

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
			base.OnMouseLeftButtonUp(e);

			if (e.Handled) {
				return;
			}

			Point displayPosition = e.GetPosition(this);
			PlotElementHandle handle = MouseHitTest(displayPosition);

			if (!handle.IsEmpty) {
				e.Handled = true;

				// Mouse up tracking

				if (TrackingHandle != null) {
					Point logicalPosition = TrackingHandle.DisplayToLogical(displayPosition);
					Tracker.UpdatePosition(logicalPosition, displayPosition, TrackEventType.TrackingButtonUp, e.Timestamp);

					handle = HitTest(displayPosition);
				}
			}

			// Hit plot event
			HitPlotRoutedEventArgs eventArgs = new HitPlotRoutedEventArgs(e, this, handle);

			OnHitPlot(eventArgs);
			// While panning, the release is marked handled even if no element was hit.
			if (IsPanning) {
				e.Handled = true;
				IsPanning = false;
			}
		}

		protected override void OnLostMouseCapture(MouseEventArgs e) {
			// Losing capture ends any drag in progress through Abort, so a handle does not stay
			// stuck in its tracking state.
			Tracker.Abort(e.Timestamp);
			base.OnLostMouseCapture(e);
		}

		protected override void OnVisualParentChanged(DependencyObject oldParent) {
			// The logical parent is read here, not the visual one.
			_Parent = base.Parent as PlotSurface;
			base.OnVisualParentChanged(oldParent);
		}

		protected void OnRenderInternal(DrawingContext dc) {
			base.OnRender(dc);

			// Hidden or collapsed layers still run the base render but skip their own drawing.
			if (IsUserInterfaceVisible) {
				Draw(dc);
			}
		}

		internal void OnTrackHandle(TrackEventType eventType) {
			// The move is worked out from where the drag began, where the pointer is now, and the
			// handle's original and current bounds.
			Vector moveAmount = TrackingHandle.CalculateMoveAmount(Tracker.Origin, Tracker.Position, Tracker.HandleRectangle, TrackingHandle.HandleRectangle);

			OnTrackHandle(new TrackHandleRoutedEventArgs(eventType, this, TrackingHandle, Tracker.Position, moveAmount, Tracker.IsStarted, Tracker.Timestamp, Keyboard.Modifiers));
		}

		private PlotElementHandle MouseHitTest(Point position) {
			// While a handle is being tracked it keeps the hit even if the pointer leaves it. With
			// rollover disabled, nothing is hit. A null result from HitTest becomes Empty.
			PlotElementHandle handle = (Tracker.IsTracking) ? TrackingHandle : IsRolloverEnabled ? HitTest(position) : PlotElementHandle.Empty;

			if (handle != null) {
				return handle;
			}

			return PlotElementHandle.Empty;
		}

		#region IDisposable Members

		/// <summary>
		/// Performs application-defined tasks associated with
		/// freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}

}
