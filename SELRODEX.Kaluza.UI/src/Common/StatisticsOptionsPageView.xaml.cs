/*
 * Sets up the statistics options page: the fixed column export control is hidden during
 * acquisition, and both decimal-place inputs get the same bounds that the presenter's setters
 * check.
 */
using System.Windows;

namespace SELRODEX.Kaluza.UI.Common
{
	/// <summary>
	/// Interaction logic for StatisticsOptionsPageView.xaml
	/// </summary>
	public partial class StatisticsOptionsPageView : BaseOptionsView
	{
		public StatisticsOptionsPageView()
		{
			InitializeComponent();

			FixedColumnExport.Visibility = ApplicationState.CurrentState.IsAcquisition ? Visibility.Collapsed : Visibility.Visible;
			NumberDecimalPlacesFloat.Minimum = NumberDecimalPlacesPercent.Minimum = Properties.Settings.Default.Options_MinDecimalPlaces;
			NumberDecimalPlacesFloat.Maximum = NumberDecimalPlacesPercent.Maximum = Properties.Settings.Default.Options_MaxDecimalPlaces;
		}
	}
}
