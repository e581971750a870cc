/*
 * Hosts the password change dialog: each constructor builds a ChangePasswordViewModel as the data
 * context, for either the session's logged-in user or a given username, and the password boxes
 * push their contents into it on every edit. After the dialog closes, callers read LoginViewResult
 * and NewPassword, and both read through to the view model.
 */
using System;
using System.Windows;
using SELRODEX.Kaluza.CFR.UserMgnt.Views;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SELRODEX.Kaluza.UI.UserMgnt.Internal;
using DevComponents.WpfRibbon;

namespace SELRODEX.Kaluza.UI.UserMgnt
{
    public partial class ChangePasswordView : AdvWindow
    {
        private ChangePasswordViewModel ChangePwdVM { get; set; }

        public string NewPassword
        {
            get
            {
                // The new password is exposed only when the view model reports Success; any other
                // result yields an empty string, so callers never receive an unconfirmed password.
                if (ChangePwdVM.ChangeInitialPasswordResult == LoginViewResult.Success)
                    return ChangePwdVM.NewPassword;
                return String.Empty;
            }
        }

        public ChangePasswordView()
        {
            InitializeComponent();
            // This overload takes the user from UserSession, so it depends on a user already being
            // held there; the other overload needs only a username.
            User currentLoginUser = UserSession.CurrentLoginUser;
            ICFRViewInteractions vi = new CFRViewInteractions(this);
            ChangePwdVM = new ChangePasswordViewModel(vi, currentLoginUser);
            DataContext = ChangePwdVM;
            _OldPasswordBoxText.Focus();
        }

        public ChangePasswordView(string username)
        {
            InitializeComponent();
            ICFRViewInteractions vi = new CFRViewInteractions(this);
            ChangePwdVM = new ChangePasswordViewModel(vi, username);
            DataContext = ChangePwdVM;
            _OldPasswordBoxText.Focus();
        }

        public LoginViewResult LoginViewResult
        {
            get { return ChangePwdVM.ChangeInitialPasswordResult; }
            private set { ChangePwdVM.ChangeInitialPasswordResult = value; }
        }

        #region Event Handling.

        private void PasswordTextBoxContentChanged(object sender, RoutedEventArgs e)
        {
            // Any edit in one of the three password boxes clears the previous error. A password box
            // cannot be bound, so each edit copies the three boxes into the view model.
            ChangePwdVM.ErrorMsg = string.Empty;
            ChangePwdVM.Password = _OldPasswordBoxText.Password;
            ChangePwdVM.NewPassword = _NewPasswordBoxText.Password;
            ChangePwdVM.ConfirmNewPassword = _ConfirmPasswordBoxText.Password;
        }

        #endregion Event Handling.
    }
}
