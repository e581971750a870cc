using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Creates a menu used to select axes.
    /// </summary>
    internal class AxisParameterSelectionMenu
    {
        #region Public Members

        /// <summary>
        /// Initializes a new instance of the <see cref="AxisParameterSelectionMenu"/> class.
        /// </summary>
        public AxisParameterSelectionMenu()
        {
            // Order of this list sets the order of the scale entries under each parameter.
            AvailableScales = new List<Scale> { Scale.Linear, Scale.Logarithmic, Scale.Logicle };
        }
        
        public DataSetRef DataSetRef { get; set; }
        public Boolean ShowHistogramScale { get; set; }
        public Boolean ShowOverlayHistogramScale { get; set; }
        public Boolean ShowAxes { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public BinScale? SelectedHistogramScale { get; set; }
        public IEnumerable<Measurement> AvailableMeasurements { get; set; }
        public IEnumerable<AxisSettings> SelectedAxes { get; set; }
        public IEnumerable<Scale> AvailableScales { get; set; }
        public BinScaleSelection HistogramScaleSelected { get; set; }
        public AxisSelectionChanged AxisSelected { get; set; }
        public AxisSelectionChanged AxisDeselected { get; set; }

        ////---Public Methods---

        /// <summary>
        /// Display the menu
        /// </summary>
        /// <param name="parent">The parent framework element</param>
        /// <param name="desiredPlacement">The desired menu placement</param>
        public void Display(FrameworkElement parent, PlacementMode desiredPlacement)
        {
            Display(parent, Rect.Empty, desiredPlacement);
        }

        /// <summary>
        /// Display the menu
        /// </summary>
        /// <param name="parent">The parent framework element</param>
        /// <param name="placementRect">Placement rectangle</param>
        /// <param name="desiredPlacement">The desired menu placement</param>
        public void Display(FrameworkElement parent, Rect placementRect, PlacementMode desiredPlacement)
        {
            var menu = new ContextMenu();

            //By default right clicking is going to changing alignment.
            //Setting these properties make it behave like left click which makes more sense
            menu.HorizontalContentAlignment = HorizontalAlignment.Left;
            // Left and top alignment keep menu items laid out the same whether the menu was opened
            // by a left or right click.
            menu.VerticalContentAlignment = VerticalAlignment.Top;
            menu.PlacementTarget = parent;
            menu.PlacementRectangle = placementRect;
            menu.Placement = desiredPlacement;

            if (ShowHistogramScale)
            {
                var countScaleItem = new MenuItem();
                countScaleItem.Header = (Properties.Resources.EnumLabel_BinScale_Count);
                // A null SelectedHistogramScale leaves every scale entry unchecked.
                countScaleItem.IsChecked = (SelectedHistogramScale.HasValue && (SelectedHistogramScale.Value == BinScale.Count));
                countScaleItem.PreviewMouseLeftButtonUp += MenuItemMouseUp;
                countScaleItem.Tag = BinScale.Count;
                var percentScaleItem = new MenuItem();
                percentScaleItem.Header = (Properties.Resources.EnumLabel_BinScale_Percent);
                percentScaleItem.IsChecked = (SelectedHistogramScale.HasValue && (SelectedHistogramScale.Value == BinScale.Percent));
                percentScaleItem.PreviewMouseLeftButtonUp += MenuItemMouseUp;
                percentScaleItem.Tag = BinScale.Percent;
                menu.Items.Add(countScaleItem);
                menu.Items.Add(percentScaleItem);
            }
            if(ShowOverlayHistogramScale)
            {
                var percentMaxScaleItem = new MenuItem();
                percentMaxScaleItem.Header = (Properties.Resources.EnumLabel_BinScale_PercentMax);
                percentMaxScaleItem.IsChecked = (SelectedHistogramScale.HasValue && (SelectedHistogramScale.Value == BinScale.PercentMax));
                percentMaxScaleItem.PreviewMouseLeftButtonUp += MenuItemMouseUp;
                percentMaxScaleItem.Tag = BinScale.PercentMax;

                menu.Items.Add(percentMaxScaleItem);
                
            }

            // A separator is added only when both the histogram group and the axis group are
            // shown. A menu with only the overlay entry and axes gets none.
            if (ShowHistogramScale && ShowAxes)
                menu.Items.Add(new Separator());

            if (ShowAxes)
                AddAxisItems(menu.Items, AvailableMeasurements, NewTopLevelAxisItem, NewAxisItem, AvailableScales);

            menu.IsOpen = true;
        }

        /// <summary>
        /// Create a new top level axis menu item
        /// </summary>
        /// <param name="axis">The axis.</param>
        /// <returns>A menu item.</returns>
        private MenuItem NewTopLevelAxisItem(AxisSettings axis)
        {
            var menuItem = new ClickableParentMenuItem();
            menuItem.Header = GenerateParameterDescription(axis);
            menuItem.PreviewMouseLeftButtonUp += MenuItemMouseUp;
            // In multiple selection the menu stays open so several axes can be toggled in one
            // visit.
            menuItem.StaysOpenOnClick = (SelectionMode == SelectionMode.MultipleSelection);

            // If this is top-level and acts like a scale (Time or IndexSortingMeasurement, no dropdown) and multiple-select
            // is enabled, this will us better able to show whether we are selected
            if (axis.IsTimeMeasurement || axis.IsIndexSortingMeasurement)
                menuItem.IsChecked = IsSelectedAxis(axis);

            menuItem.Tag = axis;
            return menuItem;
        }

        /// <summary>
        /// Create a new axis menu item
        /// </summary>
        /// <param name="axis">The axis.</param>
        /// <returns>A menu item.</returns>
        private MenuItem NewAxisItem(AxisSettings axis)
        {
            return new MenuItem
            {
                Header = GenerateAxisText(axis),
                IsChecked = IsSelectedAxis(axis),
                StaysOpenOnClick = (SelectionMode == SelectionMode.MultipleSelection),
                Tag = axis
            };
        }

        /// <summary>
        /// Gets a value indicating whether the axis is currently selected
        /// </summary>
        /// <param name="axis">The axis to check</param>
        /// <returns>A boolean indicating the selection status</returns>
        private Boolean IsSelectedAxis(AxisSettings axis)
        {
            // Matches on measurement name and scale, so a separate but equal AxisSettings instance
            // still counts as selected.
            return SelectedAxes != null && SelectedAxes.Any(A => AxisSettings.MeasurementNameAndScaleComparer.Equals(A, axis));
        }

        #endregion
        #region Internal Members

        ////---Internal Methods---

        /// <summary>
        /// Generate the parameter description for an axis, avoiding duplicate texts
        /// </summary>
        /// <param name="axis">The axis</param>
        /// <returns>The parameter description</returns>
        internal static String GenerateParameterDescription(AxisSettings axis)
        {
            // A null Measurement passes this test and then throws on the next line.
            if (axis.Measurement == null || String.Compare(axis.Measurement.Name, axis.Measurement.Description, System.StringComparison.CurrentCulture) == 0)
            {
                // When name and description are equal only the name is shown, e.g. "FSC" rather
                // than a pairing of "FSC" with "FSC".
                return axis.Measurement.Name;
            }
            else
            {
                return String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Common_HeaderAndValue, axis.Measurement.Name, axis.Measurement.Description);
            }
        }

        /// <summary>
        /// Generate the text that will appear on the menu presentation
        /// </summary>
        /// <param name="axis">The axis.</param>
        /// <returns>The axis text.</returns>
        internal static String GenerateAxisText(AxisSettings axis)
        {
            return String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Sheet_TransformNamePlusScale, axis.Measurement.Name, axis.Scale.Description());
        }

        /// <summary>
        /// Add axis items to collection.
        /// </summary>
        /// <param name="items">Menu item collection.</param>
        /// <param name="availableMeasurements">The set of <see cref="Measurement"/>s to display.</param>
        /// <param name="topLevelGenerator">Method for creating the top-level items.  Takes an AxisSettings and returns a <see cref="MenuItem"/></param>
        /// <param name="axisGenerator">Method for creating the scale items.  Takes an AxisSettings and returns a <see cref="MenuItem"/></param>
        /// <param name="availableScales">Enumerable collection of scales.</param>
        internal static void AddAxisItems(ItemCollection items, IEnumerable<Measurement> availableMeasurements, System.Func<AxisSettings, MenuItem> topLevelGenerator, 
            System.Func<AxisSettings, MenuItem> axisGenerator, IEnumerable<Scale> availableScales)
        {
            // Sorted by ID so the parameter order stays stable whatever order the caller supplies.
            var measurements = availableMeasurements.OrderBy(M => M.ID);
            bool any = false;
            foreach (var measurement in measurements)
            {
                any = true;
                // The top item carries the measurement's default scale, so clicking it directly
                // picks that scale.
                var axis = new AxisSettings(measurement, measurement.DefaultScale);
                var topMenuItem = topLevelGenerator(axis);

                // Enumerate the scales when the measurement is not a time measurement or when the measurement is not associated with an index sorting measurement
                if (measurement.MeasurementType != SignalMeasurement.Time && measurement.SortType == SortIndexType.None)
                {
                    foreach (var scale in availableScales)
                        topMenuItem.Items.Add(axisGenerator(new AxisSettings(measurement, scale)));
                }
                
                items.Add(topMenuItem);
            }

            // An empty measurement list yields a single disabled placeholder entry instead of an
            // empty menu.
            if (!any)
            {
                var noParams = new MenuItem
                {
                    Header = Properties.Resources.Sheet_AxisMenu_NoParameters,
                    IsEnabled = false
                };
                items.Add(noParams);
            }
        }

        #endregion
        
        #region Private Members

        ////---Private Methods---

        /// <summary>
        /// MenuItem selected.
        /// </summary>
        private void MenuItemMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Uses e.Source, not sender, because the handler sits on the top-level item and the
            // press may come from a scale entry in its submenu.
            var sourceItem = e.Source as MenuItem;

            if ((sourceItem != null))
            {
                // The Tag holds either a BinScale or an AxisSettings; each cast yields null for
                // the other kind.
                var binScale = sourceItem.Tag as BinScale?;
                var axis = sourceItem.Tag as AxisSettings;

                if ((axis != null))
                {
                    if (SelectionMode == Sheet.SelectionMode.SingleSelection)
                    {
                        // If this is single select, then the top level is what we want to 
                        // indicate to the user, so don't do anything fancy

                        AxisClicked(axis, true);
                        CloseMenu(sourceItem);
                    }
                    else
                    {
                        // If this is multiple select, then we want to toggle the item on the submenu
                        // so the user can see what exactly they picked

                        if (sourceItem.Items.Count > 0)
                        {
                            // In multiple selection the matching submenu entry is toggled when
                            // present, so the check shows on the exact scale picked.
                            foreach (MenuItem subMenu in sourceItem.Items)
                            {
                                var subAxis = subMenu.Tag as AxisSettings;
                                if (AxisSettings.MeasurementNameAndScaleComparer.Equals(subAxis, axis))
                                {
                                    sourceItem = subMenu;
                                    break;
                                }
                            }
                        }

                        // Without a submenu, as for time or index sorting, the top item itself is
                        // toggled.
                        sourceItem.IsChecked = !sourceItem.IsChecked;
                        AxisClicked(axis, sourceItem.IsChecked);
                    }
                }
                else if (binScale.HasValue)
                {
                    if (HistogramScaleSelected != null)
                        HistogramScaleSelected(binScale.Value);

                    CloseMenu(sourceItem);
                }

                // Marked handled so the menu item's own click does not also toggle or close the
                // menu.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Raises the desired event to indicate whether the axis has been toggled
        /// </summary>
        /// <param name="axis">The axis</param>
        /// <param name="selected">Was axis selected</param>
        private void AxisClicked(AxisSettings axis, bool selected)
        {
            if (selected && AxisSelected != null)
                AxisSelected(axis);
            else if (!selected && AxisDeselected != null)
                AxisDeselected(axis);
        }

        /// <summary>
        /// Close the menu container
        /// </summary>
        /// <param name="sourceItem">The original source item</param>
        private static void CloseMenu(MenuItem sourceItem)
        {
            // Closes the whole context menu, not only the submenu holding the item.
            var menu = sourceItem.FindLogicalParent<ContextMenu>();
            menu.IsOpen = false;
        }
        #endregion
    }
}
