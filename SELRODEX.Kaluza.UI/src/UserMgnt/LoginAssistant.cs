/*
 * Runs the login sequence: it shows the login dialog modally, reloads saved settings and the
 * language, then acts on the dialog's result. An initial or expired password sends the user
 * through a forced change in ChangePasswordView, and an expiring one only shows a notice. The
 * returned bool tells the caller whether the application may proceed.
 */
using System;
using System.Windows;
using SELRODEX.Kaluza.CFR.UserMgnt.Utilities;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.UserMgnt
{
    public static class LoginAssistant
    {
        /// <summary>
        /// Show the login dialog to get user input for login and load user settings if need.
        /// </summary>
        /// <returns></returns>
        public static bool LoginAndLoadSettings()
        {
            var login = new LoginView();
            login.ShowDialog();
            // Load user settings
            Kaluza.UI.Properties.Settings.Default.Reload();
            LanguagePackUtilities.UpdateLanguage();
            switch (login.LoginViewResult)
            {
                case CFR.UserMgnt.ViewModels.LoginViewResult.ExitApp:
                case CFR.UserMgnt.ViewModels.LoginViewResult.Unknown:
                    return false;

                // Login with an initial password: after the notice, the user must set a new
                // password; if the change does not succeed, the session is logged out and false is
                // returned.
                case CFR.UserMgnt.ViewModels.LoginViewResult.NeedChangePassword:
                    login.ViewInteractions.ShowMessageBox(Kaluza.UI.Properties.Resources.Change_Initial_Password,
                        Kaluza.UI.Properties.Resources.Confirm_Dialog_Title,
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    string newPassword;
                    if (ForceChangePassword(login.ViewModel.UserName, out newPassword))
                        return true;

                    CFR.UserMgnt.Utilities.LogoutAssistant.Logout();
                    return false;

                case CFR.UserMgnt.ViewModels.LoginViewResult.PasswordWillExpired:
                    var daysBeforeExpire = login.ViewModel.PasswordWillExpireInDays;
                    string messageToShow;
                    // Zero days selects the expires-today message; otherwise the count fills the
                    // format string, so 3 gives the message stating 3 days.
                    if (daysBeforeExpire == 0)
                        messageToShow = SELRODEX.Kaluza.CFR.UserMgnt.Properties.Resources.Msg_Prompt_PasswordWillExpireToday;
                    else
                        messageToShow = string.Format(Kaluza.UI.Properties.Resources.PasswordWillExpireMessage, daysBeforeExpire);
                    login.ViewInteractions.ShowMessageBox(messageToShow,
                        Kaluza.UI.Properties.Resources.Confirm_Dialog_Title,
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);       
                    return true;

                // An expired password must be changed before continuing; when the change succeeds,
                // the view model logs in again with the new password. Unlike the initial-password
                // case, no logout is done when the change fails.
                case CFR.UserMgnt.ViewModels.LoginViewResult.PasswordIsExpired:
                    login.ViewInteractions.ShowMessageBox(Kaluza.UI.Properties.Resources.PasswordExpireWheatherChangePassword,
                        Kaluza.UI.Properties.Resources.Confirm_Dialog_Title,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    string newPwd;
                    var username = login.ViewModel.UserName;
                    bool result = ForceChangePassword(username, out newPwd);
                    if (!result)
                        return false;

                    login.ViewModel.LoginWithNewPassword(username, newPwd);
                    return true;

                case CFR.UserMgnt.ViewModels.LoginViewResult.Success:
                    return true;

                default:
                    // Any result not handled above throws instead of being treated as a failed
                    // login.
                    throw new NotImplementedException("LoginViewResult: " + login.LoginViewResult + " is not implemented.");
            }
        }

        /// <summary>
        /// Returns true only when the dialog reports Success; in every other case
        /// newPassword is empty.
        /// </summary>
        public static bool ForceChangePassword(string username, out string newPassword)
        {
            // The dialog is modal, so its result and password are read only after it closes.
            var changePwdWindow = new ChangePasswordView(username);
            changePwdWindow.ShowDialog();
            newPassword = changePwdWindow.NewPassword;
            if (changePwdWindow.LoginViewResult == CFR.UserMgnt.ViewModels.LoginViewResult.Success)
                return true;

            return false;
        }
    }
}
