using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELRODEX.Kaluza.UI.Common
{
	/// <summary>
	/// Adds limited multiselect functionality to .NET's list box type (allows for keeping selected items selected when a user
	/// clicks on a selected item).
	/// </summary>
	public class MultiselectListBox : ListBox
	{
		/// <summary>
		/// Overriden. Returns a new <see cref="MultiselectListBoxItem"/>.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			// It's important to remember that only items supplied to a list box by direct XAML are ever of the type
			// MultiselectListBoxItem - because the GetContainerForItemOverride method is meant to generate containers for items.
			return
				new MultiselectListBoxItem()
				{
					HorizontalContentAlignment = HorizontalAlignment.Stretch,
					VerticalContentAlignment = VerticalAlignment.Stretch,
					IsEnabled = ! DisabledContent
				};
		}
        public void DisableItems()
        {
        }
        /// <summary>
        /// Gets/sets whether the controls are to be disabled. 
        /// </summary>
        public bool DisabledContent
        {
            get { return this._DisabledContent; }
            set
            {
                this._DisabledContent = value;
            }
        }
        private bool _DisabledContent = false;
    }

    /// <summary>
    /// A <see cref="ListBoxItem"/> that behaves a smidgeon better than the standard <see cref="ListBoxItem"/> in a
    /// multi-select <see cref="ListBox"/>.
    /// </summary>
    public class MultiselectListBoxItem : ListBoxItem
    {
        /// <summary>
        /// Overriden.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            MultiselectListBox pListBox = ParentMultiselectListBox;

            // The click is only held back in Extended mode, when the clicked item is selected and
            // at least one other item is also selected.
            if (pListBox != null && pListBox.SelectionMode == SelectionMode.Extended)
            {
                if (pListBox.SelectedItems.Contains(pListBox.ItemContainerGenerator.ItemFromContainer(this)) && pListBox.SelectedItems.Count > 1)
                {
                    // The base class (ListBoxItem) changes the selection on mouse down, which would drop the other
                    // selected items.  So to prevent this we signal to ourselves that we're to cancel a call to the base
                    // class's method, but keep a reference to the mouse button event args that are normally sent in with
                    // method itself.  When the user releases the mouse, we'll then explicitly call the base class's
                    // OnMouseLeftButtonDown method with the arguments that we previously captured.
                    ShortCircuiting = true;

                    // The original args are kept so the same press can be replayed to the base
                    // class when the button is released.
                    TempArgs = e;

                    // Marking the press handled stops the base ListBoxItem from changing the
                    // selection now.
                    e.Handled = true;

                    return;
                }
            }

            // Should get here for any case not handled above (single-select mode, an item that isn't selected,
            // or a list with only one item selected).
            ShortCircuiting = false;
            TempArgs = null;

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Overriden.  Selects an item after a user made the decision to select an item (i.e. when this item was clicked
        /// on and was already selected).
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (ShortCircuiting == true)
            {
                // The handled flag is cleared before the replay because the base handler ignores
                // args already marked handled.
                TempArgs.Handled = false;
                // The deferred selection is applied on release, so dragging a multi-selection
                // keeps all of it, and releasing without a drag selects only this item.
                base.OnMouseLeftButtonDown(TempArgs);

                // ShortCircuiting is reset here so a later release cannot replay this press again.
                ShortCircuiting = false;
                TempArgs = null;
                base.OnMouseLeftButtonUp(e);
            }
            else
            {
                base.OnMouseLeftButtonUp(e);
            }
        }

        /// <summary>
        /// Gets the <see cref="MultiselectListBox"/> that owns this item.
        /// </summary>
        private MultiselectListBox ParentMultiselectListBox
        {
            get { return VisualTreeUtilities.FindVisualParent<MultiselectListBox>(this); }
        }

        // Private members

        /// <summary>
        /// Whether to have our implementation of <see cref="OnMouseLeftButtonDown"/> ignore the operation.
        /// </summary>
        private bool ShortCircuiting;

        /// <summary>
        /// If we're short-circuiting <see cref="OnMouseLeftButtonDown"/>, we'll store a reference to the left button event args
        /// that were sent in for future replays into the base class.  Otherwise this value is undefined.
        /// </summary>
        private MouseButtonEventArgs TempArgs;
    }
}
