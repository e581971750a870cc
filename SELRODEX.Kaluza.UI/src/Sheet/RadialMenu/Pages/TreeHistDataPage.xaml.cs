/*
 * Refreshes the tree histogram data page by passing each new selection first to its input data
 * configuration block, then to its bin scale block.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
	/// <summary>
	/// Interaction logic for TreeHistDataPage.xaml
	/// </summary>
	public partial class TreeHistDataPage : BaseDataRadialPage
	{
		public TreeHistDataPage()
		{
			InitializeComponent();
		}

		public override void Update(SelectionState state)
		{
			InputDataConfiguration.Update(state);
			_BinScaleBlock.Update(state);
		}
	}
}
