/*
 * Handles a click on a plot title by offering a menu of the protocol's data sets when the
 * presenter's protocol is composite, then executes a SelectDataSetAction on the active sheet when
 * a different data set is chosen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    internal class DataSetMenuInteractionTool : PlotInteractionTool
    {
        public DataSetMenuInteractionTool(PlotSheetItemView view)
            : base(view)
        {
        }

        public override void OnPlotTitleHit(HitTitleRoutedEventArgs e)
        {
            var protocol = this.View.Presenter.Protocol;
            var item = this.View.Presenter.Node.Item as IDisplaysEvents; 
            if (View.Presenter.IsCompositeProtocol)
            {
                var menu = new DataSetSelectionMenu();
                var dataSets = new List<DataSetRef>();
                foreach (var dataSet in protocol.DataSetRefs)
                {
                    dataSets.Add(dataSet);
                }
                menu.DataSets = dataSets;
                // The item's current data set is checked in the menu, so the node's item must
                // implement IDisplaysEvents.
                menu.SelectedDataSet = item.DataSetRef;
                menu.DataSetChanged = DataSetSelectionChanged;
                menu.Display(this.View.PlotDisplay.PlotSurface.Title, PlacementMode.Top);
            }
        }

        private void DataSetSelectionChanged(DataSetRef dsRef)
        {
            // A null choice is ignored; otherwise the action carries the chosen data set's index.
            if(dsRef != null)
                View.Model.Execute(new SelectDataSetAction(SheetItemSelection.FromActiveSheet(View.Model), dsRef.Index));
        }
    }
}
