/*
 * Radial menu display page for cell cycle plots. Update hands the selection to the shared max/min,
 * axis option, input gate and data set name blocks, then sets the phase, algorithm name and
 * statistics checkboxes from all selected cell cycle items. Each checkbox click executes a model
 * action on the whole selection, and every button click is marked handled at this page.
 */
using System.Windows;
namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
	/// <summary>
	/// Interaction logic for CellCyclePlotDisplayPage.xaml
	/// </summary>
	public partial class CellCyclePlotDisplayPage : BaseDisplayRadialPage
	{
		private SelectionState _CurrentState;
		private bool _Updating;


		public CellCyclePlotDisplayPage()
		{
			InitializeComponent();
			AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));
		}

		public override void Update(SelectionState state)
		{
			_CurrentState = state;
			// The child blocks are updated before the null and empty checks, so they also see a
			// null or empty selection.
			_MaxMinBlock.Update(state);
			_AxisOptionsBlock.Update(_CurrentState, false);
			_ShowInputGateBlock.Update(_CurrentState);
			_ShowDataSetNameBlock.Update(_CurrentState);

			if (_CurrentState == null)
			{
				return;
			}

			if (_CurrentState.SheetItems.Count == 0)
			{
				return;
			}

			var item = _CurrentState.SheetItems[0].Item as SELRODEX.Kaluza.Model.CellCyclePlotSheetItem;
			if (item == null)
			{
				return;
			}

			// Starts from the first item and merges in each selected item through
			// RadialMenuUtilities.MergeValues; the nullable result goes straight to IsChecked.
			var showG1 = new bool?(item.ShowG1Phase);
			var showG2 = new bool?(item.ShowG2Phase);
			var showS = new bool? (item.ShowSPhase);
            var showAlgrthm = new bool?(item.ShowCellCycleAlgorithmName);
            var showStatis = new bool?(item.ShowCellCycleStatistics);
			foreach (var sheetItem in _CurrentState.SheetItems)
			{
                // The first item is visited again here.
                var sheet = sheetItem.Item as SELRODEX.Kaluza.Model.CellCyclePlotSheetItem;
				showG1 = RadialMenuUtilities.MergeValues(showG1, sheet.ShowG1Phase);
				showG2 = RadialMenuUtilities.MergeValues(showG2, sheet.ShowG2Phase);
				showS = RadialMenuUtilities.MergeValues(showS, sheet.ShowSPhase);
                showAlgrthm = RadialMenuUtilities.MergeValues(showAlgrthm, sheet.ShowCellCycleAlgorithmName);
                showStatis = RadialMenuUtilities.MergeValues(showStatis, sheet.ShowCellCycleStatistics);
			}

			_ShowG1.IsChecked = showG1;
			_ShowG2.IsChecked = showG2;
			_ShowS.IsChecked = showS;
            _ShowAlgorithm.IsChecked = showAlgrthm;
            _ShowStatistics.IsChecked = showStatis;
		}

		private void ShowPhases()
		{
			if (_CurrentState == null)
			{
				return;
			}
            // An unchecked or indeterminate box counts as false.
            var g1 = _ShowG1.IsChecked ?? false;
            var g2 = _ShowG2.IsChecked ?? false;
            var s = _ShowS.IsChecked ?? false;

			// All three phase flags are sent together, so clicking one also sends the current
			// state of the other two.
			_CurrentState.Host.Model.Execute(
				new Actions.SetShowCellCyclePhasesAction(
					_CurrentState.SheetItemSelection, g1, g2, s));
		}

		private void _ShowG1_Click(object sender, RoutedEventArgs e)
		{
			ShowPhases();
		}

		private void _ShowG2_Click(object sender, RoutedEventArgs e)
		{
			ShowPhases();
		}

		private void _ShowS_Click(object sender, RoutedEventArgs e)
		{
			ShowPhases();
		}
		private void ButtonClicked(object sender, RoutedEventArgs e)
		{
			// Keeps each button click inside this page from bubbling further up.
			e.Handled = true;
		}

		private void _ShowStatistics_Click(object sender, RoutedEventArgs e)
		{
			var showStatis = _ShowStatistics.IsChecked ?? false;

			_CurrentState.Host.Model.Execute(
				new Actions.SetShowCellCycleStatisticAction(
					_CurrentState.SheetItemSelection, showStatis));
		}

		private void _ShowAlgorithm_Click(object sender, RoutedEventArgs e)
		{
			var showAlgrthm = _ShowAlgorithm.IsChecked ?? false;

			_CurrentState.Host.Model.Execute(
				new Actions.SetShowCellCycleAlgorithmNameAction(
					_CurrentState.SheetItemSelection, showAlgrthm));
		}
	}
}
