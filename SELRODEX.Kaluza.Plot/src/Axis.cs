using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// Represents an axis in PlotControl.
	/// </summary>
	public partial class Axis : Canvas
	{
		#region Fields

		// Depends on property.
		private static readonly DependencyPropertyKey LinePropertyKey = DependencyProperty.RegisterReadOnly(
			"Line", typeof(AxisLine), typeof(Axis), new FrameworkPropertyMetadata(null));

		// Depends on property.
		/// <summary>
		/// Identifies the Orientation dependency property.
		/// </summary>
		public static readonly DependencyProperty OrientationProperty =
			DependencyProperty.Register("Orientation", typeof(AxisOrientation), typeof(Axis),
				new FrameworkPropertyMetadata(AxisOrientation.None,
					FrameworkPropertyMetadataOptions.AffectsMeasure |
						FrameworkPropertyMetadataOptions.AffectsParentMeasure |
						FrameworkPropertyMetadataOptions.AffectsRender,
					OrientationPropertyChangedCallback));

		// Depends on property.
		/// <summary>
		/// Identifies the Scale dependency property.
		/// </summary>
		public static readonly DependencyProperty ScaleProperty =
			PlotControl.ScaleProperty.AddOwner(typeof(Axis),
				new FrameworkPropertyMetadata(PlotConstants.DefaultScale,
					FrameworkPropertyMetadataOptions.AffectsMeasure |
						FrameworkPropertyMetadataOptions.AffectsRender,
					ScalePropertyChangedCallback));

		// Depends on property.
		/// <summary>
		/// Identifies the Highlight dependency property.
		/// </summary>
		public static readonly DependencyProperty HighlightProperty = PlotControl.HighlightProperty.AddOwner(typeof(Axis),
			new FrameworkPropertyMetadata(false,
				FrameworkPropertyMetadataOptions.AffectsRender,
				HighlightPropertyChangedCallback));

		// Depends on property.
		/// <summary>
		/// Identifies the IsRolloverEnabled dependency property.
		/// </summary>
		public static readonly DependencyProperty IsRolloverEnabledProperty =
			PlotControl.IsRolloverEnabledProperty.AddOwner(typeof(Axis),
				new FrameworkPropertyMetadata(false,
					FrameworkPropertyMetadataOptions.AffectsRender,
					IsRolloverEnabledPropertyChangedCallback));

		// Depends on property.
		/// <summary>
		/// Identifies the ShowBorder dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowBorderProperty = PlotControl.ShowBorderProperty.AddOwner(typeof(Axis),
			new FrameworkPropertyMetadata(false,
				ShowBorderPropertyChangedCallback));

		// HitAxis routed event.
		/// <summary>
		/// Identifies the routed event.
		/// </summary>
		public static readonly RoutedEvent HitAxisEvent = EventManager.RegisterRoutedEvent(
			"HitAxis", RoutingStrategy.Bubble, typeof(EventHandler<HitAxisRoutedEventArgs>), typeof(Axis));

		/// <summary>
		/// The fields below mirror the dependency property values so that hot paths can read them
		/// without GetValue; each property-changed callback keeps its field in sync.
		/// </summary>
		private PlotSurface _parentPlotSurface;
		private AxisLine _line;
		private double _axisLength;
		private AxisOrientation _orientation;
		private double _scale;
		private bool _highlight;
		private bool _isRolloverEnabled;
		private bool _showBorder;

		#endregion // Fields.

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the Axis class.
		/// </summary>
		/// <remarks>
		/// Creates a new instance of the Axis class.
		/// </remarks>
		public Axis()
		{
			// Pull in dependency properties.
			_orientation = (AxisOrientation)GetValue(OrientationProperty);
			// Reads the registered defaults, since no callback fires for a default value and the
			// mirrors would otherwise start at zero or false.
			_scale = (double)GetValue(ScaleProperty);
			_highlight = (bool)GetValue(HighlightProperty);
			_isRolloverEnabled = (bool)GetValue(IsRolloverEnabledProperty);
			_showBorder = (bool)GetValue(ShowBorderProperty);

			// Initialize XAML objects.
			InitializeComponent();

			// Bind ShowBorder to BoundingBox.
			PlotUtilities.BindTwoWay(BoundingBox, VisibilityProperty, this, ShowBorderProperty.Name, new BooleanToVisibilityConverter());

			// Clip to our boundaries.
			ClipToBounds = true;
		}

		#endregion // Constructors.

		#region Member Access

		/// <summary>
		/// Gets a reference to the parent PlotSurface.
		/// </summary>
		public PlotSurface Parent
		{
			get { return _parentPlotSurface; }
		}

		/// <summary>
		/// Get a reference to the parent PlotType.
		/// </summary>
		internal PlotType PlotType
		{
			// Falls back to Undefined while the axis is not hosted in a PlotSurface.
			get
			{
				if (Parent == null)
					return PlotType.Undefined;

				return Parent.PlotType;
			}
		}

		/// <summary>
		/// Gets the nominal width of the parent PlotSurface.
		/// </summary>
		protected double NominalPlotWidth
		{
			get
			{
				if (Parent == null)
					return PlotConstants.NominalPlotWidth;

				return Parent.NominalPlotWidth;
			}
		}

		/// <summary>
		/// Gets the nominal height of the parent PlotSurface.
		/// </summary>
		protected double NominalPlotHeight
		{
			get
			{
				if (Parent == null)
					return PlotConstants.NominalPlotHeight;

				return Parent.NominalPlotHeight;
			}
		}

		/// <summary>
		/// Gets or sets the length of the axis.
		/// </summary>
		/// <remarks>
		/// <para>Measured in device independent pixels.</para>
		/// </remarks>
		internal double AxisLength
		{
			get
			{
				// If no value set, then default to the nominal size of the parent.
				if (double.IsNaN(_axisLength) || double.IsInfinity(_axisLength) || _axisLength.LessThanOrClose(0.0))
				{
					// A zero, negative, NaN or infinite length means unset, so horizontal axes
					// take the nominal plot width and vertical ones the nominal height; None is
					// treated as horizontal.
					switch (Orientation)
					{
						case AxisOrientation.None:
						case AxisOrientation.Top:
						case AxisOrientation.Bottom:
							return NominalPlotWidth;
						case AxisOrientation.Left:
						case AxisOrientation.Right:
							return NominalPlotHeight;

						default:
							// Any orientation value outside the enum is rejected rather than given
							// a length.
							throw new NotSupportedException();
					}
				}

				return _axisLength;
			}
			set
			{
				// Skips near-equal values so repeated layout passes do not trigger endless
				// invalidation.
				if (_axisLength.AreClose(value))
					return;

				_axisLength = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets the amount that the axis extends past the X minimum.
		/// </summary>
		/// <returns>Number</returns>
		internal double LeftOverhang
		{
			get
			{
				// Each overhang getter reads Line and DesiredSize, so for any orientation but None
				// it needs Line to be set and the axis to have been measured.
				switch (Orientation)
				{
					case AxisOrientation.Left:
						// X is always 0
						return 0.0;
					case AxisOrientation.Right:
						// X major tick
						return Math.Min(DesiredSize.Width, Line.StrokeThickness);
					case AxisOrientation.Top:
						// X1 is always the min
						return Math.Min(Line.X1, Line.X2);
					case AxisOrientation.Bottom:
						// X1 is always the min
						return Math.Min(Line.X1, Line.X2);
					case AxisOrientation.None:
						// no overhang
						return 0.0;
					default:
						throw new NotSupportedException();
				}
			}
		}

		/// <summary>
		/// Gets the amount that the axis extends past the X maximum.
		/// </summary>
		/// <returns>Number</returns>
		internal double RightOverhang
		{
			get
			{
				switch (Orientation)
				{
					case AxisOrientation.Left:
						return Math.Min(DesiredSize.Width, Line.StrokeThickness); // X is always 0
					case AxisOrientation.Right:
						return 0.0; // X major tick
					case AxisOrientation.Top:
						// Whatever lies beyond the rightmost end of the line, for example a width
						// of 200 with the line ending at 190 gives 10.
						return DesiredSize.Width - Math.Max(Line.X1, Line.X2); // X2 is always the max
					case AxisOrientation.Bottom:
						return DesiredSize.Width - Math.Max(Line.X1, Line.X2); // X2 is always the max
					case AxisOrientation.None:
						// no overhang
						return 0.0;
					default:
						throw new NotSupportedException();
				}
			}
		}

		/// <summary>
		/// Gets the amount the axis extends past the Y minimum.
		/// </summary>
		/// <returns>Number</returns>
		internal double TopOverhang
		{
			get
			{
				switch (Orientation)
				{
					case AxisOrientation.Left:
						return Math.Min(Line.Y1, Line.Y2); // Y1 is always the min
					case AxisOrientation.Right:
						return Math.Min(Line.Y1, Line.Y2); // Y1 is always the min
					case AxisOrientation.Top:
						return 0.0; // Y is always 0
					case AxisOrientation.Bottom:
						// Half the stroke reaches above the line's Y1, capped at the measured
						// height; for example Y1 = 4 with thickness 2 gives 5.
						return Math.Min(DesiredSize.Height, Line.Y1 + 0.5 * Line.StrokeThickness); // bottom potential major tick
					case AxisOrientation.None:
						// no overhang
						return 0.0;
					default:
						throw new NotSupportedException();
				}
			}
		}

		/// <summary>
		/// Gets the amount the axis extends past the Y maximum.
		/// </summary>
		/// <returns>Number</returns>
		internal double BottomOverhang
		{
			get
			{
				switch (Orientation)
				{
					case AxisOrientation.Left:
						return DesiredSize.Height - Math.Max(Line.Y1, Line.Y2); // Y2 is always the max
					case AxisOrientation.Right:
						return DesiredSize.Height - Math.Max(Line.Y1, Line.Y2); // Y2 is always the max
					case AxisOrientation.Top:
						return Math.Min(DesiredSize.Height, Line.StrokeThickness); // top potential major tick
					case AxisOrientation.Bottom:
						return 0.0; // Y is always 0
					case AxisOrientation.None:
						// no overhang
						return 0.0;
					default:
						throw new NotSupportedException();
				}
			}
		}

		/// <summary>
		/// Gets or sets a reference to the axis line.
		/// </summary>
		public AxisLine Line
		{
			get { return _line; }
			internal set
			{
				// Line can be assigned only once; assigning the same instance again is a no-op,
				// but any other instance after the first throws.
				if (value == null)
					throw new ArgumentNullException("value");

				if (ReferenceEquals(_line, value))
					return;

				// We only want to do this once for each axis.
				if (_line != null)
					throw new InvalidOperationException();

				_line = value;
				// Publishes the line through the read-only Line dependency property so that
				// bindings can see it.
				SetValue(LinePropertyKey, _line);
				Children.Add(_line);

				// Anchors the line at the canvas origin so that the overhang math can assume line
				// coordinates are axis coordinates.
				SetLeft(Line, 0);
				SetTop(Line, 0);
			}
		}

		/// <summary>
		/// Gets or sets the Orientation property, which is the orientation of the axis.
		/// </summary>
		public AxisOrientation Orientation
		{
			get { return _orientation; }
			set { SetValue(OrientationProperty, value); }
		}

		private static void OrientationPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			var axis = (Axis)d;
			axis._orientation = (AxisOrientation)eventArgs.NewValue;
			axis.OnOrientationChanged();
		}

		/// <summary>
		/// Gets or sets the Scale property.
		/// </summary>
		/// <remarks>
		/// The Scale property is used to set the size of items.
		/// </remarks>
		public double Scale
		{
			get { return _scale; }
			set { SetValue(ScaleProperty, value); }
		}

		// Scale handling.
		private static void ScalePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			var axis = (Axis)d;
			axis._scale = (double)eventArgs.NewValue;
			axis.OnScaleChanged();
		}

		/// <summary>
		/// Gets or sets the Highlight property.
		/// </summary>
		/// <remarks>
		/// <para>The Highlight property is used to visually highlight an axis.</para>
		/// </remarks>
		public bool Highlight
		{
			get { return _highlight; }
			set { SetValue(HighlightProperty, value); }
		}

		// Highlight handling.
		private static void HighlightPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			var axis = (Axis)d;
			axis._highlight = (bool)eventArgs.NewValue;
			// The redraw is posted to the dispatcher, so the line repaints after the current
			// property change completes rather than inside the callback.
			axis.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
				delegate
				{
					if (axis.Line != null)
						axis.Line.InvalidateVisual();
				}));
		}

		/// <summary>
		/// Gets or sets the IsRolloverEnabled property.
		/// </summary>
		/// <remarks>
		/// <para>The IsRolloverEnabled property controls whether the axis is highlighted on mouse over.</para>
		/// </remarks>
		public bool IsRolloverEnabled
		{
			get { return _isRolloverEnabled; }
			set { SetValue(IsRolloverEnabledProperty, value); }
		}

		// IsRolloverEnabled handling.
		private static void IsRolloverEnabledPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			var axis = (Axis)d;
			axis._isRolloverEnabled = (bool)eventArgs.NewValue;
			// Deferred like Highlight, but this calls the line's full Invalidate instead of a
			// visual-only refresh.
			axis.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
				delegate
				{
					if (axis.Line != null)
						axis.Line.Invalidate();
				}));
		}

		/// <summary>
		/// Gets or sets the ShowBorder property.
		/// </summary>
		/// <remarks>
		/// <para>The ShowBorder property controls whether the axis displays a border.</para>
		/// </remarks>
		public bool ShowBorder
		{
			get { return _showBorder; }
			set { SetValue(ShowBorderProperty, value); }
		}

		// ShowBorder handling.
		private static void ShowBorderPropertyChangedCallback(DependencyObject d,
			DependencyPropertyChangedEventArgs eventArgs)
		{
			var axis = (Axis)d;
			// Only the mirror is updated here, because the border's visibility comes from the
			// binding set up in the constructor.
			axis._showBorder = (bool)eventArgs.NewValue;
		}

		#endregion // Member Access.

		/// <summary>
		/// Converts world coordinates to display coordinates using using setting from this plot line.
		/// </summary>
		/// <param name="coordinates">A list of values representing either X position or Y position along the axis in world coordinates.</param>
		/// <returns>A list of display coordinates.</returns>
		public IList<double> WorldToDisplay(IList<double> coordinates)
		{
			return WorldToDisplay(coordinates, true);
		}

		/// <summary>
		/// Converts world coordinates to display coordinates using using setting from this plot line.
		/// </summary>
		/// <param name="coordinates">A list of values representing either X position or Y position along the axis in world coordinates.</param>
		/// <param name="round">A value indicating whether or not the display coordinates should be rounded to the nearest pixel.</param>
		/// <returns>A list of display coordinates.</returns>
		public IList<double> WorldToDisplay(IList<double> coordinates, bool round)
		{
			// The exact type check sends only LinearAxisLine itself, not subclasses, to its
			// External conversion; everything else takes the virtual path. The axis base is
			// negated as the offset.
			if (Line.GetType() == typeof(LinearAxisLine))
			{
				var axisLine = Line as LinearAxisLine;
				return axisLine.ExternalWorldToDisplay(coordinates, -Line.Base, round);
			}

			// Line must already be set; there is no null guard.
			return Line.WorldToDisplay(coordinates, -Line.Base, round);
		}

		/// <summary>
		/// Converts display coordinates to world coordinates using setting from this plot line.
		/// </summary>
		/// <param name="coordinates">A list of values representing either the X or Y pixel position on this axis.</param>
		/// <returns>A list of world coordinates.</returns>
		public IList<double> DisplayToWorld(IList<double> coordinates)
		{
			// Uses the same exact-type dispatch and negated base as WorldToDisplay, so the two
			// conversions stay inverses of each other.
			if (Line.GetType() == typeof(LinearAxisLine))
			{
				var axisLine = Line as LinearAxisLine;
				return axisLine.ExternalDisplayToWorld(coordinates, -Line.Base);
			}

			return Line.DisplayToWorld(coordinates, -Line.Base);
		}

		/// <summary>
		/// Invalidates all measures and renders.
		/// </summary>
		internal void InvalidateAllMeasures()
		{
			// If we have a parent, ask our topmost parent to invalidate.
			if (Parent != null)
				Parent.InvalidateAllMeasures();
			else
				Invalidate();
		}

		/// <summary>
		/// When implemented in a derived class, gets two collections of tick positions determined by the set minimum and maximum values.
		/// </summary>
		/// <param name="largeTickPositions"></param>
		/// <param name="smallTickPositions"></param>
		public virtual void GetTickPositions(IList<double> largeTickPositions, IList<double> smallTickPositions)
		{
			if (Line.GetType() == typeof(LinearAxisLine))
			{
				var axisLine = Line as LinearAxisLine;
				// Passes the absolute line length because Length can be negative, for example on
				// an axis whose direction is reversed.
				axisLine.ExternalGetTickPositions(largeTickPositions, smallTickPositions, Math.Abs(Line.Length));
			}
			else
				Line.GetTickPositions(largeTickPositions, smallTickPositions, Math.Abs(Line.Length));
		}

		/// <summary>
		/// Defers to MeasureOverride to compute the preferred size of the Axis.
		/// </summary>
		/// <param name="constraint"></param>
		/// <returns></returns>
		internal virtual Size MeasureOverrideInternal(Size constraint)
		{
			// BoundingBox is skipped because MeasureOverride sizes it afterwards to match the
			// result.
			foreach (UIElement element in Children)
			{
				if (!ReferenceEquals(element, BoundingBox))
					element.Measure(constraint);
			}

			// The axis asks for exactly the line's desired size, and any other children do not
			// enlarge it.
			if (Line != null)
				return Line.DesiredSize;

			return new Size(0.0, 0.0);
		}

		/// <summary>
		/// Defers to ArrangeOverride to arrange the Axis and determine the final size.
		/// </summary>
		/// <param name="arrangeSize"></param>
		internal virtual Size ArrangeOverrideInternal(Size arrangeSize)
		{
			ArrangeAxis(arrangeSize);
			// Runs the derived ArrangeAxis first so that child positions are set before the Canvas
			// arranges them.
			return base.ArrangeOverride(arrangeSize);
		}

		/// <summary>
		/// Called to arrange and size the Axis.
		/// </summary>
		/// <param name="arrangeSize"></param>
		protected virtual void ArrangeAxis(Size arrangeSize)
		{
			// Override this to change behavior.
		}

		/// <summary>
		/// Called to render the internal parts of the Axis.
		/// </summary>
		/// <param name="dc"></param>
		protected virtual void OnRenderInternal(DrawingContext dc)
		{
			// Starting point.
			base.OnRender(dc);
		}

		/// <summary>
		/// Invoked whenever the effective value of the 'Orientation' property changes.
		/// </summary>
		protected virtual void OnOrientationChanged()
		{
			Invalidate();
		}

		/// <summary>
		/// Invoked whenever the effective value of the 'Scale' property changes.
		/// </summary>
		protected virtual void OnScaleChanged()
		{
			// The line is told first, and the axis invalidation is then deferred to Input priority
			// so it runs after pending layout work.
			if (Line != null)
				Line.OnScaleChanged();

			Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)Invalidate);
		}

		/// <summary>
		/// Raises a HitAxis event.
		/// </summary>
		/// <remarks>
		/// <para>Control writers can call this method to raise the HitAxis event from
		/// within a derived control.</para>
		/// </remarks>
		/// <param name="e"></param>
		internal virtual void OnHitAxis(HitAxisRoutedEventArgs e)
		{
			// Bubbles from this axis up through its ancestors.
			RaiseEvent(e);
		}

		/// <summary>
		/// Handles a mouse button hit on the axis.
		/// </summary>
		/// <remarks>
		/// <para>Derived controls can override this method to raise the HitAxis event.</para>
		/// </remarks>
		/// <param name="e"></param>
		internal virtual void OnHitAxis(MouseButtonEventArgs e)
		{
			// Does nothing by default.
			if (e == null)
				throw new ArgumentNullException("e");
		}

		/// <summary>
		/// Called to tell the Axis object to invalidate.
		/// </summary>
		/// <remarks>
		/// <para>This method only affects UI, which simplifies unit testing.</para>
		/// </remarks>
		public virtual void Invalidate()
		{
			InvalidateMeasure();
			InvalidateVisual();

			if (Line != null)
				Line.Invalidate();
		}

		/// <summary>
		/// Copies properties from the specified axis.
		/// </summary>
		internal virtual void CopySettingsFrom(Axis other)
		{
			// A null source leaves the settings unchanged; both axes must already have a Line.
			if (other == null)
				return;

			Highlight = other.Highlight;
			IsRolloverEnabled = other.IsRolloverEnabled;
			Scale = other.Scale;

			// The line stroke is copied last because the setters above can change rendering state
			// of the line.
			Line.Stroke = other.Line.Stroke;
			Line.StrokeThickness = other.Line.StrokeThickness;
		}

		#region Protected Methods

		/// <summary>
		/// Measures the size in layout required for child elements and determines a size for
		/// this Axis.
		/// </summary>
		/// <param name="constraint">The available size that parent elements can give to child elements.</param>
		/// <returns>The desired size for this Axis in layout.</returns>
		protected override Size MeasureOverride(Size constraint)
		{
			Size desiredSize = MeasureOverrideInternal(constraint);

			// Clamps to the constraint, which also means an infinite constraint never limits the
			// size.
			if (desiredSize.Width > constraint.Width)
				desiredSize.Width = constraint.Width;
			if (desiredSize.Height > constraint.Height)
				desiredSize.Height = constraint.Height;

			// Sizes the border rectangle to the clamped desired size so that it outlines exactly
			// the laid-out area.
			BoundingBox.Width = desiredSize.Width;
			BoundingBox.Height = desiredSize.Height;
			BoundingBox.Measure(desiredSize);

			return desiredSize;
		}

		/// <summary>
		/// Positions child elements and determines a size for this Axis.
		/// </summary>
		/// <param name="arrangeSize">The final area within the parent that this Axis should use to arrange itself and its children.</param>
		/// <returns>The actual size that is used after the Axis is arranged in layout.</returns>
		protected override Size ArrangeOverride(Size arrangeSize)
		{
			Size actualSize = ArrangeOverrideInternal(arrangeSize);
			return actualSize;
		}

		/// <summary>
		/// Called to render the content of this element.
		/// </summary>
		/// <param name="dc"></param>
		protected override void OnRender(DrawingContext dc)
		{
			// Handled in derived classes.
			OnRenderInternal(dc);
		}

		/// <summary>
		/// Responsible for invoking the HitAxis routed event.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			// Both press and release reach OnHitAxis unless a handler already marked the event
			// handled.
			if (!e.Handled)
				OnHitAxis(e);
		}

		/// <summary>
		/// Responsible for invoking the HitAxis routed event.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);

			if (!e.Handled)
				OnHitAxis(e);
		}

		/// <summary>
		/// Handles the parent's visual parent being reassigned.
		/// </summary>
		/// <param name="oldParent"></param>
		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			// Keep a reference to the parent PlotSurface.
			_parentPlotSurface = base.Parent as PlotSurface;
			// Caches the logical parent only when it is a PlotSurface; otherwise it is cleared to
			// null.
			base.OnVisualParentChanged(oldParent);
		}

		#endregion // Protected Methods.

		#region Public Events

		/// <summary>
		/// Occurs when the axis or tick has been lined down on.
		/// </summary>
		public event EventHandler<HitAxisRoutedEventArgs> HitAxis
		{
			add { AddHandler(HitAxisEvent, value); }
			remove { RemoveHandler(HitAxisEvent, value); }
		}

		#endregion // Public Events.
	}
} // namespace SELRODEX.Kaluza.Plot
