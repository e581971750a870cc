using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.Plugin.UIService
{
    /// <summary>
    /// Plugin PlotSurface service.
    /// </summary>
    internal class PlotViewService : BasePluginService
    {
        /// <summary>
        /// Exposes plot drawing and plot queries to plugins through a sheet item view.
        /// </summary>
        public PlotViewService(PluginServiceManager host)
            : base(host)
        {
        }

        private PlotSurface GetPlotSurface(PlotSheetItemView sheetItemView)
        {
            return sheetItemView.PlotDisplay.PlotSurface;
        }
        
        private GraphLayer GetPlotGraphLayer(PlotSurface plotSurface)
        {
            return plotSurface.GraphLayer ;
           
        }
         
        /// <summary>
        /// Adds the adornment curve to plot.
        /// </summary>
        /// <param name="sheetItemView">The sheet item view.</param>
        /// <param name="points">The points.</param>
        /// <param name="pen">The pen.</param>
        public void DrawGraphLayer(PlotSheetItemView sheetItemView, Point[] points, Pen pen)
        {
            // The curve is shown through the plot surface's single graph layer, so each call
            // replaces the curve drawn before it.
            PlotSurface plotSurface = GetPlotSurface(sheetItemView);
            GraphLayer graphLayer = plotSurface.GraphLayer;               
            graphLayer.pen = pen;
            graphLayer.Points = points;
            // Setting the points alone does not make the curve appear: the ShowGraph flag must be
            // set, and the display must be invalidated so it redraws.
            plotSurface.ShowGraph = true;
            sheetItemView.PlotDisplay.Invalidate();
        }

        /// <summary>
        /// Clears the adornment curved.
        /// </summary>
        /// <param name="sheetItemView">The sheet item view.</param>
        public void ClearGraphLayer(PlotSheetItemView sheetItemView)
        {
            PlotSurface plotSurface = GetPlotSurface(sheetItemView);
            GraphLayer graphLayer = plotSurface.GraphLayer;
            // Clears the points and hides the graph layer, then invalidates so the curve
            // disappears right away instead of at the next unrelated redraw.
            graphLayer.Points = null;
            plotSurface.ShowGraph = false ;
            sheetItemView.PlotDisplay.Invalidate();            
        }
        /// <summary>
        /// Gets the plot layout.
        /// </summary>
        /// <param name="sheetItemView">The sheet item view.</param>
        /// <returns></returns>
        public PlotSurfaceLayout GetPlotLayout(PlotSheetItemView sheetItemView)
        {
            return sheetItemView.PlotDisplay.PlotSurface.GetLayout();
        }

        /// <summary>
        /// Gets the gate layer.
        /// </summary>
        /// <param name="sheetItemView">The sheet item view.</param>
        /// <returns></returns>
        public GateLayer GetGateLayer(PlotSheetItemView sheetItemView)
        {
            var plotSurface = this.GetPlotSurface(sheetItemView);
            // Returns null when the view has no plot surface, unlike the drawing methods, which
            // use the surface without checking it.
            return plotSurface != null ? plotSurface.GateLayer : null;
        }
    }
}
