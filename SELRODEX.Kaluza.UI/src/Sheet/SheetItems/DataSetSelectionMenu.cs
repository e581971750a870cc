/*
 * Builds and opens a WPF context menu with one checkable entry per data set and reports the user's
 * choices through callbacks. DataSets must be set before Display is called.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    internal class DataSetSelectionMenu
    {
        public IList<DataSetRef> DataSets { get; set; }

        public DataSetRef SelectedDataSet { get; set; }

        public DataSetChanged DataSetChanged { get; set; }

        public Action DataSetSelectionMenuClosed { get; set; }

        public void Display(FrameworkElement parent, System.Windows.Controls.Primitives.PlacementMode desiredPlacement)
        {
            this.Display(parent, desiredPlacement, String.Empty);
        }

        public void Display(FrameworkElement parent, System.Windows.Controls.Primitives.PlacementMode desiredPlacement, String menuName)
        {
            var menu = new ContextMenu();
            menu.Name = menuName;
            // The closed handler is attached only when a close callback is set at display time.
            if (DataSetSelectionMenuClosed != null)
                menu.Closed += MenuClosed;
            if (parent != null)
            {
                menu.PlacementTarget = parent;
                menu.Placement = desiredPlacement;
                // With a parent, the menu is placed relative to it using the requested placement.
                parent.ContextMenu = menu;
            }
            foreach (var ds in DataSets)
            {
                var i = new MenuItem();
                i.Header = PlotTitleSettings.GenerateDataSetTitleText(ds);
                // The entry matching SelectedDataSet is checked, and the data set is kept in Tag
                // for the click handler.
                i.IsChecked = ds == SelectedDataSet;
                i.Tag = ds;
                i.Click += DataSetClicked;
                menu.Items.Add(i);
            }
            // An empty list still opens a menu, showing one disabled placeholder entry.
            if (menu.Items.Count == 0)
            {
                menu.Items.Add(new MenuItem() { Header = Properties.Resources.Sheet_NoValidDataSets, IsEnabled = false });
            }
            menu.IsOpen = true;
        }

        private void MenuClosed(object sender, RoutedEventArgs e)
        {
            var menu = sender as ContextMenu;
            // Unsubscribing stops this handler from firing again for the same menu.
            menu.Closed -= this.MenuClosed;
            DataSetSelectionMenuClosed();
        }

        private void DataSetClicked(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            var dsRef = item.Tag as DataSetRef;
            // Clicking the data set that is already selected raises nothing; the event is marked
            // handled either way.
            if (dsRef != SelectedDataSet)
                this.DataSetChanged(dsRef);
            e.Handled = true;
        }
    }
}
