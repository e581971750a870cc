namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// A scatter plot.
    /// </summary>
    [RegisterPlotType]
    public class ScatterPlot : ImageParameterPlot
    {
        /// <summary>
        /// Register the plot type, pass the construct (creation) function
        /// of class.
        /// </summary>
        internal static new void RegisterPlotType()
        {
            // Registration maps PlotType.Scatter to the factory function, so the factory can build
            // this plot from the type alone.
            PlotFactory.RegisterPlotType(
                PlotType.Scatter,
                new PlotConstructor(ConstructScatterPlot)
                );
        }

        /// <summary>
        /// Construct function, to add a scatter plot into plot surface.
        /// </summary>
        /// <param name="plotSurface">The plot surface.</param>
        private static void ConstructScatterPlot(PlotSurface plotSurface)
        {
            ConstructPlot(plotSurface, new ScatterPlot());
        }

        /// <summary>
        /// Add x-y axes to scatter plot.
        /// </summary>
        internal override void InitializeAxes()
        {
            // The base axes are set up first, and the second axis pair is added on top of them.
            base.InitializeAxes();

            // add x-axis (X2) to scatter plot
            Parent.XAxis2 = new SimpleLabeledAxis();
            // add y-axis (Y2) to scatter plot
            Parent.YAxis2 = new SimpleLabeledAxis();

            // update both parameter axes
            UpdateParameterAxis(0);
            // Both parameter axes are refreshed only after the X2 and Y2 axes exist, since the two
            // axis parameters appended in the constructor describe the x and y pair.
            UpdateParameterAxis(1);
            // remove legend
            Legend = null;
        }

        /// <summary>
        /// Constructor. Add a pair of axis to scatter plot.
        /// </summary>
        public ScatterPlot()
        {
            // create a plot axis for scatter plot 
            AppendAxisParameter(new AxisParameter());
            // Exactly two axis parameters are appended, giving indices 0 and 1, which the axis
            // refresh in InitializeAxes relies on.
            AppendAxisParameter(new AxisParameter());
        }

        /// <summary>
        /// Draws the plot by invalidating its indicator layer.
        /// </summary>
        /// <param name="dc">
        /// The DrawingContext of the rendering surface.</param>
        protected override void Draw(System.Windows.Media.DrawingContext dc)
        {
            // invalidate parameter indicator layer of scatter plot
            IndicatorLayer.InvalidateVisual();
        }

        /// <summary>
        /// Enables the implementation of visitor-style traversal over a plot 
        /// layer hierarchy. When invoked, this method should call Visitor.Visit().
        /// </summary>
        /// <param name="visitor">The plot layer visitor.</param>
        public override void Accept(IPlotLayerVisitor visitor)
        {
            // A null visitor throws at once instead of failing later inside the traversal.
            if (visitor == null)
            {
                throw new System.ArgumentNullException("visitor");
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Gets plot type (overriden).
        /// </summary>
        /// <value>PlotType.Scatter.</value>
        public override PlotType PlotType
        {
            get { return PlotType.Scatter; }
        }

        /// <summary>
        /// Sets definitions common for all plots in order for compute engine to update its plots.
        /// </summary>
        /// <returns>True on success, false otherwise.</returns>
        public override bool UpdateComputeEngineDefinitions()
        {
            // If the base definitions fail, the colour mode and colour event are not sent and
            // false is returned, so the compute engine never receives a partial scatter
            // definition.
            if (!base.UpdateComputeEngineDefinitions())
            {
                return false;
            }

            // associated with a plot color mode
            UpdateComputeEnginePlotColorMode();
            // refresh a color event
            UpdateComputeEngineColorEvent();

            return true;
        }

        /// <summary>
        /// Creates the plot definition needed to pass to compute engine interface.
        /// </summary>
        internal override void CreateComputeEnginePlotDefinition()
        {
            // The image requested from the compute engine is limited to MaxImageSize.
            CreateComputeEnginePlotDefinition(
                Compute.ComputeEnginePlotType.PlotType_Scatter,
                MaxImageSize);
        }

        /// <summary>
        /// Called when ComputeEngine.GetDataCompleted is raised.
        /// Updates this scatter plot with the data provided by compute engine.
        /// </summary>
        /// <param name="e">The <see
        /// cref="SELRODEX.Kaluza.Compute.ComputeEngineGetDataCompletedEventArgs"/> instance
        /// containing the event data.</param>
        public override void OnComputeEngineGetDataCompleted(
            Compute.ComputeEngineGetDataCompletedEventArgs e)
        {
            // set height map for scatter plot
            DataMapWithHeight = e.GetDataHeight();
            // set the size of the data
            Size = e.Size;

            // The height map and size are set before the base handler runs so it works on this
            // reply's data rather than the previous one; auto gate points are updated only after
            // the base handler has finished.
            base.OnComputeEngineGetDataCompleted(e);

            // update two-parameter auto gate points
            UpdateAutoGatePointInPlot();
        }
    }
}
