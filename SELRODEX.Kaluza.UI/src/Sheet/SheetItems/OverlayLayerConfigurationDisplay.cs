namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Common;
    using Common.Controls;
    using Model;
    using RadialMenu.Pages;
    using Plot;
    using Actions;
    using Core;
    using Common.Resources;
    using ColorMode = SELRODEX.Kaluza.UI.Common.ColorMode;
    using Grid = System.Windows.Controls.Grid;
    using DataBand = Kaluza.Plot.DataBand;
    using OverlayParameter = Kaluza.Plot.OverlayParameter;

    /// <summary>
    /// Behavior of the pop-up menu used to configure properties for an overlay layer.
    /// </summary>
    internal class OverlayLayerConfigurationDisplay
    {
        /// <summary>
        /// The host control that is displaying this menu.
        /// </summary>
        private ISheetItemHost Host;

        /// <summary>
        /// Picker used to change the fill color of the layer.
        /// </summary>
        private ColorPicker HostedColorPicker;

        /// <summary>
        /// Inline control that is configuring the event sources.
        /// </summary>
        private EventSourceConfigurationComponent HostedEventSourceConfig;

        /// <summary>
        /// Maintains a reference to the data set displayed, so that it can determine when the axis choices need to be rebuilt.
        /// </summary>
        private DataSetRef DisplayedDataSet;

        /// <summary>
        /// Indicates which overlay layer has been selected for configuration.
        /// </summary>
        private OverlayLayerSelection LayerSelection;

        /// <summary>
        /// The popup menu that contains the layer configuration interface
        /// </summary>
        private EnhancedContextMenu Menu;

        /// <summary>
        /// Prevents updates inside member methods from triggering save commands.
        /// </summary>
        private bool Updating;

        /// <summary>
        /// Create a new config menu.
        /// </summary>
        /// <param name="host">The host control that is displaying the menu.</param>
        /// <param name="activeLayer">The pair selected for configuration.</param>
        public OverlayLayerConfigurationDisplay(ISheetItemHost host, OverlayLayerSelection activeLayer)
        {
            // Stores the host and selection, then builds the whole menu up front, because Update
            // needs HostedColorPicker and HostedEventSourceConfig to exist before the menu is ever
            // opened.
            Host = host;
            LayerSelection = activeLayer;

            Menu = new EnhancedContextMenu();
            Menu.AdditionalContentTitle = Properties.Resources.Sheet_LayerConfiguration;
            Menu.AdditionalContent = CreateMenuContent();
            Menu.IsMovable = true;
            Menu.MenuTitle = Properties.Resources.Sheet_Parameters;

            // MenuItem.ClickEvent bubbles, so this one handler receives clicks from every
            // parameter item that UpdateTransformationMenuItems adds later. The colour picker and
            // the delete button raise other events and do not reach it.
            Menu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(TransformationMenuItemClicked));
        }

        /// <summary>
        /// Raised when the menu is completely closed and the elements can be released.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Show the menu relative to some element.
        /// </summary>
        /// <param name="placementTarget">The element the menu should be shown in relation to.</param>
        /// <param name="placementMode">The location the menu pop-up should occur near the element.</param>
        public void Display(FrameworkElement placementTarget, PlacementMode placementMode)
        {
            // Opening is deferred at Input priority so the input event that asked for the menu
            // finishes before the pop-up opens and takes focus.
            Menu.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => {
                placementTarget.ContextMenu = Menu;
                // MenuClosed removes itself, so each Display is matched by exactly one Closed
                // notification.
                Menu.Closed += MenuClosed;
                Menu.Placement = placementMode;
                Menu.PlacementTarget = placementTarget;
                Menu.IsOpen = true;
                // This must come after IsOpen = true, because Update returns without doing
                // anything while the menu is closed.
                Update();
            }));
        }

        /// <summary>
        /// Update any controls in the menu.
        /// </summary>
        public void Update()
        {
            // The flag is set before any control is touched. Setting
            // HostedColorPicker.SelectedItem below then does not trigger OverlayLayerColorChanged
            // to execute a save action. The finally block clears it even if Single throws.
            Updating = true;
            try {
                if (!Menu.IsOpen) {
                    // Skip when not opened
                    return;
                }

                // Single throws unless the selection resolves to exactly one layer in the current
                // model.
                var overlayLayer = LayerSelection.GetLayers(Host.Model).Single();
                var sheetItem = overlayLayer.Owner.Owner;

                HostedColorPicker.SelectedItem = overlayLayer.FillColor;
                // The used colours are those of every layer on the same sheet item, including this
                // one.
                HostedColorPicker.UsedColors = sheetItem.OverlayLayers.Select(layer => layer.FillColor);
                HostedEventSourceConfig.Update(Host, LayerSelection);

                // The parameter items are only rebuilt when the layer's data set reference has
                // changed. Otherwise only their check marks are refreshed.
                UpdateTransformationMenuItems();
            }
            finally {
                Updating = false;
            }
        }

        private FrameworkElement CreateMenuContent()
        {
            // The outer panel allows the options to be aligned using a shared column
            var panel = new StackPanel();
            // With a shared size scope, the "NameGroup" column lines up with any nested grid
            // inside this panel that uses the same group name.
            Grid.SetIsSharedSizeScope(panel, true);

            // A sub-panel is added so we can let it align its nested elements independently from the parent
            // This lets us align the color in one row near the headers, and have the event sources lay
            // out independently based on their needs.
            Grid positionGrid = new Grid();
            positionGrid.RowDefinitions.Add(new RowDefinition());
            // First column is shared, and will have header left-aligned against the shared size group
            positionGrid.ColumnDefinitions.Add(new ColumnDefinition() { SharedSizeGroup = "NameGroup" });
            // Second column is of normal size, and will have grids to the right of it left-aligned within the column
            positionGrid.ColumnDefinitions.Add(new ColumnDefinition());
            panel.Children.Add(positionGrid);

            TextBlock titleColorLabel = new TextBlock();
            titleColorLabel.Text = Properties.Resources.Sheet_OverlayFill;
            positionGrid.Children.Add(titleColorLabel);

            var colorAndDeletePanel = new DockPanel();
            // With LastChildFill off, the delete button docks to the right instead of stretching
            // over the free space.
            colorAndDeletePanel.LastChildFill = false;
            Grid.SetColumn(colorAndDeletePanel, 1);
            positionGrid.Children.Add(colorAndDeletePanel);

            HostedColorPicker = new ColorPicker {
                Height = 20,
                Width = 20,
                Margin = new Thickness(3, 2, 3, 2),
                IsToggleButtonFocusable = false,
                Mode = ColorMode.ColorPatterns
            };
            HostedColorPicker.SelectionChanged += OverlayLayerColorChanged;
            HostedColorPicker.Mode = ColorMode.ColorPatterns;
            DockPanel.SetDock(HostedColorPicker, Dock.Left);
            colorAndDeletePanel.Children.Add(HostedColorPicker);

            Image removeImage = new Image {
                Source = AllStyles.FindGlobalResource<DrawingImage>("imgTrash"),
                Style = AllStyles.FindGlobalResource<Style>("imgSmallStyle")
            };

            Button removeButton = new Button {
                Content = removeImage,
                Style = AllStyles.FindGlobalResource<Style>("btnTransparentStyle"),
                ToolTip = Properties.Resources.Sheet_RemoveHistogramToolTip
            };
            removeButton.Click += DeleteHistogramClicked;

            DockPanel.SetDock(removeButton, Dock.Right);
            colorAndDeletePanel.Children.Add(removeButton);

            HostedEventSourceConfig = new EventSourceConfigurationComponent();
            panel.Children.Add(HostedEventSourceConfig);

            return panel;
        }

        /// <summary>
        /// Handles a click of the delete button next to the overlay layer color picker.
        /// </summary>
        /// <param name="sender">The button that generated the click event.</param>
        /// <param name="e">Defines how the click event propagates.</param>
        private void DeleteHistogramClicked(object sender, RoutedEventArgs e)
        {
            // The menu is closed first, so MenuClosed and the Closed event run before the action
            // removes the layer this menu refers to.
            Menu.IsOpen = false;

            var action = new DeleteOverlayLayerAction(LayerSelection);
            ExecuteAction(action);

            e.Handled = true;
        }

        /// <summary>
        /// Use the host control to execute the action.
        /// </summary>
        /// <param name="action">Action indicating the change to be made.</param>
        private void ExecuteAction(IAction action)
        {
            Host.Model.Execute(action);
        }

        /// <summary>
        /// Handles closing of the popup menu.
        /// </summary>
        /// <param name="sender">Window object that is closing.</param>
        /// <param name="e">Determines how the event continues to propagate.</param>
        private void MenuClosed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            var placementTarget = Menu.PlacementTarget as FrameworkElement;
            // Clearing the context menu stops the target element from reopening this instance on a
            // later right-click.
            placementTarget.ContextMenu = null;
            Menu.Closed -= MenuClosed;
            OnClosed();
        }

        /// <summary>
        /// Raises the Closed event, if there are any subscribers.
        /// </summary>
        private void OnClosed()
        {
            if (Closed != null) {
                Closed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Handles changes to the color picker for overlay.
        /// </summary>
        /// <param name="sender">The overlay color picker.</param>
        /// <param name="e">Determines how the event should propagate.</param>
        private void OverlayLayerColorChanged(object sender, RoutedEventArgs e)
        {
            // Colour changes made by Update reflect the model and must not be written back as new
            // actions.
            if (Updating) {
                return;
            }

            var fillColor = (ColorPattern)HostedColorPicker.SelectedItem;
            // The action is built from the picker's current selection and the stored layer
            // selection. Nothing is cached here.
            var action = new SetOverlayLayerColorAction(LayerSelection, fillColor, false);
            ExecuteAction(action);
            e.Handled = true;
        }

        /// <summary>
        /// Handles synchronization of the content of a menu item with its checked state, when it is clicked by the user.
        /// </summary>
        /// <param name="sender">The menu hierarchy containing the menu item that was clicked.</param>
        /// <param name="e">Determines how the event propagates through the visual tree.</param>
        private void TransformationMenuItemClicked(object sender, RoutedEventArgs e)
        {
            // e.Source is the item that was actually clicked. Bubbled clicks from anything other
            // than a MenuItem execute no action but are still marked handled.
            var clickedItem = e.Source as MenuItem;
            if (clickedItem != null) {
                var axisSetting = clickedItem.Tag as AxisSettings;
                // Picking a parameter in this menu always changes the X axis measurement and scale
                // of the selected layer.
                var action = new SetAxisParameterAction(LayerSelection, BivariateAxis.X, axisSetting.Measurement.Name, axisSetting.Scale);
                ExecuteAction(action);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Synchronized the checked state of menu items to keep them in sync with the displayed axis settings.
        /// </summary>
        private void UpdateTransformationMenuItems()
        {
            var selectedOverlayLayer = LayerSelection.GetLayers(Host.Model).Single();
            // This is a reference comparison. DisplayedDataSet starts out null, so the first
            // Update always builds the items.
            if (selectedOverlayLayer.DataSetRef != DisplayedDataSet) {
                Menu.Items.Clear();
                // Items are created for each parameter
                Menu.Items.Clear();
                // Each measurement gets a parent item, and under it one child item per scale
                // (Linear, Log, Logicle). Both carry their settings in Tag, which is what the
                // click handler and the check-state loop read.
                AxisParameterSelectionMenu.AddAxisItems(Menu.Items, selectedOverlayLayer.DataSetRef.Protocol.Measurements,
                    topLevelItem =>
                        new ClickableParentMenuItem {
                            Header = AxisParameterSelectionMenu.GenerateParameterDescription(topLevelItem),
                            StaysOpenOnClick = true, Tag = topLevelItem
                        },
                    item =>
                        new MenuItem {
                            Header = LabelUtilities.GenerateLabel(item, true, false, true),
                            StaysOpenOnClick = true, Tag = item
                        },
                    new List<Scale>() { Scale.Linear, Scale.Log, Scale.Logicle });
                // The data set is recorded only after the items are built, so later Updates reuse
                // them until the data set changes.
                DisplayedDataSet = selectedOverlayLayer.DataSetRef;
            }

            // Update the check state for all child menu items
            // The checked state is updated using the relationship between their tag and the
            // model, even when the selected item was not from this menu, so that this can track updates
            // in the model that come from the horizontal axis.
            foreach (MenuItem topLevelItem in Menu.Items) {
                // Only ClickableParentMenuItem entries have child items tagged with AxisSettings.
                // Other top-level items are left unchanged.
                if (topLevelItem is ClickableParentMenuItem) {
                    foreach (MenuItem childItem in topLevelItem.Items) {
                        var axisSetting = childItem.Tag as AxisSettings;
                        // Items are matched by measurement name and scale, so a change made
                        // elsewhere (for example from the horizontal axis) still moves the check
                        // mark.
                        var selectedAxis = new AxisSettings(selectedOverlayLayer.Measurement, selectedOverlayLayer.Scale);
                        childItem.IsChecked = axisSetting != null && AxisSettings.MeasurementNameAndScaleComparer.Equals(axisSetting, selectedAxis);
                    }
                }
            }
        }
    }
}
