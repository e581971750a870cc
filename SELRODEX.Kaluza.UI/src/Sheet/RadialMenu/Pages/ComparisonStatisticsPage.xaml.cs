/*
 * Shows and edits the statistics settings of the selected correlation sheet items on a radial menu
 * page. Update merges ShowStatistics and CorrelationStatistic across the selected items with
 * RadialMenuUtilities.MergeValues. It then writes the results into a visibility toggle and one
 * radio button per statistic, with the Updating flag held so the change handlers stay quiet. Later
 * user changes go through the handlers, which build a SetShowStatisticsAction or a
 * SetComparisonPlotStatisticAction on the selection saved by the last Update and execute it
 * through the host model.
 */
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for ComparisonStatisticsPage.xaml
    /// </summary>
    public partial class ComparisonStatisticsPage : UserControl, IRadialPage
    {
        public ComparisonStatisticsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selection from the last Update; both handlers act on it and do nothing while it is null.
        /// </summary>
        private SelectionState CurrentState;
        /// <summary>
        /// True only while Update writes into the controls, so the change handlers ignore those
        /// programmatic changes instead of executing actions that send the model's own values back
        /// to it.
        /// </summary>
        private bool Updating;

        /// <summary>
        /// Updates the current page with the current selection state
        /// </summary>
        /// <param name="state"></param>
        public void Update(SelectionState state)
        {
            Updating = true;
            try
            {
                CurrentState = state;
                if (state == null) return;
                //Get common element
                CorrelationSheetItem item = state.SheetItems[0].Item as CorrelationSheetItem;
                // Item 0 seeds both values and the loop starts at 1 to fold in the rest, so the
                // selection must hold at least one item and every item must be a
                // CorrelationSheetItem.
                bool? vis = item.ShowStatistics;
                CorrelationStatistic? current = item.CorrelationStatistic;
                for (int i = 1; i < state.SheetItems.Count; i++)
                {
                    CorrelationSheetItem other = state.SheetItems[i].Item as CorrelationSheetItem;
                    vis = RadialMenuUtilities.MergeValues(vis, other.ShowStatistics);
                    current = RadialMenuUtilities.MergeValues(current, other.CorrelationStatistic);
                }
                //Set values
                StatsVisible.IsChecked = vis;
                // At most one radio button ends up checked: for a merged value of Median only
                // StatMedian is true and the other twelve are false, and when current is null all
                // thirteen are false.
                StatArithmeticMean.IsChecked = current.HasValue && current.Value == CorrelationStatistic.ArithmeticMean && current.HasValue;
                StatCV.IsChecked = current.HasValue && current.Value == CorrelationStatistic.CV && current.HasValue;
                StatGeometricMean.IsChecked = current.HasValue && current.Value == CorrelationStatistic.GeometricMean && current.HasValue;
                StatHalfCV.IsChecked = current.HasValue && current.Value == CorrelationStatistic.HPCV && current.HasValue;
                StatMax.IsChecked = current.HasValue && current.Value == CorrelationStatistic.Maximum && current.HasValue;
                StatMedian.IsChecked = current.HasValue && current.Value == CorrelationStatistic.Median && current.HasValue;
                StatMedianBin.IsChecked = current.HasValue && current.Value == CorrelationStatistic.MedianBin && current.HasValue;
                StatMin.IsChecked = current.HasValue && current.Value == CorrelationStatistic.Minimum && current.HasValue;
                StatMode.IsChecked = current.HasValue && current.Value == CorrelationStatistic.Mode && current.HasValue;
                StatNumber.IsChecked = current.HasValue && current.Value == CorrelationStatistic.Count && current.HasValue;
                StatPctGated.IsChecked = current.HasValue && current.Value == CorrelationStatistic.PercentGated && current.HasValue;
                StatPctTotal.IsChecked = current.HasValue && current.Value == CorrelationStatistic.PercentTotal && current.HasValue;
                StatStdDev.IsChecked = current.HasValue && current.Value == CorrelationStatistic.StdDev && current.HasValue;
            }
            finally
            {
                Updating = false;
            }
        }

        /// <summary>
        /// Gets the header for the page
        /// </summary>
        public string Header
        {
            get { return Properties.Resources.Sheet_RadialStats; }
        }
        /// <summary>
        /// Gets the uri to the icon
        /// </summary>
        public string IconPath
        {
            // Pack URI that resolves the icon image inside the Kaluza.UI assembly.
            get { return "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/percent.png"; }
        }

        private void StatsVisibleChanged(object sender, RoutedEventArgs e)
        {
            if (Updating == false && CurrentState != null)
            {
                // A null IsChecked, which Update sets when the merged visibility is null, issues
                // no action.
                if (StatsVisible.IsChecked != null)
                    CurrentState.Host.Model.Execute(new SetShowStatisticsAction(CurrentState.SheetItemSelection, (bool)StatsVisible.IsChecked));
            }
        }
        private void CorrelationStatisticChanged(object sender, RoutedEventArgs e)
        {
            if (Updating == false && CurrentState != null)
            {
                RadioButton source = sender as RadioButton;
                // Each radio button's Tag must hold a CorrelationStatistic because the cast
                // unboxes it directly; a sender that is not a RadioButton is ignored.
                if (source != null) CurrentState.Host.Model.Execute(new SetComparisonPlotStatisticAction(CurrentState.SheetItemSelection, (CorrelationStatistic)source.Tag));
            }
        }
    }
}
