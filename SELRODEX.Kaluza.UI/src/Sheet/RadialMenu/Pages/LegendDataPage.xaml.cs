/*
 * Edits the legend settings of the selected statistics sheet items: which gates they list, whether
 * the All item and the gate logic are shown, and the gate order. Update folds the settings of
 * every selected item into shared values and builds an observable collection of the gates common
 * to all items. For a single item it also hands that collection to a gate selection menu. Changes
 * to that collection arrive through its change events and become add or delete gate actions. The
 * buttons, check boxes and order radio buttons each build their own action and execute it on the
 * host model, and _Updating keeps all these handlers silent while Update fills the controls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using System.Windows.Controls.Primitives;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for LegendDataPage.xaml
    /// </summary>
    /// <seealso cref="System.Windows.Controls.Page" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    public partial class LegendDataPage : BaseDataRadialPage
    {
        #region instance variables - private

        /// <summary>
        /// The selected gates
        /// </summary>
        ObservableCollection<Gate> _SelectedGates;

        /// <summary>
        /// The current state
        /// </summary>
        SelectionState _CurrentState;

        /// <summary>
        /// Set while the controls are being filled from the current state
        /// </summary>
        bool _Updating;

        #endregion

        #region instance variables - private final

        /// <summary>
        /// The gate menu
        /// </summary>
        readonly GateSelectionMenu _GateMenu = new GateSelectionMenu();

        #endregion

        #region constructor - public

        /// <summary>
        /// Initializes a new instance of the <see cref="LegendDataPage"/> class.
        /// </summary>
        public LegendDataPage()
        {
            InitializeComponent();
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));

            _GateMenu.SupportsMultipleGateSelection = true;
            // The page follows gate picks through CollectionChanged on the collection it hands the
            // menu in Update, so this callback does nothing.
            _GateMenu.GateSelectionChanged = gates => { };
        }
        #endregion

        #region EventHandlers - private

        /// <summary>
        /// Stops the bubbling up to the radial menu
        /// </summary>
        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }
        #endregion

        #region method - public overwrite

        /// <summary>
        /// Updates the elements in the page
        /// </summary>
        public override void Update(SelectionState state)
        {
            // Detaches from the previous collection first, so later edits to a stale collection no
            // longer execute actions.
            if (_SelectedGates != null)
            {
                _SelectedGates.CollectionChanged -= SelectedGatesCollectionChanged;
                _SelectedGates = null;
            }

            _CurrentState = state;
            // The input data panel is updated even for a null state, before the early return.
            InputDataConfiguration.Update(state);

            if (_CurrentState == null)
            {
                return;
            }

            // Add All is enabled when at least one affected data set has any gate in it; the next
            // line does the same for gates with color enabled.
            bool antyGatesAssigned = state.AffectedDataSets.Any(dsr => dsr.Owner.Owner.Gates.GetGatesIn(dsr).FirstOrDefault() != null);
            bool anyColoredGatesAssigned = state.AffectedDataSets.Any(dsr => dsr.Owner.Owner.Gates.GetGatesIn(dsr).Any(gate => gate.IsColorEnabled));

            // Every selected item is cast to StatisticsSheetItem, and item 0 seeds the combined
            // values; the variable first is then reused in the loop for each later item.
            StatisticsSheetItem first = (StatisticsSheetItem)_CurrentState.SheetItems[0].Item;
            IEnumerable<Gate> gates = first.Gates;
            bool? showAll = first.ShowTheAllItem;
            bool? showLogic = ((StatisticsSheetItem)_CurrentState.SheetItems[0].Item).ShowLogic;
            bool gateConfigurationNotEmpty = first.Gates.Count > 0;
            GateOrder? gateOrder = first.GateOrder;

            for (int i = 1; i < _CurrentState.SheetItems.Count; i++)
            {
                first = (StatisticsSheetItem)_CurrentState.SheetItems[i].Item;
                // Keeps only the gates present on every item: items listing {A, B} and {B, C}
                // leave {B}. Intersect is lazy and is evaluated when the collection below is
                // built.
                gates = gates.Intersect(first.Gates);
                // Remove All is enabled if any item has a gate at all, whereas the gate list needs
                // a gate that all items share.
                gateConfigurationNotEmpty |= first.Gates.Count > 0;
                showAll = RadialMenuUtilities.MergeValues(showAll, first.ShowTheAllItem);
                showLogic = RadialMenuUtilities.MergeValues(showLogic, ((StatisticsSheetItem)_CurrentState.SheetItems[i].Item).ShowLogic);
                gateOrder = RadialMenuUtilities.MergeValues(gateOrder, first.GateOrder);
            }

            // The collection is built and filled before subscribing, so its initial items raise no
            // change events.
            _SelectedGates = new ObservableCollection<Gate>(gates);
            _SelectedGates.CollectionChanged += SelectedGatesCollectionChanged;

            try
            {
                _Updating = true;
                _RemoveAllGates.IsEnabled = gateConfigurationNotEmpty;
                _AddAllColoredGates.IsEnabled = anyColoredGatesAssigned;
                _AddAllGates.IsEnabled = antyGatesAssigned;

                // The gate menu is offered only for exactly one selected item. It is bound to the
                // first affected data set, that data set's protocol gates, the gate history and
                // the shared gate collection.
                if (_CurrentState.SheetItems.Count != 1)
                {
                    _SelectGatesButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    _SelectGatesButton.Visibility = Visibility.Visible;
                    
                    DataSetRef dsr = _CurrentState.AffectedDataSets.First();
                    _GateMenu.RecentGates = _CurrentState.Host.WorklistEntry.Protocol.GateHistory;
                    _GateMenu.AvailableGates = _CurrentState.Host.WorklistEntry.Protocol.Gates.GetGatesIn(dsr).ToList();
                    _GateMenu.SelectedGates = _SelectedGates;
                    _GateMenu.SelectedDataSet = dsr;
                }

                _ShowAllGateCheckBox.IsChecked = showAll;
                _ShowLogicCheckBox.IsChecked = showLogic;
                // A null order, coming from the merge of differing items, clears all three radio
                // buttons through the property setter.
                GateOrderSelection = gateOrder;
            }
            finally
            {
                _Updating = false;
            }
        }
        #endregion

        #region method - private

        /// <summary>
        /// Does the selected gates Changed
        /// </summary>
        private void SelectedGatesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            // Only Add and Remove are handled, and each uses just the first new or old item;
            // Reset, Replace and Move changes execute nothing.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    _CurrentState.Host.Model.Execute(new AddLegendPlotGateAction(_CurrentState.SheetItemSelection, (Gate)e.NewItems[0]));
                    break;

                case NotifyCollectionChangedAction.Remove:
                    _CurrentState.Host.Model.Execute(new DeleteLegendPlotGateAction(_CurrentState.SheetItemSelection, (Gate)e.OldItems[0]));
                    break;
            }
        }
        #endregion

        #region method - private

        /// <summary>
        /// Does the add all gates button click
        /// </summary>
        private void AddAllGatesButtonClick(object sender, RoutedEventArgs e)
        {
            // Passes a selector that accepts every gate.
            AddAllConditional((Gate a) => { return true; }, Kaluza.UI.Properties.Resources.Sheet_LegendCompoundAddAllGatesDescription);
        }
        #endregion

        #region event handler - private

        /// <summary>
        /// Add All colored Gates  button Click
        /// </summary>
        private void AddAllColoredGatesButtonClick(object sender, RoutedEventArgs e)
        {
            // Accepts only gates with color enabled; the description text is the same resource the
            // Add All button uses.
            AddAllConditional((Gate a) => { return a.IsColorEnabled; }, Kaluza.UI.Properties.Resources.Sheet_LegendCompoundAddAllGatesDescription );
        }
        #endregion

        #region method - private

        /// <summary>
        /// Does the add all conditional
        /// </summary>
        private void AddAllConditional(System.Func<Gate, bool> selector, string description)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            // Collects every add into one compound action, so all of them run through a single
            // Execute call.
            CompoundAction compoundAction = new CompoundAction(description);

            foreach (SheetItemNode node in _CurrentState.SheetItems)
            {
                // Each item gets its own selection for the host's worklist entry, so each add
                // targets that item rather than the whole selection.
                SheetItemSelection itemSelection = new SheetItemSelection(_CurrentState.Host.WorklistEntryIndex, node);
                StatisticsSheetItem statistics = node.Item as StatisticsSheetItem;

                // Candidates are the protocol gates in the item's own data set, filtered by the
                // selector. For example, with two items whose data sets each hold three gates, two
                // of them colored, the colored button adds four actions.
                foreach (Gate gate in _CurrentState.Host.WorklistEntry.Protocol.Gates.GetGatesIn(statistics.DataSetRef).Where(selector))
                {
                    compoundAction.Add(new AddLegendPlotGateAction(itemSelection, gate));
                }
            }
            _CurrentState.Host.Model.Execute(compoundAction);
        }
        #endregion

        #region method - private

        /// <summary>
        /// Does the remove all gates button click
        /// </summary>
        private void RemoveAllGatesButtonClick(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            // One delete action is made for each gate currently on each item, all gathered into a
            // single compound action.
            CompoundAction compoundAction = new CompoundAction(Kaluza.UI.Properties.Resources.Sheet_LegendCompoundRemoveAllGatesDescription );

            foreach (SheetItemNode node in _CurrentState.SheetItems)
            {
                SheetItemSelection itemSelection = new SheetItemSelection(_CurrentState.Host.WorklistEntryIndex, node);
                StatisticsSheetItem statistics = node.Item as StatisticsSheetItem;

                foreach (Gate gate in statistics.Gates)
                {
                    compoundAction.Add(new DeleteLegendPlotGateAction(itemSelection, gate));
                }
            }
            // Executed only after both loops finish, so no delete runs while the items' Gates
            // collections are being enumerated.
            _CurrentState.Host.Model.Execute(compoundAction);
        }
        #endregion

        #region event handler - private

        /// <summary>
        /// Selects the gates
        /// </summary>
        private void SelectGatesClick(object sender, RoutedEventArgs e)
        {
            // Opens the gate menu below the button. Update configures the menu only when a single
            // item is selected and collapses the button otherwise.
            _GateMenu.Display(_SelectGatesButton, PlacementMode.Bottom);
        }
        #endregion

        #region event handler - private

        ///<summary>
        /// Does the show All Gate Changed
        /// </summary>
        private void ShowAllGateChanged(object sender, RoutedEventArgs e)
        {
            // A null IsChecked, which Update can set from the merged value, sends nothing; the
            // action is executed only for a definite true or false.
            if (_CurrentState != null && !_Updating && _ShowAllGateCheckBox.IsChecked.HasValue)
            {
                _CurrentState.Host.Model.Execute(new SetShowAllGateAction(_CurrentState.SheetItemSelection, _ShowAllGateCheckBox.IsChecked.Value));
            }
        }
        #endregion

        #region event handler - private

        /// <summary>
        /// Gates the order Changed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void GateOrderChanged(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }
            
            // GateOrderSelection throws NotSupportedException if no order radio button is checked;
            // otherwise its value is applied to the whole selection.
            SetLegendPlotDisplayStyleAction action = new SetLegendPlotDisplayStyleAction(_CurrentState.SheetItemSelection, GateOrderSelection.Value);
            _CurrentState.Host.Model.Execute(action);
        }

        /// <summary>
        /// Gets or sets the gate order selection.
        /// </summary>
        /// <returns></returns>
        private GateOrder? GateOrderSelection
        {
            get
            {
                // The buttons are checked in a fixed order, so the first checked one wins; the
                // hierarchical button maps to GateOrder.AlternativeOrder.
                if (_ColorPrecedenceOrder.IsChecked == true)
                {
                    return GateOrder.ColorPrecedenceOrder;
                }

                if (_AlphabeticalOrder.IsChecked == true)
                {
                    return GateOrder.AlphabeticalOrder;
                }

                if (_HierarchicalOrder.IsChecked == true)
                {
                    return GateOrder.AlternativeOrder;
                }

                throw new NotSupportedException();
            }
            set
            {
                if (value.HasValue)
                {
                    // Each button is set to true or false explicitly, so exactly one ends up
                    // checked for a known order.
                    _ColorPrecedenceOrder.IsChecked = value.Value == GateOrder.ColorPrecedenceOrder;
                    _AlphabeticalOrder.IsChecked = value.Value == GateOrder.AlphabeticalOrder;
                    _HierarchicalOrder.IsChecked = value.Value == GateOrder.AlternativeOrder;
                }
                else
                {
                    // A null value puts all three buttons in the indeterminate state, and after
                    // that the getter finds none of them checked.
                    _ColorPrecedenceOrder.IsChecked = null;
                    _AlphabeticalOrder.IsChecked = null;
                    _HierarchicalOrder.IsChecked = null;
                }
            }
        }
        #endregion

        #region event handler - private

        /// <summary>
        /// Shows the logic Changed
        /// </summary>
        private void ShowLogicChanged(object sender, RoutedEventArgs e)
        {
            // Same guards as the show-all check box: nothing is executed while updating, without a
            // state, or for an indeterminate value.
            if (_Updating || _CurrentState == null || !_ShowLogicCheckBox.IsChecked.HasValue)
            {
                return;
            }

            _CurrentState.Host.Model.Execute(new SetShowLogicAction(_CurrentState.SheetItemSelection, _ShowLogicCheckBox.IsChecked.Value));
        }
        #endregion
    }
}
