/*
 * Hosts one plot surface and, below it, a statistics table, and stacks the two in its own measure
 * and arrange passes. The dependency properties reach the surfaces in three ways: bindings
 * (ShowBorder here, the rest bound by the plot surface once it is parented), change callbacks that
 * push values or rebuild, and Scale, which AutoScale derives from the plot size. Changing the plot
 * type rebuilds the plot and resets the statistics table. Errors are read from both surfaces. The
 * plot surface forwards its error reports here, where they leave as bubbling routed events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// The plot control of a sheet item: a plot surface (axes, layers, title, legend) with the
	/// statistics table below it. It owns the settings that its surfaces and layers share through
	/// AddOwner, and raises the plot error events for the whole plot.
	/// </summary>
	public class PlotControl : Canvas, IDisposable
	{
		public static readonly DependencyProperty HighlightProperty = DependencyProperty.Register(
			"Highlight", typeof(bool), typeof(PlotControl),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty IsRolloverEnabledProperty = DependencyProperty.Register(
			"IsRolloverEnabled", typeof(bool), typeof(PlotControl),
			new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// AffectsMeasure, so a new scale re-measures the control. With AutoScale on,
		/// PlotSizePropertyChangedCallback writes this value.
		/// </summary>
		public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
			"Scale", typeof(double), typeof(PlotControl),
			new FrameworkPropertyMetadata(PlotConstants.DefaultScale, FrameworkPropertyMetadataOptions.AffectsMeasure),
			PlotUtilities.ValidatePositiveValueCallback);

		public static readonly DependencyProperty ShowBorderProperty = DependencyProperty.Register(
			"ShowBorder", typeof(bool), typeof(PlotControl),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// The NaN default leaves the size unset. The plot surface's FitSize treats NaN, infinite
		/// or non-positive sizes as unset and keeps the nominal side.
		/// </summary>
		public static readonly DependencyProperty PlotWidthProperty = DependencyProperty.Register(
			"PlotWidth", typeof(double), typeof(PlotControl),
			new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure, PlotSizePropertyChangedCallback));

		public static readonly DependencyProperty PlotHeightProperty = DependencyProperty.Register(
			"PlotHeight", typeof(double), typeof(PlotControl),
			new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure, PlotSizePropertyChangedCallback));

		/// <summary>
		/// Shares the size callback, so turning AutoScale on derives Scale from the current plot
		/// size straight away.
		/// </summary>
		public static readonly DependencyProperty AutoScaleProperty = DependencyProperty.Register(
			"AutoScale", typeof(bool), typeof(PlotControl),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, PlotSizePropertyChangedCallback));

		/// <summary>
		/// The callback copies the value to the plot surface instead of binding it.
		/// </summary>
		public static readonly DependencyProperty ShowPlotProperty = DependencyProperty.Register(
			"ShowPlot", typeof(bool), typeof(PlotControl),
			new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure, ShowPlotPropertyChangedCallback));

		public static readonly DependencyProperty ShowStatsProperty = DependencyProperty.Register(
			"ShowStats", typeof(bool), typeof(PlotControl),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, ShowStatsPropertyChangedCallback));

		/// <summary>
		/// Carries no AffectsMeasure flag; its callback invalidates explicitly after rebuilding.
		/// </summary>
		public static readonly DependencyProperty PlotTypeProperty = DependencyProperty.Register(
			"PlotType", typeof(PlotType), typeof(PlotControl),
			new FrameworkPropertyMetadata(PlotType.Undefined, PlotTypePropertyChangedCallback));

		/// <summary>
		/// Bubbling lets any ancestor handle the errors of every plot inside it.
		/// </summary>
		public static readonly RoutedEvent PlotErrorEvent = EventManager.RegisterRoutedEvent(
			"PlotError", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventArgs>), typeof(PlotControl));

		public static readonly RoutedEvent ResetPlotErrorEvent = EventManager.RegisterRoutedEvent(
			"ResetPlotError", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventArgs>), typeof(PlotControl));

		/// <summary>
		/// Sets and clears the cursors of the plot elements; the window that hosts the plots hands
		/// it in.
		/// </summary>
		public static ICursorProvider CursorProvider { get; set; }

		/// <summary>
		/// Readonly and created once. The plot surface reaches _StatisticsSurface through its
		/// internal access to find the statistics plot.
		/// </summary>
		internal readonly PlotSurface _PlotSurface;

		internal readonly StatisticsSurface _StatisticsSurface;

		public PlotControl()
		{
			_PlotSurface = new PlotSurface();
			_StatisticsSurface = new StatisticsSurface();
			// ShowStats still holds its default here, and its callback runs only on a change, so
			// this line sets the starting visibility.
			_StatisticsSurface.Visibility = ShowStats ? Visibility.Visible : Visibility.Collapsed;
			Children.Add(_PlotSurface);
			Children.Add(_StatisticsSurface);
			// Only the statistics surface is bound here. The plot surface binds itself to this
			// control when its visual parent changes.
			PlotUtilities.BindOneWay(_StatisticsSurface, StatisticsSurface.ShowBorderProperty, this, ShowBorderProperty.Name);
		}

		~PlotControl()
		{
			// With false nothing is disposed. The surfaces are released only through the public
			// Dispose.
			Dispose(false);
		}

		public PlotSurface PlotSurface
		{
			get { return _PlotSurface; }
		}

		public StatisticsSurface StatisticsSurface
		{
			get { return _StatisticsSurface; }
		}

		public bool Highlight
		{
			get { return (bool)GetValue(HighlightProperty); }
			set { SetValue(HighlightProperty, value); }
		}

		public bool IsRolloverEnabled
		{
			get { return (bool)GetValue(IsRolloverEnabledProperty); }
			set { SetValue(IsRolloverEnabledProperty, value); }
		}

		public double Scale
		{
			get { return (double)GetValue(ScaleProperty); }
			set { SetValue(ScaleProperty, value); }
		}

		public bool ShowBorder
		{
			get { return (bool)GetValue(ShowBorderProperty); }
			set { SetValue(ShowBorderProperty, value); }
		}

		/// <summary>
		/// The width of the plotted area; NaN leaves it at the nominal width.
		/// </summary>
		public double PlotWidth
		{
			get { return (double)GetValue(PlotWidthProperty); }
			set { SetValue(PlotWidthProperty, value); }
		}

		/// <summary>
		/// The height of the plotted area; NaN leaves it at the nominal height.
		/// </summary>
		public double PlotHeight
		{
			get { return (double)GetValue(PlotHeightProperty); }
			set { SetValue(PlotHeightProperty, value); }
		}

		/// <summary>
		/// When set, Scale follows the plot size: the nominal plot size is scale one.
		/// </summary>
		public bool AutoScale
		{
			get { return (bool)GetValue(AutoScaleProperty); }
			set { SetValue(AutoScaleProperty, value); }
		}

		public bool ShowPlot
		{
			get { return (bool)GetValue(ShowPlotProperty); }
			set { SetValue(ShowPlotProperty, value); }
		}

		public bool ShowStats
		{
			get { return (bool)GetValue(ShowStatsProperty); }
			set { SetValue(ShowStatsProperty, value); }
		}

		/// <summary>
		/// Setting a new plot type builds that plot on the surface.
		/// </summary>
		public PlotType PlotType
		{
			get { return (PlotType)GetValue(PlotTypeProperty); }
			set { SetValue(PlotTypeProperty, value); }
		}

		public bool HasErrors
		{
			get { return _PlotSurface.HasErrors || _StatisticsSurface.HasErrors; }
		}

		/// <summary>
		/// The errors of the plot surface, then those of the statistics table.
		/// </summary>
		public IEnumerable<KaluzaException> Errors
		{
			get { return _PlotSurface.Errors.Concat(_StatisticsSurface.Errors); }
		}

		/// <summary>
		/// Each surface in turn invalidates its own parts; the plot surface, for example,
		/// invalidates its layers and axes.
		/// </summary>
		public void Invalidate()
		{
			InvalidateMeasure();
			InvalidateVisual();
			_PlotSurface.Invalidate();
			_StatisticsSurface.Invalidate();
		}

		/// <summary>
		/// The plot surface calls this when it is hosted, so a change in the plot also re-measures
		/// the statistics table.
		/// </summary>
		internal void InvalidateAllMeasures()
		{
			Invalidate();
		}

		public void OnPlotError()
		{
			RaiseEvent(new RoutedEventArgs(PlotErrorEvent, this));
		}

		public void OnResetPlotError()
		{
			RaiseEvent(new RoutedEventArgs(ResetPlotErrorEvent, this));
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_PlotSurface.Dispose();
				_StatisticsSurface.Dispose();
			}
		}

		/// <summary>
		/// The plot surface is measured first; the statistics table, when shown, is measured at
		/// the width left and placed below the plot.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			_PlotSurface.Measure(constraint);
			Size plotSize = _PlotSurface.DesiredSize;
			Size statisticsSize = new Size(0.0, 0.0);
			// A collapsed table is not measured and adds nothing to the size returned.
			if (_StatisticsSurface.Visibility != Visibility.Collapsed)
			{
				// The table gets the height the plot leaves, never below zero, e.g. 500 - 420 =
				// 80, and 500 - 600 gives 0. An infinite height is passed on unchanged.
				double height = double.IsInfinity(constraint.Height) ? constraint.Height : Math.Max(0.0, constraint.Height - plotSize.Height);
				_StatisticsSurface.Measure(new Size(constraint.Width, height));
				statisticsSize = _StatisticsSurface.DesiredSize;
			}
			// Width is the wider part and height the sum, e.g. a 400x300 plot with a 350x80 table
			// gives 400x380.
			return new Size(Math.Max(plotSize.Width, statisticsSize.Width), plotSize.Height + statisticsSize.Height);
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			// Children are placed at their desired sizes, not at arrangeSize, with the table's top
			// at the plot's bottom edge.
			Size plotSize = _PlotSurface.DesiredSize;
			_PlotSurface.Arrange(new Rect(new Point(0.0, 0.0), plotSize));
			_StatisticsSurface.Arrange(new Rect(new Point(0.0, plotSize.Height), _StatisticsSurface.DesiredSize));
			return arrangeSize;
		}

		private static void PlotSizePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (PlotControl)d;
			if (control.AutoScale)
			{
				double width = control.PlotWidth;
				double height = control.PlotHeight;
				// Only a finite, positive plot size gives a scale; otherwise the scale is kept.
				if (width > 0.0 && height > 0.0 && !double.IsInfinity(width) && !double.IsInfinity(height))
				{
					control.Scale = Math.Min(width / PlotConstants.NominalPlotWidth, height / PlotConstants.NominalPlotHeight);
				}
			}
			// Runs even with AutoScale off, since the plot surface fits its plot area to PlotWidth
			// and PlotHeight.
			control.InvalidateAllMeasures();
		}

		private static void ShowPlotPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (PlotControl)d;
			control._PlotSurface.ShowPlot = (bool)e.NewValue;
		}

		private static void ShowStatsPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (PlotControl)d;
			// Collapsing removes the table from MeasureOverride, so measures are invalidated to
			// shrink the control.
			control._StatisticsSurface.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
			control.InvalidateAllMeasures();
		}

		private static void PlotTypePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (PlotControl)d;
			// CreatePlot first clears the old layers, axes and legend, and builds nothing for
			// Undefined.
			control._PlotSurface.CreatePlot();
			control._StatisticsSurface.Plot.InitializePlot();
			control.InvalidateAllMeasures();
		}

		#region IDisposable implementation.

		public void Dispose()
		{
			Dispose(true);
			// The surfaces are already disposed, so the finalizer call is skipped.
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
