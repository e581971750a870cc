/*
 * Lets the user manager view model open the user editor as a modal dialog over the owner window,
 * either to create or to modify a user, and show themed message boxes there. Each editor gets its
 * own CFRViewInteractions, so its view model can close that editor rather than the owner.
 */
using System.Windows;
using SELRODEX.Kaluza.CFR.UserMgnt.Views;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.UserMgnt.Internal
{
    internal class UserManagerViewInteractions : IUserManagerViewInteractions
    {
        private Window OwnerWindow;

        public UserManagerViewInteractions(Window owner)
        {
            OwnerWindow = owner;
        }

        public void ShowCreateUserDialog()
        {
            var userEditorView = new UserEditorView { Owner = OwnerWindow };
            var vi = new CFRViewInteractions(userEditorView);
            userEditorView.ViewModel = new UserEditorViewModel(vi, true);
            userEditorView.Title = Resources.User_Editor_Title;//new username
            userEditorView.ShowDialog();
        }

        public void ShowModifyUserDialog(UserViewModel userToBeModified)
        {
            var userEditorView = new UserEditorView { Owner = OwnerWindow };
            var vi = new CFRViewInteractions(userEditorView);
            userEditorView.ViewModel = new UserEditorViewModel(vi, userToBeModified, true);
            userEditorView.Title = Resources.User_Modify_Title;//modiify

            // Both password controls are collapsed when modifying, so the password is neither
            // shown nor edited in this dialog.
            userEditorView._TextBoxPassword.Visibility = Visibility.Collapsed;
            userEditorView._TextBlockPassword.Visibility = Visibility.Collapsed;
            
            // The username stays editable only while the user has no recorded last login time;
            // once the user has logged in, the field is disabled.
            if (userToBeModified.LastLoginTimeInLocal == null)
            {
                userEditorView._TextBoxUsername.IsEnabled = true;
            }
            else
            {
                userEditorView._TextBoxUsername.IsEnabled = false;
            }

            userEditorView.ShowDialog();
        }

        public bool ShowMessageBox(string msg, string title, MessageBoxButton btn, MessageBoxImage image)
        {
            // As in CFRViewInteractions, true means the box returned Yes and any other result
            // gives false.
            bool result = (ThemedMessageBox.Show(
                OwnerWindow, false, "", msg, title, btn, image, MessageBoxResult.OK) == MessageBoxResult.Yes);
            if (result)
            {
                return true;
            }
            return false;
        }
    }
}
