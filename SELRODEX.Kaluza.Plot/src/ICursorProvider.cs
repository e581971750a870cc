/*
 * Sets or clears a named cursor on a given element, and raises property-change notifications
 * through INotifyPropertyChanged.
 */
using System.Windows;

namespace SELRODEX.Kaluza.Plot
{
	public interface ICursorProvider : System.ComponentModel.INotifyPropertyChanged
	{
		void SetCursor(FrameworkElement target, string cursor);

		void ClearCursor(FrameworkElement target);
	}
}
