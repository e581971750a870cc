namespace SELRODEX.Kaluza.Plot
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Globalization;
   using System.Linq;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Controls.Primitives;
   using System.Windows.Input;
   using System.Windows.Markup;
   using System.Windows.Media;
   using SELRODEX.Kaluza.Core;
   using SELRODEX.Kaluza.Model;

   /// <summary>
   /// A plot containing correlation series.
   /// </summary>
   [RegisterPlotType]
   public class CorrelationPlot
      : CompositeComputedPlot
   {
      #region Public dependency property declarations

      /// <summary>
      /// Identifies the <see cref="CorrelationStatistic"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty CorrelationStatisticProperty =
         DependencyProperty.Register(
         "CorrelationStatistic",
         typeof(CorrelationStatistic),
         typeof(CorrelationPlot),
         new FrameworkPropertyMetadata(
            CorrelationStatistic.Count,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
            CorrelationStatisticPropertyChangedCallback));

      /// <summary>
      /// Identifies the <see cref="ReferenceIndex"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty ReferenceIndexProperty =
         DependencyProperty.Register(
         "ReferenceIndex",
         typeof(int),
         typeof(CorrelationPlot),
         new FrameworkPropertyMetadata(
            -1,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
            ReferenceIndexPropertyChangedCallback));

      /// <summary>
      /// Identifies the <see cref="CorrelationNormalizationMethod"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty CorrelationNormalizationMethodProperty =
         DependencyProperty.Register(
         "CorrelationNormalizationMethod",
         typeof(CorrelationNormalizationMethod),
         typeof(CorrelationPlot),
         new FrameworkPropertyMetadata(
            CorrelationNormalizationMethod.None,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
            CorrelationNormalizationMethodPropertyChangedCallback));

      /// <summary>
      /// Identifies the <see cref="ChartType"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty ChartTypeProperty =
         DependencyProperty.Register(
         "ChartType",
         typeof(ChartType),
         typeof(CorrelationPlot),
         new FrameworkPropertyMetadata(
            ChartType.Bar,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
            ChartTypePropertyChangedCallback));

      /// <summary>
      /// Identifies the <see cref="Stroke"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty StrokeProperty =
         AxisLine.StrokeProperty.AddOwner(
         typeof(CorrelationPlot),
         new FrameworkPropertyMetadata(
            StrokePropertyChangedCallback));

      /// <summary>
      /// Identifies the <see cref="ScaleMinimum"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty ScaleMinimumProperty =
         DependencyProperty.Register(
         "ScaleMinimum",
         typeof(double),
         typeof(CorrelationPlot),
         new FrameworkPropertyMetadata(
            0.0,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
            ScaleMinimumPropertyChangedCallback));

      #endregion

      /// <summary>
      /// An error message displayed when a referenced object is missing from a collection.
      /// </summary>
      private const string NotInList = "Argument not in list!";

      /// <summary>
      /// The collection of correlation series.
      /// </summary>
      private readonly PlotParameterCollection<CorrelationSeries> Series;

      /// <summary>
      /// The collection of correlation analyses.
      /// </summary>
      private readonly PlotParameterCollection<CorrelationAnalysis> Analyses;

      /// <summary>
      /// The backing field for the <see cref="CorrelationStatistic"/> property.
      /// </summary>
      private CorrelationStatistic _CorrelationStatistic;

      /// <summary>
      /// The backing field for the <see cref="ReferenceIndex"/> property.
      /// </summary>
      private int _ReferenceIndex;

      /// <summary>
      /// The backing field for the <see cref="CorrelationNormalizationMethod"/> property.
      /// </summary>
      private CorrelationNormalizationMethod _CorrelationNormalizationMethod;

      /// <summary>
      /// The backing field for the <see cref="ChartType"/> property.
      /// </summary>
      private ChartType _ChartType;

      /// <summary>
      /// The backing field for the <see cref="Stroke"/> property.
      /// </summary>
      private Brush _Stroke;

      /// <summary>
      /// The backing field for the <see cref="OutlinePen"/> property.
      /// </summary>
      private Pen _OutlinePen;

      /// <summary>
      /// The visual component of the <see cref="CorrelationPlot"/> that draws it.
      /// </summary>
      private CorrelationVisual Visual;

      /// <summary>
      /// The backing field for the <see cref="ScaleMinimum"/> property.
      /// </summary>
      private double _ScaleMinimum;

      /// <summary>
      /// Performs static registration of the <see cref="CorrelationPlot"/> class with the <see cref="PlotFactory"/>.
      /// </summary>
      internal static void RegisterPlotType()
      {
         // Binds PlotType.Correlation to the factory method, so the plot factory can build this
         // plot from its type value.
         PlotFactory.RegisterPlotType(PlotType.Correlation, ConstructCorrelationPlot);
      }

      /// <summary>
      /// Constructs a correlation plot.
      /// </summary>
      /// <param name="plotSurface">The <see cref="PlotSurface"/> to construct the plot on.</param>
      private static void ConstructCorrelationPlot(PlotSurface plotSurface)
      {
         ConstructPlot(plotSurface, new CorrelationPlot());
      }

      /// <summary>
      /// Initializes the axes of the plot.
      /// </summary>
      internal override void InitializeAxes()
      {
         base.InitializeAxes();

         // The X axis holds one discrete value per analysis, kept in step by UpdateAnalysisAxis
         // and UpdateAnalysisAxisValue.
         this.XAxis = new DiscreteValueAxis(PlotConstants.DefaultCorrelationAnalysisAxisLabel);

         // this.YAxis is initialized to the proper range but with no tick values in AdjustYAxisRange.
         this.YAxis = new LinearAxis(
            PlotConstants.DefaultCorrelationSeriesAxisLabel,
            PlotConstants.DefaultCountScaleMinimum,
            DefaultYAxisMaximum);

         // An empty X-axis grid used to draw vertical grid lines.
         this.GridAxis = new LinearAxis { ShowLabels = false, Line = { ShowTicks = false, LargeTickStep = 1.0 } };

         // Create Y-2 axis in place for statistics table.
         Debug.Assert(this.Parent.YAxis2 == null, "The plot must not have a second Y-axis!");
         // The second Y axis is taken over for the statistics table, which is why the assertion
         // requires it to be unset beforehand.
         this.Parent.YAxis2 = new SimpleLabeledAxis();

         // Initialize the legend.
         this.Legend = new Legend(LegendOrientation.Right);
         // The legend must exist before UpdateLegend runs, so the creation above and this call
         // keep their order.
         this.UpdateLegend();

         this.GridLayer.VerticalGridType = PlotGridType.Fine;
         this.GridLayer.HorizontalGridType = PlotGridType.Coarse;

         // Create the correlation plot visual.
         this.Visual = CorrelationVisual.CreateVisual(this);
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="CorrelationPlot"/> class.
      /// </summary>
      public CorrelationPlot()
      {
         // Each backing field is seeded from its dependency property default, so the getters
         // return the metadata defaults before any property-changed callback has run.
         this._CorrelationStatistic = (CorrelationStatistic)this.GetValue(CorrelationStatisticProperty);
         this._ReferenceIndex = (int)this.GetValue(ReferenceIndexProperty);
         this._CorrelationNormalizationMethod = (CorrelationNormalizationMethod)this.GetValue(CorrelationNormalizationMethodProperty);
         this._ChartType = (ChartType)this.GetValue(ChartTypeProperty);
         this._Stroke = (Brush)this.GetValue(StrokeProperty);
         this._ScaleMinimum = (double)this.GetValue(ScaleMinimumProperty);

         // Series and analyses are created and subscribed here, while the axes, legend and visual
         // are built later in InitializeAxes once the plot has a parent.
         this.Series = new PlotParameterCollection<CorrelationSeries>();
         this.Series.Changed += this.SeriesCollectionChanged;

         this.Analyses = new PlotParameterCollection<CorrelationAnalysis>();
         this.Analyses.Changed += this.AnalysesCollectionChanged;

         // The tooltip is built last because the mouse handlers dereference this.ToolTip and
         // expect it never to be null.
         this.InitializeToolTip();
      }

      /// <summary>
      /// Gets the type of this plot.
      /// </summary>
      public override PlotType PlotType
      {
         get { return PlotType.Correlation; }
      }

      /// <summary>
      /// Gets the number of composite elements in the plot.
      /// </summary>
      /// <remarks>
      /// This property will not affect the higher-level plot behavior until <see cref="VisualChildrenCount"/> is overridden.
      /// </remarks>
      internal override int CompositeCount
      {
         // One composite element per series, so the count follows the Series collection.
         get { return this.Series.Count; }
      }

      /// <summary>
      /// Tooltip displayed for a correlation series.
      /// </summary>
      public new ToolTip ToolTip
      {
         get
         {
            // Yields null if something other than a ToolTip object was assigned through the base
            // property.
            return base.ToolTip as ToolTip;
         }

         set
         {
            base.ToolTip = value;
         }
      }

      /// <summary>
      /// Gets a collection of correlation series.
      /// </summary>
      public IList<CorrelationSeries> CorrelationSeries
      {
         get { return this.Series.AsReadOnly(); }
      }

      /// <summary>
      /// Gets a collection of correlation analyses.
      /// </summary>
      public IList<CorrelationAnalysis> CorrelationAnalyses
      {
         get { return this.Analyses.AsReadOnly(); }
      }

      /// <summary>
      /// Gets or sets the X-axis.
      /// </summary>
      internal DiscreteValueAxis XAxis
      {
         get
         {
            // Returns null rather than throwing while the plot is detached, so callers such as
            // UpdateAnalysisAxis must check for null.
            return this.Parent == null ? null : this.Parent.XAxis1 as DiscreteValueAxis;
         }

         set
         {
            // Setting an axis without a parent has nowhere to store it, so the setter throws
            // instead of ignoring the value.
            if (this.Parent == null)
            {
               throw new InvalidOperationException();
            }

            this.Parent.XAxis1 = value;
         }
      }

      /// <summary>
      /// Gets or sets the X-2 grid axis used to draw vertical grid lines.
      /// </summary>
      internal LinearAxis GridAxis
      {
         get
         {
            return this.Parent == null ? null : this.Parent.XAxis2 as LinearAxis;
         }

         set
         {
            if (this.Parent == null)
            {
               throw new InvalidOperationException();
            }

            this.Parent.XAxis2 = value;
         }
      }

      /// <summary>
      /// Gets the pen used to draw the edge of the bars.
      /// </summary>
      internal Pen OutlinePen
      {
         get
         {
            // The pen is built lazily and cached; StrokePropertyChangedCallback clears the cache,
            // so a new brush yields a new pen on next use.
            if (this._OutlinePen == null)
            {
               var pen = new Pen(this.Stroke, PlotConstants.DefaultStrokeThickness);
               // A frozen pen cannot change and can be shared by draw calls; a pen whose brush
               // cannot be frozen is cached unfrozen.
               if (pen.CanFreeze)
               {
                  pen.Freeze();
               }

               this._OutlinePen = pen;
            }

            return this._OutlinePen;
         }
      }

      /// <summary>
      /// Gets flag indicating whether the plot has errors in it that cannot be drawn.
      /// </summary>
      public override bool HasErrors
      {
         get
         {
            return this.Series.Any(series => series.HasErrors);
         }
      }

      /// <summary>
      /// Gets collection of exceptions vcontaining errors encountered during loading of the plot.
      /// </summary>
      public override IEnumerable<KaluzaException> Errors
      {
         get
         {
            PlotErrorContainer exceptions = null;

            foreach (var series in this.Series)
            {
               if (series.HasErrors)
               {
                  // The container is allocated only on the first series with errors, so a plot
                  // without errors allocates nothing and returns the shared empty result.
                  if (exceptions == null)
                  {
                     exceptions = new PlotErrorContainer();
                  }

                  exceptions.Add(series.Errors);
               }
            }

            if (exceptions == null)
            {
               return PlotErrorContainer.Empty;
            }

            return exceptions.Errors;
         }
      }

      #region Public properties

      /// <summary>
      /// Gets or sets the statistic calculated for the <see cref="CorrelationAnalyses"/> of the correlation series.
      /// </summary>
      public CorrelationStatistic CorrelationStatistic
      {
         get
         {
            return this._CorrelationStatistic;
         }

         set
         {
            this.SetValue(CorrelationStatisticProperty, value);
         }
      }

      /// <summary>Called when the value of the <see cref="CorrelationStatisticProperty"/> property changes.</summary>
      /// <param name="d">The object on which the property has changed value.</param>
      /// <param name="eventArgs">Event data for the event.</param>
      private static void CorrelationStatisticPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
      {
         var plot = (CorrelationPlot)d;
         plot._CorrelationStatistic = (CorrelationStatistic)eventArgs.NewValue;
         // Changing the statistic changes how values are formatted and validated, so the
         // statistics columns and the legend error state are rebuilt.
         plot.UpdateStatisticsColumns();
         plot.UpdateLegend();
      }

      /// <summary>
      /// Gets or sets the index of the reference series used in calculating scores.
      /// </summary>
      public int ReferenceIndex
      {
         get
         {
            return this._ReferenceIndex;
         }

         set
         {
            this.SetValue(ReferenceIndexProperty, value);
         }
      }

      /// <summary>Called when the value of the <see cref="ReferenceIndexProperty"/> property changes.</summary>
      /// <param name="d">The object on which the property has changed value.</param>
      /// <param name="eventArgs">Event data for the event.</param>
      private static void ReferenceIndexPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
      {
         var plot = (CorrelationPlot)d;
         // Only the cached field is updated; no redraw or legend refresh is triggered beyond what
         // the metadata options cause.
         plot._ReferenceIndex = (int)eventArgs.NewValue;
      }

      /// <summary>
      /// Gets or sets the method used to normalize the correlation values.
      /// </summary>
      public CorrelationNormalizationMethod CorrelationNormalizationMethod
      {
         get
         {
            return this._CorrelationNormalizationMethod;
         }

         set
         {
            this.SetValue(CorrelationNormalizationMethodProperty, value);
         }
      }

      /// <summary>Called when the value of the <see cref="CorrelationNormalizationMethodProperty"/> property changes.</summary>
      /// <param name="d">The object on which the property has changed value.</param>
      /// <param name="eventArgs">Event data for the event.</param>
      private static void CorrelationNormalizationMethodPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
      {
         var plot = (CorrelationPlot)d;
         plot._CorrelationNormalizationMethod = (CorrelationNormalizationMethod)eventArgs.NewValue;
      }

      /// <summary>
      /// Gets or sets the type of the bars used in the plot.
      /// </summary>
      public ChartType ChartType
      {
         get
         {
            return this._ChartType;
         }

         set
         {
            this.SetValue(ChartTypeProperty, value);
         }
      }

      /// <summary>Called when the value of the <see cref="ChartTypeProperty"/> property changes.</summary>
      /// <param name="d">The object on which the property has changed value.</param>
      /// <param name="eventArgs">Event data for the event.</param>
      private static void ChartTypePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
      {
         var plot = (CorrelationPlot)d;
         plot._ChartType = (ChartType)eventArgs.NewValue;
         // Bar and line charts use different visuals, so the visual is recreated whenever the
         // chart type changes.
         plot.Visual = CorrelationVisual.CreateVisual(plot);
      }

      /// <summary>
      /// Gets or sets the brush used to outline bars in the plot.
      /// </summary>
      /// <remarks>
      /// The <see cref="Pen"/> used to stroke the outline of the bar series is derived from this brush.
      /// </remarks>
      public Brush Stroke
      {
         get
         {
            return this._Stroke;
         }

         set
         {
            this.SetValue(StrokeProperty, value);
         }
      }

      /// <summary>Called when the value of the <see cref="StrokeProperty"/> property changes.</summary>
      /// <param name="d">The object on which the property has changed value.</param>
      /// <param name="eventArgs">Event data for the event.</param>
      private static void StrokePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
      {
         var plot = (CorrelationPlot)d;
         plot._Stroke = (Brush)eventArgs.NewValue;
         // Drops the cached outline pen so the next OutlinePen read builds one from the new brush.
         plot._OutlinePen = null;
      }

      /// <summary>
      /// Gets or sets the minimum value for the count axis.
      /// </summary>
      public double ScaleMinimum
      {
         get
         {
            return this._ScaleMinimum;
         }

         set
         {
            this.SetValue(ScaleMinimumProperty, value);
         }
      }

      /// <summary>Called when the value of the <see cref="ScaleMinimumProperty"/> property changes.</summary>
      /// <param name="d">The object on which the property has changed value.</param>
      /// <param name="eventArgs">Event data for the event.</param>
      private static void ScaleMinimumPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
      {
         var plot = (CorrelationPlot)d;
         plot._ScaleMinimum = (double)eventArgs.NewValue;
      }
      #endregion

      #region Correlation series and correlation analyses manipulation and maintenance

      /// <summary>
      /// Adds a new correlation series to the correlation plot.
      /// </summary>
      /// <returns>Correlation series that was added.</returns>
      public CorrelationSeries AddCorrelationSeries()
      {
         // Appending means inserting at index Count, which the indexed overload accepts.
         return this.AddCorrelationSeries(this.Series.Count);
      }

      /// <summary>
      /// Adds a new correlation series to the correlation plot.
      /// </summary>
      /// <param name="seriesIndex">Index of the series to add.</param>
      /// <returns>Correlation series that was added.</returns>
      public CorrelationSeries AddCorrelationSeries(int seriesIndex)
      {
         var series = new CorrelationSeries(this);

         // A new series gets one parameter per existing analysis so that parameter index always
         // equals analysis index.
         for (int analysisIndex = 0; analysisIndex < this.Analyses.Count; analysisIndex++)
         {
            series.InsertSeriesParameter(analysisIndex);
         }

         // The handler is attached before insertion, so changes raised while the collection
         // reports the insert are already routed to the plot.
         series.Changed += this.CorrelationSeriesChanged;

         this.Series.Insert(seriesIndex, series);

         return series;
      }

      /// <summary>
      /// Removes the last correlation series from the plot.
      /// </summary>
      /// <returns>True if a correlation series was removed from the plot; otherwise, false.</returns>
      public bool RemoveCorrelationSeries()
      {
         // On an empty plot this passes -1, which the range check turns into a false result
         // instead of an exception.
         return this.RemoveCorrelationSeries(this.Series.Count - 1);
      }

      /// <summary>
      /// Removes a correlation series from the plot.
      /// </summary>
      /// <param name="seriesIndex">Index of the series to remove.</param>
      /// <returns>True if a correlation series was removed from the plot; otherwise, false.</returns>
      public bool RemoveCorrelationSeries(int seriesIndex)
      {
         if ((seriesIndex < 0) || (seriesIndex >= this.Series.Count))
         {
            return false;
         }

         var series = this.Series[seriesIndex];
         // The series is removed from the collection before it is unhooked and disposed, so
         // collection-changed handlers still see a live series.
         this.Series.RemoveAt(seriesIndex);
         series.Changed -= this.CorrelationSeriesChanged;
         series.Dispose();
         return true;
      }

      /// <summary>
      /// Removes a correlation series from the plot.
      /// </summary>
      /// <param name="series">One of the series to remove.</param>
      /// <returns>True if a correlation series was removed from the plot; otherwise, false.</returns>
      public bool RemoveCorrelationSeries(CorrelationSeries series)
      {
         if (series == null)
         {
            throw new ArgumentNullException("series");
         }

         int seriesIndex = this.Series.IndexOf(series);

         if (seriesIndex < 0)
         {
            // An unknown series throws here, whereas an out-of-range index makes the indexed
            // overload return false.
            throw new ArgumentException(NotInList, "series");
         }

         return this.RemoveCorrelationSeries(seriesIndex);
      }

      /// <summary>
      /// Adds a new correlation statistic to the correlation plot, previously calculated for each correlation series.
      /// </summary>
      /// <returns>Correlation analysis that was added.</returns>
      public CorrelationAnalysis AddCorrelationAnalysis()
      {
         return this.AddCorrelationAnalysis(this.Analyses.Count);
      }

      /// <summary>
      /// Adds a new correlation statistic to the correlation plot, previously calculated for each correlation series.
      /// </summary>
      /// <param name="analysisIndex">Index of the correlation analysis to add.</param>
      /// <returns>Correlation analysis that was added.</returns>
      public CorrelationAnalysis AddCorrelationAnalysis(int analysisIndex)
      {
         var analysis = new CorrelationAnalysis();

         analysis.Changed += this.CorrelationAnalysisChanged;

         // The analysis is inserted before the series parameters, so the collection-changed
         // handlers run while the series are still one parameter short.
         this.Analyses.Insert(analysisIndex, analysis);

         foreach (var series in this.Series)
         {
            // Each series gets a parameter at the same index, keeping every series parameter list
            // aligned with the analyses.
            series.InsertSeriesParameter(analysisIndex);
         }

         return analysis;
      }

      /// <summary>
      /// Removes the last correlation statistic from the plot.
      /// </summary>
      /// <returns>True if the correlation statistic was removed from the correlation plot; otherwise, false.</returns>
      public bool RemoveCorrelationAnalysis()
      {
         return this.RemoveCorrelationAnalysis(this.Analyses.Count - 1);
      }

      /// <summary>
      /// Removes a correlation statistic from the plot.
      /// </summary>
      /// <param name="analysisIndex">Index of the correlation analysis to remove.</param>
      /// <returns>True if the correlation statistic was removed from the correlation plot; otherwise, false.</returns>
      public bool RemoveCorrelationAnalysis(int analysisIndex)
      {
         if ((analysisIndex < 0) || (analysisIndex >= this.Analyses.Count))
         {
            return false;
         }

         var analysis = this.Analyses[analysisIndex];
         this.Analyses.RemoveAt(analysisIndex);

         analysis.Changed -= this.CorrelationAnalysisChanged;

         foreach (var series in this.Series)
         {
            // The parameter at the same index is removed from each series, keeping parameter
            // positions aligned with the analyses.
            series.DeleteSeriesParameter(analysisIndex);
         }

         return true;
      }

      /// <summary>
      /// Removes a correlation statistic from the plot.
      /// </summary>
      /// <param name="analysis">One of correlation statistics to remove.</param>
      /// <returns>True if the correlation statistic was removed from the correlation plot; otherwise, false.</returns>
      public bool RemoveCorrelationAnalysis(CorrelationAnalysis analysis)
      {
         if (analysis == null)
         {
            throw new ArgumentNullException("analysis");
         }

         int analysisIndex = this.Analyses.IndexOf(analysis);

         if (analysisIndex < 0)
         {
            throw new ArgumentException(NotInList, "analysis");
         }

         return this.RemoveCorrelationAnalysis(analysisIndex);
      }
      #endregion

      /// <summary>
      /// Retrieves the axis label for the given correlation analysis.
      /// </summary>
      /// <param name="analysisIndex">Index of the analysis in the <see cref="CorrelationAnalyses"/> collection to query.</param>
      /// <returns>Axis label for the analysis.</returns>
      internal string GetAnalysisAxisLabel(int analysisIndex)
      {
         var description = this.Analyses[analysisIndex].AxisLabel;
         if (!string.IsNullOrEmpty(description))
         {
            return description;
         }

         // A null label is turned into an empty string, so callers always get a non-null label.
         return string.Empty;
      }

      /// <summary>
      /// Accepts an <see cref="IPlotLayerVisitor"/> visiting object.
      /// </summary>
      /// <remarks>
      /// Implements double dispatch for traversing the plot layer hierarchy.  The method calls the <paramref name="visitor"/>"/> Visit method specialized for the <see cref="PlotType"/>" of this layer.
      /// </remarks>
      /// <param name="visitor">Visitor object.</param>
      public override void Accept(IPlotLayerVisitor visitor)
      {
         if (visitor == null)
         {
            throw new ArgumentNullException("visitor");
         }

         visitor.Visit(this);
      }

      #region Plot layer overrides and event handlers

      /// <summary>
      /// Called when the content of an entry in the legend changes.
      /// </summary>
      /// <param name="index">Index of the legend entry in the legend.</param>
      /// <param name="entry">An instance of the <see cref="LegendEntry"/> containing the series fill information.</param>
      protected override void UpdateLegendEntry(int index, LegendEntry entry)
      {
         var series = this.Series[index];
         entry.Fill = series.Stroke;
         entry.Label = series.Label;
         entry.Stroke = PlotBrushes.DefaultLineStroke;
         entry.StrokeThickness = 1;
         entry.Highlight = series.Highlight;
         // Validation runs only during export, or when both the compute engine and user interface
         // are visible; otherwise messages is null and no error is shown.
         var messages = this.IsExport || (this.IsComputeEngineVisible && this.IsUserInterfaceVisible) ? series.IsValid(this.Analyses, this.CorrelationStatistic) : null;
         entry.IsError = messages != null;
         // ToolTip is called on a possibly null sequence, so that extension method must accept
         // null.
         entry.ToolTip = messages.ToolTip();

         base.UpdateLegendEntry(index, entry);
      }

      /// <summary>
      /// Adjusts the calculated processed parameters so they display correctly on the plot.
      /// </summary>
      protected override void AdjustYAxisRange()
      {
         // The range starts at 0 and DefaultYAxisMaximum, so the axis always spans at least that
         // range and never shrinks below it.
         var minimum = 0.0;
         var maximum = DefaultYAxisMaximum;
         bool allNaN1 = true;
         bool allNaN2 = true;

         for (int seriesIndex = 0; seriesIndex < this.Series.Count; seriesIndex++)
         {
            // Retrieve the processed values for the series that have been normalized
            var data = CorrelationSeriesData.GetNormalizedData(this, seriesIndex);

            var seriesMinimum = data.Minimum;
            var seriesMaximum = data.Maximum;

            // The first non-NaN series value replaces the starting bound even when it is larger;
            // after that only smaller values replace it. With series minimums NaN, 3 and -2, the
            // result is -2.
            if ((allNaN1 && !double.IsNaN(seriesMinimum)) || (minimum > seriesMinimum))
            {
               minimum = seriesMinimum;
               allNaN1 = false;
            }

            // Same rule for the maximum: the first non-NaN value is taken, after that only larger
            // ones.
            if ((allNaN2 && !double.IsNaN(seriesMaximum)) || (maximum < seriesMaximum))
            {
               maximum = seriesMaximum;
               allNaN2 = false;
            }
         }

         this.SetSeriesAxisRange(minimum, maximum);
      }

      /// <summary>
      /// Sets the X-axis to the default values.
      /// </summary>
      protected override void SetDefaultYAxisRange()
      {
         var yAxis = this.YAxis;
         if (yAxis == null)
         {
            return;
         }

         // When auto scaling is on, the default range is 0 to DefaultYAxisMaximum; otherwise the
         // user scale limits are used.
         if (this.AutoScale)
         {
            yAxis.Line.WorldMin = 0.0;
            yAxis.Line.WorldMax = DefaultYAxisMaximum;
         }
         else
         {
            yAxis.Line.WorldMin = this.ScaleMinimum;
            yAxis.Line.WorldMax = this.ScaleMaximum;
         }
      }

      /// <summary>
      /// Draws the content of a <see cref="PlotSurface"/>.
      /// </summary>
      /// <param name="dc">The <see cref="DrawingContext"/> to draw on.</param>
      protected override void Draw(DrawingContext dc)
      {
         base.Draw(dc);

         // The visual is null until InitializeAxes has run, so drawing before that draws only the
         // base layer.
         if (this.Visual != null)
         {
            this.Visual.Draw(dc);
         }
      }

      /// <summary>
      /// Invoked when an unhandled <see cref="Mouse.MouseMoveEvent"/> attached event A occurs.
      /// </summary>
      /// <param name="e">The event data for the <see cref="Mouse.MouseMoveEvent"/>.</param>
      protected override void OnMouseMove(MouseEventArgs e)
      {
         bool isOpen = false;
         if (this.IsMouseOver)
         {
            Point position = e.GetPosition(this);
            // The closest series is looked up within the closest analysis; either index is -1 when
            // nothing is close enough, which keeps the tooltip closed.
            int analysisIndex = this.Visual.FindClosestAnalysis(position);
            int seriesIndex = this.Visual.FindClosestSeries(position, analysisIndex);

            isOpen = this.UpdateToolTipContent(position, analysisIndex, seriesIndex);
         }

         // The tooltip is closed explicitly on every move when the pointer is off the element or
         // not over a value.
         this.ToolTip.IsOpen = isOpen;

         base.OnMouseMove(e);
      }

      /// <summary>
      /// Invoked when an unhandled <see cref="UIElement.MouseLeaveEvent"/> routed event is raised on this element. Implement this method to add class handling for this event.
      /// </summary>
      /// <param name="e">The <see cref="MouseEventArgs"/> that contains the event data. The event data reports that the mouse pointer is no longer over the element.</param>
      protected override void OnMouseLeave(MouseEventArgs e)
      {
         this.ToolTip.IsOpen = false;

         base.OnMouseLeave(e);
      }

      /// <summary>
      /// Releases the unmanaged resources used by an instance of the <see cref="CorrelationPlot"/> class and optionally releases the managed resources.
      /// </summary>
      /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            // The collection handlers are removed before the series are disposed and cleared, so
            // clearing does not refresh the legend or statistics of a plot being disposed.
            this.Series.Changed -= this.SeriesCollectionChanged;

            this.Analyses.Changed -= this.AnalysesCollectionChanged;

            foreach (CorrelationSeries series in this.Series)
            {
               series.Dispose();
            }

            this.Series.Clear();
         }

         base.Dispose(disposing);
      }

      /// <summary>
      /// Updates the models in the compute engine.
      /// </summary>
      /// <returns>True if no errors were encountered; otherwise, false.</returns>
      public override bool UpdateComputeEngineDefinitions()
      {
         foreach (CorrelationSeries series in this.Series)
         {
            series.UpdateComputeEngineDefinitions();
         }

         return base.UpdateComputeEngineDefinitions();
      }

      /// <summary>
      /// Deletes the models from the compute engine.
      /// </summary>
      public override void DeleteComputeEngineDefinitions()
      {
         foreach (CorrelationSeries series in this.Series)
         {
            series.DeleteComputeEngineDefinitions();
         }

         base.DeleteComputeEngineDefinitions();
      }
      #endregion

      /// <summary>
      /// Called when the analysis axes changes.
      /// </summary>
      private void UpdateAnalysisAxis()
      {
         DiscreteValueAxis axis = this.XAxis;
         if (axis != null)
         {
            for (var analysisIndex = 0; analysisIndex < this.Analyses.Count; analysisIndex++)
            {
               this.UpdateAnalysisAxisValue(axis, analysisIndex);
            }

            // Remove values.
            while (this.Analyses.Count < axis.Line.DiscreteValues.Count)
            {
               axis.Line.RemoveDiscreteValue();
            }
         }
      }

      /// <summary>
      /// Update the axis value for an analysis.
      /// </summary>
      /// <param name="axis">X-axis.</param>
      /// <param name="analysisIndex">Index of the correlation analysis.</param>
      private void UpdateAnalysisAxisValue(DiscreteValueAxis axis, int analysisIndex)
      {
         string label = this.GetAnalysisAxisLabel(analysisIndex);
         // An analysis counts as an error when it is flagged as one or when its id does not name a
         // known analysis.
         bool isError = this.Analyses[analysisIndex].IsError || !ComputedPlot.IsAnalysis(this.Analyses[analysisIndex].AnalysisId);
         // Existing axis entries are updated in place, and a new entry is appended only when the
         // index is past the end.
         if (analysisIndex < axis.Line.DiscreteValues.Count)
         {
            axis.Line.DiscreteValues[analysisIndex].Value = label;
            axis.Line.DiscreteValues[analysisIndex].IsError = isError;
         }
         else
         {
            axis.Line.AddDiscreteValue(label, isError);
         }
      }

      /// <summary>
      /// Updates the grid.
      /// </summary>
      private void UpdateGrid()
      {
         if (this.Visual != null)
         {
            this.Visual.UpdateGrid();
         }
      }

      /// <summary>
      /// Update the statistics table column definitions.
      /// </summary>
      private void UpdateStatisticsColumns()
      {
         if (this.StatisticsPlot != null)
         {
            this.StatisticsPlot.InitializePlot();
         }
      }

      /// <summary>
      /// Sets the range of the Y-axis of the series.
      /// </summary>
      /// <param name="minimum">Axis minimum value.</param>
      /// <param name="maximum">Axis maximum value.</param>
      private void SetSeriesAxisRange(double minimum, double maximum)
      {
         LinearAxis yAxis = this.YAxis;
         if (yAxis != null)
         {
            if (!this.AutoScale)
            {
               yAxis.Line.WorldMin = this.ScaleMinimum;
               yAxis.Line.WorldMax = this.ScaleMaximum;
            }
            else
            {
               // Calculate_axes range adding margin
               if (minimum > 0)
               {
                  minimum = 0;
               }

               if (maximum < 0)
               {
                  maximum = 0;
               }

               // When minimum and maximum coincide, which after zero-clamping means all data is
               // zero, the base class picks the range.
               if (DoubleUtilities.AreClose(maximum, minimum))
               {
                  // Handle the same max/min case
                  base.AdjustYAxisRange();
               }
               else
               {
                  var previousMinimum = yAxis.Line.WorldMin;
                  var previousMaximum = yAxis.Line.WorldMax;

                  if (maximum > 0)
                  {
                     // The maximum is rescaled only when it is new or exceeded, when the margin is
                     // over 1.5, or when the data has dropped well below the old maximum. With
                     // margin 1.2, the old maximum 120 is kept until the data maximum falls below
                     // 120*0.8/1.2=80; then it becomes max*1.2.
                     if (double.IsNaN(previousMaximum) || (maximum > previousMaximum) || (this.ScaleMargin > 1.5) || (maximum < (previousMaximum * (2 - this.ScaleMargin) / this.ScaleMargin)))
                     {
                        previousMaximum = maximum * this.ScaleMargin;
                     }
                  }
                  else
                  {
                     previousMaximum = 0;
                  }

                  if (minimum < 0)
                  {
                     // Mirrors the maximum rule for negative minimums, so small changes in the
                     // data leave the axis steady instead of rescaling on each update.
                     if (double.IsNaN(previousMinimum) || (minimum < previousMinimum) || (this.ScaleMargin > 1.5) || (minimum > (previousMinimum * (2 - this.ScaleMargin) / this.ScaleMargin)))
                     {
                        previousMinimum = minimum * this.ScaleMargin;
                     }
                  }
                  else
                  {
                     previousMinimum = 0;
                  }

                  yAxis.Line.WorldMin = previousMinimum;
                  yAxis.Line.WorldMax = previousMaximum;
                  // Places the large tick at zero, so the tick marks line up with the zero
                  // baseline.
                  yAxis.Line.LargeTickValue = 0.0;
               }
            }
         }
      }

      /// <summary>
      /// Initializes the tool tip for the plot.
      /// </summary>
      private void InitializeToolTip()
      {
         this.ToolTip = new ToolTip();
         // Automatic tooltip service is disabled; the tooltip is opened and positioned by hand in
         // the mouse handlers.
         ToolTipService.SetIsEnabled(this, false);
         this.ToolTip.Placement = PlacementMode.Relative;
         this.ToolTip.PlacementTarget = this;
      }

      /// <summary>
      /// Updates the tool tip content with the correlation series data displayed at <paramref name="position"/>.
      /// </summary>
      /// <param name="position">Position of the tool tip.</param>
      /// <param name="analysisIndex">Closest analysis index.  -1 if none is close enough.</param>
      /// <param name="seriesIndex">Closest series index.  -1 if none is close enough.</param>
      /// <returns>True if the tool tip is open; otherwise, false.</returns>
      private bool UpdateToolTipContent(Point position, int analysisIndex, int seriesIndex)
      {
         if ((analysisIndex < 0) || (seriesIndex < 0))
         {
            return false;
         }

         var previousToolTip = this.ToolTip.Content as string;
         var toolTip = this.GetToolTipContent(analysisIndex, seriesIndex);
         // The tooltip is remeasured only when the text changes, so it resizes to new content
         // without relayout on every mouse move.
         if (previousToolTip != toolTip)
         {
            this.ToolTip.Content = toolTip;

            // Show the tool tip.
            this.ToolTip.InvalidateMeasure();
            this.ToolTip.InvalidateArrange();
            this.ToolTip.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
         }

         // The tooltip is offset from the pointer by ClickSlop in both directions, so it does not
         // sit directly under the cursor.
         this.ToolTip.HorizontalOffset = position.X + ClickSlop;
         this.ToolTip.VerticalOffset = position.Y + ClickSlop;

         return true;
      }

      /// <summary>
      /// Returns the tool tip content with the correlation series data displayed at <paramref name="position"/>.
      /// </summary>
      /// <param name="analysisIndex">Index of the correlation analysis.</param>
      /// <param name="seriesIndex">Index of the correlation series.</param>
      /// <returns>Tool tip for the correlation series for the column centered at <paramref name="position"/>.</returns>
      private string GetToolTipContent(int analysisIndex, int seriesIndex)
      {
         // Uses the axis label, which is empty when the analysis has no label.
         var analysisLabel = this.XAxis.Line.DiscreteValues[analysisIndex].Value;
         var seriesLabel = this.Series[seriesIndex].Label;
         var valueText = CorrelationSeriesData.GetNormalizedData(this, seriesIndex).GetToolTipValue(analysisIndex);

         // Concatenate the text.
         return string.Format(CultureInfo.CurrentCulture, "{0}{1}{2}{3}{4}", analysisLabel, Environment.NewLine, seriesLabel, Environment.NewLine, valueText);
      }

      /// <summary>
      /// Formats the data value as a string given the overall statistic.
      /// </summary>
      /// <param name="value">Value to format.</param>
      /// <param name="isNormalized">If true, statistic is normalized either as a fraction or as a number proportional to the count; otherwise, false.</param>
      /// <returns>Value formatted as a string.</returns>
      internal string FormatDataValue(object value, bool isNormalized)
      {
         switch (this.CorrelationStatistic)
         {
         case CorrelationStatistic.Count:
            // Normalized counts are fractions and raw counts are whole numbers, so they take
            // different formats.
            if (isNormalized)
            {
               return this.StatisticsPlot.FormatFractionalNumber(value, false);
            }
            else
            {
               return this.StatisticsPlot.FormatWholeNumber(value, false);
            }

         case CorrelationStatistic.Frequency:
         case CorrelationStatistic.Percentage:
            return this.StatisticsPlot.FormatPercentValue(value, false);

         default:
            return this.StatisticsPlot.FormatFractionalNumber(value, false);
         }
      }

      /// <summary>
      /// Called when the <see cref="Series"/> are changed.
      /// </summary>
      /// <param name="sender">Event arguments.</param>
      /// <param name="e">Always null.</param>
      private void SeriesCollectionChanged(object sender, EventArgs e)
      {
         this.UpdateLegend();
         this.Invalidate();
         this.UpdateStatisticsColumns();

         this.OnChanged();
      }

      /// <summary>
      /// Called when the <see cref="Analyses"/> are changed.
      /// </summary>
      /// <param name="sender">Event arguments.</param>
      /// <param name="e">Always null.</param>
      private void AnalysesCollectionChanged(object sender, EventArgs e)
      {
         this.UpdateAnalysisAxis();
         this.UpdateGrid();
         this.Invalidate();

         this.OnChanged();
      }

      /// <summary>
      /// Called when one of the correlation series changes.
      /// </summary>
      /// <param name="sender">The correlation series that changed.</param>
      /// <param name="e">Event arguments.</param>
      private void CorrelationSeriesChanged(object sender, EventArgs e)
      {
         var series = sender as CorrelationSeries;
         if (series == null)
         {
            return;
         }

         int seriesIndex = this.Series.IndexOf(series);
         if (seriesIndex < 0)
         {
            return;
         }

         // Only the changed series legend entry is refreshed; a series no longer in the collection
         // is ignored.
         this.UpdateLegendEntry(seriesIndex);
         this.Invalidate();
         this.UpdateStatisticsColumns();

         this.OnChanged();
      }

      /// <summary>
      /// Called when one of the correlation analyses changes.
      /// </summary>
      /// <param name="sender">The correlation series analyses.</param>
      /// <param name="e">Event arguments.</param>
      private void CorrelationAnalysisChanged(object sender, EventArgs e)
      {
         var analysis = sender as CorrelationAnalysis;
         if (analysis == null)
         {
            return;
         }

         int analysisIndex = this.Analyses.IndexOf(analysis);
         if (analysisIndex < 0)
         {
            return;
         }

         var xAxis = this.XAxis;
         if (xAxis != null)
         {
            // Only the changed analysis axis entry is refreshed; the grid and the other entries
            // are left as they are.
            this.UpdateAnalysisAxisValue(xAxis, analysisIndex);
         }

         this.Invalidate();

         this.OnChanged();
      }
   }
}
