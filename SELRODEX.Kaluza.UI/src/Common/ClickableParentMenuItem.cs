using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Derivate of the default MenuItem which supports the click handler even if there are sub items. Sub items are only opened on hover.
    /// </summary>
    public class ClickableParentMenuItem : MenuItem
    {
        /// <summary>
        /// Both handlers pass handledEventsToo as true, so child check changes are seen even when a
        /// child already marked the routed event handled.
        /// </summary>
        public ClickableParentMenuItem()
        {
            // Add the child item checkboxes click handler to detect changes of the state of the child items and update the parent status accordingly
            this.AddHandler(MenuItem.CheckedEvent, new RoutedEventHandler(this.ChildItemCheckedChanged), true);
            this.AddHandler(MenuItem.UncheckedEvent, new RoutedEventHandler(this.ChildItemCheckedChanged), true);
        }

        /// <summary>
        /// Identification of the <see cref="IsAnyChildChecked"/> property.
        /// </summary>
        private static readonly DependencyPropertyKey IsAnyChildCheckedPropertyKey =
            DependencyProperty.RegisterReadOnly("IsAnyChildChecked", typeof(Boolean), typeof(ClickableParentMenuItem), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identification of the <see cref="IsAnyChildChecked"/> property.
        /// </summary>
        public static readonly DependencyProperty IsAnyChildCheckedProperty =
            ClickableParentMenuItem.IsAnyChildCheckedPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets a value indicating whether any of the child checkboxes is checked.
        /// </summary>
        public Boolean IsAnyChildChecked
        {
            get { return (Boolean) this.GetValue(ClickableParentMenuItem.IsAnyChildCheckedProperty); }
            private set { this.SetValue(ClickableParentMenuItem.IsAnyChildCheckedPropertyKey, value); }
        }
        /// <summary>
        /// Identification of the <see cref="AreAllChildrenChecked"/> property.
        /// </summary>
        private static readonly DependencyPropertyKey AreAllChildrenCheckedPropertyKey =
            DependencyProperty.RegisterReadOnly("AreAllChildrenChecked", typeof(Boolean), typeof(ClickableParentMenuItem), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identification of the <see cref="AreAllChildrenChecked"/> property.
        /// </summary>
        public static readonly DependencyProperty AreAllChildrenCheckedProperty =
            ClickableParentMenuItem.AreAllChildrenCheckedPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets a value indicating whether alle of the child checkboxes are checked.
        /// </summary>
        public Boolean AreAllChildrenChecked
        {
            get { return (Boolean) this.GetValue(ClickableParentMenuItem.AreAllChildrenCheckedProperty); }
            private set { this.SetValue(ClickableParentMenuItem.AreAllChildrenCheckedPropertyKey, value); }
        }

        private void ChildItemCheckedChanged(Object sender, RoutedEventArgs e)
        {
            this.UpdateChildCheckedStatus();
        }

        private void CloseContextMenu()
        {
            // Closing the context menu is not enough, because the root menu item would stay open. 
            // So we need to search up for the root menu item (ContextMenu) and close that one as well.
            ContextMenu menu = LogicalTreeUtilities.FindLogicalParent<ContextMenu>(this);
            // FindLogicalParent may return null when the item is not inside a ContextMenu, in
            // which case this line throws.
            menu.IsOpen = false;
        }

        /// <summary>
        /// Recomputing here keeps the summary properties correct for items added after loading,
        /// before any child is checked or unchecked.
        /// </summary>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // As the derivated class is made for the color picker, the ItemsChanged happens late (after window loaded). To address that, it's overridden here.
            this.UpdateChildCheckedStatus();
            base.OnItemsChanged(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Source equals this only when the parent itself was clicked; clicks on sub-items are
            // left to the base MenuItem.
            if (e.Source == this)
            {
                // It wasn't a child handle the click
                this.OnClick();
                if (!this.StaysOpenOnClick)
                {
                    // By default the menu item should close the context menu like any other menu item
                    this.CloseContextMenu();
                }
            }

            // The base handler still runs after the click is handled, so the event is not
            // swallowed.
            base.OnPreviewMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Update the AreAllChildrenChecked and IsAnyChildChecked properties.
        /// </summary>
        /// <remarks>
        /// The MenuItem can't bind to the IsChecked value to trigger this on property changes. So the checked status is updated everytime a child item is checked or unchecked.
        /// </remarks>
        private void UpdateChildCheckedStatus()
        {
            // Starting values give an empty menu AreAllChildrenChecked true and IsAnyChildChecked
            // false.
            Boolean all = true;
            Boolean any = false;

            // The cast to MenuItem throws if Items holds anything else, such as a Separator.
            foreach (MenuItem item in this.Items)
            {
                all &= item.IsChecked;
                any |= item.IsChecked;
            }

            this.AreAllChildrenChecked = all;
            this.IsAnyChildChecked = any;
        }
    }
}
