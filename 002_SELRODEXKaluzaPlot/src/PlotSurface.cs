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
			get { return NominalSize(_Parent == null ? double.NaN : _Parent.PlotWidth, PlotConstants.NominalPlotWidth); }
		}

		/// <summary>
		/// The height the plotted area takes when nothing bounds it.
		/// </summary>
		internal double NominalPlotHeight
		{
			get { return NominalSize(_Parent == null ? double.NaN : _Parent.PlotHeight, PlotConstants.NominalPlotHeight); }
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

		public bool HasErrors
		{
			get { return _PlotLayer != null && _PlotLayer.HasErrors; }
		}

		public IEnumerable<KaluzaException> Errors
		{
			get { return _PlotLayer == null ? PlotErrorContainer.Empty : _PlotLayer.Errors; }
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
			ShowTitle = true;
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
			}
			InvalidateMeasure();
		}

		#endregion

		#region Layout

		/// <summary>
		/// Gets the sizes of the last layout: W1, W2 and W3 are the left axis, plot and right side
		/// widths, H1, H2 and H3 the top side, plot and bottom axis heights, W0 and H0 the whole.
		/// </summary>
		public PlotSurfaceLayout GetLayout()
		{
			return _Layout;
		}

		/// <summary>
		/// The plot layer is measured first, within the nominal plot size; the other layers take
		/// its size, the axes its side lengths, and the title, status and legend go around them.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			Scale = _Parent == null ? Scale : _Parent.Scale;
			Size plotSize = new Size(NominalPlotWidth, NominalPlotHeight);
			if (_PlotLayer != null)
			{
				_PlotLayer.Measure(_PlotLayer.IsContentSizeVariable ? new Size(double.PositiveInfinity, double.PositiveInfinity) : plotSize);
				plotSize = _PlotLayer.DesiredSize;
			}
			foreach (PlotLayer layer in Layers)
			{
				if (!ReferenceEquals(layer, _PlotLayer))
				{
					layer.Measure(plotSize);
				}
			}
			foreach (Axis axis in Axes)
			{
				bool horizontal = axis.Orientation == AxisOrientation.Bottom || axis.Orientation == AxisOrientation.Top;
				axis.AxisLength = horizontal ? plotSize.Width : plotSize.Height;
				axis.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			}
			double left = MeasuredWidth(_YAxis1);
			double right = MeasuredWidth(_YAxis2);
			double top = MeasuredHeight(_XAxis2);
			double bottom = MeasuredHeight(_XAxis1);

			_Title.Measure(new Size(plotSize.Width, double.PositiveInfinity));
			_Status.Measure(new Size(plotSize.Width, double.PositiveInfinity));
			double titleHeight = Math.Max(MeasuredHeight(_Title), MeasuredHeight(_Status));
			double legendWidth = 0.0;
			double legendHeight = 0.0;
			if (_Legend != null)
			{
				_Legend.Measure(new Size(double.PositiveInfinity, plotSize.Height));
				if (!IsLegendInPlot)
				{
					legendWidth = MeasuredWidth(_Legend);
					legendHeight = MeasuredHeight(_Legend);
				}
			}

			_Layout.W1 = left;
			_Layout.W2 = plotSize.Width;
			_Layout.W3 = right + legendWidth;
			_Layout.W0 = _Layout.W1 + _Layout.W2 + _Layout.W3;
			_Layout.H1 = titleHeight + top;
			_Layout.H2 = plotSize.Height;
			_Layout.H3 = bottom;
			_Layout.H0 = Math.Max(_Layout.H1 + _Layout.H2 + _Layout.H3, titleHeight + top + legendHeight);
			_Layout.IsValid = true;
			return _Layout.Size;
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
			if (_YAxis1 != null)
			{
				_YAxis1.Arrange(new Rect(new Point(plotLeft - MeasuredWidth(_YAxis1), plotTop), _YAxis1.DesiredSize));
			}
			if (_YAxis2 != null)
			{
				_YAxis2.Arrange(new Rect(new Point(plotRect.Right, plotTop), _YAxis2.DesiredSize));
			}
			if (_XAxis2 != null)
			{
				_XAxis2.Arrange(new Rect(new Point(plotLeft, plotTop - MeasuredHeight(_XAxis2)), _XAxis2.DesiredSize));
			}
			if (_XAxis1 != null)
			{
				_XAxis1.Arrange(new Rect(new Point(plotLeft, plotRect.Bottom), _XAxis1.DesiredSize));
			}
			_Title.Arrange(new Rect(new Point(plotLeft, 0.0), _Title.DesiredSize));
			_Status.Arrange(new Rect(new Point(plotRect.Right - MeasuredWidth(_Status), titleHeight - MeasuredHeight(_Status)), _Status.DesiredSize));
			if (_Legend != null)
			{
				double legendLeft = IsLegendInPlot ? plotRect.Right - MeasuredWidth(_Legend) : plotRect.Right + MeasuredWidth(_YAxis2);
				_Legend.Arrange(new Rect(new Point(legendLeft, plotTop), _Legend.DesiredSize));
			}
			return new Size(Math.Max(arrangeSize.Width, _Layout.W0), Math.Max(arrangeSize.Height, _Layout.H0));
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

		private static double MeasuredWidth(UIElement element)
		{
			return element == null || element.Visibility == Visibility.Collapsed ? 0.0 : element.DesiredSize.Width;
		}

		private static double MeasuredHeight(UIElement element)
		{
			return element == null || element.Visibility == Visibility.Collapsed ? 0.0 : element.DesiredSize.Height;
		}

		private static double NominalSize(double size, double nominal)
		{
			return double.IsNaN(size) || double.IsInfinity(size) || size <= 0.0 ? nominal : size;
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
