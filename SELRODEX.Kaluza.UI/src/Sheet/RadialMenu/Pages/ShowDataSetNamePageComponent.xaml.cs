using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System.Windows.Markup;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
	/// <summary>
	/// ShowDataSetNamePageComponent.
	/// </summary>
	public partial class ShowDataSetNamePageComponent : UserControl
	{
		/// <summary>
		/// The current selection state.
		/// </summary>
		private SelectionState _CurrentState;

		/// <summary>
		/// True while the controls are being updated from the selection state.
		/// </summary>
		private bool _Updating;

		/// <summary>
		/// Initializes a new instance of the ShowDataSetNamePageComponent class.
		/// </summary>
		public ShowDataSetNamePageComponent()
		{
			// Setup the user interface.
			InitializeComponent();
		}

		/// <summary>
		/// Set the current selection state.
		/// </summary>
		/// <param name="state">The selection state.</param>
		public void Update(SelectionState state)
		{
			_CurrentState = state;

			if (_CurrentState == null)
			{
				return;
			}

			// SheetItems must hold at least one item, or indexing the first one throws.
			var firstItemValue = _CurrentState.SheetItems[0].Item.GetShowDataSetNameValue();
			bool showControl = firstItemValue != null;
			foreach (var sheetItem in _CurrentState.SheetItems)
			{
				var mergeValue = sheetItem.Item.GetShowDataSetNameValue();
				if (mergeValue == null)
				{
					// The control is hidden if any selected item lacks the setting, even when the
					// others agree.
					showControl = false;
				}

				// The first item is merged with itself first, which keeps its value. Example:
				// true, true gives checked; true, false gives null, the indeterminate state.
				firstItemValue = RadialMenuUtilities.MergeValues(firstItemValue, mergeValue);
			}

			Visibility = showControl ? Visibility.Visible : Visibility.Collapsed;

			try
			{
				_Updating = true;
				// Setting IsChecked raises Checked or Unchecked, which the flag turns into a no-op
				// instead of an action.
				_ShowDataSetName.IsChecked = firstItemValue;
			}
			finally
			{
				_Updating = false;
			}
		}

		/// <summary>
		/// Show Data Set Name Checked Event Handeler.
		/// </summary>
		/// <param name="sender">The object that generated the event.</param>
		/// <param name="e">The RoutedEventArgs instance.</param>
		private void ShowDataSetNameChecked(object sender, RoutedEventArgs e)
		{
			// A null IsChecked is the mixed state from differing items, so no action is issued for
			// it.
			if (_Updating || _CurrentState == null || _ShowDataSetName.IsChecked == null)
			{
				return;
			}

			_CurrentState.Host.Model.Execute(
				new SetShowDataSetNameInTitleAction(_CurrentState.SheetItemSelection, _ShowDataSetName.IsChecked.Value));
		}
	}
}
