using selrodex = SELRODEX.Kaluza.Core;
using kzm = SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plugin
{
    /// <summary>
    /// This class serves the plugin interface to the Plot Service of Kaluza
    /// </summary>
    class PlotService : BasePluginService
    {
        /// <summary>
        /// Create the Plot Service instance using the plguin service manager 
        /// </summary>
        /// <param name="host">Kaluza plugin service manager</param>
        public PlotService(PluginServiceManager host): base(host)
        {
        }
        
        #region Add new plot 
        
        /// <summary>
        /// Plot an HistogramPlot
        /// </summary>
        /// <param name="paramName">The measurement to be plotted on X-axis</param>
        /// <param name="scale">Plot axis scale</param>
        public Kaluza.UI.Sheet.SheetItemSelection AddHistogramPlot(string paramName, selrodex.Scale scale)
        {
            var wle = this.Host.CurrentWorkListEntry;
            var sheet = this.Host.CurrentSelectedSheet;
            // The host model is cast to AnalysisModel; if it is another type, model is null and
            // Execute fails.
            var model = this.Host.Model as SELRODEX.Kaluza.Model.AnalysisModel;
            var selection = 
                new Kaluza.UI.Sheet.SheetSelection(
                wle.UniqueId,sheet.ID,Kaluza.UI.Common.RibbonTabType.Plot
                );
            var action =
                new Kaluza.UI.Sheet.Actions.AddNewSheetItemAction(
                Kaluza.UI.Common.Actions.SheetItemType.Histogram,
                selection,false
                );

            // The histogram is added to the sheet before any axis is set, so the axis action below
            // must come after this call to have a plot to act on.
            model.Execute(action);
            
            // The selection is read back from the active sheet after the add action, so it holds
            // the newly added plot and can be returned to the caller.
            Kaluza.UI.Sheet.SheetItemSelection sitems = 
                Kaluza.UI.Sheet.SheetItemSelection.FromActiveSheet(model);

            // The indexer is used with the given measurement name; the value itself is not used
            // afterwards.
            var param = wle.Protocol.Measurements[paramName];

            model.Execute(
                new Kaluza.UI.Sheet.Actions.SetAxisParameterAction(
                    sitems, 
                    Kaluza.UI.Sheet.BivariateAxis.X, 
                    paramName, scale)
                    );
            return sitems;
            
        }
        
        #endregion
    }
}
