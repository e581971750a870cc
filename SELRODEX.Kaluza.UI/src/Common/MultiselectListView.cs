using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELRODEX.Kaluza.UI.Common
{
	/// <summary>
	/// Adds limited multiselect functionality to .NET's list view type (allows for keeping selected items selected when a user
	/// clicks on a selected item).
	/// </summary>
	public class MultiselectListView : ListView
	{
		/// <summary>
		/// Overriden.  Returns a new <see cref="MultiselectListViewItem"/>.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			// It's important to remember that only items supplied to a list box by direct XAML are ever of the type
			// MultiselectListViewItem - because the GetContainerForItemOverride method is meant to generate containers for items.
			MultiselectListViewItem pItem = new MultiselectListViewItem();

			GridView pGridView = View as GridView;
			if (pGridView != null)
			{
				// Containers built by hand do not pick up the grid columns automatically, so they
				// are given the GridView's columns or no cells would be drawn.
				GridView.SetColumnCollection(pItem, pGridView.Columns);
			}

			return pItem;
		}
	}

	/// <summary>
	/// A <see cref="ListViewItem"/> that behaves a smidgeon better than the standard <see cref="ListViewItem"/> in a
	/// multi-select <see cref="ListView"/>.
	/// </summary>
	public class MultiselectListViewItem : ListViewItem
	{
		/// <summary>
		/// Overriden.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			// Cleared at the start of every press so a release never replays args left from an
			// earlier click.
			MouseDownArgs = null;
			MultiselectListView pListBox = VisualTreeUtilities.FindVisualParent<MultiselectListView>(this);

			if (pListBox != null && pListBox.SelectionMode == SelectionMode.Extended)
			{
				if (pListBox.SelectedItems.Contains(pListBox.ItemContainerGenerator.ItemFromContainer(this)) && pListBox.SelectedItems.Count > 1)
				{
					// The base class (ListBoxItem) changes the selection on mouse down, which would drop the other selected
					// items.  So we capture the event args that are sent into the OnMouseLeftButtonDown call and don't call
					// the base class's method here.  When the mouse is lifted up ("OnMouseLeftButtonUp" is called) we replay
					// the captured args into the base class's method.
					MouseDownArgs = e;

					e.Handled = true;

					return;
				}
			}

			// Should get here for any case not handled above (single-select mode, an item that isn't selected,
			// or a list with only one item selected).
			base.OnMouseLeftButtonDown(e);
		}

		/// <summary>
		/// Overriden.  Selects an item after a user made the decision to select an item (i.e. when this item was clicked
		/// on and was already selected).
		/// </summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			if (MouseDownArgs != null)
			{
				MouseDownArgs.Handled = false;
				// The stored press is replayed to the base class before the release, so the item
				// gets a full down and up and the selection collapses to it on click.
				base.OnMouseLeftButtonDown(MouseDownArgs);
				MouseDownArgs = null;
			}

			base.OnMouseLeftButtonUp(e);
		}

		// Private members

		/// <summary>
		/// If we're short-circuiting <see cref="OnMouseLeftButtonDown"/>, we'll store a reference to the left button event args
		/// that were sent in, for replaying into the base class.  Otherwise this value is <c>null</c>.
		/// </summary>
		private MouseButtonEventArgs MouseDownArgs;
	}
}
