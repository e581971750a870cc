/*
 * Presents a worklist entry's data sets, and the gates of the focused data set, on the color
 * precedence pane, and turns pane edits into model actions. LoadFromModel rebuilds or refreshes
 * the ColorPrecedenceDataSet list from the selected entry. It then copies the focused data set's
 * enabled and disabled gates into two plain lists and has the two UpdateableCollection wrappers
 * that the view binds to update from those lists. Gate edits (toggling, renaming, moving,
 * recoloring, deleting) never touch these lists directly; each builds a GateSelection for the
 * selected worklist entry and the current data set index and passes an action to Model.Execute.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System.Collections;
using System.Windows.Media;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Presenter class to control display of color precedence
    /// </summary>
    public class ColorPrecedencePresenter : AttributesPresenter
    {
        /// <summary>
        /// Gets the view that is being presented
        /// </summary>
        public new ColorPrecedenceView View { get { return (ColorPrecedenceView)base.View; } }

        /// <summary>
        /// Gets the collection of data sets displayed on the color view pane. If the selected entry is a specimen, this will contain a single data set
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ColorPrecedenceDataSet> DataSets { get { return _DataSets; } }
        #region 21CFR
        /// <summary>
        /// Holds one entry per child when the selected entry is a container, otherwise exactly one;
        /// only the entry at CurrentDataSetIndex is built with its gate collections loaded.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ColorPrecedenceDataSet> _DataSets = new ObservableCollection<ColorPrecedenceDataSet>();
        #endregion //21CFR

        #region AttributesPresenter implementation

        /// <summary>
        /// Gets a list of datasets
        /// </summary>
        public override IList GenericDataSets { get { return _DataSets; } }

        /// <summary>
        /// Re-populates the datatsets and gates collections
        /// </summary>
        protected override void LoadFromModel()
        {
            // The wrappers are created with a null source, so the first load binds each one to its
            // backing list.
            if (_UpdateableDisabledGates.SourceCollection == null)
                _UpdateableDisabledGates.SourceCollection = _DisabledGates;
            if (_UpdateableEnabledGates.SourceCollection == null)
                _UpdateableEnabledGates.SourceCollection = _EnabledGates;

            // Without an operable selection everything is emptied and pushed to the view before
            // SelectedEntry is ever dereferenced.
            if (!CanOperate)
            {
                _DataSets.Clear();
                _EnabledGates.Clear();
                _DisabledGates.Clear();
                _UpdateableDisabledGates.Update();
                _UpdateableEnabledGates.Update();
                return;
            }

            // For example, a container with 3 children gives 3 data sets, while a single specimen
            // gives 1.
            int entryCount = IsContainer ? SelectedEntry.Children.Count : 1;
            // A count change forces a rebuild; otherwise fresh data sets are copied into the
            // existing instances so bound items stay the same objects, and non-focused ones end up
            // with null gate collections through CopyFrom.
            if (entryCount != _DataSets.Count)
            {
                _DataSets.Clear();
                if (!IsContainer)
                    _DataSets.Add(new ColorPrecedenceDataSet(SelectedEntry, 0, true));
                else
                {
                    for (int i = 0; i < SelectedEntry.Children.Count; ++i)
                        _DataSets.Add(new ColorPrecedenceDataSet(SelectedEntry, i, i == CurrentDataSetIndex));
                }
            }
            else
            {
                for (int i = 0; i < _DataSets.Count; ++i)
                    _DataSets[i].CopyFrom(new ColorPrecedenceDataSet(SelectedEntry, i, i == CurrentDataSetIndex));
            }

            // The backing lists must be refilled before the wrappers update, or the view would
            // sync against stale gates.
            UpdateGates();
            _UpdateableDisabledGates.Update();
            _UpdateableEnabledGates.Update();

            // These properties are computed from the model, so they are announced explicitly after
            // each load.
            OnPropertyChanged("DefaultEventColor");
            OnPropertyChanged("CurrentDataSetIndex");
            OnPropertyChanged("HasSheets");
        }
        #endregion //AttributesPresenter implementation

        /// <summary>
        /// Gets the gate template for the data set that has focus
        /// </summary>
        private DataSetRef CurrentDataSetRef 
        { 
            get 
            {
                // A focus index of -1 means no data set has focus, so there is no reference to
                // look up.
                if (!CanOperate || CurrentDataSetIndex == -1)
                    return null;
                else
                    return SelectedEntry.Protocol.DataSetRefs.Find(CurrentDataSetIndex); 
            } 
        }

        /// <summary>
        /// Two gates match when IsEqualTo holds, and two nulls also match; a replaced item is
        /// updated in place through CopyFrom rather than swapped for a new object.
        /// </summary>
        private UpdateableCollection<ObservableGate> _UpdateableEnabledGates = new UpdateableCollection<ObservableGate>(null,
        (left, right) => { if (left != null) return left.IsEqualTo(right); if (right != null) return right.IsEqualTo(left); return true; },
            new Replace<ObservableGate, ObservableGate>((collection, index, newItem) => collection[index].CopyFrom(newItem)));

        /// <summary>
        /// Gets the list of enabled gates on the color precedence view pane for the current data set, from top to bottom
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ObservableGate> EnabledGates { get { return _UpdateableEnabledGates; } }

        /// <summary>
        /// Checks CanOperate first so the protocol is read only when an entry is selected.
        /// </summary>
        internal bool HasSheets { get { return CanOperate && SelectedEntry.Protocol.Sheets.Count > 0; } }

        private UpdateableCollection<ObservableGate> _UpdateableDisabledGates = new UpdateableCollection<ObservableGate>(null,
            (left, right) => { if (left != null) return left.IsEqualTo(right); if (right != null) return right.IsEqualTo(left); return true; });

        /// <summary>
        /// Gets the list of disabled gates for the current data set, from top to bottom
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ObservableGate> DisabledGates { get { return _UpdateableDisabledGates; } }

        /// <summary>
        /// Gets the default event color
        /// </summary>
        public ColorPattern DefaultEventColor
        {
            get
            {
                // With no operable selection the view receives the default ColorPattern instead of
                // reading the protocol.
                if (!CanOperate) return default(ColorPattern);
                return SelectedEntry.Protocol.DefaultEventColor;
            }
        }

        private void UpdateGates()
        {
            // With no focused data set both lists are emptied.
            if (CurrentDataSetIndex == -1)
            {
                _EnabledGates.Clear();
                _DisabledGates.Clear();
                return;
            }
            // Relies on LoadFromModel having built the data set at this index with loadGates true,
            // which is what makes its gate collections non-null.
            ColorPrecedenceDataSet currentDataSet = _DataSets[CurrentDataSetIndex];
            UpdateGates(currentDataSet.EnabledGates, _EnabledGates);
            UpdateGates(currentDataSet.DisabledGates, _DisabledGates);
        }

        /// <summary>
        /// Clears and refills in source order, which is the reverse of the protocol's gate order as
        /// built by ColorPrecedenceDataSet.
        /// </summary>
        private static void UpdateGates(IEnumerable<ObservableGate> source, ICollection<ObservableGate> target)
        {
            target.Clear();
            foreach (ObservableGate x in source)
                target.Add(x);
        }

        public bool ChangeEnabledState(Collection<string> gateNames)
        {
            // Returns false for a null or empty selection, with no action executed.
            if (gateNames == null || gateNames.Count == 0)
                return false;
            // The direction comes from the first name only: for names A and B where A is enabled
            // and B is disabled, both are set to disabled.
            bool isEnabled = EnabledGates.Any(G => G.Name == gateNames[0]);
            GateSelection selection = new GateSelection(this, Model.Worklist.SelectedEntryIndex, CurrentDataSetIndex, gateNames);
            SetIsColorEnabledAction action = new SetIsColorEnabledAction(selection, !isEnabled);
            Model.Execute(action);
            return true;
        }

        internal bool ValidateGateName(ObservableGate gate, string name)
        {
            // Gate.IsValidName returns non-null for an unusable name, which rejects it here.
            if (gate == null)
                return false;
            if (Gate.IsValidName(name) != null)
                return false;
            // The name must be unique across both lists, except against the gate being renamed, so
            // changing only its letter case passes this check.
            foreach (ObservableGate other in EnabledGates.Concat(DisabledGates))
                if (other != gate && Gate.NameComparer.Equals(other.Name, name))
                    return false;
            return true;
        }

        internal bool GateNameLostFocus(ObservableGate gate, string name)
        {
            // Nothing is executed when the name is invalid or exactly unchanged.
            if (gate == null || !ValidateGateName(gate, name) || string.Equals(gate.Name, name))
                return false;
            // The selection uses the gate's current name, so the action can find the gate before
            // renaming it.
            GateSelection gateSelection = new GateSelection(this, Model.Worklist.SelectedEntryIndex, CurrentDataSetIndex, gate.Name);
            SetGateNameAction action = new SetGateNameAction(gateSelection, name);
            Model.Execute(action);
            return true;
        }

        #region 21CFR
        /// <summary>
        /// Contain only the focused data set's gates, refilled by UpdateGates and read by the
        /// wrappers.
        /// </summary>
        private List<ObservableGate> _EnabledGates = new List<ObservableGate>();
        private List<ObservableGate> _DisabledGates = new List<ObservableGate>();
        #endregion //21CFR

        /// <summary>
        /// Translates the index in the enabled list (-1 == all enabled, 0 == top, len == bottom) to the index for the selected gate model from 0 to Count
        /// </summary>
        private int EnabledListIndexToGateIndex(int index)
        {
            // Throws unless a single data set is focused, since the translation needs that data
            // set's gates.
            if (!CanOperate || CurrentDataSetRef == null)
                throw new InvalidOperationException("Cannot translate index unless a single data set is selected");
            // The displayed list is reversed against the model: with model gates G0..G3 all
            // enabled, the list shows G3, G2, G1, G0, so list index 0 maps to 4, index 4 maps to
            // 0, and index 2 (G1) maps to 1 + 1 = 2.
            if (index <= 0)
                return SelectedEntry.Protocol.Gates.GetCount(CurrentDataSetRef);
            if (index >= EnabledGates.Count)
                return 0;
            string gateName = EnabledGates[index].Name;
            return SelectedEntry.Protocol.Gates.GetGatesIn(CurrentDataSetRef).FirstIndex(G => G.Name == gateName) + 1; // We want the index of the gate that is BELOW the current gate that this gate will be moved to.
        }

        internal bool MoveGatesToIndex(Collection<string> gateNames, int index)
        {
            if (gateNames == null || gateNames.Count == 0)
                return false;
            // The index is translated before the selection is built, so an invalid focus throws
            // before any action is created.
            index = EnabledListIndexToGateIndex(index);
            // As with toggling, only the first named gate decides whether the selection is treated
            // as enabled.
            bool isEnabled = SelectedEntry.Protocol.Gates.Find(CurrentDataSetRef, gateNames[0]).IsColorEnabled;

            GateSelection selection = new GateSelection(this, Model.Worklist.SelectedEntryIndex, CurrentDataSetIndex, gateNames);
            if (isEnabled)
            {
                SetGatePrecedenceAction movement = new SetGatePrecedenceAction(selection, index);
                Model.Execute(movement);
                return true;
            }

            // Disabled gates are enabled and then moved, run together as one compound action under
            // the enable action's description.
            SetIsColorEnabledAction action = new SetIsColorEnabledAction(selection, !isEnabled);
            SetGatePrecedenceAction update = new SetGatePrecedenceAction(selection, index);
            CompoundAction compoundAction = new CompoundAction(action.Description);
            compoundAction.Add(action);
            compoundAction.Add(update);
            Model.Execute(compoundAction);
            return true;
        }

        internal bool ChangeDefaultEventColor(ColorPattern color)
        {
            // An unchanged color returns false so no no-op action is executed.
            if (SelectedEntry.Protocol.DefaultEventColor.Equals(color))
                return false;
            SetDefaultEventColorAction action = new SetDefaultEventColorAction(new WorklistModelSelection(SelectedEntry), color);
            Model.Execute(action);
            return true;
        }

        internal bool ChangeGateColor(ObservableGate gate, ColorPattern color)
        {
            // Same check per gate, comparing with the color shown on the pane.
            if (gate.Color.Equals(color))
                return false;
            GateSelection selection = new GateSelection(this, Model.Worklist.SelectedEntryIndex, CurrentDataSetIndex, gate.Name);
            SetGateColorAction action = new SetGateColorAction(selection, color);
            Model.Execute(action);
            return true;
        }

        internal void DeleteGate(IEnumerable<ObservableGate> gates)
        {
            // The gates are collected by name because GateSelection identifies gates by name
            // within the current data set.
            List<string> gateNames = new List<string>();
            foreach (ObservableGate gate in gates)
            {
                gateNames.Add(gate.Name);
            }
            GateSelection gateSelection = new GateSelection(this, Model.Worklist.SelectedEntryIndex, CurrentDataSetIndex, gateNames);
            DeleteGateAction action = new DeleteGateAction(gateSelection);
            Model.Execute(action);
        }

        /// <summary>
        /// Returns full gate logic for a gate
        /// </summary>
        /// <param name="gate">Gate for which logic needs to be returned</param>
        /// <returns>Logic string for the gate</returns>
        public string GetFullGateLogic(ObservableGate gate)
        {
            // Returns an empty string for a null gate or one no longer found in the current data
            // set.
            if (gate == null)
                return "";
            Gate modelGate = SelectedEntry.Protocol.Gates.Find(CurrentDataSetRef, gate.Name);
            if (modelGate == null)
                return "";

            return modelGate.GetFullGateLogic();
        }

        internal void FindGate(ObservableGate gate)
        {
            Gate modelGate = SelectedEntry.Protocol.Gates.Find(CurrentDataSetRef, gate.Name);
            GateSelection selection = new GateSelection(modelGate, true);
            // Boolean gates are only selected, with no sheet or plot involved.
            if (gate.GateType == GateType.Boolean)
            {
                Model.PerformChange(new ModelChangedEventArgs(selection));
                return;
            }
            // The query is deferred, so Any, FirstOrDefault and First each re-run it over all
            // sheet nodes.
            IEnumerable<SheetItemNode> nodes = SelectedEntry.Protocol.Sheets.AllNodes.Where(N => { var definesGates = N.Item as IDefinesGates; return definesGates != null && definesGates.VisibleGates.Contains(modelGate); });
            if (nodes.Any())
            {
                SELRODEX.Kaluza.Model.Sheet sheetToShowIn = null;
                SheetItemNode nodeToShowIn = null;
                // A node on the sheet already selected is preferred, to avoid switching sheets;
                // otherwise the first match is used.
                SheetItemNode found = nodes.FirstOrDefault(N => N.Sheet == SelectedEntry.Protocol.Sheets.SelectedSheet);
                if (found != null)
                {
                    nodeToShowIn = found;
                    sheetToShowIn = found.Sheet;
                }
                else
                {
                    nodeToShowIn = nodes.First();
                    sheetToShowIn = nodeToShowIn.Sheet;
                }
                SelectedEntry.Protocol.Sheets.SelectedSheet = sheetToShowIn;
                sheetToShowIn.ReplaceSheetItemSelection(nodeToShowIn, modelGate, null);
                if (sheetToShowIn is ReportSheet)
                {
                    // On report sheets a layer action is computed and executed only when one is
                    // returned.
                    SetSheetItemsLayerAction action = SetSheetItemsLayerAction.CalculateLayerValues(new WorklistModelSelection(SelectedEntry), (ReportSheet)sheetToShowIn, nodeToShowIn);
                    if (action != null)
                        Model.Execute(action);
                }
                Model.PerformChange(new ModelChangedEventArgs(selection));
                return;
            }
            // If no sheet item shows the gate, a plot is created for it instead.
            CreatePlotForGateAction createPlotAction = new CreatePlotForGateAction(selection);
            Model.Execute(createPlotAction);
        }
    }
}
