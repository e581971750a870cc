using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza
{
	/// <summary>
	/// Interaction logic for EmptySelectionAssistiveView.xaml
	/// </summary>
	public partial class EmptySelectionAssistiveView : UserControl
	{
		/// <summary>
		/// Code-behind only loads the XAML; the view has no logic of its own.
		/// </summary>
		public EmptySelectionAssistiveView()
		{
			this.InitializeComponent();
		}
	}
}
