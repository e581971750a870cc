/*
 * Controls whether the gate panel and the gate list box are shown, and supplies the gates of the
 * current selection. Setting CurrentState recomputes GatePanelVisible and raises a change notice
 * for GatesList. A bound view then reads GatesList again, and its getter builds a new collection.
 * As a side effect, that getter also sets GatesListBoxVisibility, so the list box visibility
 * follows each read of GatesList rather than the state change itself.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    class StatisticsPageVM : BaseViewModel
    {
        public SelectionState CurrentState
        {
            get { return _CurrentState; }
            // Only a different value triggers the refresh. Assigning the same state again leaves
            // both visibilities and the list as they are.
            set
            {
                if (_CurrentState != value)
                {
                    _CurrentState = value;
                    RefreshGatePanelVisibility();
                    // GatesList has no backing field. Raising this notice is what makes the view
                    // call its getter, which rebuilds the list.
                    OnPropertyChanged("GatesList");
                }
            }
        }

        private SelectionState _CurrentState;

        public StatisticsPageVM(SelectionState currentState)
        {
            CurrentState = currentState;
        }

        public Visibility GatePanelVisible
        {
            get { return _GatePanelVisible; }
            set
            {
                if (_GatePanelVisible != value)
                {
                    _GatePanelVisible = value;
                    OnPropertyChanged("GatePanelVisible");
                }
            }
        }

        private Visibility _GatePanelVisible;

        public Visibility GatesListBoxVisibility
        {
            get { return _GatesListBoxVisibility; }
            set
            {
                if (_GatesListBoxVisibility != value)
                {
                    _GatesListBoxVisibility = value;
                    OnPropertyChanged("GatesListBoxVisibility");
                }
            }
        }

        private Visibility _GatesListBoxVisibility;

        /// <summary>
        /// The panel is shown only when the selection is non-empty and every selected item is an
        /// overlay, scatter or histogram item. For example, a scatter plot selected together with
        /// any other item type collapses it.
        /// </summary>
        private void RefreshGatePanelVisibility()
        {
            if (CurrentState == null || CurrentState.SheetItems.Count == 0)
            {
                GatePanelVisible = Visibility.Collapsed;
                return;
            }

            foreach (var item in CurrentState.SheetItems)
            {
                SheetItem sheetitem = item.Item;
                // The first item of any other type collapses the panel and ends the loop, so
                // Visible is reached only after all items pass.
                if (!(sheetitem is OverlaySheetItem) && !(sheetitem is ScatterPlotSheetItem) && !(sheetitem is HistogramPlotSheetItem))
                {
                    GatePanelVisible = Visibility.Collapsed;
                    return;
                }
            }
            GatePanelVisible = Visibility.Visible;
        }

        /// <summary>
        /// Builds a new collection on each call. Gates come only when exactly one item is selected,
        /// so two selected items give an empty list and a collapsed list box.
        /// </summary>
        ObservableCollection<IFiltableGate> RefreshGatesList()
        {
            ObservableCollection<IFiltableGate> list = new ObservableCollection<IFiltableGate>();
            if(CurrentState != null && CurrentState.SheetItems.Count == 1)
            {
                SheetItem item = CurrentState.SheetItems[0].Item;
                List<IFiltableGate> gates = new List<IFiltableGate>();

                // The overlay test runs first, so an item matching both types is read through its
                // overlay markers.
                if (item is OverlaySheetItem)
                {
                    OverlaySheetItem sheetItem = item as OverlaySheetItem;
                    gates = sheetItem.GetOverlayMarkers();
                }
                else if (item is PlotSheetItem)
                {
                    PlotSheetItem sheetItem = item as PlotSheetItem;
                    gates = sheetItem.GetGates();
                }
                foreach (IFiltableGate gate in gates)
                {
                    list.Add(gate);
                }
            }

            // Updating the list box visibility here ties it to each read of GatesList.
            if(list.Count > 0)
            {
                GatesListBoxVisibility = Visibility.Visible;
            }
            else
            {
                GatesListBoxVisibility = Visibility.Collapsed;
            }
  
            return list;
        }

        /// <summary>
        /// Every read returns a new instance, so a holder of an earlier collection does not see
        /// later gates until GatesList is notified again.
        /// </summary>
        public ObservableCollection<IFiltableGate> GatesList 
        { 
            get{ return RefreshGatesList();} 
        }

    }
}
