/*
 * Builds, on each read, the list of gates that a single selected plot offers for event coloring,
 * and marks which of them are switched off. Setting CurrentState raises a change notice for
 * EnabledGates, so bound views read that property again. Each read rebuilds a fresh collection
 * from the model rather than returning a cached one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    internal class ColoringPageVM : BaseViewModel
    {
        private SelectionState _CurrentState;

        public SelectionState CurrentState
        {
            get { return _CurrentState; }
            set
            {
                // Only a different state raises the notice; assigning the same instance again does
                // not, so views are not refreshed in that case.
                if (_CurrentState != value)
                {
                    _CurrentState = value;
                    OnPropertyChanged("EnabledGates");
                }
            }
        }

        public ColoringPageVM(SelectionState currentState)
        {
            CurrentState = currentState;
        }

        /// <summary>
        /// Returns an empty collection unless the state is non-null, exactly one sheet item is
        /// selected, and that item is a PlotSheetItem. Gates are walked from the last one returned
        /// by GetGatesIn to the first, so they appear in reverse order, and gates without
        /// IsColorEnabled are skipped.
        /// </summary>
        private ObservableCollection<ColorEventGate> RefreshEnabledGates()
        {
            ObservableCollection<ColorEventGate> gates = new ObservableCollection<ColorEventGate>();
            if (CurrentState != null && CurrentState.SheetItems.Count == 1)
            {
                SheetItem item = CurrentState.SheetItems[0].Item;
                if (item is PlotSheetItem)
                {
                    PlotSheetItem plotItem = item as PlotSheetItem;
                    DataSetRef dataSetRef = plotItem.DataSetRef;
                    List<Gate> gatesIn = plotItem.Protocol.Gates.GetGatesIn(dataSetRef).ToList();
                    for (int index = gatesIn.Count - 1; index >= 0; index--)
                    {
                        Gate gate = gatesIn[index];
                        if (gate.IsColorEnabled)
                        {
                            ColorEventGate colorGate = new ColorEventGate(gate);
                            // A name in the plot's disabled list switches the gate off first.
                            // Otherwise, histogram and scatter plots also switch it off when their
                            // ColorEventList holds the gate's name while ColorEventEnabled is set.
                            // Other plot kinds only check the disabled list.
                            if (plotItem.ColorEventDisabledGateList.Contains(colorGate.Name))
                            {
                                colorGate.IsColorEventEnabled = false;
                            }
                            else if (plotItem is HistogramPlotSheetItem)
                            {
                                HistogramPlotSheetItem histogramItem = plotItem as HistogramPlotSheetItem;
                                if (histogramItem.ColorEventList.Find(gate.Name) != null && histogramItem.ColorEventEnabled)
                                {
                                    colorGate.IsColorEventEnabled = false;
                                }
                            }
                            else if (plotItem is ScatterPlotSheetItem)
                            {
                                ScatterPlotSheetItem scatterItem = plotItem as ScatterPlotSheetItem;
                                if (scatterItem.ColorEventList.Find(gate.Name) != null && scatterItem.ColorEventEnabled)
                                {
                                    colorGate.IsColorEventEnabled = false;
                                }
                            }
                            gates.Add(colorGate);
                        }
                    }
                }
            }
            return gates;
        }

        /// <summary>
        /// Every read returns a new collection, so items a view already holds do not follow later
        /// model changes.
        /// </summary>
        public ObservableCollection<ColorEventGate> EnabledGates
        {
            get { return RefreshEnabledGates(); }
        }
    }
}
