using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Describes methods to manage a gate selection menu.
    /// </summary>
    internal class SingleSelectionGateMenu
    {
        /// <summary>
        /// Shows or hides the data set selector.
        /// </summary>
        public bool ShowDataSets { get; set; }


        /// <summary>
        /// Shows or hides the ungated selection entry in the menu.
        /// </summary>
        public bool ShowUngatedEntry { get; set; }

        /// <summary>
        /// The selected data set.
        /// </summary>
        public DataSetRef SelectedDataSet { get; set; }

        /// <summary>
        /// The selected gate.
        /// </summary>
        public Gate SelectedGate { get; set; }

        /// <summary>
        /// The context menu that shows the list of options.
        /// </summary>
        private EnhancedContextMenu Menu;

        /// <summary>
        /// Callback when the selected data set is changed.
        /// </summary>
        public DataSetChanged DataSetChanged { get; set; }

        /// <summary>
        /// Callback when the selected gate is changed.
        /// </summary>
        public SelectedGateChanged GateSelectionChanged { get; set; }

        /// <summary>
        /// Callback when the gate selected display is closed.
        /// </summary>
        public Action GateSelectionDisplayClosed { get; set; }

        /// <summary>
        /// The data set selector.
        /// </summary>
        private ComboBox DataSetComboBox;

        /// <summary>
        /// The Protocol from which to get the Data Set Pairs used in this menu
        /// </summary>
        private Protocol SourceProtocol;

        /// <summary>
        /// Used to determine whether to automatically close the menu when 
        /// a selection is made or not
        /// </summary>
        private bool StaysOpen;

        /// <summary>
        /// Boolean to check whether the menu has already been updated or not
        /// </summary>
        private bool Updating = false;

        /// <summary>
        /// Constructs the selection menu with the specified data sets and initial gate.
        /// </summary>
        /// <param name="dataSource">The target data source.</param>
        /// <param name="movable">If the menu can be moved by the user.</param>
        /// <param name="staysOpen">If the menu does not ever automatically close when a selection is made.</param>
        public SingleSelectionGateMenu(Protocol dataSource, bool movable, bool staysOpen)
        {
            SourceProtocol = dataSource;
            StaysOpen = staysOpen;

            // Not focusable, so opening the drop-down does not take focus from the menu.
            DataSetComboBox = new ComboBox { Focusable = false };
            DataSetComboBox.SelectionChanged += DataSetComboBoxSelectionChanged;

            Menu = new EnhancedContextMenu
            {
                AdditionalContent = DataSetComboBox,
                AdditionalContentTitle = Resources.Sheet_GateMenu_DataSets,
                IsMovable = movable,
                StaysOpen = staysOpen,
                MenuTitle = Resources.Sheet_GateMenu_Gates,
            };
            Menu.Closed += MenuClosed;
        }

        #region Context Menu Display Logc

        /// <summary>
        /// Displays the menu, anchored to a control.
        /// </summary>
        /// <param name="parent">The parent control.</param>
        /// <param name="desiredPlacement">The desired placement relative to the parent..</param>
        public void Display(FrameworkElement parent, PlacementMode desiredPlacement)
        {
            Display(parent, desiredPlacement, string.Empty);
        }

        /// <summary>
        /// Displays the menu, anchored to a control.
        /// </summary>
        /// <param name="parent">The parent control.</param>
        /// <param name="desiredPlacement">The desired placement relative to the parent.</param>
        /// <param name="menuName">The desired name of this menu.</param>
        public void Display(FrameworkElement parent, PlacementMode desiredPlacement, string menuName)
        {
            // Deferred to Input priority, so the menu opens after the current input event
            // finishes, with state read at that later time.
            Menu.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                Menu.Name = menuName;
                Menu.ShowAdditionalContent = ShowDataSets;
                // Update runs before IsOpen so the menu opens already filled for the current
                // selection.
                Update();
                Menu.Placement = desiredPlacement;
                Menu.PlacementTarget = parent;
                Menu.IsOpen = true;
            }));
        }

        #region Data set selector

        /// <summary>
        /// Populates the list of data sets.
        /// </summary>
        private void PopulateDataSets()
        {
            DataSetComboBox.Items.Clear();
            foreach (DataSetRef dataSet in SourceProtocol.DataSetRefs)
            {
                DataSetComboBox.Items.Add(PlotTitleSettings.GenerateDataSetTitleText(dataSet));
            }

            // SelectedDataSet must be set before the menu is shown; its Index is assumed to match
            // the order of DataSetRefs.
            DataSetComboBox.SelectedIndex = SelectedDataSet.Index;
        }

        private void DataSetComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the SelectionChanged raised while Update refills the list, so only user picks
            // reach callbacks.
            if (!Updating)
            {
                // Looks the data set up by combo index, relying on items being added in
                // DataSetRefs order.
                SelectedDataSet = SourceProtocol.DataSetRefs.Find(DataSetComboBox.SelectedIndex);

                if (DataSetChanged != null)
                    DataSetChanged(SelectedDataSet);

                if (!StaysOpen)
                {
                    Menu.IsOpen = false;
                }
            }
            // Marked handled so the combo's selection change does not bubble up through the menu.
            e.Handled = true;
        }
        #endregion

        #region Gate Items

        /// <summary>
        /// Populates the menu with the gate categories and recents.
        /// </summary>
        private void PopulateGateMenuItems()
        {
            Menu.Items.Clear();

            //For Ungated selection clear scatter gate ref selection
            if (ShowUngatedEntry)
            {
                Menu.Items.AddUngatedItem(ungatedEntry =>
                {
                    ungatedEntry.StaysOpenOnClick = false;
                    ungatedEntry.IsChecked = SelectedGate == null;
                    ungatedEntry.Click += UngatedEntryClicked;
                });
            }

            // Only gates in the selected data set are listed, in both the recent and category
            // groups.
            IEnumerable<Gate> gates = SourceProtocol.Gates.GetGatesIn(SelectedDataSet);

            Menu.Items.AddRecentGateItems(SelectedDataSet, gates, SourceProtocol.GateHistory, false, NewGateItem);
            Menu.Items.AddGateCategories(SelectedDataSet, gates, false, NewGateItem);
        }

        private MenuItem NewGateItem(Gate gate)
        {
            MenuItem item = gate.ConstructGateMenuItem();
            item.StaysOpenOnClick = false;
            // Compared by reference, so only the exact selected gate object is checked.
            item.IsChecked = gate == SelectedGate;
            item.Tag = gate;
            item.Click += GateItemClicked;
            return item;
        }

        private void NotifyGateSelectionChanged(Gate newGate)
        {
            if (GateSelectionChanged != null)
            {
                GateSelectionChanged(newGate);
            }
        }

        private void GateItemClicked(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem)sender;
            // The gate is read back from Tag, set by NewGateItem.
            var gate = item.Tag as Gate;

            SelectedGate = gate;

            NotifyGateSelectionChanged(gate);

            e.Handled = true;
        }

        private void UngatedEntryClicked(object sender, RoutedEventArgs e)
        {
            SelectedGate = null;

            NotifyGateSelectionChanged(null);

            e.Handled = true;
        }

        /// <summary>
        /// Occurs once the context menu has been closed in the UI.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arg.</param>
        private void MenuClosed(object sender, RoutedEventArgs e)
        {
            if (GateSelectionDisplayClosed != null)
            {
                GateSelectionDisplayClosed();
            }

            e.Handled = true;
        }

        #endregion
        #endregion

        /// <summary>
        /// Updates the menu to reflect the current selection state of joint statistics.
        /// </summary>
        public void Update()
        {
            // The flag stays set during repopulation and is cleared in finally, so an exception
            // cannot leave combo changes ignored.
            Updating = true;
            try
            {
                PopulateDataSets();
                PopulateGateMenuItems();
            }
            finally
            {
                Updating = false;
            }
        }
    }
}
