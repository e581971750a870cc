using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// The surface a plot is built on: the stacked layers (background, grid, plot, indicator,
	/// gates, graph) in the middle, an axis on each side, the title and status above, and the
	/// legend on the right. The plot factory fills it through <see cref="ConstructPlot"/>.
	/// </summary>
	public class PlotSurface : Canvas, IDisposable, IPlotErrorHost
	{
		public static readonly DependencyProperty HighlightProperty = PlotControl.HighlightProperty.AddOwner(
			typeof(PlotSurface), new FrameworkPropertyMetadata(false));

		public static readonly DependencyProperty IsRolloverEnabledProperty = PlotControl.IsRolloverEnabledProperty.AddOwner(
			typeof(PlotSurface), new FrameworkPropertyMetadata(true));

		public static readonly DependencyProperty ScaleProperty = PlotControl.ScaleProperty.AddOwner(
			typeof(PlotSurface), new FrameworkPropertyMetadata(PlotConstants.DefaultScale, FrameworkPropertyMetadataOptions.AffectsMeasure));

		public static readonly DependencyProperty ShowBorderProperty = PlotControl.ShowBorderProperty.AddOwner(
			typeof(PlotSurface), new FrameworkPropertyMetadata(false));

		public static readonly DependencyProperty ShowPlotProperty = RegisterShowProperty("ShowPlot", true);

		public static readonly DependencyProperty ShowGridProperty = RegisterShowProperty("ShowGrid", true);

		public static readonly DependencyProperty ShowBackgroundProperty = RegisterShowProperty("ShowBackground", true);

		public static readonly DependencyProperty ShowGatesProperty = RegisterShowProperty("ShowGates", true);

		public static readonly DependencyProperty ShowGraphProperty = RegisterShowProperty("ShowGraph", false);

		public static readonly DependencyProperty ShowTitleProperty = RegisterShowProperty("ShowTitle", true);

		public static readonly DependencyProperty ShowStatusProperty = RegisterShowProperty("ShowStatus", true);

		public static readonly DependencyProperty ShowLegendProperty = RegisterShowProperty("ShowLegend", true);

		private PlotControl _Parent;
		private PlotLayer _PlotLayer;
		private GateLayer _GateLayer;
		private Grid _GridLayer;
		private BackgroundLayer _BackgroundLayer;
		private GraphLayer _GraphLayer;
		private PlotIndicatorLayer _IndicatorLayer;
		private Axis _XAxis1;
		private Axis _YAxis1;
		private Axis _XAxis2;
		private Axis _YAxis2;
		private Legend _Legend;
		private readonly PlotTitle _Title;
		private readonly PlotStatus _Status;
		private readonly PlotSurfaceLayout _Layout;

		/// <summary>
		/// Raised when the user has finished dragging the angle thumb of an angled overlay.
		/// </summary>
		public event EventHandler<AngledThumbRoutedEventArgs> AngledThumbChangedEvent;

		public PlotSurface()
		{
			_Layout = new PlotSurfaceLayout();
			_Title = new PlotTitle();
			_Status = new PlotStatus();
			Children.Add(_Title);
			Children.Add(_Status);
			UpdateVisibility(_Title, ShowTitle);
			UpdateVisibility(_Status, ShowStatus);
			PlotUtilities.BindOneWay(_Title, PlotTitle.HighlightProperty, this, HighlightProperty.Name);
			PlotUtilities.BindOneWay(_Title, PlotTitle.IsRolloverEnabledProperty, this, IsRolloverEnabledProperty.Name);
			PlotUtilities.BindOneWay(_Title, PlotTitle.ScaleProperty, this, ScaleProperty.Name);
			PlotUtilities.BindOneWay(_Status, PlotStatus.ScaleProperty, this, ScaleProperty.Name);
		}

		~PlotSurface()
		{
			Dispose(false);
		}

		#region Properties

		/// <summary>
		/// Gets the plot control that hosts the surface; null until it is placed in one.
		/// </summary>
		public PlotControl Parent
		{
			get { return _Parent; }
		}

		/// <summary>
		/// Gets the plot type of the hosting control; Undefined without one.
		/// </summary>
		public PlotType PlotType
		{
			get { return _Parent == null ? PlotType.Undefined : _Parent.PlotType; }
		}

		public PlotLayer PlotLayer
		{
			get { return _PlotLayer; }
		}

		public GateLayer GateLayer
		{
			get { return _GateLayer; }
		}

		public Grid GridLayer
		{
			get { return _GridLayer; }
		}

		public BackgroundLayer BackgroundLayer
		{
			get { return _BackgroundLayer; }
		}

		public GraphLayer GraphLayer
		{
			get { return _GraphLayer; }
		}

		public PlotIndicatorLayer IndicatorLayer
		{
			get { return _IndicatorLayer; }
		}

		public PlotTitle Title
		{
			get { return _Title; }
		}

		public PlotStatus Status
		{
			get { return _Status; }
		}

		/// <summary>
		/// Gets the statistics table of the hosting control; null without one.
		/// </summary>
		internal StatisticsPlot StatisticsPlot
		{
			get { return _Parent == null ? null : _Parent._StatisticsSurface.Plot; }
		}

		/// <summary>
		/// The bottom axis.
		/// </summary>
		public Axis XAxis1
		{
			get { return _XAxis1; }
			set { SetAxis(ref _XAxis1, value, AxisOrientation.Bottom); }
		}

		/// <summary>
		/// The left axis.
		/// </summary>
		public Axis YAxis1
		{
			get { return _YAxis1; }
			set { SetAxis(ref _YAxis1, value, AxisOrientation.Left); }
		}

		/// <summary>
		/// The top axis.
		/// </summary>
		public Axis XAxis2
		{
			get { return _XAxis2; }
			set { SetAxis(ref _XAxis2, value, AxisOrientation.Top); }
		}

		/// <summary>
		/// The right axis.
		/// </summary>
		public Axis YAxis2
		{
			get { return _YAxis2; }
			set { SetAxis(ref _YAxis2, value, AxisOrientation.Right); }
		}

		/// <summary>
		/// The legend, shown right of the plot; null for none.
		/// </summary>
		public Legend Legend
		{
			get { return _Legend; }
			set
			{
				if (ReferenceEquals(_Legend, value))
				{
					return;
				}
				if (_Legend != null)
				{
					Children.Remove(_Legend);
				}
				_Legend = value;
				if (_Legend != null)
				{
					UpdateVisibility(_Legend, ShowLegend);
					Children.Add(_Legend);
				}
				InvalidateMeasure();
			}
		}

		/// <summary>
		/// The width the plotted area takes when nothing bounds it.
		/// </summary>
		internal double NominalPlotWidth
		{
			get { return PlotConstants.NominalPlotWidth; }
		}

		/// <summary>
		/// The height the plotted area takes when nothing bounds it.
		/// </summary>
		internal double NominalPlotHeight
		{
			get { return PlotConstants.NominalPlotHeight; }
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

		public bool ShowPlot
		{
			get { return (bool)GetValue(ShowPlotProperty); }
			set { SetValue(ShowPlotProperty, value); }
		}

		public bool ShowGrid
		{
			get { return (bool)GetValue(ShowGridProperty); }
			set { SetValue(ShowGridProperty, value); }
		}

		public bool ShowBackground
		{
			get { return (bool)GetValue(ShowBackgroundProperty); }
			set { SetValue(ShowBackgroundProperty, value); }
		}

		public bool ShowGates
		{
			get { return (bool)GetValue(ShowGatesProperty); }
			set { SetValue(ShowGatesProperty, value); }
		}

		public bool ShowGraph
		{
			get { return (bool)GetValue(ShowGraphProperty); }
			set { SetValue(ShowGraphProperty, value); }
		}

		public bool ShowTitle
		{
			get { return (bool)GetValue(ShowTitleProperty); }
			set { SetValue(ShowTitleProperty, value); }
		}

		public bool ShowStatus
		{
			get { return (bool)GetValue(ShowStatusProperty); }
			set { SetValue(ShowStatusProperty, value); }
		}

		public bool ShowLegend
		{
			get { return (bool)GetValue(ShowLegendProperty); }
			set { SetValue(ShowLegendProperty, value); }
		}

		/// <summary>
		/// True when a layer of the plot (the plot itself or its gates) has errors.
		/// </summary>
		public bool HasErrors
		{
			get { return Layers.Any(layer => layer.HasErrors); }
		}

		public IEnumerable<KaluzaException> Errors
		{
			get { return Layers.Where(layer => layer.HasErrors).SelectMany(layer => layer.Errors).ToList(); }
		}

		#endregion

		#region Plot construction

		/// <summary>
		/// Builds the plot of the control's plot type; Undefined leaves the surface empty.
		/// </summary>
		internal void CreatePlot()
		{
			ClearPlot();
			if (PlotType != PlotType.Undefined)
			{
				PlotFactory.CreatePlot(this);
			}
		}

		/// <summary>
		/// Places the layers of a plot on the surface, lets the plot layer create its axes and
		/// legend, and binds every layer to the surface.
		/// </summary>
		internal void ConstructPlot(Grid gridLayer, PlotLayer plotLayer, GateLayer gateLayer)
		{
			if (plotLayer == null)
			{
				throw new ArgumentNullException("plotLayer");
			}
			ClearPlot();
			_BackgroundLayer = AddLayer(new BackgroundLayer(), PlotConstants.BackgroundLayerZIndex);
			_GridLayer = AddLayer(gridLayer, PlotConstants.GridLayerZIndex);
			_PlotLayer = AddLayer(plotLayer, PlotConstants.PlotLayerZIndex);
			_IndicatorLayer = AddLayer(new PlotIndicatorLayer(), PlotConstants.PlotIndicatorZindex);
			_GateLayer = AddLayer(gateLayer, PlotConstants.GateLayerZIndex);
			_GraphLayer = AddLayer(new GraphLayer(), PlotConstants.GraphLayerZIndex);

			_PlotLayer.InitializeAxes();
			foreach (PlotLayer layer in Layers)
			{
				layer.InitializeBindings();
			}
			InvalidateAllMeasures();
		}

		/// <summary>
		/// Takes every layer, axis and the legend off the surface and disposes the layers.
		/// </summary>
		internal void ClearPlot()
		{
			foreach (PlotLayer layer in Layers.ToList())
			{
				layer.ClearBindings();
				Children.Remove(layer);
				layer.Dispose();
			}
			_BackgroundLayer = null;
			_GridLayer = null;
			_PlotLayer = null;
			_IndicatorLayer = null;
			_GateLayer = null;
			_GraphLayer = null;
			XAxis1 = null;
			YAxis1 = null;
			XAxis2 = null;
			YAxis2 = null;
			Legend = null;
		}

		/// <summary>
		/// The layers on the surface, bottom first.
		/// </summary>
		private IEnumerable<PlotLayer> Layers
		{
			get
			{
				PlotLayer[] layers = { _BackgroundLayer, _GridLayer, _PlotLayer, _IndicatorLayer, _GateLayer, _GraphLayer };
				return layers.Where(layer => layer != null);
			}
		}

		private IEnumerable<Axis> Axes
		{
			get
			{
				Axis[] axes = { _XAxis1, _YAxis1, _XAxis2, _YAxis2 };
				return axes.Where(axis => axis != null);
			}
		}

		private T AddLayer<T>(T layer, int zIndex) where T : PlotLayer
		{
			if (layer == null)
			{
				return null;
			}
			SetZIndex(layer, zIndex);
			Children.Add(layer);
			return layer;
		}

		private void SetAxis(ref Axis field, Axis value, AxisOrientation orientation)
		{
			if (ReferenceEquals(field, value))
			{
				return;
			}
			if (field != null)
			{
				Children.Remove(field);
			}
			field = value;
			if (value != null)
			{
				value.Orientation = orientation;
				if (GetZIndex(value) == 0)
				{
					SetZIndex(value, PlotConstants.AxisZIndex);
				}
				Children.Add(value);
				PlotUtilities.BindOneWay(value, Axis.HighlightProperty, this, HighlightProperty.Name);
				PlotUtilities.BindOneWay(value, Axis.IsRolloverEnabledProperty, this, IsRolloverEnabledProperty.Name);
				PlotUtilities.BindOneWay(value, Axis.ScaleProperty, this, ScaleProperty.Name);
			}
			InvalidateMeasure();
		}

		#endregion

		#region Layout

		/// <summary>
		/// Gets the sizes of the last layout: W1, W2 and W3 are the left axis, plot and right side
		/// widths, H1, H2 and H3 the top side, plot and bottom side heights, W0 and H0 the whole.
		/// </summary>
		public PlotSurfaceLayout GetLayout()
		{
			return _Layout;
		}

		/// <summary>
		/// The axes, title and legend are measured around the nominal plot size first; when the
		/// control sets a plot size, the plot area is what that size leaves beside them. The plot
		/// layer is measured within the plot area (a tabular layer takes the size of its content
		/// on a side that the control leaves unset), the other layers take its size and the axes
		/// its side lengths. An axis line starts where the plot does: what an axis box holds
		/// beyond its line (the overhangs, e.g. half an end label) is room taken outside the plot.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			Size plotSize = new Size(NominalPlotWidth, NominalPlotHeight);
			Size tableSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
			MeasureAround(plotSize);
			if (_Parent != null)
			{
				plotSize.Width = FitSize(_Parent.PlotWidth, _Layout.W1 + _Layout.W3, plotSize.Width);
				// The title and a legend below the plot wrap at the plot's width, so the height
				// they take is measured at the width fitted.
				MeasureAround(plotSize);
				plotSize.Height = FitSize(_Parent.PlotHeight, _Layout.H1 + _Layout.H3, plotSize.Height);
				tableSize = new Size(IsSet(_Parent.PlotWidth) ? plotSize.Width : tableSize.Width, IsSet(_Parent.PlotHeight) ? plotSize.Height : tableSize.Height);
			}
			if (_PlotLayer != null)
			{
				_PlotLayer.Measure(_PlotLayer.IsContentSizeVariable ? tableSize : plotSize);
				plotSize = _PlotLayer.DesiredSize;
			}
			foreach (PlotLayer layer in Layers)
			{
				if (!ReferenceEquals(layer, _PlotLayer))
				{
					layer.Measure(plotSize);
				}
			}
			MeasureAround(plotSize);
			_Layout.IsValid = true;
			return _Layout.Size;
		}

		/// <summary>
		/// Measures the axes, title, status and legend for a plot area of the given size and
		/// records the layout around it.
		/// </summary>
		private void MeasureAround(Size plotSize)
		{
			foreach (Axis axis in Axes)
			{
				bool horizontal = axis.Orientation == AxisOrientation.Bottom || axis.Orientation == AxisOrientation.Top;
				axis.AxisLength = horizontal ? plotSize.Width : plotSize.Height;
				axis.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			}
			double left = Max(Outside(_YAxis1, a => a.DesiredSize.Width - RightOverhang(a)), Outside(_XAxis1, a => LeftOverhang(a)), Outside(_XAxis2, a => LeftOverhang(a)));
			double right = Max(Outside(_YAxis2, a => a.DesiredSize.Width - LeftOverhang(a)), Outside(_XAxis1, a => RightOverhang(a)), Outside(_XAxis2, a => RightOverhang(a)));
			double top = Max(Outside(_XAxis2, a => a.DesiredSize.Height - BottomOverhang(a)), Outside(_YAxis1, a => TopOverhang(a)), Outside(_YAxis2, a => TopOverhang(a)));
			double bottom = Max(Outside(_XAxis1, a => a.DesiredSize.Height - TopOverhang(a)), Outside(_YAxis1, a => BottomOverhang(a)), Outside(_YAxis2, a => BottomOverhang(a)));

			_Title.Measure(new Size(plotSize.Width, double.PositiveInfinity));
			_Status.Measure(new Size(plotSize.Width, double.PositiveInfinity));
			double titleHeight = Math.Max(MeasuredHeight(_Title), MeasuredHeight(_Status));
			double legendWidth = 0.0;
			double legendHeight = 0.0;
			if (_Legend != null)
			{
				_Legend.Measure(IsLegendBelow ? new Size(plotSize.Width, double.PositiveInfinity) : new Size(double.PositiveInfinity, plotSize.Height));
				if (!IsLegendInPlot)
				{
					legendWidth = MeasuredWidth(_Legend);
					legendHeight = MeasuredHeight(_Legend);
				}
			}

			_Layout.W1 = left;
			_Layout.W2 = plotSize.Width;
			_Layout.W3 = right + (IsLegendBelow ? 0.0 : legendWidth);
			_Layout.W0 = _Layout.W1 + _Layout.W2 + _Layout.W3;
			_Layout.H1 = titleHeight + top;
			_Layout.H2 = plotSize.Height;
			_Layout.H3 = bottom + (IsLegendBelow ? legendHeight : 0.0);
			_Layout.H0 = Math.Max(_Layout.H1 + _Layout.H2 + _Layout.H3, _Layout.H1 + legendHeight);
		}

		/// <summary>
		/// The side of the plot area that a set size leaves beside the room around the plot; an
		/// unset (NaN or infinite) size keeps the nominal side.
		/// </summary>
		private static double FitSize(double size, double around, double nominal)
		{
			if (!IsSet(size))
			{
				return nominal;
			}
			return Math.Max(1.0, Math.Floor(size - around));
		}

		private static bool IsSet(double size)
		{
			return !double.IsNaN(size) && !double.IsInfinity(size) && size > 0.0;
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			double plotLeft = _Layout.W1;
			double plotTop = _Layout.H1;
			Rect plotRect = new Rect(plotLeft, plotTop, _Layout.W2, _Layout.H2);
			double titleHeight = Math.Max(MeasuredHeight(_Title), MeasuredHeight(_Status));

			foreach (PlotLayer layer in Layers)
			{
				layer.Arrange(plotRect);
			}
			ArrangeAxis(_YAxis1, a => plotLeft - a.DesiredSize.Width + RightOverhang(a), a => plotTop - TopOverhang(a));
			ArrangeAxis(_YAxis2, a => plotRect.Right - LeftOverhang(a), a => plotTop - TopOverhang(a));
			ArrangeAxis(_XAxis2, a => plotLeft - LeftOverhang(a), a => plotTop - a.DesiredSize.Height + BottomOverhang(a));
			ArrangeAxis(_XAxis1, a => plotLeft - LeftOverhang(a), a => plotRect.Bottom - TopOverhang(a));
			_Title.Arrange(new Rect(new Point(plotLeft, 0.0), _Title.DesiredSize));
			_Status.Arrange(new Rect(new Point(plotRect.Right - MeasuredWidth(_Status), titleHeight - MeasuredHeight(_Status)), _Status.DesiredSize));
			if (_Legend != null)
			{
				double legendLeft = IsLegendInPlot ? plotRect.Right - MeasuredWidth(_Legend) : plotRect.Right + Outside(_YAxis2, a => a.DesiredSize.Width - LeftOverhang(a));
				double legendTop = plotTop;
				if (IsLegendBelow)
				{
					legendLeft = plotLeft;
					legendTop = plotRect.Bottom + _Layout.H3 - MeasuredHeight(_Legend);
				}
				_Legend.Arrange(new Rect(new Point(legendLeft, legendTop), _Legend.DesiredSize));
			}
			return new Size(Math.Max(arrangeSize.Width, _Layout.W0), Math.Max(arrangeSize.Height, _Layout.H0));
		}

		/// <summary>
		/// Places an axis box so that its line lies along the plot edge.
		/// </summary>
		private static void ArrangeAxis(Axis axis, Func<Axis, double> left, Func<Axis, double> top)
		{
			if (axis != null)
			{
				axis.Arrange(new Rect(new Point(left(axis), top(axis)), axis.DesiredSize));
			}
		}

		// The overhangs read the axis line; an axis without one has none.
		private static double LeftOverhang(Axis axis) { return axis.Line == null ? 0.0 : axis.LeftOverhang; }

		private static double RightOverhang(Axis axis) { return axis.Line == null ? 0.0 : axis.RightOverhang; }

		private static double TopOverhang(Axis axis) { return axis.Line == null ? 0.0 : axis.TopOverhang; }

		private static double BottomOverhang(Axis axis) { return axis.Line == null ? 0.0 : axis.BottomOverhang; }

		/// <summary>
		/// The room an axis takes outside the plot on one side; none for a missing or collapsed
		/// axis.
		/// </summary>
		private static double Outside(Axis axis, Func<Axis, double> extent)
		{
			if (axis == null || axis.Visibility == Visibility.Collapsed)
			{
				return 0.0;
			}
			return Math.Max(0.0, extent(axis));
		}

		private static double Max(params double[] values)
		{
			return values.Max();
		}

		/// <summary>
		/// An overlay plot can ask for its legend over the plot area instead of beside it.
		/// </summary>
		private bool IsLegendInPlot
		{
			get
			{
				var overlayPlot = _PlotLayer as OverlayPlot;
				return overlayPlot != null && overlayPlot.ShowLegendInPlot;
			}
		}

		/// <summary>
		/// A bottom legend (a tree plot's) lies below the plot and its bottom axis, at the plot's
		/// width; any other beside the plot, at its height.
		/// </summary>
		private bool IsLegendBelow
		{
			get { return _Legend != null && _Legend.Orientation == LegendOrientation.Bottom && !IsLegendInPlot; }
		}

		private static double MeasuredWidth(UIElement element)
		{
			return element == null || element.Visibility == Visibility.Collapsed ? 0.0 : element.DesiredSize.Width;
		}

		private static double MeasuredHeight(UIElement element)
		{
			return element == null || element.Visibility == Visibility.Collapsed ? 0.0 : element.DesiredSize.Height;
		}

		#endregion

		#region Invalidation and errors

		public void Invalidate()
		{
			InvalidateMeasure();
			InvalidateVisual();
			foreach (PlotLayer layer in Layers)
			{
				layer.Invalidate();
			}
			foreach (Axis axis in Axes)
			{
				axis.Invalidate();
			}
		}

		/// <summary>
		/// Goes through the hosting control when there is one, so that the statistics table is
		/// measured again too.
		/// </summary>
		internal void InvalidateAllMeasures()
		{
			if (_Parent != null)
			{
				_Parent.InvalidateAllMeasures();
			}
			else
			{
				Invalidate();
			}
		}

		public void OnPlotError()
		{
			if (_Parent != null)
			{
				_Parent.OnPlotError();
			}
		}

		public void OnResetPlotError()
		{
			if (_Parent != null)
			{
				_Parent.OnResetPlotError();
			}
		}

		/// <summary>
		/// Tells every layer that an element handle of the plot is about to be dragged.
		/// </summary>
		internal void BeforeStartTracking(PlotElementHandle trackingHandle)
		{
			foreach (PlotLayer layer in Layers)
			{
				layer.BeforeStartTracking(trackingHandle);
			}
		}

		/// <summary>
		/// Tells every layer that the drag of an element handle has ended.
		/// </summary>
		internal void AfterStopTracking(PlotElementHandle trackingHandle)
		{
			foreach (PlotLayer layer in Layers)
			{
				layer.AfterStopTracking(trackingHandle);
			}
		}

		/// <summary>
		/// Passes the angle the thumb of an angled overlay was dragged to on to the listeners.
		/// </summary>
		internal void AngledThumbChnaged(AngledThumbRoutedEventArgs args)
		{
			var handler = AngledThumbChangedEvent;
			if (handler != null)
			{
				handler(this, args);
			}
		}

		#endregion

		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			_Parent = base.Parent as PlotControl;
			base.OnVisualParentChanged(oldParent);
			if (_Parent != null)
			{
				PlotUtilities.BindOneWay(this, HighlightProperty, _Parent, HighlightProperty.Name);
				PlotUtilities.BindOneWay(this, IsRolloverEnabledProperty, _Parent, IsRolloverEnabledProperty.Name);
				PlotUtilities.BindOneWay(this, ScaleProperty, _Parent, ScaleProperty.Name);
				PlotUtilities.BindOneWay(this, ShowBorderProperty, _Parent, ShowBorderProperty.Name);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ClearPlot();
			}
		}

		#region IDisposable implementation.

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		private static DependencyProperty RegisterShowProperty(string name, bool defaultValue)
		{
			return DependencyProperty.Register(name, typeof(bool), typeof(PlotSurface),
				new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.AffectsMeasure, ShowPropertyChangedCallback));
		}

		/// <summary>
		/// The title, status and legend follow their show flags here; the layers bind to theirs.
		/// </summary>
		private static void ShowPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var surface = (PlotSurface)d;
			bool show = (bool)e.NewValue;
			if (e.Property == ShowTitleProperty)
			{
				UpdateVisibility(surface._Title, show);
			}
			else if (e.Property == ShowStatusProperty)
			{
				UpdateVisibility(surface._Status, show);
			}
			else if (e.Property == ShowLegendProperty)
			{
				UpdateVisibility(surface._Legend, show);
			}
		}

		private static void UpdateVisibility(UIElement element, bool show)
		{
			if (element != null)
			{
				element.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
			}
		}
	}
}
