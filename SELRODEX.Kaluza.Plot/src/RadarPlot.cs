using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.MicroMvvm;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// An ImageParameterPlot that displays multiple parameters simultaneously on multiple axes, some or all of which may be radially oriented.  Data on these 
	/// radial axes will be radially plotted with a spacing specified by their respective unit system, and if a color or brightness scale is specified, 
	/// their plot area will then be proportional to parameter value.
	/// </summary>
	[RegisterPlotType]
	public class RadarPlot : ImageParameterPlot
	{
		/// <summary>
		/// The single instance of the list of animating radar plot layers.
		/// </summary>
		static readonly List<RadarPlot> Animations = new List<RadarPlot>();
		
		/// <summary>
		/// The dispatch timer to animate radar plots.
		/// </summary>
		static DispatcherTimer AnimationTimer;

		readonly List<RadarAxis> _Axes;

		public static readonly DependencyProperty StrokeProperty = AxisLine.StrokeProperty.AddOwner(typeof(RadarPlot),
			new FrameworkPropertyMetadata(PlotBrushes.DefaultLineStroke, StrokePropertyChangedCallback));

		Brush _Stroke;

		/// <summary>
		/// Gets or sets the pen used to draw parameter axis lines.
		/// </summary>
		/// <value>A brush.</value>
		public Brush Stroke
		{
			get { return _Stroke; }
			set { SetValue(StrokeProperty, value); }
		}

		/// <summary>
		/// Both cached pens are built from Stroke, so both are cleared here and rebuilt lazily on
		/// the next use.
		/// </summary>
		static void StrokePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._Stroke = (Brush)eventArgs.NewValue;
			plot._AxisPen = null;
			plot._HighlightPen = null;

			plot.Invalidate();
		}

		public static readonly DependencyProperty ErrorHighlightProperty = PlotText.ErrorHighlightProperty.AddOwner(
			typeof(RadarPlot), new FrameworkPropertyMetadata(PlotBrushes.DefaultErrorHighlight, ErrorHighlightPropertyChangedCallback));

		Brush _ErrorHighlight;

		/// <summary>
		/// Gets or sets the pen used to draw parameter axis lines that are in error.
		/// </summary>
		/// <value>
		/// A brush.
		/// </value>
		public Brush ErrorHighlight
		{
			get { return _ErrorHighlight; }
			set { SetValue(ErrorHighlightProperty, value); }
		}

		static void ErrorHighlightPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._ErrorHighlight = (Brush)eventArgs.NewValue;
			plot.Invalidate();
		}

		public static readonly DependencyProperty StrokeThicknessProperty = AxisLine.StrokeThicknessProperty.AddOwner(typeof(RadarPlot),
			new FrameworkPropertyMetadata(PlotConstants.DefaultStrokeThickness, StrokeThicknessPropertyChangedCallback));

		double _StrokeThickness;

		Pen _AxisPen;

		/// <summary>
		/// Gets or sets the thickness of parameter axis lines.
		/// </summary>
		/// <value>A number.</value>
		public double StrokeThickness
		{
			get { return _StrokeThickness; }
			set { SetValue(StrokeThicknessProperty, value); }
		}

		static void StrokeThicknessPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._StrokeThickness = (double)eventArgs.NewValue;
			plot._AxisPen = null;
			plot.Invalidate();
		}

		public static readonly DependencyProperty HighlightThicknessProperty = DependencyProperty.Register("HighlightThickness",
			typeof(double), typeof(RadarPlot), new FrameworkPropertyMetadata(PlotConstants.DefaultHighlightThickness, HighlightThicknessPropertyChangedCallback));

		double _HighlightThickness;

		Pen _HighlightPen;

		/// <summary>
		/// Gets or sets the thickness of parameter axis lines that are rollover-highlighted.
		/// </summary>
		/// <value>A number.</value>
		public double HighlightThickness
		{
			get { return _HighlightThickness; }
			set { SetValue(HighlightThicknessProperty, value); }
		}

		static void HighlightThicknessPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._HighlightThickness = (double)eventArgs.NewValue;
			plot._HighlightPen = null;
			plot.Invalidate();
		}

		public static readonly DependencyProperty OffsetXProperty = DependencyProperty.Register("OffsetX", typeof(double), typeof(RadarPlot),
			new FrameworkPropertyMetadata(0.0, OffsetXPropertyChangedCallback));

		double _OffsetX;

		/// <summary>
		/// Gets or sets an offset by which the radar plot image will be moved in the positive x direction.
		/// </summary>
		/// <value>A number.</value>
		public double OffsetX
		{
			get { return _OffsetX; }
			set { SetValue(OffsetXProperty, value); }
		}

		static void OffsetXPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._OffsetX = (double)eventArgs.NewValue;
			plot.Invalidate();
		}

		public static readonly DependencyProperty OffsetYProperty = DependencyProperty.Register("OffsetY", typeof(double), typeof(RadarPlot),
			new FrameworkPropertyMetadata(0.0, OffsetYPropertyChangedCallback));

		double _OffsetY;

		/// <summary>
		/// Gets or sets an offset by which the radar plot image will be moved in the positive y direction.
		/// </summary>
		/// <value>A number.</value>
		public double OffsetY
		{
			get { return _OffsetY; }
			set { SetValue(OffsetYProperty, value); }
		}

		static void OffsetYPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._OffsetY = (double)eventArgs.NewValue;
			plot.Invalidate();
		}

		public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double),
			typeof(RadarPlot), new FrameworkPropertyMetadata(PlotConstants.DefaultZoom, ZoomPropertyChangedCallback));

		double _Zoom;

		/// <summary>
		/// Gets or sets a scalar specifying how to enlarge the radar plot image.  A value of 1 means that the radar plot will just fill the smaller
		/// dimension of the display area, which can look weird in a rectangular display.
		/// </summary>
		/// <value>A number.</value>
		public double Zoom
		{
			get { return _Zoom; }
			set { SetValue(ZoomProperty, value); }
		}

		static void ZoomPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._Zoom = (double)eventArgs.NewValue;
			plot.Invalidate();
		}

		/// <summary>
		/// Gets whether this plot's animations are enabled.
		/// </summary>
		/// <value>
		/// <c>true</c> if this plot can animate (its animation rate is nonzero and it has no gates); otherwise, <c>false</c>.
		/// </value>
		public bool CanAnimate
		{
			get
			{
				if (DoubleUtilities.IsZero(AnimationRate))
					return false;

				GateLayer gateLayer = Parent == null ? null : Parent.GateLayer;

				return gateLayer == null || gateLayer.Gates.Count == 0;
			}
		}

		/// <summary>
		/// Gets whether this parameter plot is currently animating.
		/// </summary>
		/// <value>
		/// <c>true</c> if this parameter plot is animating; otherwise, <c>false</c>.
		/// </value>
		public bool IsAnimating
		{
			get { return Animations.Contains(this); }
		}

		public static readonly DependencyProperty AnimationRateProperty = DependencyProperty.Register("AnimationRate", typeof(double), typeof(RadarPlot),
			new FrameworkPropertyMetadata(PlotConstants.DefaultAnimationRate, AnimationRatePropertyChangedCallback));

		double _AnimationRate;

		/// <summary>
		/// Gets or sets the amount, in degrees, by which parameter axes that are set to animate will be rotated each clock tick.
		/// </summary>
		/// <value>A number.</value>
		public double AnimationRate
		{
			get { return _AnimationRate; }
			set { SetValue(AnimationRateProperty, value); }
		}

		static void AnimationRatePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._AnimationRate = (double)eventArgs.NewValue;
			plot.Invalidate();
		}

		public static readonly DependencyProperty HandleRadiusProperty = DependencyProperty.Register("HandleRadius", typeof(double),
			typeof(RadarPlot), new FrameworkPropertyMetadata(PlotConstants.DefaultHandleRadius, HandleRadiusPropertyChangedCallback));

		double _HandleRadius;

		/// <summary>
		/// Gets or sets the radius of axis end-point handles, in device-independent units (1/96 of an inch).
		/// </summary>
		/// <value>A number.</value>
		public double HandleRadius
		{
			get { return _HandleRadius; }
			set { SetValue(HandleRadiusProperty, value); }
		}

		static void HandleRadiusPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._HandleRadius = (double)eventArgs.NewValue;
			plot.Invalidate();
		}

		public static readonly DependencyProperty HighlightRadiusProperty = DependencyProperty.Register("HighlightRadius", typeof(double),
			typeof(RadarPlot), new FrameworkPropertyMetadata(PlotConstants.DefaultHighlightHandleRadius, HighlightRadiusPropertyChangedCallback));

		double _HighlightRadius;

		/// <summary>
		/// Gets or sets the radius of axis end-point handles that are rollover-highlighted, in device-independent units (1/96 of an inch).
		/// </summary>
		/// <value>A number.</value>
		public double HighlightRadius
		{
			get { return _HighlightRadius; }
			set { SetValue(HighlightRadiusProperty, value); }
		}

		static void HighlightRadiusPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._HighlightRadius = (double)eventArgs.NewValue;
			plot.Invalidate();
		}

		public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(RadarPlot),
			new FrameworkPropertyMetadata(PlotBrushes.DefaultHandleFill, FillPropertyChangedCallback));

		Brush _Fill;

		/// <summary>
		/// Gets or sets the brush used to draw the axis end-point handles.
		/// </summary>
		/// <value>A brush.</value>
		public Brush Fill
		{
			get { return _Fill; }
			set { SetValue(FillProperty, value); }
		}

		static void FillPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._Fill = (Brush)eventArgs.NewValue;
			plot.Invalidate();
		}

		public static readonly DependencyProperty RolloverHighlightProperty = PlotText.RolloverHighlightProperty.AddOwner(typeof(RadarPlot),
			new FrameworkPropertyMetadata(PlotBrushes.DefaultRolloverHighlight, RolloverHighlightPropertyChangedCallback));

		Brush _RolloverHighlight;

		/// <summary>
		/// Gets or sets the highlight color for radar plot handles that will be masked and are highlighted as the cursor rolls over them.
		/// </summary>
		/// <value>A brush.</value>
		public Brush RolloverHighlight
		{
			get { return _RolloverHighlight; }
			set { SetValue(RolloverHighlightProperty, value); }
		}

		static void RolloverHighlightPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._RolloverHighlight = (Brush)eventArgs.NewValue;
			plot.Invalidate();
		}

		public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily),
			typeof(RadarPlot), new FrameworkPropertyMetadata(PlotConstants.DefaultFontFamily, TypefacePropertyChangedCallback));

		/// <summary>
		/// Gets or sets the font family for axis labels.
		/// </summary>
		/// <value>A font family object.</value>
		public FontFamily FontFamily
		{
			get { return (FontFamily)GetValue(FontFamilyProperty); }
			set { SetValue(FontFamilyProperty, value); }
		}

		public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(RadarPlot),
			new FrameworkPropertyMetadata(FontStyles.Normal, TypefacePropertyChangedCallback));

		/// <summary>
		/// Gets or sets the style for axis labels.
		/// </summary>
		/// <value>A font style object.</value>
		public FontStyle FontStyle
		{
			get { return (FontStyle)GetValue(FontStyleProperty); }
			set { SetValue(FontStyleProperty, value); }
		}

		public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight),
			typeof(RadarPlot), new FrameworkPropertyMetadata(FontWeights.Normal, TypefacePropertyChangedCallback));

		/// <summary>
		/// Gets or sets the weight for axis labels.
		/// </summary>
		/// <value>A font weight object.</value>
		public FontWeight FontWeight
		{
			get { return (FontWeight)GetValue(FontWeightProperty); }
			set { SetValue(FontWeightProperty, value); }
		}

		public static readonly DependencyProperty FontStretchProperty = DependencyProperty.Register("FontStretch", typeof(FontStretch),
			typeof(RadarPlot), new FrameworkPropertyMetadata(FontStretches.Normal, TypefacePropertyChangedCallback));

		/// <summary>
		/// Gets or sets the font strech for axis labels.
		/// </summary>
		/// <value>A font strech object.</value>
		public FontStretch FontStretch
		{
			get { return (FontStretch)GetValue(FontStretchProperty); }
			set { SetValue(FontStretchProperty, value); }
		}

		/// <summary>
		/// The typeface is cached from the four font properties, so any of them clears it. These
		/// properties only need a redraw, so they call InvalidateVisual rather than Invalidate.
		/// </summary>
		static void TypefacePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._Typeface = null;
			plot.InvalidateVisual();
		}

		Typeface _Typeface;

		internal Typeface Typeface
		{
			// Built lazily and reused until one of the font properties changes.
			get { return _Typeface ?? (_Typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch)); }
		}

		public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(RadarPlot),
			new FrameworkPropertyMetadata(PlotConstants.DefaultFontSize, FontSizePropertyChangedCallback));

		double _FontSize;

		/// <summary>
		/// Gets or sets the size for axis labels.
		/// </summary>
		/// <value>A number.</value>
		public double FontSize
		{
			get { return _FontSize; }
			set { SetValue(FontSizeProperty, value); }
		}

		static void FontSizePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._FontSize = (double)eventArgs.NewValue;
			plot.InvalidateVisual();
		}

		public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(RadarPlot),
			new FrameworkPropertyMetadata(PlotBrushes.WindowText, ForegroundPropertyChangedCallback));

		Brush _Foreground;

		/// <summary>
		/// Gets or sets the color for axis labels.
		/// </summary>
		/// <value>A brush.</value>
		public Brush Foreground
		{
			get { return _Foreground; }
			set { SetValue(ForegroundProperty, value); }
		}

		static void ForegroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._Foreground = (Brush)eventArgs.NewValue;
			plot.InvalidateVisual();
		}

		public static readonly DependencyProperty LabelMarginProperty = LabeledAxis.LabelMarginProperty.AddOwner(typeof(RadarPlot),
			new FrameworkPropertyMetadata(PlotConstants.DefaultLabelMargin, LabelMarginPropertyChangedCallback));

		double _LabelMargin;

		/// <summary>
		/// Gets or sets the size, in device-independent pixels, of the labeling area around the radar plot in which to display parameter labels.
		/// </summary>
		/// <value>A value, in pixels.</value>
		public double LabelMargin
		{
			get { return _LabelMargin; }
			set { SetValue(LabelMarginProperty, value); }
		}

		static void LabelMarginPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._LabelMargin = (double)eventArgs.NewValue;
			plot.Invalidate();
		}

		public static readonly DependencyProperty LabelOffsetProperty = DependencyProperty.Register("LabelOffset", typeof(double),
			typeof(RadarPlot), new FrameworkPropertyMetadata(PlotConstants.DefaultLabelOffset, LabelOffsetPropertyChangedCallback));

		double _LabelOffset;

		/// <summary>
		/// Gets or sets the radial distance, in device-independent pixels, from the end of an axis that parameter labels and unit system labels will be centered.
		/// </summary>
		/// <value>A value, in pixels.</value>
		public double LabelOffset
		{
			get { return _LabelOffset; }
			set { SetValue(LabelOffsetProperty, value); }
		}

		static void LabelOffsetPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._LabelOffset = (double)eventArgs.NewValue;
			plot.Invalidate();
		}

		public static readonly DependencyProperty BorderProperty = GateLayer.BorderProperty.AddOwner(typeof(RadarPlot), new FrameworkPropertyMetadata(
			PlotBrushes.DefaultBorder, FrameworkPropertyMetadataOptions.AffectsRender, BorderPropertyChangedCallback));

		Brush _Border;

		/// <summary>
		/// Gets or sets the color for label masks.
		/// </summary>
		/// <value>A brush.</value>
		public Brush Border
		{
			get { return _Border; }
			set { SetValue(BorderProperty, value); }
		}

		static void BorderPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._Border = (Brush)eventArgs.NewValue;
			plot._BorderPen = null;
			plot.Invalidate();
		}

		public static readonly DependencyProperty BorderThicknessProperty = GateLayer.BorderThicknessProperty.AddOwner(typeof(RadarPlot), 
			new FrameworkPropertyMetadata(PlotConstants.DefaultBorderThickness, BorderThicknessPropertyChangedCallback));

		double _BorderThickness;

		/// <summary>
		/// Gets or sets the thickness, in device-independent pixels, of label masks.
		/// </summary>
		/// <value>A value, in pixels.</value>
		public double BorderThickness
		{
			get { return _BorderThickness; }
			set { SetValue(BorderThicknessProperty, value); }
		}

		static void BorderThicknessPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._BorderThickness = (double)eventArgs.NewValue;
			plot._BorderPen = null;
			plot.Invalidate();
		}

		public static readonly DependencyProperty BorderRadiusProperty = GateLayer.BorderRadiusProperty.AddOwner(typeof(RadarPlot),
			new FrameworkPropertyMetadata(PlotConstants.DefaultBorderRadius, BorderRadiusPropertyChangedCallback));

		double _BorderRadius;

		/// <summary>
		/// Gets or sets the corner radius of label masks.
		/// </summary>
		/// <value>A number.</value>
		public double BorderRadius
		{
			get { return _BorderRadius; }
			set { SetValue(BorderRadiusProperty, value); }
		}

		static void BorderRadiusPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._BorderRadius = (double)eventArgs.NewValue;
			plot.Invalidate();
		}

		public static readonly DependencyProperty LabelBackgroundProperty = GateLayer.LabelBackgroundProperty.AddOwner(typeof(RadarPlot),
			new FrameworkPropertyMetadata(PlotBrushes.DefaultLabelBackground, LabelBackgroundPropertyChangedCallback));

		Brush _LabelBackground;

		/// <summary>
		/// Gets or sets the color for labels specified by label masks.
		/// </summary>
		/// <value>A brush.</value>
		public Brush LabelBackground
		{
			get { return _LabelBackground; }
			set { SetValue(LabelBackgroundProperty, value); }
		}

		static void LabelBackgroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			RadarPlot plot = (RadarPlot)d;

			plot._LabelBackground = (Brush)eventArgs.NewValue;
			plot.Invalidate();
		}

		Pen _BorderPen;

		internal Pen BorderPen
		{
			get
			{
				if (_BorderPen == null)
				{
					// Frozen pens cannot be changed and are cheaper to render; the cache is
					// cleared whenever Border or BorderThickness changes.
					Pen pen = new Pen(Border, BorderThickness);

					if (pen.CanFreeze)
						pen.Freeze();

					_BorderPen = pen;
				}

				return _BorderPen;
			}
		}

		internal static void RegisterPlotType()
		{
			PlotFactory.RegisterPlotType(PlotType.Radar, ConstructRadarPlot);
		}

		static void ConstructRadarPlot(PlotSurface plotSurface)
		{
			ConstructPlot(plotSurface, new RadarPlot());
		}
		
		/// <summary>
		/// Replaces the parent's axes with simple labelled axes; only the first X axis gets the
		/// radar label. The legend is removed.
		/// </summary>
		internal override void InitializeAxes()
		{
			base.InitializeAxes();

			Parent.XAxis1 = new SimpleLabeledAxis(PlotConstants.DefaultRadarPlotLabel);
			Parent.YAxis1 = new SimpleLabeledAxis();
			Parent.XAxis2 = new SimpleLabeledAxis();
			Parent.YAxis2 = new SimpleLabeledAxis();
			Legend = null;
		}

		internal IList<RadarAxis> Axes
		{
			get { return _Axes; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RadarPlot"/> class.
		/// </summary>
		public RadarPlot()
		{
			// Seeds the backing fields from the default values, because the change callbacks do
			// not run for defaults and the getters read only the fields.
			_Stroke = (Brush)GetValue(StrokeProperty);
			_ErrorHighlight = (Brush)GetValue(ErrorHighlightProperty);
			_StrokeThickness = (double)base.GetValue(StrokeThicknessProperty);
			_HighlightThickness = (double)GetValue(HighlightThicknessProperty);
			_OffsetX = (double)GetValue(OffsetXProperty);
			_OffsetY = (double)GetValue(OffsetYProperty);
			_Zoom = (double)GetValue(ZoomProperty);
			_AnimationRate = (double)GetValue(AnimationRateProperty);
			_HandleRadius = (double)GetValue(HandleRadiusProperty);
			_HighlightRadius = (double)GetValue(HighlightRadiusProperty);
			_Fill = (Brush)GetValue(FillProperty);
			_RolloverHighlight = (Brush)GetValue(RolloverHighlightProperty);
			_FontSize = (double)GetValue(FontSizeProperty);
			_Foreground = (Brush)GetValue(ForegroundProperty);
			_LabelMargin = (double)GetValue(LabelMarginProperty);
			_LabelOffset = (double)GetValue(LabelOffsetProperty);
			_Border = (Brush)GetValue(BorderProperty);
			_BorderThickness = (double)GetValue(BorderThicknessProperty);
			_BorderRadius = (double)GetValue(BorderRadiusProperty);
			_LabelBackground = (Brush)GetValue(LabelBackgroundProperty);
			
			_Axes = new List<RadarAxis>();
			MaxImageSize = PlotConstants.DefaultRadarImageSize;
		}

		/// <summary>
		/// Gets the type of this plot layer.
		/// </summary>
		/// <value>The plot type.</value>
		public override PlotType PlotType
		{
			get { return PlotType.Radar; }
		}

		const string NotInPlot = "Axis not part of this plot!";

		internal Pen AxisPen
		{
			get
			{
				if (_AxisPen == null)
				{
					Pen pen = new Pen(Stroke, StrokeThickness);

					if (pen.CanFreeze)
						pen.Freeze();

					_AxisPen = pen;
				}

				return _AxisPen;
			}
		}

		internal Pen HighlightPen
		{
			get
			{
				if (_HighlightPen == null)
				{
					// Uses the same brush as the axis pen, so a rollover-highlighted axis differs
					// only in thickness.
					Pen pen = new Pen(Stroke, HighlightThickness);
					
					if (pen.CanFreeze)
						pen.Freeze();

					_HighlightPen = pen;
				}

				return _HighlightPen;
			}
		}

		double ZoomScale
		{
			// With Zoom 1 the factor is 0.5 when MaxImageSize is 1024, which makes a parameter
			// length of 1024 reach from the centre to the edge of the image. A Zoom of zero gives
			// an infinite scale.
			get { return 0.5 * MaxImageSize / (Zoom * 1024.0); }
		}

		/// <summary>
		/// Moves the specified axis left, right, up, down or along its 
		/// parameter vector (if it has one).
		/// </summary>
		/// <param name="axis">The axis.</param>
		/// <param name="amount">The amount and direction (width or height of display) by which to specify the new axis endpoint.</param>
		internal void MoveAxis(RadarAxis axis, Vector amount)
		{
			if (axis == null)
				throw new ArgumentNullException("axis");

			if (!ReferenceEquals(axis.Layer, this))
				throw new ArgumentException(NotInPlot, "axis");

			// A size of one pixel or less would make the scale divide by zero or go negative, so
			// the move is ignored.
			if (MeasuredSize.Width <= 1 || MeasuredSize.Height <= 1)
				return;

			// Converts display pixels to image units; with MaxImageSize 1024 and a width of 513,
			// scaleX is 1023 / 512, about 2.
			double scaleX = (MaxImageSize - 1) / (MeasuredSize.Width - 1);
			double scaleY = (MaxImageSize - 1) / (MeasuredSize.Height - 1);
			double zoom = ZoomScale;

			if (axis.Parameter == null)
			{
				// The parameterless centre axis pans the plot; the offset is stored in unzoomed
				// image units, matching how UpdateAxes multiplies it back by the scale.
				OffsetX += amount.X * scaleX / zoom;
				OffsetY += amount.Y * scaleY / zoom;
			}
			else
			{
				Point handle = axis.Handle;
				handle.Offset(amount.X, amount.Y);

				double deltaX = (handle.X - axis.Origin.X) * scaleX;
				double deltaY = (handle.Y - axis.Origin.Y) * scaleY;
				double length = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
				// Y is negated so the stored angle runs counter-clockwise, the same convention
				// UpdateAxes uses to place handles; the result is in the range -180 to 180
				// degrees.
				double angle = Math.Atan2(-deltaY, deltaX);
				
				axis.Parameter.Angle = angle * 180 / Math.PI;
				// Length is divided by the zoom scale so it is independent of Zoom and
				// MaxImageSize.
				axis.Parameter.Length = length / zoom;
			}
		}

		/// <summary>
		/// Accepts the specified visitor object.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		public override void Accept(IPlotLayerVisitor visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(this);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);

			// Stop animating when the plot is made invisible, except during an export.
			if (!IsExport)
				if (!IsComputeEngineVisible || !IsUserInterfaceVisible)
					StopAnimating();
		}

		public override AxisParameter AddAxisParameter(int index)
		{
			AxisParameter parameter = new AxisParameter()
			{
				Length = PlotConstants.DefaultAxisLength,
				Angle = DefaultAxisAngle,
			};

			InsertAxisParameter(index, parameter);
			Invalidate();
			return parameter;
		}

		/// <summary>
		/// Chooses an angle for a new axis that bisects the widest gap between the existing axes.
		/// With axes at 0 and 90, the gaps are 90 and 270, so the new axis goes at 225.
		/// </summary>
		double DefaultAxisAngle
		{
			get
			{
				IList<AxisParameter> parameters = AxisParameters;
				List<double> angles = new List<double>();
				
				foreach (AxisParameter param in parameters)
					if (param.Angle != null)
					{
						double angle = param.Angle.Value;
						// Brings every angle into the range 0 to below 360 before sorting, so gaps
						// are measured on a single turn.
						while (angle < 0)
							angle += 360;
						while (angle >= 360)
							angle -= 360;
						angles.Add(angle);
					}
				
				if (angles.Count == 0)
					return 0;

				// With one axis the new one is placed 90 degrees counter-clockwise from it.
				if (angles.Count == 1)
				{
						double otherangle = angles[0] + 90;
						return otherangle < 360 ? otherangle : otherangle - 360;
				}

				// Appends the first angle plus 360 to close the circle, so the gap that wraps
				// through zero is also measured. Sorted first, so the first angle is the smallest
				// and this copy is always the largest value.
				angles.Sort();
				angles.Add(angles[0] + 360);

				double bestangle = 0, widestangle = 0;
				
				for (int i = 1; i < angles.Count; i++)
				{
					int j = i - 1;
					double width = angles[i] - angles[j];
					
					// The strict greater-than keeps the first of several equally wide gaps.
					if (width > widestangle)
					{
						widestangle = width;
						bestangle = 0.5 * (angles[i] + angles[j]);
							if (bestangle >= 360)
								bestangle -= 360;
					}
				}

				return bestangle;
			}
		}

		public override bool RemoveAxisParameter(int axis)
		{
			if (!DeleteAxisParameter(axis))
				return false;

			Invalidate();
			return true;
		}

		/// <summary>
		/// Only parameters whose index is valid for the analysis and whose scale, range, angle and
		/// length are all set are passed to the compute engine. The result is a fresh collection,
		/// so the plot's own list is never changed.
		/// </summary>
		private PlotParameterCollection<AxisParameter> ValidParameters
		{
			get
			{
				PlotParameterCollection<AxisParameter> parameters = new PlotParameterCollection<AxisParameter>();

				// Convert into a plot parameter collection so that we can pick axes and easily use plot parameter indexes.
				foreach (AxisParameter axis in AxisParameters)
					if (ComputedPlot.IsValidParameterIndex(AnalysisId, axis.Index))
						if (axis.Scale != null && axis.Range != null && axis.Angle != null && axis.Length != null)
							parameters.Add(axis);

				return parameters;
			}
		}

		/// <summary>
		/// Updates the compute engine definitions.
		/// </summary>
		/// <returns><c>true</c> if the compute engine definitions were updated; <c>false</c> if not.</returns>
		public override bool UpdateComputeEngineDefinitions()
		{
			PlotParameterCollection<AxisParameter> parameters = ValidParameters;

			// With no valid parameters nothing is sent and false is returned, leaving the Title's
			// gate state unchanged.
			if (parameters.Count > 0)
				if (!IsInputGateDefined)
				{
					if (Title != null)
						Title.IsGateValid = false;
				}
				else
				{
					if (Title != null)
						Title.IsGateValid = true;

					CreateComputeEnginePlotDefinition();

					if (UpdateComputeEnginePlotGate())
					{
						UpdateComputeEnginePlotColorMode();

						IComputeEnginePlot enginePlot = Plot;

						enginePlot.SetSize(MaxImageSize);
						enginePlot.SetCenter(new Point(0.5 * MaxImageSize, 0.5 * MaxImageSize));
						enginePlot.SetOffset(new Vector(OffsetX, OffsetY));
						enginePlot.SetScale(ZoomScale);

						// Existing engine axes are reused in order and new ones are created only
						// as needed; the loop below then removes any left over from a longer
						// earlier list.
						int j = enginePlot.Axes.Count;

						for (int i = 0; i < parameters.Count; i++)
						{
							// Engine axis indexes follow positions in the valid-parameter list,
							// not AxisParameter indexes.
							if (i == j)
								enginePlot.CreateAxis(j++);

							AxisParameter axis = parameters[i];

							axis.UpdateAxis(enginePlot, i);
						}

						while (j > parameters.Count)
							enginePlot.Axes.Remove(--j);

						return true;
					}
				}

			return false;
		}

		internal override void CreateComputeEnginePlotDefinition()
		{
			CreateComputeEnginePlotDefinition(ComputeEnginePlotType.Radar, MaxImageSize);
		}

		/// <summary>
		/// Updates the parameter axis.
		/// </summary>
		/// <param name="axisIndex">Index of the axis.</param>
		protected override void UpdateParameterAxis(int axisIndex)
		{
			Invalidate();
		}

		/// <summary>
		/// Axis positions depend on the measured size, so they are rebuilt before the base arrange.
		/// </summary>
		internal override Size ArrangeOverrideInternal(Size arrangeSize)
		{
			UpdateAxes();
			return base.ArrangeOverrideInternal(arrangeSize);
		}
		
		/// <summary>
		/// Axes are drawn first, so whatever the base class draws appears on top of them.
		/// </summary>
		protected override void Draw(DrawingContext dc)
		{
			foreach (RadarAxis axis in Axes)
				axis.Draw(dc);

			base.Draw(dc);
		}

		internal override void UpdateRolloverHighlights(MouseEventArgs e, bool leave)
		{
			base.UpdateRolloverHighlights(e, leave);

			Point point = e.GetPosition(this);

			UpdateRolloverHighlights(point, leave);
		}

		/// <summary>
		/// Axes take precedence over the base hit test; the first axis that is hit wins, in list
		/// order.
		/// </summary>
		public override PlotElementHandle HitTest(Point displayPoint)
		{
			foreach (RadarAxis axis in Axes)
			{
				PlotElementHandle hit = axis.HitTest(displayPoint);

				if (!hit.IsEmpty)
					return hit;
			}

			return base.HitTest(displayPoint);
		}

		/// <summary>
		/// Leaves the shared animation list and unhooks axis events so the static timer no longer
		/// references this plot.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				StopAnimating();

				foreach (RadarAxis axis in Axes)
					axis.Changed -= AxisChanged;

				Axes.Clear();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Rebuilds the display-space axis list from AxisParameters, reusing existing RadarAxis
		/// objects by position so their Changed subscriptions and rollover state survive a
		/// relayout. Runs on every arrange.
		/// </summary>
		void UpdateAxes()
		{
			bool animating = false;
			int axisIndex = 0;

			if (MeasuredSize.Width > 1 && MeasuredSize.Height > 1)
			{
				// The centre of the display; the y centre is pulled up by one pixel, so a
				// 201-pixel-high area puts the origin at 99.5 before the half-pixel added below.
				Size origin = new Size(0.5 * MeasuredSize.Width, 0.5 * MeasuredSize.Height - 1);
				double zoom = ZoomScale;
				// Maps image units to display pixels, the inverse of the scale MoveAxis uses, so a
				// drag and a redraw agree on where a handle sits.
				Size scale = new Size(zoom * (MeasuredSize.Width - 1) / (MaxImageSize - 1), zoom * (MeasuredSize.Height - 1) / (MaxImageSize - 1));
				Point offset = new Point(OffsetX * scale.Width, OffsetY * scale.Height);
				// The extra 0.5 places lines on pixel centres so one-pixel strokes render crisply.
				offset.Offset(origin.Width + 0.5, origin.Height + 0.5);

				for (int i = 0; i < AxisParameters.Count; i++)
				{
					AxisParameter param = AxisParameters[i];

					// Parameters without an angle or length get no axis, so axisIndex can fall
					// behind i; the axis therefore keeps the parameter index i separately.
					if (param.Angle != null && param.Length != null)
					{
						double angle = param.Angle.Value * Math.PI / 180;
						double length = param.Length.Value;
						// Y is negated because screen y grows downward while angles are measured
						// counter-clockwise from the positive x axis; 90 degrees points straight
						// up.
						Point handle = new Point(length * Math.Cos(angle) * scale.Width, length * -Math.Sin(angle) * scale.Height);
						handle.Offset(offset.X, offset.Y);

						SetAxis(axisIndex++, param, i, offset, handle);

						if (param.IsAnimating)
						{
							animating = true;
							// StartAnimating returns early when already registered, so calling it
							// for each animating axis adds the plot only once.
							StartAnimating();
						}
					}
				}

				// The last axis has no parameter and its handle sits on the origin; dragging it
				// moves the whole plot through OffsetX and OffsetY in MoveAxis.
				SetAxis(axisIndex++, null, ComputeEngineConstants.NoParameter, offset, offset);
			}

			// Drops surplus axes from the end and unhooks them so removed axes no longer
			// invalidate this plot. When the measured size is one pixel or less, axisIndex is zero
			// and every axis is removed.
			while (Axes.Count > axisIndex)
			{
				RadarAxis axis = Axes[Axes.Count - 1];

				axis.Changed -= AxisChanged;
				Axes.RemoveAt(Axes.Count - 1);
			}

			// Leaves the shared animation list once no axis is set to animate, so the timer can
			// stop when no plot needs it.
			if (!animating && IsAnimating)
				StopAnimating();
		}

		void SetAxis(int axisIndex, AxisParameter parameter, int parameterIndex, Point origin, Point handle)
		{
			if (axisIndex >= Axes.Count)
			{
				RadarAxis axis = new RadarAxis(this, parameter, parameterIndex, origin, handle);
				
				axis.Changed += AxisChanged;
				Axes.Add(axis);
			}
			else
			{
				RadarAxis axis = Axes[axisIndex];

				axis.Parameter = parameter;
				axis.Index = parameterIndex;
				axis.Origin = origin;
				axis.Handle = handle;
			}
		}

		/// <summary>
		/// All animating plots share one static timer. It is created when the first plot registers
		/// and released when the last one leaves.
		/// </summary>
		void StartAnimating()
		{
			if (IsAnimating)
				return;

			if (AnimationTimer == null)
			{
				AnimationTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, PlotConstants.AnimationTimerDuration) };
				AnimationTimer.Tick += AnimationTimerTick;
				AnimationTimer.Start();
			}

			Animations.Add(this);
		}

		void StopAnimating()
		{
			if (!IsAnimating)
				return;

			Animations.Remove(this);

			// The last plot to leave stops and releases the timer and unhooks the static handler.
			if (Animations.Count == 0)
			{
				AnimationTimer.Stop();
				AnimationTimer.Tick -= AnimationTimerTick;
				AnimationTimer = null;
			}
		}

		/// <summary>
		/// While a drag is being tracked, only the dragged axis is highlighted; otherwise an axis
		/// is highlighted when the point hits it. When leave is true, every axis is cleared.
		/// </summary>
		internal void UpdateRolloverHighlights(Point position, bool leave)
		{
			foreach (RadarAxis axis in Axes)
				if (!IsRolloverEnabled)
					axis.Rollover = false;
				else if (Tracker.IsTracking)
					axis.Rollover = ReferenceEquals(TrackingHandle.Element, axis);
				else
				{
					PlotElementHandle hit = leave ? PlotElementHandle.Empty : axis.HitTest(position);

					axis.Rollover = !hit.IsEmpty;
				}
		}

		void AxisChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		/// <summary>
		/// Rotates every animating axis by AnimationRate degrees on each tick. It iterates over a
		/// copy, because updating definitions or highlights may start or stop animations and change
		/// the shared list.
		/// </summary>
		static void AnimationTimerTick(object sender, EventArgs e)
		{
			foreach (RadarPlot plot in new List<RadarPlot>(Animations))
				if (plot.CanAnimate)
				{
					bool modified = false;

					foreach (RadarAxis axis in plot.Axes)
						if (axis.Parameter != null && axis.Parameter.IsAnimating)
							if (axis.Parameter.Angle != null)
							{
								axis.Parameter.Angle += plot.AnimationRate;

								// Keeps the angle within 0 to below 360 degrees so a negative rate
								// also wraps correctly.
								while (axis.Parameter.Angle < 0)
									axis.Parameter.Angle += 360;

								while (axis.Parameter.Angle >= 360)
									axis.Parameter.Angle -= 360;

								modified = true;
							}

					if (modified)
					{
						// The axes move under a stationary cursor, so rollover is recomputed
						// against the current mouse position.
						Point position = Mouse.GetPosition(plot);

						plot.UpdateRolloverHighlights(position, false);
						ComputeEngineDataManager.UpdateComputeEngineDefinitions(plot);
					}
				}
		}
	}
}
