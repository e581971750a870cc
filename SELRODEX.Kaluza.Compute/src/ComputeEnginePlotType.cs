namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The kinds of plot the compute engine fills. The second names are those some callers use
    /// for the same plot.
    /// </summary>
    public enum ComputeEnginePlotType
    {
        ScatterPlot,
        DensityPlot,
        Histogram,
        TreePlot,
        RadarPlot,

        PlotType_Scatter = ScatterPlot,
        Ungated2D = ScatterPlot,
        Density = DensityPlot,
        Tree = TreePlot,
        Radar = RadarPlot,
    }
}
