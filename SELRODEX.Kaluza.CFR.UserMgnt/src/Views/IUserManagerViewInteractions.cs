/*
 * Lets UserManagerViewModel open create and modify dialogs and message boxes, getting the message
 * box answer back as a bool.
 */
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using System.Windows;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Views
{
	public interface IUserManagerViewInteractions
	{
		void ShowCreateUserDialog();

		/// <summary>
		/// Receives the row being edited.
		/// </summary>
		void ShowModifyUserDialog(UserViewModel userToBeModified);

		bool ShowMessageBox(string msg, string title, MessageBoxButton btn, MessageBoxImage image);
	}
}
