using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using SELRODEX.MicroMvvm;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
	/// <summary>
	/// Interaction logic for StatisticsPage.xaml
	/// </summary>
	public partial class StatisticsPage : UserControl, IRadialPage, IDelayUpdate
	{
		/// <summary>
		/// Null until the first Update; every handler returns early while it is null, so nothing is
		/// sent to the model before the page has a selection.
		/// </summary>
		SelectionState CurrentState;

		/// <summary>
		/// Set while controls are written from the model so the Checked/Unchecked handlers ignore
		/// those changes and do not send them back as user actions.
		/// </summary>
		private bool Updating = false;

		private StatisticsPageVM statisticsPageVM;

		#region Constructor

		public StatisticsPage()
		{
			InitializeComponent();

			// Don't let button events propogate up through the stats
			// page - hold the mouse down on the '+' button to zoom
			// the sheet should not move behind the stats page
			this.AddHandler(Button.ClickEvent, new RoutedEventHandler(ButtonClicked), false);

			// CurrentState is still null at this point; the view model receives the real state
			// through its CurrentState property in Update.
			statisticsPageVM = new StatisticsPageVM(CurrentState);
			this.DataContext = statisticsPageVM;
		}

		private void ButtonClicked(object sender, RoutedEventArgs e)
		{
			// Marking the click handled stops it bubbling to the sheet, so holding a button here
			// does not move the sheet behind the page.
			e.Handled = true;
		}

		#endregion

		#region IRadialPage methods

		/// <summary>
		/// Rebuilds every checkbox from the current selection. Where items disagree a merged value
		/// can be null, which leaves a three-state checkbox indeterminate.
		/// </summary>
		public void Update(SelectionState state)
		{
			CurrentState = state;
			statisticsPageVM.CurrentState = state;

			if (CurrentState == null)
			{
				return;
			}

			// Work out what the actions should be - for each page the action is based on the first
			// page in the selection. This allows various options (like show all and hide empty) to
			// be switched on for all plots, irrespective of which plot was chosen for by the click

			SetStatisticsAction.PopulationStatistics popStats =
				SetStatisticsAction.PopulationStatistics.Create(RadialMenuUtilities.GetPopulationStatistics(CurrentState.SheetItems[0].Item));

			// A null result means the first item has no such statistics; CheckAgainst then folds
			// in every other selected item.
			SetStatisticsAction.ScaleStatistics xScaleStats =
				SetStatisticsAction.ScaleStatistics.Create(RadialMenuUtilities.GetXStatistics(CurrentState.SheetItems[0].Item));

			SetStatisticsAction.ScaleStatistics yScaleStats =
				SetStatisticsAction.ScaleStatistics.Create(RadialMenuUtilities.GetYStatistics(CurrentState.SheetItems[0].Item));

			// Stats visible action (show/hide stats box)
			bool? showStats = RadialMenuUtilities.GetShowStatistics(CurrentState.SheetItems[0].Item);

			// Show all items action (shows items that were hidden using the expander triangle)
			bool? showAllItems = RadialMenuUtilities.GetShowTheAllItem(CurrentState.SheetItems[0].Item);

			// Hide empty stat rows option for tree histograms (hides rows if there are no values)
			var hideEmptyStatRowOption = new EmptyStatRowOptionSettings(CurrentState.SheetItems[0].Item);

			// The loop also visits SheetItems[0], which already seeded the values, so merging it
			// again only repeats a value that is already there.
			foreach (SheetItemNode selectedItem in CurrentState.SheetItems)
			{
				popStats = SetStatisticsAction.PopulationStatistics.CheckAgainst(popStats,
					RadialMenuUtilities.GetPopulationStatistics(selectedItem.Item));

				xScaleStats = SetStatisticsAction.ScaleStatistics.CheckAgainst(xScaleStats,
					RadialMenuUtilities.GetXStatistics(selectedItem.Item));

				yScaleStats = SetStatisticsAction.ScaleStatistics.CheckAgainst(yScaleStats,
					RadialMenuUtilities.GetYStatistics(selectedItem.Item));

				showStats = RadialMenuUtilities.MergeValues(showStats,
					RadialMenuUtilities.GetShowStatistics(selectedItem.Item));

				showAllItems = RadialMenuUtilities.MergeValues(showAllItems,
					RadialMenuUtilities.GetShowTheAllItem(selectedItem.Item));

				hideEmptyStatRowOption.Merge(selectedItem.Item);
			}

			// Null means no merged population statistics; a default all-false object is put in so
			// the checkbox assignments below always have a value to read.
			if (popStats == null)
			{
				// No property
				PopStatsPanel.Visibility = Visibility.Collapsed;
				popStats = new SetStatisticsAction.PopulationStatistics(false);
			}
			else
			{
				PopStatsPanel.Visibility = Visibility.Visible;

				// These two options follow only the first selected item, not the merge across all
				// items.
				bool absCntVisible = RadialMenuUtilities.GetAbsCntStatisticsVisibility(CurrentState.SheetItems[0].Item);
				if (!absCntVisible)
				{
					StatAbsCnt.Visibility = Visibility.Collapsed;
				}
				else
				{
					StatAbsCnt.Visibility = Visibility.Visible;
				}

				bool gptVisible = RadialMenuUtilities.GetGptStatisticsVisibility(CurrentState.SheetItems[0].Item);
				if (!gptVisible)
				{
					StatPctPrtGated.Visibility = Visibility.Collapsed;
				}
				else
				{
					StatPctPrtGated.Visibility = Visibility.Visible;
				}
			}

			if (xScaleStats == null)
			{
				xScaleStats = new SetStatisticsAction.ScaleStatistics(false);

				XStatsPanel.Visibility = Visibility.Collapsed;
			}
			else
			{
				XStatsPanel.Visibility = Visibility.Visible;
			}

			if (yScaleStats == null)
			{
				yScaleStats = new SetStatisticsAction.ScaleStatistics(false);
				YStatsPanel.Visibility = Visibility.Collapsed;
			}
			else
			{
				YStatsPanel.Visibility = Visibility.Visible;
			}

			// Hide empty stat rows box for tree histograms only
			TreeStatsPanel.Visibility = hideEmptyStatRowOption.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			try
			{
				// Everything up to the finally block changes checkboxes from the model; the flag
				// must stay set until the last assignment, or each change would run a model
				// action.
				Updating = true;
				StatNumber.IsChecked = popStats.ShowCount;
				StatPctGated.IsChecked = popStats.ShowPercentGated;
				StatPctPrtGated.IsChecked = popStats.ShowGparentPercentGated;
				StatPctTotal.IsChecked = popStats.ShowPercentTotal;
				StatAbsCnt.IsChecked = popStats.ShowAbsCnt;

				XStatCV.IsChecked = xScaleStats.ShowCV;
				XStatHalfCV.IsChecked = xScaleStats.ShowHPCV;
				XStatMax.IsChecked = xScaleStats.ShowMaximum;
				XStatArithmeticMean.IsChecked = xScaleStats.ShowArithmeticMean;
				XStatMedian.IsChecked = xScaleStats.ShowMedian;
				XStatMedianBin.IsChecked = xScaleStats.ShowMedianBin;
				XStatMin.IsChecked = xScaleStats.ShowMinimum;
				XStatMode.IsChecked = xScaleStats.ShowMode;
				XStatStdDev.IsChecked = xScaleStats.ShowStdDev;
				XStatGeometricMean.IsChecked = xScaleStats.ShowGeometricMean;

				YStatCV.IsChecked = yScaleStats.ShowCV;
				YStatHalfCV.IsChecked = yScaleStats.ShowHPCV;
				YStatMax.IsChecked = yScaleStats.ShowMaximum;
				YStatArithmeticMean.IsChecked = yScaleStats.ShowArithmeticMean;
				YStatMedian.IsChecked = yScaleStats.ShowMedian;
				YStatMedianBin.IsChecked = yScaleStats.ShowMedianBin;
				YStatMin.IsChecked = yScaleStats.ShowMinimum;
				YStatMode.IsChecked = yScaleStats.ShowMode;
				YStatStdDev.IsChecked = yScaleStats.ShowStdDev;
				YStatGeometricMean.IsChecked = yScaleStats.ShowGeometricMean;

				StatsVisible.IsChecked = showStats;
				ShowAllItemCheckbox.IsChecked = showAllItems;
				HideEmptyStatRows.IsChecked = hideEmptyStatRowOption.Value;
			}
			finally
			{
				Updating = false;
			}
		}

		/// <summary>
		/// Gate checkboxes live inside list item containers that only exist once the list is
		/// rendered, so they are refreshed after the page is shown.
		/// </summary>
		public void UpdateAfterShown(SelectionState state)
		{
			try
			{
				Updating = true;
				UpdateGateVisibleCheckboxes();
			}
			finally
			{
				Updating = false;
			}
		}

		private void UpdateGateVisibleCheckboxes()
		{
			var list = statisticsPageVM.GatesList;
			// The checkboxes bind the UI flag, which the action copies into the model's flag.
			foreach (var gate in list)
			{
				gate.IsShownInStatsPaneForUIBinding = gate.IsShownInStatsPane;
			}

			// Before the containers are generated ContainerFromIndex returns null, so nothing is
			// set until generation has finished.
			if (GatesListBox.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				for (int i = 0; i < list.Count; ++i)
				{
					var itemContainer = GatesListBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
					var containerCheckbox = Common.VisualTreeUtilities.FindVisualChild<CheckBox>(itemContainer);
					if (containerCheckbox != null)
					{
						containerCheckbox.IsChecked = list[i].IsShownInStatsPane;
					}
				}
			}
		}

		/// <summary>
		/// Sets only the checkbox visuals, with Updating raised so their Checked/Unchecked events
		/// do not each run a SetStatisticsAction; the one action comes from the caller.
		/// </summary>
		private void UpdateGateCheckboxesCheckedStatus(bool isChecked)
		{
			Updating = true;
			try
			{
				var list = statisticsPageVM.GatesList;

				for (int i = 0; i < list.Count; ++i)
				{
					var itemContainer = GatesListBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
					var containerCheckbox = Common.VisualTreeUtilities.FindVisualChild<CheckBox>(itemContainer);
					if (containerCheckbox != null)
					{
						containerCheckbox.IsChecked = isChecked;
					}
				}
			}
			finally 
			{
				Updating = false; 
			}
		}

		public string Header
		{
			get { return Properties.Resources.Sheet_RadialStats; }
		}

		public string IconPath 
		{
			get { return "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/percent.png"; }
		}

		#endregion

		#region Select / Clear Options

		/// <summary>
		/// Sets all the possible statistics options so that all the stats and gates shown are displayed 
		/// </summary>
		private void SelectAllClick(object sender, RoutedEventArgs e)
		{
			OnCheckUncheckClicked(true);
		}

		/// <summary>
		/// Sets all the possible statistics options so that none of the stats and gates show
		/// </summary>
		private void ClearSelectionClick(object sender, RoutedEventArgs e)
		{
			OnCheckUncheckClicked(false);
		}

		/// <summary>
		/// true selects every visible statistic and gate, false clears them; one
		/// SetStatisticsAction covers the whole selection.
		/// </summary>
		private void OnCheckUncheckClicked(bool checkAllStats)
		{
			if (Updating || CurrentState == null)
			{
				return;
			}

			// Clearing passes null for show-stats rather than false, so the statistics box keeps
			// its current visibility and only its contents are cleared.
			bool? showPopAndScaleStatsValue = (checkAllStats ? (bool?)true : null);


			// Each stat panel is undefined until there is at lease one stat defined in the model. This may be the result
			// of a mixed selection without an option

			SetStatisticsAction.PopulationStatistics popStats = 
				(PopStatsPanel.Visibility == Visibility.Visible) ? 
				new SetStatisticsAction.PopulationStatistics(checkAllStats) : 
				null; // as null value is kept within the model for undifined ValueAndStats component

			// A hidden panel means the selection has no such statistics; null keeps the model's
			// undefined value as it is.
			SetStatisticsAction.ScaleStatistics xScaleStats = 
				(XStatsPanel.Visibility == Visibility.Visible) ? 
				new SetStatisticsAction.ScaleStatistics(checkAllStats) : 
				null;

			SetStatisticsAction.ScaleStatistics yScaleStats =
				(YStatsPanel.Visibility == Visibility.Visible) ?
				new SetStatisticsAction.ScaleStatistics(checkAllStats) :
				null;

			// The checkbox states are changed before the action is built so the gates list sent
			// with it matches what the user sees.
			UpdateGateCheckboxesCheckedStatus(checkAllStats);

			CurrentState.Host.Model.Execute(new SetStatisticsAction(CurrentState.SheetItemSelection,
				showPopAndScaleStatsValue, // Show stats at all 
				null, // Hide empty rows - only applies to tree histos
				checkAllStats, // Show all items, even those hidden with the expander triangle
				popStats, xScaleStats, yScaleStats,
				statisticsPageVM.GatesList));
		}

		#endregion

		#region Other Visibility Events

		/// <summary>
		/// Show/hide the whole stats box
		/// </summary>
		private void StatsVisibleChanged(object sender, RoutedEventArgs e)
		{
			if (Updating || CurrentState == null)
			{
				return;
			}

			// An indeterminate state (mixed selection) sends nothing; only a definite true or
			// false is applied.
			bool? showStats = StatsVisible.IsChecked;
			if (showStats.HasValue)
			{
				CurrentState.Host.Model.Execute(new SetShowStatisticsAction(CurrentState.SheetItemSelection,
					StatsVisible.IsChecked.Value));
			}
		}

		/// <summary>
		/// Show/hide empty rows in the tree histogram stats box
		/// </summary>
		private void ShowEmptyRowsChanged(object sender, RoutedEventArgs e)
		{
			if (Updating || CurrentState == null)
			{
				return;
			}

			CurrentState.Host.Model.Execute(new SetStatisticsAction(CurrentState.SheetItemSelection,
				null, // show stats at all
				HideEmptyStatRows.IsChecked, // Hide empty rows option
				(SetStatisticsAction.PopulationStatistics)null,
				(SetStatisticsAction.ScaleStatistics)null,
				(SetStatisticsAction.ScaleStatistics)null));
		}

		/// <summary>
		/// Show/hide items in the stats box
		/// </summary>
		private void StatEnabledChanged(object sender, RoutedEventArgs e)
		{
			// Shared by every statistic checkbox, the Show All checkbox and the gate checkboxes,
			// so the whole state of the page is read from the controls each time.
			if (Updating || CurrentState == null)
			{
				return;
			}

			// Manually add a flag to indicate that any visibility check was applied manually
			bool? showStatsVisibility;
			showStatsVisibility = null;

			CheckBox box = sender as CheckBox;
			bool? showAllItemsValue = ShowAllItemCheckbox.IsChecked;

			if (box != null)
			{
				bool? boxIsChecked = box.IsChecked;
				// Ticking any box also asks to show the statistics box; unticking passes null, so
				// the box's visibility is left as it was.
				if (boxIsChecked.GetValueOrDefault() && boxIsChecked.HasValue)
				{
					showStatsVisibility = true;
				}
			}

			// Unlike the X and Y blocks this one is built even when its panel is hidden, so it is
			// sent with the hidden panel's unchecked values.
			SetStatisticsAction.PopulationStatistics popStats = new SetStatisticsAction.PopulationStatistics();
			popStats.ShowCount = StatNumber.IsChecked;
			popStats.ShowPercentGated = StatPctGated.IsChecked;
			popStats.ShowGparentPercentGated = StatPctPrtGated.IsChecked;
			popStats.ShowPercentTotal = StatPctTotal.IsChecked;
			popStats.ShowAbsCnt = StatAbsCnt.IsChecked;

			SetStatisticsAction.ScaleStatistics xScaleStats = null;
			if (XStatsPanel.Visibility == Visibility.Visible)
			{
				xScaleStats = new SetStatisticsAction.ScaleStatistics();
				xScaleStats.ShowCV = XStatCV.IsChecked;
				xScaleStats.ShowHPCV = XStatHalfCV.IsChecked;
				xScaleStats.ShowMaximum = XStatMax.IsChecked;
				xScaleStats.ShowArithmeticMean = XStatArithmeticMean.IsChecked;
				xScaleStats.ShowMedian = XStatMedian.IsChecked;
				xScaleStats.ShowMedianBin = XStatMedianBin.IsChecked;
				xScaleStats.ShowMinimum = XStatMin.IsChecked;
				xScaleStats.ShowMode = XStatMode.IsChecked;
				xScaleStats.ShowStdDev = XStatStdDev.IsChecked;
				xScaleStats.ShowGeometricMean = XStatGeometricMean.IsChecked;
			}

			SetStatisticsAction.ScaleStatistics yScaleStats = null;
			if (YStatsPanel.Visibility == Visibility.Visible)
			{
				yScaleStats = new SetStatisticsAction.ScaleStatistics();
				yScaleStats.ShowCV = YStatCV.IsChecked;
				yScaleStats.ShowHPCV = YStatHalfCV.IsChecked;
				yScaleStats.ShowMaximum = YStatMax.IsChecked;
				yScaleStats.ShowArithmeticMean = YStatArithmeticMean.IsChecked;
				yScaleStats.ShowMedian = YStatMedian.IsChecked;
				yScaleStats.ShowMedianBin = YStatMedianBin.IsChecked;
				yScaleStats.ShowMinimum = YStatMin.IsChecked;
				yScaleStats.ShowMode = YStatMode.IsChecked;
				yScaleStats.ShowStdDev = YStatStdDev.IsChecked;
				yScaleStats.ShowGeometricMean = YStatGeometricMean.IsChecked;
			}

			CurrentState.Host.Model.Execute(new SetStatisticsAction(CurrentState.SheetItemSelection,
																	showStatsVisibility,
																	null, // Hide empty rows - only applies to tree histos
																	showAllItemsValue, 
																	popStats, 
																	xScaleStats, 
																	yScaleStats,
																	statisticsPageVM.GatesList));
		}

		#endregion

		#region IDelayUpdate Members

		public bool IsUpdatingFromModel { get; set; }

		#endregion

		#region Private Classes

		/// <summary>
		/// Hide empty rows option property merger
		/// </summary>
		private class EmptyStatRowOptionSettings
		{
			bool _IsVisible;
			public bool IsVisible { get { return _IsVisible; } }

			bool? _Value;
			public bool? Value { get { return _Value; } }

			/// <summary>
			/// Creates a hide empty stat rows option object from an item (only set for TreeHistogramSheetitems)
			/// </summary>
			public EmptyStatRowOptionSettings(SheetItem item)
			{
                var treeItem = item as TreePlotSheetItem;
				if (treeItem != null)
				{
					_IsVisible = true;
					_Value = treeItem.HideEmptyStatisticsRows;
				}
				else
				{
					_IsVisible = false;
					_Value = null;
				}
			}

			/// <summary>
			/// Merges a new item into the existing option
			/// </summary>
			public void Merge(SheetItem item)
			{
				var treeItem = item as TreePlotSheetItem;
				if (treeItem != null)
				{
					// The first tree item met seeds the value, so non-tree items that came earlier
					// do not turn it into a mixed value.
					if (!IsVisible)
					{
						_IsVisible = true;
						_Value = treeItem.HideEmptyStatisticsRows;
					}
					else
					{
						_Value = RadialMenuUtilities.MergeValues(Value, treeItem.HideEmptyStatisticsRows);
					}
				}
			}
		}

		#endregion
	}
}
