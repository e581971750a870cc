using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;


namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// Provides the base class for plots that render data as an image, such as the density plot.
	/// </summary>
	public class ImageParameterPlot : ParameterPlot
	{
		#region Private Member Variables

		/// <summary>
		/// The indexes of the X and Y axis parameters of the plot.
		/// </summary>
		protected const int XAxisIndex = 0;
		protected const int YAxisIndex = 1;

		private readonly System.Windows.Controls.Image _image;
		PlotColorMode _colorMode;
		int _maxImageSize;
		private System.Windows.Point[] _clusterOutline;
		private int _size;
		private bool _autoGateMode;
		private int[] _dataMapWithHeight;
		AutoGateTool _autoGateToolInstance;

		#endregion

		#region Object Model

		/// <summary>
		/// Gets or sets the cluster outline.
		/// </summary>
		/// <value>cluster outline.</value>
		public System.Windows.Point[] ClusterOutline
		{ 
			get
			{
				return _clusterOutline; 
			} 
			set
			{
				_clusterOutline = value;
				// Setting the outline replaces the indicator layer's points instead of appending
				// to them.
				IndicatorLayer.RemovePoints();
				IndicatorLayer.AddPoints(value);
			} 
		
		}

		/// <summary>
		/// Gets or sets the size.
		/// </summary>
		/// <value>size.</value>
		public int Size
		{ 
			get
			{
				return _size; 
			} 
			set
			{
				_size = value; 
			} 
		
		}
    
    /// <summary>
		/// Gets or sets the auto gate tool instance.
		/// </summary>
		/// <value>AutoGateTool.</value>
		public SELRODEX.Kaluza.Model.AutoGateTool AutoGateToolInstance
		{ 
			get
			{
				return _autoGateToolInstance; 
			} 
			set
			{
				_autoGateToolInstance = value; 
			} 
		
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is in the auto-gate mode.
		/// </summary>
		/// <value><c>true</c> if this is in the auto-gate mode; <c>false</c> otherwise.</value>
		public bool AutoGateMode
		{ 
			get
			{
				return _autoGateMode; 
			} 
			set
			{
				_autoGateMode = value;
				IndicatorLayer.AutoGateMode = value;
			} 

		}

		/// <summary>
		/// Gets or sets the data map with height.
		/// </summary>
		/// <value>The data map with height.</value>
		public int[] DataMapWithHeight
		{ 
			get
			{
				return _dataMapWithHeight; 
			} 
			set
			{
				_dataMapWithHeight = value; 
			} 
		
		}


		#endregion


		#region Initialization

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ImageParameterPlot()
		{
			_image = new System.Windows.Controls.Image
			{
				Stretch = Stretch.Fill
			};
			RenderOptions.SetBitmapScalingMode(_image, BitmapScalingMode.HighQuality);
			Children.Add(_image);

			// The backing fields mirror the dependency property defaults, because the getters read
			// these fields rather than GetValue and the change callbacks fire only on a later
			// change.
			_colorMode = (PlotColorMode)this.GetValue(ColorModeProperty);
			_maxImageSize = (int)this.GetValue(MaxImageSizeProperty);

			_colorEventEnabled = (bool)this.GetValue(ColorEventProperty);
			_disabledGatesList = (List<Gate>)this.GetValue(DisabledGatesListProperty);
			// Starts as unchanged, so the color event is first pushed to the engine only after
			// ColorEvent or DisabledGatesList is set.
			_hasChanged = false;
		}


		#endregion

		#region Object Model

		#region ColorEvent

		/// <summary>
		/// The <see cref="DependencyProperty"/> for the <see cref="ColorEventEnabled"/> property.
		/// </summary>
		public static readonly DependencyProperty ColorEventProperty =
			 DependencyProperty.Register("ColorEvent",
										 typeof(bool),
										 typeof(ImageParameterPlot),
										 new FrameworkPropertyMetadata(false, 
										 new PropertyChangedCallback(ColorEventPropertyChangedCallback)));

		/// <summary>
		/// Gets or sets the color event.
		/// </summary>
		public bool ColorEventEnabled
		{
			get
			{
				return _colorEventEnabled;
			}
			set
			{
				SetValue(ColorEventProperty, value);
			}
		}

		static void ColorEventPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			var plot = (ImageParameterPlot)d;
			plot._colorEventEnabled = (bool)eventArgs.NewValue;
			plot._hasChanged = true;
			plot.InvalidateVisual();
		}
		#endregion

		#region DisabledGatesList

		/// <summary>
		/// The <see cref="DependencyProperty"/> for the <see cref="DisabledGatesList"/> property.
		/// </summary>
		public static readonly DependencyProperty DisabledGatesListProperty =
			 DependencyProperty.Register("DisabledGatesList",
										 typeof(List<Gate>),
										 typeof(ImageParameterPlot),
										 new FrameworkPropertyMetadata(new List<Gate>(),
										 new PropertyChangedCallback(DisabledGatesListPropertyChangedCallback)));

		/// <summary>
		/// Gets or sets the disabled gates list.
		/// </summary>
		public List<Gate> DisabledGatesList
		{
			get
			{
				return _disabledGatesList;
			}
			set
			{
				SetValue(DisabledGatesListProperty, value);
			}
		}

		static void DisabledGatesListPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			var plot = (ImageParameterPlot)d;
			plot._disabledGatesList = (List<Gate>)eventArgs.NewValue;
			plot._hasChanged = true;
			plot.InvalidateVisual();
		}
		#endregion

		#region ColorMode

		/// <summary>
		/// The <see cref="DependencyProperty"/> for the <see cref="ColorMode"/> property.
		/// </summary>
		public static readonly DependencyProperty ColorModeProperty =
			 DependencyProperty.Register("ColorMode",
										 typeof(PlotColorMode),
										 typeof(ImageParameterPlot),
										 new FrameworkPropertyMetadata(PlotColorMode.Event,
										 new PropertyChangedCallback(ColorModePropertyChangedCallback)));

		/// <summary>
		/// Gets or sets the color mode.
		/// </summary>
		public PlotColorMode ColorMode
		{
			get
			{
				return _colorMode;
			}
			set
			{
				SetValue(ColorModeProperty, value);
			}
		}

		/// <summary>
		/// Invoked when the property is changed.
		/// </summary>
		/// <param name='d'>The object whose property changed.</param>
		/// <param name='eventArgs'>The event data.</param>
		static void ColorModePropertyChangedCallback(
					DependencyObject d,
					DependencyPropertyChangedEventArgs eventArgs)
		{
			var plot = (ImageParameterPlot)d;
			plot._colorMode = (PlotColorMode)eventArgs.NewValue;
			plot.InvalidateVisual();
		}
		#endregion

		#region MaxImageSize

		/// <summary>
		/// The <see cref="DependencyProperty"/> for the <see cref="MaxImageSize"/> property.
		/// </summary>
		public static readonly DependencyProperty MaxImageSizeProperty =
			 DependencyProperty.Register("MaxImageSize",
										 typeof(int),
										 typeof(ImageParameterPlot),
										 new FrameworkPropertyMetadata(PlotConstants.DefaultImageSize,
										 new PropertyChangedCallback(MaxImageSizePropertyChangedCallback)),
										 new ValidateValueCallback(ValidateImageMaximumSizeCallback));

		/// <summary>
		/// Gets or sets the maximum size of the image.
		/// </summary>
		public int MaxImageSize
		{
			get
			{
				return _maxImageSize;
			}
			set
			{
				SetValue(MaxImageSizeProperty, value);
			}
		}

		/// <summary>
		/// Invoked when the property is changed.
		/// </summary>
		/// <param name='d'>The object whose property changed.</param>
		/// <param name='eventArgs'>The event data.</param>
		static void MaxImageSizePropertyChangedCallback(
					DependencyObject d,
					DependencyPropertyChangedEventArgs eventArgs)
		{
			var plot = (ImageParameterPlot)d;
			plot._maxImageSize = (int)eventArgs.NewValue;
			plot.InvalidateVisual();
		}

		/// <summary>
		/// Validates the image maximum size.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns><c>true</c> if this maximum image size is support, <c>false</c> otherwise.</returns>
		internal static bool ValidateImageMaximumSizeCallback(object value)
		{
			if (!(value is int))
			{
				return false;
			}

			// Only powers of two from 128 to 2048 are accepted; any other value makes SetValue
			// throw an ArgumentException before the callback runs.
			switch ((int)value)
			{
				case 128:
				case 256:
				case 512:
				case 1024:
				case 2048:
					return true;
				default:
					return false;
			}
		}

		#endregion

		#endregion

		#region ComputedPlot Members
		public override bool UpdateComputeEngineDefinitions()
		{
			if (!base.UpdateComputeEngineDefinitions())
			{
				return false;
			}

			// The engine plot is sized after the base definitions succeed, so the bitmap edge
			// length follows MaxImageSize.
			Plot.SetSize(MaxImageSize);
			return true;
		}

		/// <summary>
		/// Invalidates the visual of the plot.
		/// </summary>
		public override void InvalidateData()
		{
			InvalidateVisual();
			OnChanged();
		}

		/// <summary>
		/// Allows the plot to reset its compute engine state.
		/// </summary>
		public override void DeleteComputeEngineDefinitions()
		{
			base.DeleteComputeEngineDefinitions();

			// reset image
			_image.Source = null;
		}

		/// <summary>
		/// Processes the <see cref="ComputeEngineGetDataCompleted"/> event.
		/// </summary>
		/// <param name="e">The <see cref="SELRODEX.Kaluza.Compute.ComputeEngineGetDataCompletedEventArgs"/> instance containing the event data.</param>
		public override void OnComputeEngineGetDataCompleted(ComputeEngineGetDataCompletedEventArgs e)
		{
			// update density map
			int[] dataMap = e.GetData();
			// A null data map clears the image instead of keeping a stale picture.
			if (dataMap == null)
			{
				_image.Source = null;
				return;
			}

			int size = e.Size;

			// see if we can reuse the image object
			WriteableBitmap bmp = _image.Source as WriteableBitmap;
			if (bmp != null)
			{
				// The bitmap is reused only when its square size matches the new data exactly; any
				// other size drops it so a new one is allocated.
				if (size != bmp.PixelWidth || size != bmp.PixelHeight)
				{
					_image.Source = null;
					bmp = null;
				}
			}

			// create new writeable bitmap
			if (bmp == null)
			{
				try
				{

					bmp = new WriteableBitmap(size, size,
											  PlotConstants.DefaultImageDpi,
											  PlotConstants.DefaultImageDpi,
											  PixelFormats.Bgra32,
											  null);
					_image.Source = bmp;
				}
				catch (Exception ex)
				{
					// Allocation failures, typically at 2048 x 2048, are rethrown as a plot memory
					// failure so callers see a single exception type.
					throw new KaluzaException(PlotMessages.PlotMemoryFailure, ex);
				}
			}

			// write pixels bitmap
			bmp.WritePixels(new Int32Rect(0, 0, size, size), dataMap, size * PlotConstants.DefaultImageDepth, 0);
		}
		#endregion

		#region Protected Member Variables

		List<SELRODEX.Kaluza.Model.Gate> _disabledGatesList;
		bool _colorEventEnabled;
		bool _hasChanged;

		#endregion

		#region Protected Member Functions

		protected void UpdateAutoGatePointInPlot()
		{
			if(AxisParameters[XAxisIndex] != null && AxisParameters[XAxisIndex].Measurement != null && AxisParameters[XAxisIndex].Measurement.Protocol != null)
			{
				// The protocol is read from axis 0 while the null checks use XAxisIndex; these
				// refer to the same axis only when XAxisIndex is 0.
				var protocol = AxisParameters[0].Measurement.Protocol;
				if (protocol.Analysis != null && 
					protocol.Analysis.Model != null &&
					protocol.Analysis.Model.IsQCMode)
				{
					// In QC mode the auto-gate update is skipped entirely.
					return;
				}
				if (protocol.IsDatasetChanged && UpdateFunction != null)
				{
					var datasetIndex = 0;
          // When a three-level owner exists, the index is looked up from that owner's dataset
          // references by matching the default dataset, and stays 0 if none matches.
          if(protocol.Owner.Owner.Owner != null)
          {
            foreach(var datasetRef in protocol.Owner.Owner.Owner.Protocol.DataSetRefs)
            {
              if(datasetRef.DataSet.Equals(AxisParameters[XAxisIndex].Measurement.Protocol.DataSetRefs.Default.DataSet))
              {
                datasetIndex = datasetRef.Index;
                break;
              }
            }
          }
          else
          {
            datasetIndex = protocol.DataSetRefs.Default.Index;
          }
					UpdateFunction(datasetIndex, Size, DataMapWithHeight);
				}
			}
		}

		internal override Size MeasureOverrideInternal(Size constraint)
		{
			// The image is sized to the measured plot area, and Stretch.Fill scales the square
			// bitmap into it, possibly non-uniformly.
			Size measuredSize = base.MeasureOverrideInternal(constraint);

			//Set the width and height of the image to be the same as the parent density plot
			_image.Width = measuredSize.Width;
			_image.Height = measuredSize.Height;

			return measuredSize;
		}

		/// <summary>
		/// Updates the compute engine plot color mode.
		/// </summary>
		protected void UpdateComputeEnginePlotColorMode()
		{
			IComputeEnginePlot plot = Plot;

			if (plot == null)
			{
				return;
			}

			switch (ColorMode)
			{
				case PlotColorMode.Event:
					plot.ColorAlgorithm.SetAlgorithm(ComputeEngineColorAlgorithmType.Color);
					break;

				case PlotColorMode.Solid:
					plot.ColorAlgorithm.SetAlgorithm(ComputeEngineColorAlgorithmType.White);
					break;

				default:
					// Any color mode other than Event and Solid is rejected, so a new
					// PlotColorMode value needs a case here and in UpdateComputeEngineColorEvent.
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Updates the compute engine color event used for computations.
		/// </summary>
		protected void UpdateComputeEngineColorEvent()
		{
			IComputeEnginePlot plot = Plot;

			// The engine call is skipped unless a color-event setting changed since the last push;
			// the flag is cleared only once the change has been applied.
			if (plot == null || !_hasChanged)
			{
				return;
			}

			switch (ColorMode)
			{
				case PlotColorMode.Event:
					List<int> disabledGateIds = new List<int>();
					foreach (Gate gate in DisabledGatesList)
					{
						if (gate.EngineID.HasValue)
						{
							disabledGateIds.Add(gate.EngineID.Value);
						}
					}

					// Passes the full list count even though gates without an engine ID are left
					// out of the ID list, so the count can exceed the number of IDs.
					plot.ColorAlgorithm.SetColorEvent(_colorEventEnabled, DisabledGatesList.Count, disabledGateIds);
					_hasChanged = false;
					break;
				default:
					throw new NotSupportedException();
				// The Solid case comes after default inside the switch; case order has no effect,
				// and Solid only clears the flag.
				case PlotColorMode.Solid:
					_hasChanged = false;
					break;
			}
		}
		#endregion
    
    #region Public Member Functions

    ///	<summary>
		///	Converts a point from the display coordinate system to the device's logical coordinate system.
    ///	</summary>
    ///	<param name="pt">
    /// The coordinates to convert.
    /// </param>
    /// <returns>Transformed point.</returns>
    public Point DisplayToLogical(Point pt)
    {
      return Parent.GateLayer.DisplayToLogical(pt);
    }

    ///	<summary>
		///	Convert Bitmap Image Point to Gate Layer Point.
    ///	</summary>
    ///	<param name="pt">
    /// The coordinates to convert.
    /// </param>
    /// <returns>Transformed point.</returns>
    public Point LogicalToDisplay(Point pt)
    {
      return Parent.GateLayer.LogicalToDisplay(pt);
    }
    #endregion
	}

  /// <summary>
  /// Represents a density image plot.
  /// </summary>
  [RegisterPlotType]
  public class DensityPlot : ImageParameterPlot
  {
    #region Public Static Methods

    internal static void RegisterPlotType()
    {
      PlotFactory.RegisterPlotType(PlotType.Density, ConstructDensityPlot);
    }

    static void ConstructDensityPlot(PlotSurface plotSurface)
    {
      Debug.Assert(plotSurface != null);
      ComputedPlot.ConstructPlot(plotSurface, new DensityPlot());
    }
    #endregion

    #region Initialization

    internal override void InitializeAxes()
    {
      base.InitializeAxes();

      // initialize the X and Y axes
      Parent.XAxis2 = new SimpleLabeledAxis();
      Parent.YAxis2 = new SimpleLabeledAxis();

      // initialize the axis parameters.
      UpdateParameterAxis(XAxisIndex);
      UpdateParameterAxis(YAxisIndex);

      // A density plot shows no legend.
      Legend = null;
    }

    /// <summary>
    /// Default constructor.
    /// </summary>
    public DensityPlot()
    {
      // The fields are copied from the dependency property defaults, as in the base constructor,
      // because getters read the fields.
      _AutoBand = (bool)this.GetValue(AutoBandProperty);
      _ShowContours = (bool)this.GetValue(ShowContoursProperty);
      _ImageMode = (DensityImageMode)this.GetValue(ImageModeProperty);

      // create the data bands
      _Bands = new List<DataBand>(PlotConstants.MaxDensityDataBands);
      for (int i = 0; i < PlotConstants.MaxDensityDataBands; ++i)
      {
        DataBand band = new DataBand();
        // All MaxDensityDataBands bands are created, but only the first DefaultDensityDataBands
        // get a default colour; the rest keep DataBand's default.
        if (i < PlotConstants.DefaultDensityDataBands)
        {
          band.Color = PlotUtilities.GetDefaultDataBandColor(i);
        }
        AppendDataBand(band);
      }
      _DataBands = _Bands.AsReadOnly();

      // axis parameters for X and Y
      AppendAxisParameter(new AxisParameter());
      AppendAxisParameter(new AxisParameter());
    }
    #endregion

    #region Initialized in constructor
    readonly List<DataBand> _Bands;
    readonly IList<DataBand> _DataBands;
    #endregion


    #region Private Member Variables
    bool _AutoBand;
    bool _ShowContours;
    DensityImageMode _ImageMode;
    IComputeEngineContourEdge[] _Edges;
    private int _NumberOfColorBands;
    #endregion

    #region object model

    /// <summary>
    /// Gets the type of the plot.
    /// </summary>
    public override PlotType PlotType
    {
      get
      {
        return PlotType.Density;
      }
    }

    #region DataBands





    /// <summary>
    /// Returns the list of data bands used as input boundaries for the compute engine.   
    /// </summary>
    public IList<DataBand> DataBands
    {
      get
      {
        return _DataBands;
      }
    }

    /// <summary>
    /// Gets or sets the number of color bands.
    /// </summary>
    public int NumberOfColorBands
    {
      get
      {
        return _NumberOfColorBands;
      }
      set
      {
        _NumberOfColorBands = value;

      }
    }
    #endregion

    #region AutoBand

    /// <summary>
    /// Identifies the <see cref="AutoBand"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty AutoBandProperty =
         DependencyProperty.Register("AutoBand",
                                     typeof(bool),
                                     typeof(DensityPlot),
                                     new FrameworkPropertyMetadata(true,
                                     FrameworkPropertyMetadataOptions.AffectsRender,
                                     new PropertyChangedCallback(AutoBandPropertyChangedCallback)));

    /// <summary>
    /// Gets or sets a value indicating whether the threshold boundaries are automatically detected, or user-selected.
    /// </summary>
    public bool AutoBand
    {
      get
      {
        return _AutoBand;
      }
      set
      {
        SetValue(AutoBandProperty, value);
      }
    }

    /// <summary>
    /// Invoked when the property is changed.
    /// </summary>
    /// <param name='d'>The object whose property changed.</param>
    /// <param name='eventArgs'>The event data.</param>
    static void AutoBandPropertyChangedCallback(
                DependencyObject d,
                DependencyPropertyChangedEventArgs eventArgs)
    {
      var plot = (DensityPlot)d;
      // The callback only stores the value; AffectsRender schedules a redraw, but the engine sees
      // the change only on the next UpdateComputeEngineDefinitions.
      plot._AutoBand = (bool)eventArgs.NewValue;
    }
    #endregion

    #region ShowContours

    /// <summary>
    /// Identifies the <see cref="ShowContours"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ShowContoursProperty =
         DependencyProperty.Register("ShowContours",
                                     typeof(bool),
                                     typeof(DensityPlot),
                                     new FrameworkPropertyMetadata(false,
                                     FrameworkPropertyMetadataOptions.AffectsRender,
                                     new PropertyChangedCallback(ShowContoursPropertyChangedCallback)));

    /// <summary>
    /// Gets or sets a value indicating whether contour regions are drawn.
    /// </summary>
    public bool ShowContours
    {
      get
      {
        return _ShowContours;
      }
      set
      {
        SetValue(ShowContoursProperty, value);
      }
    }

    /// <summary>
    /// Invoked when the property is changed.
    /// </summary>
    /// <param name='d'>The object whose property changed.</param>
    /// <param name='eventArgs'>The event data.</param>
    static void ShowContoursPropertyChangedCallback(
                DependencyObject d,
                DependencyPropertyChangedEventArgs eventArgs)
    {
      var plot = (DensityPlot)d;
      plot._ShowContours = (bool)eventArgs.NewValue;
    }
    #endregion

    #region ImageMode

    /// <summary>
    /// Identifies the <see cref="ImageMode"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ImageModeProperty =
         DependencyProperty.Register("ImageMode",
                                     typeof(DensityImageMode),
                                     typeof(DensityPlot),
                                     new FrameworkPropertyMetadata(DensityImageMode.Density,
                                     FrameworkPropertyMetadataOptions.AffectsRender,
                                     new PropertyChangedCallback(ImageModePropertyChangedCallback)));

    /// <summary>
    /// Gets or sets a value indicating which image type is displayed.
    /// </summary>
    public DensityImageMode ImageMode
    {
      get
      {
        return _ImageMode;
      }
      set
      {
        SetValue(ImageModeProperty, value);
      }
    }

    /// <summary>
    /// Invoked when the property is changed.
    /// </summary>
    /// <param name='d'>The object whose property changed.</param>
    /// <param name='eventArgs'>The event data.</param>
    static void ImageModePropertyChangedCallback(
                DependencyObject d,
                DependencyPropertyChangedEventArgs eventArgs)
    {
      var plot = (DensityPlot)d;
      plot._ImageMode = (DensityImageMode)eventArgs.NewValue;
    }
    #endregion

    #region Other
    /// <summary>
    /// Initializes the thresholds and sets them to the density module
    /// </summary>
    protected void InitializeDensityColorAlgorithm()
    {
      IComputeEnginePlot plot = Plot;

      if (plot == null)
      {
        return;
      }

      plot.ColorAlgorithm.SetAlgorithm(ComputeEngineColorAlgorithmType.Density);
      plot.ColorAlgorithm.ColorBands.Size = NumberOfColorBands;
    }
    #endregion
    #endregion

    #region Plot members
    public override void Accept(IPlotLayerVisitor visitor)
    {
      if (visitor == null)
      {
        throw new ArgumentNullException("visitor");
      }
      visitor.Visit(this);
    }
    #endregion

    #region ComputedPlot members
    public override bool UpdateComputeEngineDefinitions()
    {
      if (!base.UpdateComputeEngineDefinitions())
      {
        return false;
      }

      IComputeEnginePlot plot = Plot;
      IComputeEngineColorAlgorithm coloring = plot.ColorAlgorithm;

      // set density bands
      coloring.SetAutoMode(_AutoBand);

      coloring.ColorBands.Size = NumberOfColorBands;
      // Only the first NumberOfColorBands bands are sent to the engine, so this value must not
      // exceed MaxDensityDataBands or the indexing throws.
      for (int i = 0; i < NumberOfColorBands; ++i)
      {
        DataBand band = _Bands[i];

        // In auto mode the engine chooses thresholds, so user thresholds are ignored and only
        // colours are applied.
        if (!_AutoBand)
        {
          coloring.ColorBands[i].SetThreshold(band.Threshold);
        }
        coloring.ColorBands[i].SetColor(band.Color);
      }

      // set image mode
      coloring.SetContourMode(_ShowContours);
      switch (_ImageMode)
      {
        case DensityImageMode.Density:
          coloring.SetBackground(ComputeEngineContourBackground.Density);
          break;
        case DensityImageMode.Outliers:
          coloring.SetBackground(ComputeEngineContourBackground.Special);
          break;
        case DensityImageMode.None:
          coloring.SetBackground(ComputeEngineContourBackground.White);
          break;
        default:
          // Any new DensityImageMode needs its own mapping to a contour background here.
          throw new NotSupportedException();
      }
      return true;
    }

    /// <summary>
    /// Creates the density compute engine plot definition.
    /// </summary>
    internal override void CreateComputeEnginePlotDefinition()
    {
      // Density colouring is initialised only when the engine definition was actually created.
      if (CreateComputeEnginePlotDefinition(ComputeEnginePlotType.Density, MaxImageSize))
      {
        InitializeDensityColorAlgorithm();
      }
    }
    #endregion

    #region ImageParameterPlot members

    /// <summary>
    ///     Main Draw method for the plot. Does not know about the surface, only about the axes and its data. 
    ///   Only has to be aware of the products of its axes' calculations and transforms.
    /// </summary>
    /// <param name="dc">DrawingContext to draw into.</param>
    protected override void Draw(DrawingContext dc)
    {
      base.Draw(dc);

      Point pointStart = new Point();
      Point pointEnd = new Point();
      if (AutoGateMode && ClusterOutline != null && ClusterOutline.Length > 0)
      {

        var color = new SolidColorBrush(Colors.Blue);
        var pen = new Pen(color, 3.0);
        var geometry = new StreamGeometry();
        using (StreamGeometryContext ctx = geometry.Open())
        {
          // Each consecutive pair of outline points becomes a separate segment; the outline is not
          // closed, so a closed shape needs its first point repeated at the end. A single-point
          // outline draws nothing.
          for (int count = 1; count < ClusterOutline.Length; count++)
          {
            pointStart = ClusterOutline[count - 1];
            pointEnd = ClusterOutline[count];
            ctx.BeginFigure(pointStart, false /* is filled */, false /* is closed */);
            ctx.LineTo(pointEnd, true /* is stroked */, true /* is smooth join */);
          }
        }
        if (geometry.CanFreeze)
        {
          geometry.Freeze();
        }
        // The blue brush is passed as fill, but every figure is begun unfilled, so only the 3-unit
        // stroke is visible.
        dc.DrawGeometry(color, pen, geometry);
      }

      // draw the contours of the image
      if (!_ShowContours 
        || MeasuredSize.Width <= 1 || MeasuredSize.Height <= 1)
      {
        return;
      }

      // get data
      IComputeEngineContourEdge[] edges = GetContourEdges();
		  if (edges == null || edges.Length == 0)
		  {
        return;
      }

      // get pens
      Pen[] pens = GetContourPens();

      // genreate geometries
	    double xScale = (MeasuredSize.Width - 1)/(Size - 1);
	    double yScale = (MeasuredSize.Height - 1)/(Size - 1);

	    // Contour levels run from 0 to Count - 2 and level n is drawn with the pen of band n + 1,
	    // so the first band's colour is never used for a contour line; changing this offset shifts
	    // every contour colour by one band.
	    for (int level = 0; level < _Bands.Count - 1; ++level)
	    {
		    StreamGeometry geometry = new StreamGeometry();
        using (StreamGeometryContext ctx = geometry.Open())
        {
		    foreach (IComputeEngineContourEdge edge in edges)
		    {
			    if (edge.Level != level)
				    continue;

			    // The half-pixel offset places the stroke on pixel centres so a one-unit pen does
			    // not straddle two device pixels.
			    pointStart.X = (edge.P0.X) * xScale + 0.5; //The +0.5 Offsets the center of the line
			    pointStart.Y = (edge.P0.Y) * yScale + 0.5;
			    pointEnd.X = edge.P1.X * xScale + 0.5;
			    pointEnd.Y = edge.P1.Y * yScale + 0.5;

				  // Each edge becomes its own open two-point figure, because edges for a level
				  // arrive unordered and need not join into a continuous path.
				  ctx.BeginFigure(pointStart, false /* is filled */, false /* is closed */);
          ctx.LineTo(pointEnd, true /* is stroked */, true /* is smooth join */);
        }
		    }
        if (geometry.CanFreeze)
        {
          geometry.Freeze();
        }
			  // Contours are stroked only, with a null fill brush, so the density image underneath
			  // stays visible.
			  dc.DrawGeometry(null, pens[level+1], geometry);
	    }
    }
    #endregion

    #region ImageParameterPlot overrides

    /// <summary>
    /// Allows the plot to reset its compute engine state.
    /// </summary>
    public override void DeleteComputeEngineDefinitions()
    {
      base.DeleteComputeEngineDefinitions();

      // Cached edges are dropped with the engine state so stale contours are not drawn.
      _Edges = null;
    }

    /// <summary>
    /// Processes the <see cref="ComputeEngineGetDataCompleted"/> event.
    /// </summary>
    /// <param name="e">The <see cref="SELRODEX.Kaluza.Compute.ComputeEngineGetDataCompletedEventArgs"/> instance containing the event data.</param>
    public override void OnComputeEngineGetDataCompleted(ComputeEngineGetDataCompletedEventArgs e)
    {
      // update edges
      _Edges = e.GetEdges();

      Size = e.Size;
      DataMapWithHeight = e.GetDataHeight();

      // update density map
      base.OnComputeEngineGetDataCompleted(e);
      // Runs after the bitmap is updated so that the auto-gate update sees the same dataset size
      // as the displayed image.
      UpdateAutoGatePointInPlot();
    }
    #endregion

    #region Private Member Functions

    void AppendDataBand(DataBand band)
    {
      Debug.Assert(band != null);
      _Bands.Add(band);
      band.Changed += DataBandChanged;
    }

    Pen[] GetContourPens()
	  {
		  Pen[] pens = new Pen[_Bands.Count];
          for (int i = 0; i < _Bands.Count; ++i)
          {
              DataBand band = _Bands[i];
              Color color = PlotUtilities.IntToColor(band.Color);
              var brush = new SolidColorBrush(color);
              if (brush.CanFreeze)
              {
                brush.Freeze();
              }

              pens[i] = new Pen(brush, PlotConstants.DefaultStrokeThickness);
              if (pens[i].CanFreeze)
              {
                pens[i].Freeze();
              }
          }
		  return pens;
	  }

    IComputeEngineContourEdge[] GetContourEdges()
	  {
		  return _Edges;
	  }

    void DataBandChanged(object sender, EventArgs e)
    {
		  // Every band is added through AppendDataBand in the constructor, so a Changed event from
		  // any other sender indicates a subscription made elsewhere; a band change triggers a
		  // full Invalidate rather than just a redraw because thresholds and colours are pushed to
		  // the compute engine.
		  Debug.Assert(_Bands.Contains(sender as DataBand));
		  Invalidate();
    }
    #endregion
  }
}
