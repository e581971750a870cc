/*
 * Handles mouse hits on a comparison plot. Clicks on the title are swallowed. A click on the
 * legend opens a series configuration popup; when the "add" section is hit, a new series is
 * created first. A click on the Y1 axis opens a fixed menu of correlation statistics anchored to
 * the first axis label. The statistics menu is built once in the constructor and reused, with its
 * check marks refreshed from the presenter on each open, and choosing an entry executes an action
 * that sets the plot's statistic.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.Selections;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
	internal class ComparisonPlotSheetItemInteractionTool : PlotTrackingTool
	{
		/// <summary>
		/// Array order is the top-to-bottom order of the statistics menu.
		/// </summary>
		private static readonly CorrelationStatistic[] OrderedMenuContents =
		    new[]
		    {
		        CorrelationStatistic.Pearson,
		        CorrelationStatistic.Spearman,
		        CorrelationStatistic.Tanimoto,
		        CorrelationStatistic.PearsonR2,
		        CorrelationStatistic.SpearmanR2,
		        CorrelationStatistic.Tanimoto2,
		        CorrelationStatistic.AbsDiff,
		        CorrelationStatistic.AbsDiff2,
		        CorrelationStatistic.CV,
		        CorrelationStatistic.RSD,
		        CorrelationStatistic.RSDR2,
		        CorrelationStatistic.RME,
		        CorrelationStatistic.MSE,
		    };

		private EnhancedContextMenu StatisticsMenu;
		/// <summary>
		/// Holds the configuration popup currently shown; it is replaced on each legend hit and
		/// cleared when that popup raises Closed.
		/// </summary>
		private ComparisonPlotSeriesConfigurationDisplay ActiveConfigurationDisplay;

		public ComparisonPlotSheetItemInteractionTool(PlotSheetItemView view)
			: base(view)
		{
			StatisticsMenu = new EnhancedContextMenu
			{
				IsMovable = false,
				ShowAdditionalContent = false
			};

			foreach (CorrelationStatistic statistic in OrderedMenuContents)
			{
				// Tag keeps the enum value so the click handler and the check-mark refresh can map
				// an item back to its statistic.
				MenuItem item = new MenuItem
				{
					Header = statistic.Description(),
					Tag = statistic
				};
				item.Click += CorrelationStatisticMenuItemClicked;
				StatisticsMenu.Items.Add(item);
			}
		}

		public override void OnPlotTitleHit(HitTitleRoutedEventArgs e)
		{
			// Handling this event prevents the user from clicking on the plot title.
			e.Handled = true;
			return;
		}

		public override void OnPlotLegendHit(HitLegendRoutedEventArgs e)
		{
			this.UpdateSheetItemSelection(true);

			SheetItemSelection selection = new SheetItemSelection(View.Presenter);
			if (e.Index == -1)
			{
				// the user clicked on the "add a series" section of the legend
				AddComparisonPlotSeriesAction actionToAdd = new AddComparisonPlotSeriesAction(selection);
				// The series must exist before the popup opens, so the action runs first and its
				// ResultSelection addresses the new series; it is shown with startNewInteraction
				// false, while existing series pass true.
				this.Model.Execute(actionToAdd);
				this.ShowSeriesConfigurationDisplay(actionToAdd.ResultSelection, e.Element, false);
			}
			else
			{
				ComparisonPlotSeriesSelection seriesSelection = new ComparisonPlotSeriesSelection(
										 new SheetItemSelection(View.Presenter),
										 e.Index);
				this.ShowSeriesConfigurationDisplay(seriesSelection, e.Element, true);
			}

			e.Handled = true;
		}

		private void ShowSeriesConfigurationDisplay(ComparisonPlotSeriesSelection selectedSeries,
											   FrameworkElement target,
											   bool startNewInteraction)
		{
			this.ActiveConfigurationDisplay = new ComparisonPlotSeriesConfigurationDisplay(Model, selectedSeries, startNewInteraction);
			this.ActiveConfigurationDisplay.Closed += this.ConfigurationDisplayClosed;
			this.ActiveConfigurationDisplay.Display(target, PlacementMode.Bottom);
		}

		private void ConfigurationDisplayClosed(object sender, EventArgs e)
		{
			this.ActiveConfigurationDisplay = null;
		}

		public override void OnPlotAxisHit(HitAxisRoutedEventArgs e)
		{
			this.UpdateSheetItemSelection(false);

			if (e.Axis == PlotAxis.Y1)
			{
				// the user clicked on the statistic type column header
				CorrelationStatistic selectedStatistic = ((ComparisonPlotSheetItemPresenter)(View.Presenter)).Statistic;
				foreach (MenuItem item in StatisticsMenu.Items)
				{
					// Exactly the items whose Tag equals the presenter's current statistic end up
					// checked; all others are unchecked.
					item.IsChecked = ((CorrelationStatistic)item.Tag) == selectedStatistic;
				}

				LabeledAxis YAxis = View.PlotDisplay.PlotSurface.YAxis1 as LabeledAxis;
				StatisticsMenu.Placement = PlacementMode.Left;
				// Relies on Y1 being a LabeledAxis with at least one label. The zero-width
				// rectangle sits at the label's right edge and spans its height, and Left
				// placement puts the menu on the left side of that rectangle.
				StatisticsMenu.PlacementRectangle = new Rect(YAxis.Labels[0].ActualWidth, 0, 0, YAxis.Labels[0].ActualHeight);
				StatisticsMenu.PlacementTarget = YAxis.Labels[0];
				StatisticsMenu.IsOpen = true;
			}

			// Marked handled for every axis, not only Y1.
			e.Handled = true;
		}

		private void CorrelationStatisticMenuItemClicked(object sender, RoutedEventArgs e)
		{
			MenuItem item = e.Source as MenuItem;
			// The selection comes from the host's worklist entry index and sheet rather than from
			// the view's presenter.
			SheetItemSelection selection = new SheetItemSelection(Host.WorklistEntryIndex, Host.Sheet);
			this.Model.Execute(new SetComparisonPlotStatisticAction(selection, (CorrelationStatistic)item.Tag));
		}
	}
}
