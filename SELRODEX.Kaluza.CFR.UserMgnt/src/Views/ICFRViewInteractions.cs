/*
 * Lets a view model close its owner window or show a message box answered as a bool.
 */
using System.Windows;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Views
{
	public interface ICFRViewInteractions
	{
		void CloseOwnerWindow();

		bool ShowMessageBox(string msg, string title, MessageBoxButton btn, MessageBoxImage image);
	}
}
