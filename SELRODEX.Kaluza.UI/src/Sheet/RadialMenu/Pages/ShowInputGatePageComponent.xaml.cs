using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System.Windows.Markup;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
	/// <summary>
	/// ShowInputGatePageComponent.
	/// </summary>
	public partial class ShowInputGatePageComponent : UserControl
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
		/// Initializes a new instance of the ShowInputGatePageComponent class.
		/// </summary>
		public ShowInputGatePageComponent()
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
			var firstItemValue = _CurrentState.SheetItems[0].Item.GetShowInputGateNameValue();
			bool showControl = firstItemValue != null;
			foreach (var sheetItem in _CurrentState.SheetItems)
			{
				var mergeValue = sheetItem.Item.GetShowInputGateNameValue();
				if (mergeValue == null)
				{
					// The control is hidden if any selected item does not show gated events, even
					// when the others agree.
					showControl = false;
				}

				// Example: true, true keeps true; any difference gives null, the indeterminate
				// state, and stays null.
				firstItemValue = RadialMenuUtilities.MergeValues(firstItemValue, mergeValue);
			}

			Visibility = showControl ? Visibility.Visible : Visibility.Collapsed;

			try
			{
				_Updating = true;
				// Setting IsChecked raises Checked or Unchecked, which the flag turns into a no-op
				// instead of an action.
				_ShowInputGateName.IsChecked = firstItemValue;
			}
			finally
			{
				_Updating = false;
			}
		}

		/// <summary>
		/// Show Input Gate Name Checked Event Handeler.
		/// </summary>
		/// <param name="sender">The object that generated the event.</param>
		/// <param name="e">The RoutedEventArgs instance.</param>
		private void ShowInputGateNameChecked(object sender, RoutedEventArgs e)
		{
			// A null IsChecked is the mixed state from differing items, so no action is issued for
			// it.
			if (_Updating || _CurrentState == null || _ShowInputGateName.IsChecked == null)
			{
				return;
			}

			_CurrentState.Host.Model.Execute(
				new SetShowInputGateNameInTitleAction(_CurrentState.SheetItemSelection, _ShowInputGateName.IsChecked.Value));
		}
	}
}
