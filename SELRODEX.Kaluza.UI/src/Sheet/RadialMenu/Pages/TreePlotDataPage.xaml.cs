/*
 * Lets the user choose and reorder the branch gates and leaf gates of a single selected tree plot
 * from a radial menu page. Update points two name-keyed UpdateableCollection wrappers at the
 * plot's leaf and branch gate lists, and fills two multi-select GateSelectionMenu popups with the
 * plot's current gates and with the available and recent gates of its data set. The select buttons
 * open the menus with a limit, so that branch and leaf gates together stay within
 * TreePlotSheetItem.MaximumTotalGates. Each menu change and each up or down reorder becomes one
 * model action on the current selection. When the selection is not a single tree plot, both gate
 * blocks are hidden and the wrappers are detached.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for TreePlotDataPage.xaml
    /// </summary>
    public partial class TreePlotDataPage : BaseDataRadialPage
    {
        private SelectionState _CurrentState;
        /// <summary>
        /// Gates are matched to strings by Name using a current-culture comparison, and are keyed
        /// by Name; the source stays null until Update attaches a tree plot.
        /// </summary>
        private UpdateableCollection<Gate, string> _BranchGatesCollection = new UpdateableCollection<Gate, string>(null, (g,s) => string.Equals(g.Name, s, StringComparison.CurrentCulture), g => g.Name);
        private UpdateableCollection<Gate, string> _LeafGatesCollection = new UpdateableCollection<Gate, string>(null, (g,s) => string.Equals(g.Name, s, StringComparison.CurrentCulture), g => g.Name);
        /// <summary>
        /// Both menus are created once and reused; Update refills their gate lists on every call.
        /// </summary>
        private GateSelectionMenu _BranchGateMenu = new GateSelectionMenu();
        private GateSelectionMenu _LeafGateMenu = new GateSelectionMenu();

        public TreePlotDataPage()
        {
            InitializeComponent();
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));

            _BranchGateMenu.SupportsMultipleGateSelection = true;
            _BranchGateMenu.GateSelectionChanged = BranchSelectionChanged;
            // The warning text shows the shared total gate limit, the same in both menus.
            _BranchGateMenu.MaximumSelectedWarningText = string.Format(
                System.Globalization.CultureInfo.CurrentCulture, 
                Properties.Resources.Sheet_Format_MaxTreeGatesWarning, 
                TreePlotSheetItem.MaximumTotalGates);
            _BranchGateMenu.MaximumSelectedWarningDetail = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Properties.Resources.Sheet_Format_MaxTreeGatesDetail, 
                TreePlotSheetItem.MaximumTotalGates);

            _LeafGateMenu.SupportsMultipleGateSelection = true;
            _LeafGateMenu.GateSelectionChanged = LeafSelectionChanged;
            _LeafGateMenu.MaximumSelectedWarningText = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Properties.Resources.Sheet_Format_MaxTreeGatesWarning,
                TreePlotSheetItem.MaximumTotalGates);
            _LeafGateMenu.MaximumSelectedWarningDetail = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Properties.Resources.Sheet_Format_MaxTreeGatesDetail,
                TreePlotSheetItem.MaximumTotalGates);
        }


        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }


        public override void Update(SelectionState state)
        {
            _CurrentState = state;
            // InputDataConfiguration and _BinScaleBlock are updated before the null check, so they
            // also receive a null state.
            InputDataConfiguration.Update(state);
            _BinScaleBlock.Update(_CurrentState);

            if (_CurrentState == null)
            {
                return;
            }

            var treeItem = _CurrentState.SheetItems[0].Item as TreePlotSheetItem;
            // Gate editing needs exactly one selected item, and it must be a tree plot; otherwise
            // the blocks are hidden and the wrappers lose their source, so they stop following the
            // old plot's lists.
            if (_CurrentState.SheetItems.Count > 1 || treeItem == null)
            {
                _LeafGateBlock.Visibility = Visibility.Collapsed;
                _BranchGateBlock.Visibility = Visibility.Collapsed;
                _BranchGatesCollection.SourceCollection = null;
                _LeafGatesCollection.SourceCollection = null;
                return;
            }
            _LeafGateBlock.Visibility = Visibility.Visible;
            _BranchGateBlock.Visibility = Visibility.Visible;

            // If a new TreePlotDataPage has been used on a different PlotSheetItem, 
            // set the UpdateableCollecitons accordingly
            if (_LeafGatesCollection.SourceCollection != treeItem.LeafGates)
            {
                // The source is reassigned only when the plot changed; Update below refreshes the
                // wrapper from its source either way.
                _LeafGatesCollection.SourceCollection = treeItem.LeafGates;
            }
            _LeafGatesCollection.Update();

            if (_BranchGatesCollection.SourceCollection != treeItem.BranchGates)
            {
                _BranchGatesCollection.SourceCollection = treeItem.BranchGates;
            }
            _BranchGatesCollection.Update();

            _LeafGateMenu.SelectedDataSet = treeItem.DataSetRef;
            // The menus get new lists built from the item's gates, not the item's own collections.
            _LeafGateMenu.SelectedGates = treeItem.LeafGates.ToList();

            _BranchGateMenu.SelectedDataSet = treeItem.DataSetRef;
            _BranchGateMenu.SelectedGates = treeItem.BranchGates.ToList();

            // Both menus offer the same candidates, the protocol's gates in the plot's data set,
            // but each menu gets its own list.
            _LeafGateMenu.AvailableGates = _CurrentState.Host.WorklistEntry.Protocol.Gates.GetGatesIn(treeItem.DataSetRef).ToList();
            _BranchGateMenu.AvailableGates = _CurrentState.Host.WorklistEntry.Protocol.Gates.GetGatesIn(treeItem.DataSetRef).ToList();

            // Both menus share the same GateHistory object.
            _LeafGateMenu.RecentGates = _CurrentState.Host.WorklistEntry.Protocol.GateHistory;
            _BranchGateMenu.RecentGates = _CurrentState.Host.WorklistEntry.Protocol.GateHistory;
        }

        public UpdateableCollection<Gate, string> BranchGatesCollection
        {
            get { return _BranchGatesCollection; }
        }

        public UpdateableCollection<Gate, string> LeafGatesCollection
        {
            get { return _LeafGatesCollection; }
        }

        /// <summary>
        /// Gets or sets whether the gate lists and their buttons take input; true unless the host
        /// turns them off.
        /// </summary>
        public bool ToggleableControlEnabled
        {
            get { return (bool)GetValue(ToggleableControlEnabledProperty); }
            set { SetValue(ToggleableControlEnabledProperty, value); }
        }

        public static readonly DependencyProperty ToggleableControlEnabledProperty = DependencyProperty.Register(
            "ToggleableControlEnabled", typeof(bool), typeof(TreePlotDataPage), new PropertyMetadata(true));

        /// Up and Down Button Events
        void LeafButtonClick(object sender,RoutedEventArgs e)
        {
            // Reordering needs a selected gate and at least two gates, since a single gate has
            // nowhere to move.
            if (_CurrentState == null || _LeafGateListBox.Items.Count <= 1 || _LeafGateListBox.SelectedIndex == -1)
            {
                return;
            }
            // The data set index passed to the action comes from the first affected data set.
            var dataSet = _CurrentState.AffectedDataSets.First();
            int index = _LeafGateListBox.SelectedIndex;
            // Works on a copy of the wrapper's items, using the list box's selected index as a
            // position in that copy, so the list box is taken to show gates in wrapper order.
            var collection = _LeafGatesCollection.ToList();
            var replaced = collection[index];

            // Up Button
            if (sender == _UpLeafButton)
            {
                if (index == 0)
                {
                    return;
                }
                // Swaps the gate with its neighbour: with [A, B, C] and B selected at index 1, Up
                // gives [B, A, C] and Down gives [A, C, B].
                collection[index] = collection[index - 1];
                collection[index - 1] = replaced;
            }
            // Down Button
            else
            {
                if (index == collection.Count - 1)
                {
                    return;
                }
                collection[index] = collection[index + 1];
                collection[index + 1] = replaced;
            }
            // Execute once
            _CurrentState.Host.Model.Execute(new SetLeafGatesAction(_CurrentState.SheetItemSelection, dataSet.Index, collection));
        }

        void BranchButtonClick(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null || _BranchGateListBox.Items.Count <= 1 || _BranchGateListBox.SelectedIndex == -1)
            {
                return;
            }

            // The same swap as in LeafButtonClick, applied to the branch list and sent as a
            // SetBranchGatesAction.
            var dataSet = _CurrentState.AffectedDataSets.First();
            int index = _BranchGateListBox.SelectedIndex;
            var collection = _BranchGatesCollection.ToList();
            var replaced = collection[index];

            //Up Button
            if (sender == _UpBranchButton)
            {
                if (index == 0)
                {
                    return;
                }
                collection[index] = collection[index - 1];
                collection[index - 1] = replaced;
            }
            //Down Button
            else
            {
                if (index == collection.Count - 1)
                {
                    return;
                }
                collection[index] = collection[index + 1];
                collection[index + 1] = replaced;
            }
            // Execute once
            _CurrentState.Host.Model.Execute(new SetBranchGatesAction(_CurrentState.SheetItemSelection, dataSet.Index, collection));
        }

        /// Select Button Events
        private void SelectLeafGatesClick(object sender, RoutedEventArgs e)
        {
            // The leaf menu may pick only the slots the branch gates leave: if the limit were 6
            // and 2 branch gates were set, at most 4 leaves could be chosen.
            _LeafGateMenu.SelectionLimit = TreePlotSheetItem.MaximumTotalGates - _BranchGatesCollection.Count;
            _LeafGateMenu.Display(_SelectLeafGatesButton, PlacementMode.Bottom);
        }

        private void SelectBranchGatesClick(object sender, RoutedEventArgs e)
        {
            // Mirror of the leaf limit, with the current leaf count taken off the total.
            _BranchGateMenu.SelectionLimit = TreePlotSheetItem.MaximumTotalGates - _LeafGatesCollection.Count;
            _BranchGateMenu.Display(_SelectBranchGatesButton, PlacementMode.Bottom);
        }

        /// On Selection Changed
        private void BranchSelectionChanged(IList<Gate> gates)
        {
            if (_CurrentState == null)
            {
                return;
            }
            // Sends the menu's full new branch list; unlike the reorder path, no data set index is
            // passed.
            _CurrentState.Host.Model.Execute(new SetBranchGatesAction(_CurrentState.SheetItemSelection, gates));
        }

        private void LeafSelectionChanged(IList<Gate> gates)
        {
            if (_CurrentState == null)
            {
                return;
            }
            _CurrentState.Host.Model.Execute(new SetLeafGatesAction(_CurrentState.SheetItemSelection, gates));
        }
    }
}
