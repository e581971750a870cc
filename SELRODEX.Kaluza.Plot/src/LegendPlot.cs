namespace SELRODEX.Kaluza.Plot
{
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.ComponentModel;
    using System.Windows.Markup;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Globalization;

    /// <summary>
    /// Plot Layer for legend
    /// </summary>
    [RegisterPlotType]
    public class LegendPlot : TabularPlot
    {
        private const string NotInParameterList = "Argument not in legend plot parameters list!";

        #region private fields
        private int? _AnalysisId;
        private readonly PlotParameterCollection<LegendParameter> LegendParameters;
        private bool _ShowLogic;
        private bool _ShowCount;
        private bool _ShowPctTotal;
        private bool _ShowPctGated;
        private bool _ShowGptPctGated;
        private bool _ShowAbsCnt;
        private bool _UseWholeNumberGroupSeparator;
        private int _FractionalNumberDecimalDigits;
        private int _PercentValueDecimalDigits;
        private bool _HideEmptyRows;
        private Brush _ColumnTitleFill;
        private bool _ShowGateHierarchy;
        private Brush _HierarchyStroke;
        private double _HierarchyStrokeThickness;
        private Pen _HierarchyPen;
        private bool IgnoreChanges;
        private StatisticsCore Stats;
        private bool _NeedsUpdate;
        private IDictionary<int?, int?> _GrandParentGateMap;

        /// <summary>
        /// scrolviewer for scroll bar
        /// </summary>
        private KaluzaScrollViewer LengendScrollViewer;

        /// <summary>
        /// LegendCanvas as scrolviewer content
        /// </summary>
        private LengendCanvas LegendCanvas;

        private ParameterStatisticsWrapper _ParameterStatistics;
        #endregion

        #region registration
        /// <summary>
        /// Called internally to register the plot type.
        /// </summary>
        /// <remarks>
        /// This method calls <see cref="PlotFactory.RegisterPlotType"/> during <see cref="ApplicationController.RegisterPlotTypes"/>.
        /// </remarks>
        internal static void RegisterPlotType()
        {
            PlotFactory.RegisterPlotType(PlotType.Legend, ConstructLegendPlot);
        }

        private static void ConstructLegendPlot(PlotSurface plotSurface)
        {
            TabularPlot.ConstructTabularPlot(plotSurface, new LegendPlot());
        }

        /// <summary>
        /// update and measure the scrollviewer
        /// </summary>
        protected void SetScrollViewerVisibility()
        {
            LengendScrollViewer.Visibility = System.Windows.Visibility.Visible;

            LengendScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

            LengendScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// Initialize Axes to axis parameters from model Columns and ScalesToEngineering dictionary.
        /// </summary>
        internal override void InitializeAxes()
        {
            base.InitializeAxes();

            // Initialize the Stats.Columns so we argument only with visible statistics
            InitializeStatisticsColumnsVisitor columns = new InitializeStatisticsColumnsVisitor(this.Stats.Host);
            this.Accept(columns);
            // Only visible statistics become columns, so this runs again after sorting through
            // ResetLegendPlotColumn.
            Stats.Columns = columns.StatisticsColumns;
        }

        /// <summary>
        /// The function is used to reset the legendplot column after sorting one of the column.
        /// </summary>
        public void ResetLegendPlotColumn()
        {
            this.InitializeAxes();
        }

        #endregion

        #region construction
        /// <summary>
        /// Constructs a plot layer
        /// </summary>
        public LegendPlot()
        {
            // initialize dependency properties
            this._AnalysisId = (int?)this.GetValue(LegendPlot.AnalysisIdProperty);
            this._ShowLogic = (bool)this.GetValue(ShowLogicProperty);
            this._ShowCount = (bool)this.GetValue(ShowCountProperty);
            this._ShowPctTotal = (bool)this.GetValue(ShowPctTotalProperty);
            this._ShowPctGated = (bool)this.GetValue(ShowPctGatedProperty);
            this._ShowGptPctGated = (bool)this.GetValue(ShowGptPctGatedProperty);
            this._UseWholeNumberGroupSeparator = (bool)this.GetValue(UseWholeNumberGroupSeparatorProperty);
            this._PercentValueDecimalDigits = (int)this.GetValue(PercentValueDecimalDigitsProperty);
            this._HideEmptyRows = (bool)this.GetValue(HideEmptyRowsProperty);
            this._ColumnTitleFill = (Brush)this.GetValue(ColumnTitleFillProperty);
            this._ShowGateHierarchy = (bool)this.GetValue(ShowGateHierarchyProperty);
            this._HierarchyStroke = (Brush)this.GetValue(HierarchyStrokeProperty);
            this._HierarchyStrokeThickness = (double)this.GetValue(HierarchyStrokeThicknessProperty);

            // initialize legend plot parameters
            this.LegendParameters = new PlotParameterCollection<LegendParameter>();
            this.SetValue(ParametersPropertyKey, this.LegendParameters);

            // initialize statistics renderer
            this.Stats = new StatisticsCore(new LegendStatisticsHost(this));

            // create scroll content
            FrameworkElement tabularLayers = CreateScrollContent();
            base.PlotLayerCanvas.Children.Add(tabularLayers);

            //Update and measure Scrollviewer.
            this.SetScrollViewerVisibility();

            // The canvas calls back into this plot to draw its headers and rows.
            this.LegendCanvas.DrawCanvas = this.DrawCanvas;

            this._NeedsUpdate = true;
        }

        /// <summary>
        /// Crteate Scrollviewer and  LegendCanvas for drawing the table display.
        /// </summary>
        /// <returns></returns>
        private FrameworkElement CreateScrollContent()
        {
            // put the ScrollViewer in a grid, so it can safely use absolute size
            Grid grid = new Grid();

            // Create a scroll viewer with the scroll bars hide.
            this.LengendScrollViewer = new KaluzaScrollViewer() 
            { 
                HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
                Focusable = false,
                CanContentScroll = true,
                Visibility = Visibility.Hidden
            };

            // The canvas draws the scrolled content itself, so every scroll change has to update
            // its offset and redraw it.
            LengendScrollViewer.ScrollChanged += LengendScrollViewer_ScrollChanged;
            grid.Children.Add(LengendScrollViewer);

            //creatre a canvas and add it into the scrollbar content.
            LegendCanvas = new LengendCanvas();
            this.LengendScrollViewer.Content = LegendCanvas;

            return grid;
        }

        /// <summary>
        /// Setting legend canvas offset point.
        /// </summary>
        /// <param name="offset"></param>
        public void SetCanvasOffset(SELRODEX.Kaluza.Core.Protocol.Point offset)
        {
            LegendCanvas.Offset = new Point(offset.X, offset.Y);
        }

        private void LengendScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The canvas draws with this offset, and the offset is also stored on the sheet item
            // so the scroll position is kept with the sheet. ScrollLegendCanvasOffset restores it.
            LegendCanvas.Offset = new Point(e.HorizontalOffset, e.VerticalOffset);
            Kaluza.Core.Protocol.Point point = new Kaluza.Core.Protocol.Point();
            point.X = e.HorizontalOffset;
            point.Y = e.VerticalOffset;
            if (ParameterStatisticsWrapper != null)
            {
                ParameterStatisticsWrapper.SheetItem.Offset = point;
            }

            LegendCanvas.InvalidateVisual();
        }

        /// <summary>
        /// Scrolling the legend canvas offset.
        /// </summary>
        /// <param name="point"></param>
        public void ScrollLegendCanvasOffset(SELRODEX.Kaluza.Core.Protocol.Point point)
        {
            this.LengendScrollViewer.ScrollToHorizontalOffset(point.X);
            this.LengendScrollViewer.ScrollToVerticalOffset(point.Y);
        }

        /// <summary>
        /// Get or Set the absolute count parameter setting
        /// </summary>
        public AbsoluteCountSetting ACSetting
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets a value for whether or not the parameters have changed. If true
        /// the compute engine will need to be updated
        /// </summary>
        public bool StatisticSettingIsChanged
        {
            get;
            set;
        }

        #endregion

        #region IPlotLayer Properties

        /// <summary>
        /// Gets the type of this plot.
        /// </summary>
        public override PlotType PlotType
        {
            get { return PlotType.Legend; }
        }

        /// <summary>
        /// Gets the statistics columns
        /// </summary>
        internal IList<StatisticsColumn> Columns
        {
            get
            {
                return this.Stats != null ? this.Stats.Columns : null;
            }
        }

        /// <summary>
        /// Gets the statistics rows
        /// </summary>
        public IList<StatisticsRow> Rows
        {
            get
            {
                return this.Stats != null ? this.Stats.Rows : null;
            }
        }

        private Pen HierarchyPen
        {
            get
            {
                if (this._HierarchyPen == null)
                {
                    Pen p = new Pen(this.HierarchyStroke, this.HierarchyStrokeThickness);
                    // A frozen pen can be shared across renders and costs less to draw with. The
                    // pen is cached until the stroke or thickness changes.
                    if (p.CanFreeze)
                    {
                        p.Freeze();
                    }

                    this._HierarchyPen = p;
                }

                return this._HierarchyPen;
            }
        }

        internal double ColorRectangleIndent
        {
            get
            {
                // indent by row height and column margin
                return this.Layout.RowHeight + this.Layout.ColumnMargin;
            }
        }

        /// <summary>
        /// Gets or sets a value whether the plot layer needs to be qn updated.
        /// </summary>
        public bool NeedsUpdate
        {
            get
            {
                return this._NeedsUpdate;
            }

            set
            {
                this._NeedsUpdate = value;
            }
        }

        /// <summary>
        /// Gets or sets mapping of eliminated parent gates
        /// </summary>
        public IDictionary<int?, int?> GrandParentGateMap
        {
            get
            {
                return this._GrandParentGateMap;
            }

            set
            {
                this._GrandParentGateMap = value;
            }
        }

        #region error handling

        /// <summary>
        /// Gets a value indicating whether this layer has errors.
        /// </summary>
        public override bool HasErrors
        {
            get
            {
                return this.Stats.Host.HasErrors;
            }
        }

        /// <summary>
        /// Gets the collection of error messages.
        /// </summary>
        public override IEnumerable<KaluzaException> Errors
        {
            get
            {
                return this.Stats.Host.Errors;
            }
        }
        #endregion
        #endregion

        #region LegendPlot Properties

        #region AnalysisId (Dependency property)

        /// <summary>
        /// Analysis identifier
        /// </summary>
        public static new readonly DependencyProperty AnalysisIdProperty =
            SimpleComputedPlot.AnalysisIdProperty.AddOwner(
            typeof(LegendPlot),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                AnalysisIdPropertyChangedCallback));

        /// <summary>
        /// Gets or sets the analysis identifier.
        /// </summary>
        public int? AnalysisId
        {
            get
            {
                return this._AnalysisId;
            }

            set
            {
                this.SetValue(AnalysisIdProperty, value);
            }
        }

        /// <summary>
        /// Called when <see cref="AnalysisIdProperty"/> is changed.
        /// </summary>
        /// <param name="d">The object on which a property has been changed.</param>
        /// <param name="eventArgs">Event data for the event.</param>
        private static void AnalysisIdPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            LegendPlot plot = (LegendPlot)d;
            plot._AnalysisId = (int?)eventArgs.NewValue;

            // update rows
            foreach (LegendStatisticsRow row in plot.Rows.OfType<LegendStatisticsRow>())
            {
                row.AnalysisId = plot.AnalysisId;
            }

            plot._NeedsUpdate = true;
            // Deferred through the dispatcher so change notification runs after the property
            // system has finished the current update.
            plot.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                (Action)plot.OnChanged);
        }
        #endregion

        #region LegendParameters (read-only dependency property)

        private static readonly DependencyPropertyKey ParametersPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "Parameters",
                typeof(IList<LegendParameter>), 
                typeof(LegendPlot),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets the legend parameters.
        /// </summary>
        public IList<LegendParameter> Parameters
        {
            get
            {
                return this.LegendParameters.AsReadOnly();
            }
        }
        #endregion

        #region FractionalNumberDecimalDigits

        /// <summary>
        /// Gets or sets the number of decimal places to display for fractional statistics
        /// </summary>
        /// <value>
        /// This is implemented as a regular property instead of a DependencyProperty so that it can easily be 
        /// stored in the application settings.
        /// </value>
        /// <remarks>
        /// This is a temporary implementation. I would like to make this a plot property, but PlotProperties
        /// do not support int.
        /// </remarks>
        public int FractionalNumberDecimalDigits
        {
            get
            {
                return this._FractionalNumberDecimalDigits;
            }

            set
            {
                this._FractionalNumberDecimalDigits = value;
            }
        }

        #endregion
        #region ShowLogic (bindable property)


        /// <summary>
        /// Determines if logic should be shown.
        /// </summary>
        public static readonly DependencyProperty ShowLogicProperty =
            DependencyProperty.Register(
                "ShowLogic",
                typeof(bool),
                typeof(LegendPlot),
                new FrameworkPropertyMetadata(
                    true,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    ShowLogicPropertyChangedCallback));

        /// <summary>
        /// Gets or sets a value indicating whether logic should be shown.
        /// </summary>
        public bool ShowLogic
        {
            get
            {
                return this._ShowLogic;
            }

            set
            {
                this.SetValue(ShowLogicProperty, value);
            }
        }

        /// <summary>
        /// Called when <see cref="ShowLogicProperty"/> is changed.
        /// </summary>
        /// <param name="d">The object on which a property has been changed.</param>
        /// <param name="eventArgs">Event data for the event.</param>
        private static void ShowLogicPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            LegendPlot plot = (LegendPlot)d;
            plot._ShowLogic = (bool)eventArgs.NewValue;
            plot._NeedsUpdate = true;
        }
        
        #endregion

        #region ShowCount (bindable property)

        /// <summary>
        /// Determines if count should be shown at the corresponding row.
        /// </summary>
        public static readonly DependencyProperty ShowCountProperty = StatisticsPlot.ShowCountProperty.AddOwner(
                typeof(LegendPlot),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    ShowCountPropertyChangedCallback));

        /// <summary>
        /// Gets or sets a value indicating whether count should be shown at the corresponding row.
        /// </summary>
        public bool ShowCount
        {
            get
            {
                return this._ShowCount;
            }

            set
            {
                this.SetValue(ShowCountProperty, value);
            }
        }

        /// <summary>
        /// Called when <see cref="ShowCountProperty"/> is changed.
        /// </summary>
        /// <param name="d">The object on which a property has been changed.</param>
        /// <param name="eventArgs">Event data for the event.</param>
        private static void ShowCountPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            LegendPlot plot = (LegendPlot)d;
            plot._ShowCount = (bool)eventArgs.NewValue;
            plot._NeedsUpdate = true;
        }
        #endregion

        #region ShowPctTotal (bindable property)

        /// <summary>
        ///  Determines if percent on Total need be shown.
        /// </summary>
        public static readonly DependencyProperty ShowPctTotalProperty =
            StatisticsPlot.ShowPctTotalProperty.AddOwner(
                typeof(LegendPlot),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    ShowPctTotalPropertyChangedCallback));

        /// <summary>
        /// Gets or sets a value indicating whether percent Of Total should be shown.
        /// </summary>
        public bool ShowPctTotal
        {
            get
            {
                return this._ShowPctTotal;
            }

            set
            {
                this.SetValue(ShowPctTotalProperty, value);
            }
        }

        /// <summary>
        /// Called when <see cref="ShowPctTotalProperty"/> is changed.
        /// </summary>
        /// <param name="d">The object on which a property has been changed.</param>
        /// <param name="eventArgs">Event data for the event.</param>
        private static void ShowPctTotalPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            LegendPlot plot = (LegendPlot)d;
            plot._ShowPctTotal = (bool)eventArgs.NewValue;
            plot._NeedsUpdate = true;
        }
        #endregion

        #region ShowPctGated (bindable property)

        /// <summary>
        /// Determines if percent on Gated need be shown.
        /// </summary>
        public static readonly DependencyProperty ShowPctGatedProperty =
            StatisticsPlot.ShowPctGatedProperty.AddOwner(
                typeof(LegendPlot),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    ShowPctGatedPropertyChangedCallback));

        /// <summary>
        /// Gets or sets a value indicating whether percent on Gated should be shown.
        /// </summary>
        public bool ShowPctGated
        {
            get
            {
                return this._ShowPctGated;
            }

            set
            {
                this.SetValue(ShowPctGatedProperty, value);
            }
        }

        /// <summary>
        /// Called when <see cref="ShowPctGatedProperty"/> is changed.
        /// </summary>
        /// <param name="d">The object on which a property has been changed.</param>
        /// <param name="eventArgs">Event data for the event.</param>
        private static void ShowPctGatedPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            LegendPlot plot = (LegendPlot)d;
            plot._ShowPctGated = (bool)eventArgs.NewValue;
            plot._NeedsUpdate = true;
        }
        #endregion

        #region ShowGptPctGated (bindable property)

        /// <summary>
        /// Determines if percent on Grandparent Gated need be shown.
        /// </summary>
        public static readonly DependencyProperty ShowGptPctGatedProperty =
            StatisticsPlot.ShowGptPctGatedProperty.AddOwner(
                typeof(LegendPlot),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    ShowGptPctGatedPropertyChangedCallback));

        /// <summary>
        /// Gets or sets a value indicating whether percent Of Grandparent Gated should be shown.
        /// </summary>
        public bool ShowGptPctGated
        {
            get
            {
                return this._ShowGptPctGated;
            }

            set
            {
                this.SetValue(ShowGptPctGatedProperty, value);
            }
        }

        /// <summary>
        /// Called when <see cref="ShowGptPctGatedProperty"/> is changed.
        /// </summary>
        /// <param name="d">The object on which a property has been changed.</param>
        /// <param name="eventArgs">Event data for the event.</param>
        private static void ShowGptPctGatedPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            LegendPlot plot = (LegendPlot)d;
            plot._ShowGptPctGated = (bool)eventArgs.NewValue;
            plot._NeedsUpdate = true;
        }
        #endregion

        #region ShowAbsCnt (bindable property)

        /// <summary>
        /// Determines if the Absolute Count needs be shown.
        /// </summary>
        public static readonly DependencyProperty ShowAbsCntProperty =
            StatisticsPlot.ShowAbsCntProperty.AddOwner(
                typeof(LegendPlot),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    ShowAbsCntPropertyChangedCallback));

        /// <summary>
        /// Gets or sets a value indicating whether Absolute Count should be shown.
        /// </summary>
        public bool ShowAbsCnt
        {
            get
            {
                return this._ShowAbsCnt;
            }

            set
            {
                this.SetValue(ShowAbsCntProperty, value);
            }
        }

        /// <summary>
        /// Called when <see cref="ShowAbsCntProperty"/> is changed.
        /// </summary>
        /// <param name="d">The object on which a property has been changed.</param>
        /// <param name="eventArgs">Event data for the event.</param>
        private static void ShowAbsCntPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            LegendPlot plot = (LegendPlot)d;
            plot._ShowAbsCnt = (bool)eventArgs.NewValue;
            plot._NeedsUpdate = true;
        }
        #endregion

        /// <summary>
        /// Gets or sets the parameters and statistics list.
        /// </summary>
        public ParameterStatisticsWrapper ParameterStatisticsWrapper
        {
            get
            {
                return this._ParameterStatistics;
            }

            set
            {
                this._ParameterStatistics = value;
            }
        }

        #region UseWholeNumberGroupSeparator (bindable property)

        /// <summary>
        /// Allows using whole number group separators when formatting counts.
        /// </summary>
        public static readonly DependencyProperty UseWholeNumberGroupSeparatorProperty =
            StatisticsPlot.UseWholeNumberGroupSeparatorProperty .AddOwner(
                typeof(LegendPlot),
                new FrameworkPropertyMetadata(
                    true,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    UseWholeNumberGroupSeparatorPropertyChangedCallback));

        /// <summary>
        /// Gets or sets a value indicating whether to use group separators when formatting whole numbers.
        /// </summary>
        public bool UseWholeNumberGroupSeparator
        {
            get
            {
                return this._UseWholeNumberGroupSeparator;
            }

            set
            {
                this.SetValue(UseWholeNumberGroupSeparatorProperty, value);
            }
        }

        /// <summary>
        /// Called when <see cref="UseWholeNumberGroupSeparatorProperty"/> is changed.
        /// </summary>
        /// <param name="d">The object on which a property has been changed.</param>
        /// <param name="eventArgs">Event data for the event.</param>
        private static void UseWholeNumberGroupSeparatorPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            LegendPlot plot = (LegendPlot)d;
            plot._UseWholeNumberGroupSeparator = (bool)eventArgs.NewValue;
            plot.ClearFormatting();
        }
        #endregion

        #region PercentValueDecimalDigits (bindable property)

        /// <summary>
        /// Number of decimal places to display for percentages.
        /// </summary>
        public static readonly DependencyProperty PercentValueDecimalDigitsProperty =
            StatisticsPlot.PercentValueDecimalDigitsProperty.AddOwner(
                typeof(LegendPlot),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultPercentValueDecimalDigits,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    PercentValueDecimalDigitsPropertyChangedCallback));
        
        /// <summary>
        /// Gets or sets the number of decimal places to display for percentages
        /// </summary>
        public virtual int PercentValueDecimalDigits
        {
            get
            {
                return this._PercentValueDecimalDigits;
            }

            set
            {
                this.SetValue(PercentValueDecimalDigitsProperty, value);
            }
        }

        /// <summary>
        /// Called when <see cref="PercentValueDecimalDigitsProperty"/> is changed.
        /// </summary>
        /// <param name="d">The object on which a property has been changed.</param>
        /// <param name="eventArgs">Event data for the event.</param>
        private static void PercentValueDecimalDigitsPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            LegendPlot plot = (LegendPlot)d;
            plot._PercentValueDecimalDigits = (int)eventArgs.NewValue;
            plot.ClearFormatting();
        }
        #endregion

        #region HideEmptyRows (bindable property)

        /// <summary>
        /// Hides the empty rows in the legend.
        /// </summary>
        public static readonly DependencyProperty HideEmptyRowsProperty =
            StatisticsPlot.HideEmptyRowsProperty.AddOwner(
                typeof(LegendPlot),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    HideEmptyRowsPropertyChangedCallback));

        /// <summary>
        /// Gets or sets a value indicating whether empty rows will be hidden in the plot.
        /// </summary>
        public bool HideEmptyRows
        {
            get
            {
                return this._HideEmptyRows;
            }

            set
            {
                this.SetValue(HideEmptyRowsProperty, value);
            }
        }

        /// <summary>
        /// Called when <see cref="HideEmptyRowsProperty"/> is changed.
        /// </summary>
        /// <param name="d">The object on which a property has been changed.</param>
        /// <param name="eventArgs">Event data for the event.</param>
        private static void HideEmptyRowsPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            LegendPlot plot = (LegendPlot)d;
            plot._HideEmptyRows = (bool)eventArgs.NewValue;
            // Each row recomputes its properties, including visibility, from the new setting. The
            // compute engine is then refreshed on the next measure.
            foreach (StatisticsRow row in plot.Rows)
            {
                row.UpdateRowProperties();
            }

            plot._NeedsUpdate = true;
        }
        #endregion

        #region ColumnTitleFill (bindable property)

        /// <summary>
        /// Brush used to draw the column title background.
        /// </summary>
        public static readonly DependencyProperty ColumnTitleFillProperty =
            StatisticsPlot.ColumnTitleFillProperty.AddOwner(
                typeof(LegendPlot),
                new FrameworkPropertyMetadata(
                    PlotBrushes.DefaultTitleRowFill,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    ColumnTitleFillPropertyChangedCallback));

        /// <summary>
        /// Gets or sets a value indicating the brush used to draw the column title background.
        /// </summary>
        public Brush ColumnTitleFill
        {
            get
            {
                return this._ColumnTitleFill;
            }

            set
            {
                this.SetValue(ColumnTitleFillProperty, value);
            }
        }

        /// <summary>
        /// Called when <see cref="ColumnTitleFillProperty"/> is changed.
        /// </summary>
        /// <param name="d">The object on which a property has been changed.</param>
        /// <param name="eventArgs">Event data for the event.</param>
        private static void ColumnTitleFillPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            LegendPlot plot = (LegendPlot)d;
            plot._ColumnTitleFill = (Brush)eventArgs.NewValue;
        }
        #endregion

        #region ShowGateHierarchy (bindable property)

        /// <summary>
        /// Shows the gate hierarchy in the legend.
        /// </summary>
        public static readonly DependencyProperty ShowGateHierarchyProperty =
            DependencyProperty.Register(
                "ShowGateHierarchy",
                typeof(bool),
                typeof(LegendPlot),
                new FrameworkPropertyMetadata(
                    true,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    ShowGateHierarchyChangedCallback));

        /// <summary>
        /// Gets or sets a value indicating whether to show hierarchy for parent gates.
        /// </summary>
        public bool ShowGateHierarchy
        {
            get
            {
                return this._ShowGateHierarchy;
            }

            set
            {
                this.SetValue(ShowGateHierarchyProperty, value);
            }
        }

        /// <summary>
        /// Called when <see cref="ShowGateHierarchyProperty"/> is changed.
        /// </summary>
        /// <param name="d">The object on which a property has been changed.</param>
        /// <param name="eventArgs">Event data for the event.</param>
        private static void ShowGateHierarchyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            LegendPlot plot = (LegendPlot)d;
            plot._ShowGateHierarchy = (bool)eventArgs.NewValue;
            plot._NeedsUpdate = true;
        }
        #endregion

        #region HierarchyStroke (bindable property)

        /// <summary>
        /// Gets or sets the brush used to stroke the line showing the gate hierarchy.
        /// </summary>
        public static readonly DependencyProperty HierarchyStrokeProperty =
            DependencyProperty.Register(
                "HierarchyStroke",
                typeof(Brush),
                typeof(LegendPlot),
                new FrameworkPropertyMetadata(
                    PlotBrushes.DefaultHierarchyStroke,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    HierarchyStrokeChangedCallback));

        /// <summary>
        /// Gets or sets a value indicating the brush used to draw the line showing the gate hierarchy.
        /// </summary>
        public Brush HierarchyStroke
        {
            get
            {
                return this._HierarchyStroke;
            }

            set
            {
                this.SetValue(HierarchyStrokeProperty, value);
            }
        }

        /// <summary>
        /// Called when <see cref="HierarchyStrokeProperty"/> is changed.
        /// </summary>
        /// <param name="d">The object on which a property has been changed.</param>
        /// <param name="eventArgs">Event data for the event.</param>
        private static void HierarchyStrokeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            LegendPlot plot = (LegendPlot)d;
            plot._HierarchyStroke = (Brush)eventArgs.NewValue;
            // Clearing the cached frozen pen makes HierarchyPen build a new one with the new
            // brush. The same happens for a thickness change.
            plot._HierarchyPen = null;
        }
        #endregion

        #region HierarchyStrokeThickness (bindable property)
        
        /// <summary>
        /// Gets or sets the thickness of the line showing the gate hierarchy.
        /// </summary>
        public static readonly DependencyProperty HierarchyStrokeThicknessProperty =
            DependencyProperty.Register(
                "HierarchyStrokeThickness",
                typeof(double),
                typeof(LegendPlot),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultStrokeThickness,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    HierarchyStrokeThicknessChangedCallback));

        /// <summary>
        /// Gets or sets the thickness of the line showing the gate hierarchy.
        /// </summary>
        public double HierarchyStrokeThickness
        {
            get
            {
                return this._HierarchyStrokeThickness;
            }

            set
            {
                this.SetValue(HierarchyStrokeThicknessProperty, value);
            }
        }

        /// <summary>
        /// Called when <see cref="HierarchyStrokeThicknessProperty"/> is changed.
        /// </summary>
        /// <param name="d">The object on which a property has been changed.</param>
        /// <param name="eventArgs">Event data for the event.</param>
        private static void HierarchyStrokeThicknessChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            LegendPlot plot = (LegendPlot)d;
            plot._HierarchyStrokeThickness = (double)eventArgs.NewValue;
            plot._HierarchyPen = null;
        }
        #endregion
        #endregion

        #region LegendPlot methods

        /// <summary>
        /// Adds a parameter to this plot.
        /// </summary>
        public LegendParameter AddParameter()
        {
            return this.AddParameter(this.LegendParameters.Count);
        }

        /// <summary>
        /// Adds a parameter to this plot.
        /// </summary>
        /// <param name="gateName">The gate name of parameter.</param>
        /// <param name="gateLogic">The gate logic of parameter.</param>
        /// <param name="engineId">The gate Id in compute engine.</param>
        /// <param name="parentGateId">The parent gate id in compute enginee.</param>
        /// <param name="isBooleanGate">If this is a boolean gate</param>
        public LegendParameter AddParameter(string gateName, string gateLogic, int? engineId, int? parentGateId, bool isBooleanGate)
        {
            return this.AddParameter(this.LegendParameters.Count, gateName, gateLogic, engineId, parentGateId, isBooleanGate);
        }

        /// <summary>
        /// Inserts a parameter into this plot.
        /// </summary>
        /// <param name="index">The index at which to insert the parameter.</param>
        public LegendParameter AddParameter(int index)
        {
            LegendParameter parameter = new LegendParameter(this);
            this.InsertParameter(index, parameter);
            return parameter;
        }

        /// <summary>
        /// Inserts a parameter into this plot.
        /// </summary>
        /// <param name="index">The index at which to insert the parameter.</param>
        /// <param name="gateName">The gate name of parameter.</param>
        /// <param name="gateLogic">The gate logic of parameter.</param>
        /// <param name="engineId">The gate Id in compute engine.</param>
        /// <param name="parentGateId">The parent gate id in compute enginee.</param>
        /// <param name="isBooleanGate">If this is a boolean gate, this is the boolean gate Operation type</param>
        public LegendParameter AddParameter(int index, string gateName, string gateLogic, int? engineId, int? parentGateId, bool isBooleanGate)
        {
            var parameter = new LegendParameter(this, gateName, gateLogic, engineId, parentGateId, isBooleanGate);
            this.InsertParameter(index, parameter);
            return parameter;
        }

        /// <summary>
        /// Removes a parameter from this plot.
        /// </summary>
        public bool RemoveParameter()
        {
            // With no parameters this passes -1, and DeleteParameter then returns false.
            return this.RemoveParameter(this.LegendParameters.Count - 1);
        }

        /// <summary>
        /// Removes a parameter from this plot.
        /// </summary>
        /// <param name="index">The index of the parameter to remove.</param>
        public bool RemoveParameter(int index)
        {
            return this.DeleteParameter(index);
        }

        /// <summary>
        /// Removes a parameter from this plot.
        /// </summary>
        /// <param name="parameter">The parameter to remove.</param>
        public bool RemoveParameter(LegendParameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            int index = this.LegendParameters.IndexOf(parameter);
            if (index < 0)
                throw new ArgumentException(LegendPlot.NotInParameterList, "parameter");

            return this.RemoveParameter(index);
        }
        #endregion

        #region ITabularPlot methods

        /// <summary>
        /// Accepts an <see cref="IPlotLayerVisitor"/>.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IPlotLayerVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }
        #endregion

        #region measurement
        /// <summary>
        /// Perform a measurement pass for the plot based on the available plot size.
        /// </summary>
        /// <param name="availableSize">The available size of the plot.</param>
        protected override void MeasureLayout(Size availableSize)
        {
            base.MeasureLayout(availableSize);

            // The flag is cleared even when no update runs. Hidden, non-export plots therefore
            // skip the compute engine until something sets the flag again, such as a visibility
            // change.
            if (this._NeedsUpdate)
            {
                //only update statistics when exporting or when the plot is visible
                this._NeedsUpdate = false;
                if (this.IsExport || (this.IsComputeEngineVisible && this.IsUserInterfaceVisible))
                {
                    this.UpdateComputeEngineStatistics();
                }
            }

            // measure hierarchy
            IList<GateHierarchyNode> hierarchy = this.BuildGateHierarchy();

            // measure columns
            this.MeasureColumns(hierarchy);

            // measure rows
            this.MeasureRows(availableSize);
            this.LegendCanvas.InvalidateVisual();
        }

        /// <summary>
        /// Get or set the maximum width of the table.
        /// </summary>
        public double MaximumWidth {get; set;}

        /// <summary>
        /// Measures the chart layer with the specified constraint.
        /// </summary>
        /// <param name="constraint">The constraint.</param>
        internal override Size MeasureOverrideInternal(Size constraint)
        {
            this.PlotLayerOverrideInternal(constraint);
            this.Layout.FontSize = this.FontSize * this.Scale;
            this.Layout.ColumnMargin = this.ColumnMargin * this.Scale;
            this.Layout.MinColumnWidth = this.MinColumnWidth * this.Scale;
            this.Layout.RowMargin = this.RowMargin * this.Scale;
            this.Layout.AxisMargin = PlotConstants.DefaultStrokeThickness;
            this.MeasureLayoutRowHeight();

            //Measure layout agin to calculate actual size
            this.MeasureLayout(constraint);
            double width = this.Layout.MeasureSize.Width;
            double maximumWidth = Math.Max(this.MeasuredSize.Width, this.MaximumWidth);
            // The plot grows to fit the table only while the table is wider than the current size
            // but within the limit. It adds a fixed 20 when the vertical scroll bar shows, and
            // clamps to the maximum when the table is wider still. Example: measured 300, table
            // 350, maximum 500, bar visible gives 370.
            if (this.MeasuredSize.Width < width && width < maximumWidth)
            {
                int verticalBarVisible = 20;
                int barWidth = 0;
                if (this.LengendScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    //Calculate the width of vertical scroll bar.
                    barWidth = verticalBarVisible;
                }

                this.MeasuredSize = new Size(width + barWidth, this.MeasuredSize.Height);
            }
            else if (width > maximumWidth)
            {
                this.MeasuredSize = new Size(maximumWidth, this.MeasuredSize.Height);
            }

            // The canvas is never smaller than the table, so the scroll viewer can scroll over the
            // whole table when the plot is clamped.
            this.LegendCanvas.Width = Math.Max(this.MeasuredSize.Width, width);
            this.LegendCanvas.Height = Math.Max(this.MeasuredSize.Height, this.Layout.MeasureSize.Height);
            return this.MeasuredSize;
        }

        /// <summary>
        /// Draws the chart layer.
        /// </summary>
        /// <param name="dc">The DrawingContext.</param>
        protected override void DrawContent(DrawingContext dc)
        {
            base.DrawContent(dc);
        }

        /// <summary>
        /// Drawing method of the LegendCanvas.
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="offset"></param>
        protected void DrawCanvas(DrawingContext dc, Point offset)
        {
            this.DrawColumnHeaders(dc, offset);
            this.DrawDataRows(dc, offset);
        }

        /// <summary>
        /// Exports data formatted as a 2d array.
        /// </summary>
        /// <param name="includeHeaders">if set to <c>true</C> column and row headers will be included.</param>
        /// <returns>an exported 2d array of strings.</returns>
        public override string[,] Export(bool includeHeaders)
        {
            string columnTitle = PlotConstants.DataSetColumnTitle;
            string dataSetName = this.ParameterStatisticsWrapper.SheetItem.DataSetRef.DataSet.DisplayName;
            string[,] source = this.GetExportTableData();
            List<LegendParameter> list = new List<LegendParameter>();
            foreach (LegendParameter item in this.Parameters)
            {
                //remove the GrantparentGate and HiddenGate parameter
                if ((item.GateName != PlotConstants.GrandparentGateName) || (item.IsGrantParentGate != true))
                {
                    list.Add(item);
                }
            }

            // Row 0 of the result is a data-set column. It starts with its title, followed by the
            // data-set name once for each exported parameter, leaving out grandparent-gate
            // parameters. The export array is indexed [column, row], so the new column is ret[*,
            // 0]. Example: 3 kept parameters gives first = {title, name, name, name}.
            string[] first = new string[list.Count + 1];
            first[0] = CsvFormatter.FormatExportString(columnTitle, true);
            for (int i = 0; i < list.Count; i++)
            {
                first[i + 1] = CsvFormatter.FormatExportString(dataSetName, true);
            }

            // The second dimension gets one extra slot, and the source is copied shifted by one
            // into it to make room for the data-set entries at index 0. The loop names mirror the
            // [column, row] order: the variable called rowIndex walks dimension 1.
            string[,] ret = new string[source.GetUpperBound(0) + 1, source.GetUpperBound(1) + 1 + 1];

            for (int rowIndex = 0, retRowIndex = 1; rowIndex <= source.GetUpperBound(1); rowIndex++, retRowIndex++)
            {
                for (int columnIndex = 0; columnIndex <= source.GetUpperBound(0); columnIndex++)
                {
                    ret[columnIndex, retRowIndex] = source[columnIndex, rowIndex];
                }
            }

            // If first has more entries than ret's dimension 0, this throws. It therefore relies
            // on the source having at least one more slot in dimension 0 than the number of kept
            // parameters.
            for (int i = 0; i < first.Length; i++)
            {
                ret[i, 0] = first[i];
            }

            return ret;
        }

       /// <summary>
       /// Get the exported data table
       /// </summary>
       /// <returns></returns>
        public string[,] GetExportTableData()
        {
            ExportLegendGateStatistics visitor = new ExportLegendGateStatistics(
                this.Stats.Host,
                true);

            this.Accept(visitor);

            return visitor.GetExportData();
        }

        /// <summary>
        /// Releases the unmanaged resources and, optionally, the managed resources.
        /// </summary>
        /// <param name="disposing">
        ///   <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The statistics core is disposed only on explicit disposal and only once. It is set
            // to null afterwards, so a second call returns early.
            if (!disposing || this.Stats == null)
            {
                return;
            }

            this.Stats.Dispose();
            this.Stats = null;
        }

        /// <summary>
        /// overriden to so charts know to repaint and recalculate for compute engine
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            this._NeedsUpdate = true;
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Updates the compute engine parameter definitions.
        /// </summary>
        public override bool UpdateComputeEngineDefinitions()
        {
            foreach (LegendStatisticsRow row in this.Rows.OfType<LegendStatisticsRow>())
            {
                row.UpdateComputeEngineDefinitions();
            }

            return base.UpdateComputeEngineDefinitions();
        }

        /// <summary>
        /// Deletes the compute engine parameter definitions.
        /// </summary>
        public override void DeleteComputeEngineDefinitions()
        {
            foreach (StatisticsRow row in this.Rows)
            {
                row.ClearValues();
            }

            base.DeleteComputeEngineDefinitions();
        }

        /// <summary>
        /// Called when the plot scale changes
        /// </summary>
        protected override void OnScaleChanged()
        {
            this.ClearFormatting();
            base.OnScaleChanged();
        }

        /// <summary>
        /// Add the new created parameter into legend parameters list , and  measure layout.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="parameter"></param>
        private void InsertParameter(int index, LegendParameter parameter)
        {
            // The parameter list and the statistics rows are kept at the same indexes.
            // LegendParameterChanged and BuildGateHierarchy look rows up by parameter index.
            this.LegendParameters.Insert(index, parameter);
            parameter.Changed += this.LegendParameterChanged;

            //update the data rows
            LegendStatisticsRow newRow = new LegendStatisticsRow(this.Stats.Host);
            this.UpdateStatisticsRow(newRow, parameter);
            this.Rows.Insert(index, newRow);

            //signal the need to update the compute engine
            this._NeedsUpdate = true;

            //signal measurement internal change.
            this.InvalidateAllMeasures();

            //call inherited event
            this.OnChanged();
        }

        /// <summary>
        /// Remove the parameter by the known index in the legend parameters list and measure layout.
        /// </summary>
        /// <param name="index"></param>
        private bool DeleteParameter(int index)
        {
            if (index < 0 || index >= this.LegendParameters.Count)
            {
                return false;
            }

            //remove legend parameter
            LegendParameter parameter = this.LegendParameters[index];
            // Unsubscribing before removal keeps a removed parameter from updating a row that now
            // belongs to another index.
            parameter.Changed -= this.LegendParameterChanged;
            this.LegendParameters.RemoveAt(index);

            //signal the need to update the compute engine
            this._NeedsUpdate = true;

            //delete data row
            this.Stats.DeleteRow(index);

            // signal measurement internal change
            this.InvalidateAllMeasures();

            // call inherited event
            this.OnChanged();
            return true;
        }

        /// <summary>
        /// Update the statistics value through visitor
        /// </summary>
        private void UpdateComputeEngineStatistics()
        {
            // Changes raised while values are being updated are ignored. The previous flag is
            // restored in finally, so nested calls and exceptions leave it as it was.
            bool oldIgnoreChanges = this.IgnoreChanges;
            try
            {
                this.IgnoreChanges = true;
                UpdateStatisticsValuesVisitor visitor = new UpdateStatisticsValuesVisitor(this.Stats.Host);
                this.Accept(visitor);
            }
            finally
            {
                this.IgnoreChanges = oldIgnoreChanges;
            }
        }

        /// <summary>
        /// Update the content of legend statistics row.
        /// </summary>
        /// <param name="row">LegendStatisticsRow </param>
        /// <param name="parameter">LegendParameter</param>
        public void UpdateStatisticsRow(LegendStatisticsRow row, LegendParameter parameter)
        {
            row.AnalysisId = this.AnalysisId;
            row.GateId = parameter.EngineId;
            row.Name.Value = parameter.GateName;
            row.Logic.Value = parameter.GateLogic;
            row.IsBooleanGate = parameter.IsBooleanGate;
            row.IsGrandsonGate = false;
            row.IsGrandparentGate = false;

            // Create StatisticsRow GateFeatureList for hidden gate.
            // Check whether the gate is a removed gate
            if (this._GrandParentGateMap != null && row.GateId != null && this._GrandParentGateMap.ContainsKey(row.GateId))
            {
                row.IsGrandsonGate = true;
                row.GrandparentGateID = this._GrandParentGateMap[row.GateId].Value;
            }

            string gateName = string.Empty;
            if (row.Name.Value != null)
            {
                gateName = row.Name.Value.ToString();
            }

            // The row named with the grandparent-gate name is hidden and flagged on both the row
            // and the parameter. Export and BuildGateHierarchy use those flags to leave it out.
            if (gateName == PlotConstants.GrandparentGateName)
            {
                row.IsHidden = true;
                row.IsGrandparentGate = true;
                parameter.IsGrantParentGate = true;
            }

            row.UpdateColor();
            
            // For each measurement and scale in the wrapper, the row gets a statistics entry if it
            // has none yet, or has its mode updated if it has one. Names not found in the protocol
            // are skipped.
            if (this.ParameterStatisticsWrapper != null)
            {
                Protocol protocol = this.ParameterStatisticsWrapper.SheetItem.DataSetRef.Protocol;
                this.UpdateRowParameter(protocol, row);
                foreach (var item in this.ParameterStatisticsWrapper.ParameterStatistics)
                {
                    string paramName = item.Key;
                    Measurement measurement = protocol.Measurements.FirstOrDefault(m => m.Name == paramName);
                    var scaleStatistics = item.Value;
                    if (measurement != null)
                    {
                        int paramId = measurement.ID;
                        foreach (var scaleStat in scaleStatistics)
                        {
                            var existingValues = row.GateStatisticsValuesList.Find(i => i.Parameter != null && (i.Parameter.Index == paramId) && (i.Parameter.Scale == scaleStat.Key));
                            if (existingValues == null)
                            {
                                GateStatisticsValues gateStatisticsValues = new GateStatisticsValues(row, true);
                                var scale = scaleStat.Key;
                                AxisParameter axisParameter = new AxisParameter()
                                {
                                    Index = measurement.ID,
                                    Range = measurement.Range,
                                    Scale = scale,
                                    Measurement = measurement,
                                    ModeType = protocol.CurrentMode,
                                    ParameterName = paramName
                                };                                
                                gateStatisticsValues.Parameter = axisParameter;
                                row.InsertGateSatisticsValue(gateStatisticsValues);
                            }
                            else if(existingValues.Parameter.ModeType != protocol.CurrentMode)
                            {
                                existingValues.Parameter.ModeType = protocol.CurrentMode;
                            }
                        }
                    }
                }
            }

            // Every row keeps at least one statistics entry. The hidden grandparent row would
            // otherwise have none.
            if (row.GateStatisticsValuesList.Count == 0)
            {
                // for hidden parent gate, gate statistics values is empty list, add gate statistics values for it.
                GateStatisticsValues gateStatisticsValues = new GateStatisticsValues(row, true);
                row.InsertGateSatisticsValue(gateStatisticsValues);
            }
        }

        /// <summary>
        /// Update all statistics rows' axis parameter properties.
        /// </summary>
        public void UpdateAllStatisticsRowsAxisParameter()
        {
            Protocol protocol = this.ParameterStatisticsWrapper.SheetItem.DataSetRef.Protocol;
            for (int rowIndex = 0; rowIndex < this.Rows.Count; rowIndex++)
            {
                LegendStatisticsRow row = this.Rows[rowIndex] as LegendStatisticsRow;
                foreach (var item in this.ParameterStatisticsWrapper.ParameterStatistics)
                {
                    string paramName = item.Key;
                    Measurement measurement = protocol.Measurements.FirstOrDefault(m => m.Name == paramName);
                    var scaleStatistics = item.Value;
                    if (measurement != null && row != null)
                    {
                        int paramId = measurement.ID;
                        foreach (var scaleStat in scaleStatistics)
                        {
                            GateStatisticsValues gateStatisticsValues = row.GateStatisticsValuesList.Find(i => i.Parameter != null && (i.Parameter.Index == paramId) && (i.Parameter.Scale == scaleStat.Key));
                            if (gateStatisticsValues != null)
                            {
                                this.UpdateAxisParameter(gateStatisticsValues.Parameter, measurement, scaleStat.Key);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update the AxisParameter.
        /// </summary>
        /// <param name="axisParameter"></param>
        /// <param name="measurement"></param>
        /// <param name="scale"></param>
        private void UpdateAxisParameter(AxisParameter axisParameter, Measurement measurement, Scale scale)
        {
            switch (scale)
            {
                case Kaluza.Core.Scale.Linear:
                    // Linear coefficients are span (max - min) and offset (min). Example: min 0,
                    // max 1024 gives {1024, 0}.
                    axisParameter.Coefficients[0] = measurement.ScaleCoefficients[Kaluza.Core.Scale.Linear].Max - measurement.ScaleCoefficients[Kaluza.Core.Scale.Linear].Min;
                    axisParameter.Coefficients[1] = measurement.ScaleCoefficients[Kaluza.Core.Scale.Linear].Min;
                    break;

                // Logarithmic coefficients are max, decades and min. Decades and min are written
                // only when the coefficients are LogarithmicScaleCoefficients.
                case Kaluza.Core.Scale.Logarithmic:
                    axisParameter.Coefficients[0] = measurement.ScaleCoefficients[Kaluza.Core.Scale.Logarithmic].Max;
                    LogarithmicScaleCoefficients scaleCoes = measurement.ScaleCoefficients[Kaluza.Core.Scale.Logarithmic] as LogarithmicScaleCoefficients;
                    if (scaleCoes != null)
                    {
                        axisParameter.Coefficients[1] = scaleCoes.Decades;
                        axisParameter.Coefficients[2] = measurement.ScaleCoefficients[Kaluza.Core.Scale.Logarithmic].Min;
                    }

                    break;

                case Kaluza.Core.Scale.Logicle:
                    LogicleScaleCoefficients logicleScale = measurement.ScaleCoefficients[Kaluza.Core.Scale.Logicle] as LogicleScaleCoefficients;
                    // Logicle coefficients are range, then decades, width, min and max from the
                    // logicle coefficients. The last four are written only when the cast succeeds.
                    axisParameter.Coefficients[0] = measurement.Range;
                    if (logicleScale != null)
                    {
                        axisParameter.Coefficients[1] = logicleScale.Decades;
                        axisParameter.Coefficients[2] = logicleScale.Width;
                        axisParameter.Coefficients[3] = logicleScale.Min;
                        axisParameter.Coefficients[4] = logicleScale.Max;
                    }

                    break;
            }
        }

        /// <summary>
        /// Update the axis parameter of row's statistics value.
        /// </summary>
        /// <param name="protocol"></param>
        /// <param name="row"></param>
        private void UpdateRowParameter(Protocol protocol, LegendStatisticsRow row)
        {
            foreach (var gsv in row.GateStatisticsValuesList)
            {
                if (gsv.Parameter != null)
                {
                    Measurement measurement = protocol.Measurements.FirstOrDefault(m => m.Name == gsv.Parameter.ParameterName);
                    if (measurement == null)
                    {
                        // A parameter name that no longer matches any measurement gets index -1,
                        // so it never matches a measurement ID.
                        gsv.Parameter.Index = -1;
                    }
                    else
                    {
                        gsv.Parameter.Index = measurement.ID;
                    }
                }
            }
        }

        /// <summary>
        /// Initialize the statistics columns to their incoming size.
        /// </summary>
        private void MeasureColumns(IList<GateHierarchyNode> hierarchy)
        {
            // initialize column widths to header values
            for (int c = 0; c < this.Columns.Count; c++)
            {
                StatisticsColumn column = this.Columns[c];
                if (!column.IsVisible(this.Stats.Host))
                {
                    column.Size = new System.Windows.Size(0, 0);
                    continue;
                }

                column.Size = this.Layout.MeasureString(
                    this.Stats.Header.Cells[c].Measure(this.Stats.Host),
                    column.Indent);

                // update column widths to body texts, in this case the parameter rows
                foreach (GateHierarchyNode node in hierarchy)
                {
                    StatisticsRow row = this.Rows[node.GateIndex];
                    Size s = this.Layout.MeasureString(
                        row.Cells[c].Measure(this.Stats.Host),
                        column.Indent);

                    // add hierarchy indent to the first column
                    if (c == 0)
                    {
                        // The first column's width allows for the hierarchy indent: node level
                        // times row height.
                        s.Width += node.Level * this.Layout.RowHeight;
                    }

                    column.Size = new System.Windows.Size(
                        Math.Max(column.Size.Width, s.Width),
                        Math.Max(column.Size.Height, s.Height));
                }
            }

            // indent column width for color rectangle
            // make part of first column, for easier measuring and drawing
            StatisticsColumn firstSize = this.Columns[0];
            firstSize.Size = new System.Windows.Size(
                firstSize.Size.Width + this.ColorRectangleIndent,
                firstSize.Size.Height);
        }

        /// <summary>
        /// Perform row measurements, conditionally updates the tabular layer layout
        /// </summary>
        private void MeasureRows(System.Windows.Size availableSize)
        {
            // indent header for row titles, add 1 for header row
            this.Layout.LayoutWidthFromMeasureWidth(availableSize.Width);
            // The extra row is the header.
            this.Layout.RowCount = this.Stats.VisibleRowCount + 1;

            this.Layout.RowWidth = this.Layout.ColumnMargin;
            foreach (StatisticsColumn column in this.Columns)
            {
                if (column.IsVisible(this.Stats.Host))
                {
                    this.Layout.RowWidth += column.Size.Width;
                }
            }
        }

        /// <summary>
        /// Draws the chart headers.
        /// </summary>
        private void DrawColumnHeaders(DrawingContext dc, Point offset)
        {
            // draw header background
            double x = this.Layout.AxisMargin;
            double y = this.Layout.AxisMargin;
            double width = this.Layout.LayoutWidthFromMeasureWidth(this.MeasuredSize.Width);
            dc.DrawRectangle(this.ColumnTitleFill, null, new Rect(x, y + offset.Y, width + offset.X, this.Layout.RowHeight));

            // indent for margin
            x += this.Layout.ColumnMargin;
            // Half the row margin, rounded up, centres the text vertically.
            y += Math.Ceiling(0.5 * this.Layout.RowMargin);

            double scollBarWidth = 0;

            // draw column titles
            for (int c = 0; c < Stats.Header.Cells.Count; c++)
            {
                StatisticsCell cell = Stats.Header.Cells[c];
                if (!cell.Column.IsVisible(Stats.Host))
                {
                    // skip hidden columns
                    continue;
                }

                width = cell.Column.Size.Width;
                if (c == 0)
                {
                    // indent the first column for color key
                    x += this.ColorRectangleIndent;
                    width -= this.ColorRectangleIndent;
                }

                double actualWidth = width - cell.Column.Indent - this.Layout.ColumnMargin;

                if (actualWidth > 0)
                {
                    // The first column moves with both offsets. The later columns are clipped to
                    // start right after the first column's right edge, so text scrolling under it
                    // stays hidden.
                    if (c == 0)
                    {
                        // Draw the first column without clipping; it scrolls with the offset.
                        cell.Draw(Stats.Host, dc, x + offset.X, y + offset.Y, actualWidth, this.Layout.RowHeight - this.Layout.RowMargin, true);
                        scollBarWidth = x + width;
                    }
                    else
                    {
                        Rect rect = new Rect(new Point(scollBarWidth + offset.X, y + offset.Y), new Size(MeasuredSize.Width, MeasuredSize.Height));
                        RectangleGeometry rect1 = new RectangleGeometry(rect);
                        rect1.Freeze();
                        dc.PushClip(rect1);

                        cell.Draw(Stats.Host, dc, x, y + offset.Y, actualWidth, this.Layout.RowHeight - this.Layout.RowMargin, true);
                        
                        dc.Pop();
                    }
                }

                x += width;
            }
        }

        /// <summary>
        /// Draws data rows
        /// </summary>
        private void DrawDataRows(DrawingContext dc, Point scrollOffset)
        {
            // offset y by 0.5 * margin to center content vertically
            double y = Math.Ceiling(0.5 * this.Layout.RowMargin);

            // adjust because points are 0-indexed and sizes are 1-indexed
            double rectWidth = this.Layout.RowHeight - this.Layout.RowMargin - 1;
            double rectHeight = this.Layout.RowHeight - this.Layout.RowMargin - 1;

            Pen borderPen = new Pen(this.Foreground, PlotConstants.DefaultStrokeThickness);
            if (borderPen.CanFreeze)
            {
                borderPen.Freeze();
            }
            IList<GateHierarchyNode> hierarchy = this.BuildGateHierarchy();

            // draw each visible row
            for (int rowIndex = 0; rowIndex < hierarchy.Count; rowIndex++)
            {
                // get next top-level gate
                GateHierarchyNode gateNode = hierarchy[rowIndex];
                PopulationStatisticsRow row = (PopulationStatisticsRow)this.Rows[gateNode.GateIndex];

                // adjust rectangle drawing based on next visible gate level
                double x = this.Layout.AxisMargin + this.Layout.ColumnMargin;
                double hierarchyY = this.Layout.AxisMargin + ((rowIndex + 1) * this.Layout.RowHeight) + y;
                double scollBarWidth = 0;
                double lastGreyLineY = this.Layout.AxisMargin + this.Layout.RowHeight + y;

                // draw data columns
                for (int c = 0; c < row.Cells.Count; c++)
                {
                    // Justify the column is visible or not.
                    StatisticsCell cell = row.Cells[c];
                    if (!cell.Column.IsVisible(Stats.Host))
                    {
                        continue;
                    }

                    double width = cell.Column.Size.Width;

                    // start the first column
                    if (c == 0)
                    {
                        // The clip starts below the header row, shifted by the scroll offset, so
                        // rows scrolled upward do not draw over the header.
                        Rect rect = new Rect(new Point(x + scrollOffset.X, lastGreyLineY + scrollOffset.Y), new Size(MeasuredSize.Width, MeasuredSize.Height));
                        RectangleGeometry rect1 = new RectangleGeometry(rect);
                        rect1.Freeze();
                        dc.PushClip(rect1);
                        // draw hierarchy lines
                        this.DrawGateHierarchy(dc, x + scrollOffset.X, hierarchyY - y, hierarchy, rowIndex, width);

                        // indent for color rectangle
                        double gateIndent = gateNode.Level * this.Layout.RowHeight;
                        x += gateIndent;
                        width -= gateIndent;

                        // draw gate color rectangle
                        if (row.ShowColor && row.Fill != null && width > 1)
                        {
                            // draw gate color rectangle, adjust for line shown in the bitmap
                            Rect bounds = new Rect(x + 0.5 + scrollOffset.X, hierarchyY + 0.5, Math.Min(rectWidth, width - 0.5), rectHeight);
                            dc.DrawRectangle(row.Fill, borderPen, bounds);
                        }
                        dc.Pop();
                        // indent for color rectangle
                        x += this.ColorRectangleIndent;
                        width -= this.ColorRectangleIndent;
                        
                    }

                    // Nothing is drawn when the indents and margin use up the column, which
                    // happens for columns that are narrower than their indent.
                    double indentWidth = width - cell.Column.Indent - this.Layout.ColumnMargin;
                    if (indentWidth > 0)
                    {
                        if (c == 0)
                        {
                            Rect rect = new Rect(new Point(x + scrollOffset.X, lastGreyLineY + scrollOffset.Y), new Size(MeasuredSize.Width, MeasuredSize.Height));
                            RectangleGeometry rect1 = new RectangleGeometry(rect);
                            rect1.Freeze();
                            dc.PushClip(rect1);
                            // draw parameter value data
                            cell.Draw(
                                this.Stats.Host,
                                dc,
                                x + scrollOffset.X,
                                hierarchyY,
                                indentWidth,
                                this.Layout.RowHeight - this.Layout.RowMargin,
                                true);
                            dc.Pop();
                            scollBarWidth = x + width;
                        }
                        else
                        {
                            Rect rect = new Rect(new Point(scollBarWidth + scrollOffset.X, lastGreyLineY + scrollOffset.Y), new Size(MeasuredSize.Width, MeasuredSize.Height));
                            RectangleGeometry rect1 = new RectangleGeometry(rect);
                            rect1.Freeze();
                            dc.PushClip(rect1);

                            // draw parameter value data
                            cell.Draw(
                                this.Stats.Host,
                                dc,
                                x,
                                hierarchyY,
                                indentWidth,
                                this.Layout.RowHeight - this.Layout.RowMargin,
                                true);
                            dc.Pop();
                        }
                    }

                    x += width;
                }
            }
        }

        /// <summary>
        /// Draws the gate hierarchy.
        /// </summary>
        private void DrawGateHierarchy(DrawingContext dc, double x, double y, IList<GateHierarchyNode> hierarchy, int index, double width)
        {
            GateHierarchyNode node = hierarchy[index];
            // Root gates have no connecting lines.
            if (node.Level <= 0)
            {
                return;
            }

            // add indent to color horizontal line with gate color rectangle
            double rowHeight = Layout.RowHeight;
            double xOffset = 0.5 * rowHeight;
            double lineOffset = 0.5 * this.HierarchyPen.Thickness;
            double maxX = x + width;
            // Flooring and then adding half the pen thickness puts a thin line on a pixel centre,
            // which keeps it sharp.
            Point origin = new Point(Math.Floor(x + xOffset) + lineOffset, y);
            Point end = new Point(origin.X, origin.Y + rowHeight);

            // Walks each ancestor level from 1 to this node's level, one row height to the right
            // per level. At each level it scans forward to decide whether the vertical line
            // continues below this row (a later sibling at that level) or ends here (the level
            // drops or the list ends). Example: row height 20, node level 2, x 10 gives origin X
            // 20.5 for level 1 and 40.5 for level 2, with a pen thickness of 1.
            for (int level = 1; level <= node.Level; level++)
            {
                // adjust hierarchy graph based on next visible levels
                for (int nextNode = index + 1; ; nextNode++)
                {
                    // test for parent continuation
                    // note that a parent node for the next hierarchy
                    // is guaranteed to exist since we've eliminated
                    // terminated gates
                    if (nextNode >= hierarchy.Count || hierarchy[nextNode].Level < level)
                    {
                        // last gate for current level
                        if (level == node.Level)
                        {
                            // On the node's own level, a branch that ends stops at the vertical
                            // middle of the row, so the line turns into the horizontal stub
                            // instead of running past the last child.
                            end.Y = Math.Floor(origin.Y + xOffset) + lineOffset;
                            if (origin.X < maxX)
                            {
                                dc.DrawLine(this.HierarchyPen, origin, end);
                            }
                        }

                        break;
                    }

                    // A later node at the same level means the branch goes on past this row, so
                    // the full-height vertical segment is drawn. Deeper nodes in between are
                    // skipped by the inner loop.
                    if (hierarchy[nextNode].Level == level)
                    {
                        // level continues
                        if (origin.X < maxX)
                        {
                            dc.DrawLine(this.HierarchyPen, origin, end);
                        }

                        break;
                    }
                }

                origin.X += rowHeight;
                end.X = origin.X;
            }

            // Steps back to the node's own level column, because the loop advanced one row height
            // past it.
            origin.X -= rowHeight;
            if (origin.X >= maxX)
            {
                return;
            }

            // adjust y for color rectangle
            origin.Y = Math.Floor(origin.Y + xOffset) + lineOffset;
            
            // The horizontal stub reaches across to the colour rectangle and is clamped to maxX so
            // it never draws into the next column.
            end.X = Math.Min(origin.X + xOffset + this.ColorRectangleIndent - this.Layout.ColumnMargin, maxX);
            end.Y = origin.Y;
            dc.DrawLine(this.HierarchyPen, origin, end);
        }

        /// <summary>
        /// Builds gate hierarchy indices.
        /// </summary>
        private IList<GateHierarchyNode> BuildGateHierarchy()
        {
            // collect gates to draw
            List<int> inputGates = new List<int>();
            for (int i = 0; i < this.Parameters.Count; i++)
            {
                // only operate if not showing hierarchy based on visible gates
                // can skip rows whose gates are not included in hierarchy display
                if (!this.Rows[i].IsHidden && this.Rows[i] is PopulationStatisticsRow)
                {
                    inputGates.Add(i);
                    continue;
                }
            }

            // build visible gate hierarchy
            List<GateHierarchyNode> hierarchy = new List<GateHierarchyNode>();
            // The index is stepped back after each RemoveAt so that the element moved into the
            // freed slot is not skipped. When ShowGateHierarchy is false every visible gate
            // becomes a level-0 root, which turns off indenting.
            for (int inputGateIndex = 0; inputGateIndex < inputGates.Count; inputGateIndex++)
            {
                // collect all root gates
                if (!this.ShowGateHierarchy || this.IsRootGate(hierarchy, inputGates, inputGateIndex))
                {
                    hierarchy.Add(new GateHierarchyNode(inputGates[inputGateIndex], 0));
                    inputGates.RemoveAt(inputGateIndex--);
                }
            }

            // build gate hierarchy, depth-first
            for (int hierarchyIndex = 0; hierarchyIndex < hierarchy.Count; hierarchyIndex++)
            {
                this.VisitChildren(hierarchy, hierarchyIndex, inputGates);
            }

            return hierarchy;
        }

        /// <summary>
        /// Determines if the given gate has a parent in the collection.
        /// </summary>
        private bool IsRootGate(IEnumerable<GateHierarchyNode> hierarchy, IList<int> inputGates, int inputGateIndex)
        {
            // get parent gate id, if any
            int? parentGateId = this.Parameters[inputGates[inputGateIndex]].ParentGateId;
            if (parentGateId == null)
            {
                return true;
            }

            // look for matching gate in hierarchy and input
            return !hierarchy.Select(node => this.Parameters[node.GateIndex].EngineId)
                .Any(gateId => gateId != null && gateId.Value == (int)parentGateId) &&
                   inputGates.Where((t, j) => j != inputGateIndex)
                             .Select(t => this.Parameters[t].EngineId)
                             .All(gateId => gateId == null || gateId.Value != (int)parentGateId);
        }

        /// <summary>
        /// Builds up the hierarchy.
        /// </summary>
        private void VisitChildren(IList<GateHierarchyNode> hierarchy, int hierarchyIndex, IList<int> inputGates)
        {
            // get parent id to search for
            GateHierarchyNode parent = hierarchy[hierarchyIndex++];
            // A parent with no EngineId cannot be matched by any ParentGateId, so it gets no
            // children.
            int? gateId = this.Parameters[parent.GateIndex].EngineId;
            if (gateId == null)
            {
                return;
            }

            // locate children
            for (int input = 0; input < inputGates.Count; input++)
            {
                // test for child of existing node in hierarchy
                int? parentGateId = this.Parameters[inputGates[input]].ParentGateId;
                if (parentGateId != null && parentGateId.Value == (int)gateId)
                {
                    // Children are inserted in their input order, each one after the sibling
                    // before it. inputGates loses each child as it is placed, so no gate appears
                    // twice.
                    hierarchy.Insert(hierarchyIndex++, new GateHierarchyNode(inputGates[input], parent.Level + 1));
                    inputGates.RemoveAt(input--);
                }
            }
        }

        /// <summary>
        /// Clears formatting for all rows and the header.
        /// </summary>
        protected override void ClearFormatting()
        {
            foreach (StatisticsRow row in this.Rows)
            {
                row.ClearFormatting();
            }

            this.Stats.Header.ClearFormatting();
            // Formatting depends on the scale, the decimal digits and the separators, so the rows
            // are measured and updated again.
            this._NeedsUpdate = true;
            base.ClearFormatting();
        }


        private void LegendParameterChanged(object sender, System.EventArgs e)
        {
            LegendParameter changedParameter = sender as LegendParameter;
            if (changedParameter == null)
            {
                return;
            }

            int index = this.LegendParameters.IndexOf(changedParameter);
            if (index < 0)
            {
                return;
            }

            // update corresponding statistics row
            this.UpdateStatisticsRow(this.Rows[index] as LegendStatisticsRow, changedParameter);

            // signal measurement internal change.
            this.InvalidateAllMeasures();
        }

        /// <summary>
        /// Get the parameter ID according the name
        /// </summary>
        /// <param name="parameterName">Name of the parameter</param>
        /// <returns></returns>
        public int GetParameterId(string parameterName)
        {
            StatisticsSheetItem Sheet = this.ParameterStatisticsWrapper.SheetItem;
            Protocol protocol = Sheet.DataSetRef.Protocol;
            // Returns -1 when no measurement has this name.
            int paramID = -1;

            Measurement item = protocol.Measurements.FirstOrDefault(i => i.Name == parameterName);
            if (item != null)
            {
                paramID = item.ID;
            }

            return paramID;
        }

        /// <summary>
        /// generate the statistics name
        /// </summary>
        /// <param name="parameterName">parameter name</param>
        /// <param name="scale">Parameter scale</param>
        /// <param name="statisticsType">Statistic type</param>
        /// <returns></returns>
        public string GenerateParamStatName(string parameterName, Scale scale, CorrelationStatistic statisticsType)
        {
            StatisticsSheetItem chartSheet = this.ParameterStatisticsWrapper.SheetItem;
            Protocol pro = chartSheet.DataSetRef.Protocol;
            string statisticsName = string.Empty;
            // Each statistic and scale pair picks one localized column title with the parameter
            // name. Any other pair returns an empty string.
            if (statisticsType == CorrelationStatistic.Median && scale == Kaluza.Core.Scale.Linear)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLinearMedian,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.Median && scale == Kaluza.Core.Scale.Logarithmic)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogMedian,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.Median && scale == Kaluza.Core.Scale.Logicle)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogicleMedian,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.MedianBin && scale == Kaluza.Core.Scale.Linear)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLinearMedianBin,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.MedianBin && scale == Kaluza.Core.Scale.Logarithmic)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogMedianBin,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.MedianBin && scale == Kaluza.Core.Scale.Logicle)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogicleMedianBin,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.ArithmeticMean && scale == Kaluza.Core.Scale.Linear)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLinearAM,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.ArithmeticMean && scale == Kaluza.Core.Scale.Logarithmic)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogAM,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.ArithmeticMean && scale == Kaluza.Core.Scale.Logicle)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogicleAM,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.GeometricMean && scale == Kaluza.Core.Scale.Linear)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLinearGM,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.GeometricMean && scale == Kaluza.Core.Scale.Logarithmic)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogGM,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.GeometricMean && scale == Kaluza.Core.Scale.Logicle)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogicleGM,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.Mode && scale == Kaluza.Core.Scale.Linear)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLinearMode,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.Mode && scale == Kaluza.Core.Scale.Logarithmic)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogMode,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.Mode && scale == Kaluza.Core.Scale.Logicle)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogicleMode,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.CV && scale == Kaluza.Core.Scale.Linear)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLinearCV,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.CV && scale == Kaluza.Core.Scale.Logarithmic)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogCV,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.CV && scale == Kaluza.Core.Scale.Logicle)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogicleCV,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.HPCV && scale == Kaluza.Core.Scale.Linear)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLinearHPCV,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.HPCV && scale == Kaluza.Core.Scale.Logarithmic)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogHPCV,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.HPCV && scale == Kaluza.Core.Scale.Logicle)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogicleHPCV,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.Maximum && scale == Kaluza.Core.Scale.Linear)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLinearMax,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.Maximum && scale == Kaluza.Core.Scale.Logarithmic)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogMax,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.Maximum && scale == Kaluza.Core.Scale.Logicle)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogicleMax,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.Minimum && scale == Kaluza.Core.Scale.Linear)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLinearMin,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.Minimum && scale == Kaluza.Core.Scale.Logarithmic)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogMin,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.Minimum && scale == Kaluza.Core.Scale.Logicle)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogicleMin,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.StdDev && scale == Kaluza.Core.Scale.Linear)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLinearStd,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.StdDev && scale == Kaluza.Core.Scale.Logarithmic)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogStd,
                    parameterName);
            }

            if (statisticsType == CorrelationStatistic.StdDev && scale == Kaluza.Core.Scale.Logicle)
            {
                statisticsName = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.StatisticsColumnTitleParameterLogicleStd,
                    parameterName);
            }

            return statisticsName;
        }
        #endregion
    }
}
