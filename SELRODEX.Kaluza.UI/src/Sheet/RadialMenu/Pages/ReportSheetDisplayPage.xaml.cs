using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
	/// <summary>
	/// A container for the sheet radial menu display page.
	/// </summary>
	public partial class ReportSheetDisplayPage : BaseDisplayRadialPage
	{
		/// <summary>
		/// Initializes a new instance of the ReportSheetDisplayPage class.
		/// </summary>
		public ReportSheetDisplayPage()
		{
			// Setup the user interface.
			InitializeComponent();
		}

		/// <summary>
		/// Updates the controls to reflect the currently selected items.
		/// </summary>
		/// <param name="state">State object containing the selected items.</param>
		public override void Update(SelectionState state)
		{
			// Update compensation mode toggle.
			_ToggleCompButton.IsChecked = state != null && state.Host.Model.Analysis.CompensationMode == CompensationMode.Apply;
			// Only report sheets have a grid setting; for any other sheet or a null state the
			// toggle is unchecked.
			var reportSheet = state != null ? state.Host.Sheet as Model.ReportSheet : null;
			_ShowHideGridButton.IsChecked = reportSheet != null && reportSheet.ShowGrid;
		}
	}
}
