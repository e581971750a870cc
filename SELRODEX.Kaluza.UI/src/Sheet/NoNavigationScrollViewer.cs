using System.Windows.Controls;
using System.Windows.Input;

namespace SELRODEX.Kaluza.UI.Sheet
{
	/// <summary>
	/// Represents a <see cref="ScrollViewer"/> that does not respond to keyboard navigation.
	/// </summary>
	public class NoNavigationScrollViewer : ScrollViewer
	{
		/// <summary>
		/// Arrow and paging keys are swallowed, so the keyboard never scrolls the report sheet.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
		}
	}
}
