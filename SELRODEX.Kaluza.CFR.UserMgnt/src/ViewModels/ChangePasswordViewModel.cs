/*
 * Backs a change-password dialog. The view binds the old, new and confirmation password fields,
 * and SubmitCommand runs Submit, which checks the input against the user repository before storing
 * the new password. Checking stops at the first broken rule and puts that rule's resource message
 * into ErrorMsg, whose setter also raises HasError so that the bound error icon in
 * ErrorImageSource refreshes. On success ChangeInitialPasswordResult becomes
 * LoginViewResult.Success and the owner window is closed through ViewInteraction. The repository
 * is created lazily on first use and released by Dispose.
 */
using System;
using SELRODEX.Kaluza.CFR.UserMgnt.Constants;
using SELRODEX.Kaluza.CFR.UserMgnt.Utilities;
using SELRODEX.Kaluza.CFR.UserMgnt.Views;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Database.Repositories.UserMgnt;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SELRODEX.MicroMvvm;
using System.Text.RegularExpressions;

namespace SELRODEX.Kaluza.CFR.UserMgnt.ViewModels {
    public class ChangePasswordViewModel : ObservableObject, System.IDisposable
    {
        private string _Password;
        private string _NewPassword;
        private string _ConfirmNewPassword;
        private string _ErrorMsg;
        private RelayCommand _SubmitCommand;
        private string _ErrorImageSource;
        /// <summary>
        /// Backing field for UserRepo; it stays null until the getter first needs a repository.
        /// </summary>
        private IUserRepository _UserRepo;
        private ICFRViewInteractions ViewInteraction { get; set; }
        /// <summary>
        /// Used when the caller already holds the User entity, so this constructor does not query
        /// the repository.
        /// </summary>
        public ChangePasswordViewModel(ICFRViewInteractions viewInteraction, User user)
        {
            User = user;
            ViewInteraction = viewInteraction;
            UserName = user.Username;
        }
        /// <summary>
        /// Looks the user up by name, which creates the repository through UserRepo. If no user is
        /// found, User and UserName stay null, and ValidatePasswordInput later reports
        /// UserNameCannotBeNull.
        /// </summary>
        public ChangePasswordViewModel(ICFRViewInteractions viewInteraction, string username)
        {
            ViewInteraction = viewInteraction;
            User = UserRepo.GetUserByUsername(username);
            if (User != null)
            {
                UserName = User.Username;
            }
        }
        /// <summary>
        /// Disposes the repository and clears the reference, so a later UserRepo read would build a
        /// new one.
        /// </summary>
        public void Dispose()
        {
            if (UserRepo != null)
            {
                UserRepo.Dispose();
                UserRepo = null;
            }
        }
        public User User { get; set; }
        /// <summary>
        /// Creates the repository from RepositoryFactory on first read; the setter lets a caller
        /// supply another instance.
        /// </summary>
        internal IUserRepository UserRepo
        {
            get
            {
                if (_UserRepo == null)
                {
                    _UserRepo = RepositoryFactory.CreateUserRepository();
                }
                return _UserRepo;
            }
            set
            {
                _UserRepo = value;
            }
        }
        public string UserName { get; set; }
        /// <summary>
        /// Each password setter raises PropertyChanged only when EqualOrdinal reports a different
        /// value, so setting the same text again does not notify the view.
        /// </summary>
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                if (!_Password.EqualOrdinal(value, false))
                {
                    _Password = value;
                    RaisePropertyChanged("Password");
                }
            }
        }
        public string NewPassword
        {
            get 
            {
                return _NewPassword;
            }
            set
            {
                if (!_NewPassword.EqualOrdinal(value, false))
                {
                    _NewPassword = value;
                    RaisePropertyChanged("NewPassword");
                }
            }
        }
        public string ConfirmNewPassword
        {
            get 
            {
                return _ConfirmNewPassword;
            }
            set
            {
                if (!_ConfirmNewPassword.EqualOrdinal(value, false))
                {
                    _ConfirmNewPassword = value;
                    RaisePropertyChanged("ConfirmNewPassword");
                }
            }
        }
        /// <summary>
        /// HasError is raised as well so the view reads HasError again, and that getter updates
        /// ErrorImageSource.
        /// </summary>
        public string ErrorMsg
        {
            get { return _ErrorMsg; }
            set
            {
                if (!_ErrorMsg.EqualOrdinal(value, true))
                {
                    _ErrorMsg = value;
                    RaisePropertyChanged("ErrorMsg");
                    RaisePropertyChanged("HasError");
                }
            }
        }
        public string ErrorImageSource
        {
            get { return _ErrorImageSource; }
            set
            {
                if (!_ErrorImageSource.EqualOrdinal(value, true))
                {
                    _ErrorImageSource = value;
                    RaisePropertyChanged("ErrorImageSource");
                }
            }
        }
        /// <summary>
        /// Reading this property has a side effect: it sets ErrorImageSource to the error icon path
        /// when ErrorMsg has non-whitespace text, and to null otherwise, so the icon follows the
        /// message.
        /// </summary>
        public bool HasError
        {
            get
            {
                bool hasError = !String.IsNullOrWhiteSpace(ErrorMsg);
                if (hasError)
                {
                    ErrorImageSource = "/Kaluza.UI;component/Common/Images/32x32/error.png";
                }
                else
                {
                    ErrorImageSource = null;
                }
                return hasError;
            }
        }
        /// <summary>
        /// Only Submit assigns this, after the repository has stored the new password.
        /// </summary>
        public LoginViewResult ChangeInitialPasswordResult { get; set; }
        public string Description { get { return Properties.Resources.ChangePasswordDescription; } }
        public string OldPasswordTitle { get { return Properties.Resources.ChangePasswordOldPasswordTitle; } }
        public string NewPasswordTitle { get { return Properties.Resources.ChangePasswordNewPasswordTitle; } }
        public string ConfirmPasswordTitle { get { return Properties.Resources.ChangePasswordConfirmPasswordTitle; } }
        // The two rules that ValidatePasswordInput checks on the new password.
        public string PolicyPasswordLengthOrNot { get { return Properties.Resources.PasswordCannontBeShorterThanSix; } }
        public string PolicyPasswordComplex { get { return Properties.Resources.PasswordContainsAtLeastTwoKindCharactors; } }
        /// <summary>
        /// Closes the window without a change, so ChangeInitialPasswordResult keeps its value.
        /// </summary>
        public RelayCommand ButtonCancelCommand
        {
            get { return _ButtonCancelCommand ?? (_ButtonCancelCommand = new RelayCommand(() => ViewInteraction.CloseOwnerWindow())); }
        }
        private RelayCommand _ButtonCancelCommand;
        public RelayCommand SubmitCommand
        {
            get
            {
                return _SubmitCommand ?? (_SubmitCommand = new RelayCommand(() =>
                                                                           {
                                                                               Submit();
                                                                           }));
            }
        }
        /// <summary>
        /// Stores the new password only when every rule passes. On failure it returns with ErrorMsg
        /// set and the window left open, so the input can be corrected.
        /// </summary>
        internal void Submit()
        {
            if (!ValidatePasswordInput())
            {
                return;
            }
            UserRepo.ChangePassword(User.Id, NewPassword);
            ChangeInitialPasswordResult = LoginViewResult.Success;
            ViewInteraction.CloseOwnerWindow();
        }

        /// <summary>
        /// Clears ErrorMsg first so a message from an earlier attempt does not linger, then stops
        /// at the first failure. A user must be loaded, and the old password must be given and
        /// match the stored one. The new password must be non-empty, at least 6 characters, mix two
        /// kinds of characters, not have been used before, and equal the confirmation. For example,
        /// a new password of "abc" fails on length and "abcdef" fails on mixing.
        /// </summary>
        private bool ValidatePasswordInput()
        {
            ErrorMsg = String.Empty;
            if (User == null)
            {
                ErrorMsg = Properties.Resources.UserNameCannotBeNull;
                return false;
            }
            if (String.IsNullOrEmpty(Password))
            {
                ErrorMsg = Properties.Resources.ChangePasswordInputPasswordFirst;
                return false;
            }
            // The old password is checked before any new-password rule, so a wrong old password is
            // reported even when the new one is also invalid.
            if (!UserRepo.IsPasswordCorrect(User.Id, Password))
            {
                ErrorMsg = Properties.Resources.ChangePasswordInvalidOriginalPassword;
                return false;
            }

            var newPassword = NewPassword;
            if (String.IsNullOrEmpty(newPassword))
            {
                ErrorMsg = Properties.Resources.ChangePasswordPasswordCannotBeEmpty;
                return false;
            }

            if (newPassword.Length < 6)
            {
                ErrorMsg = Properties.Resources.PasswordCannontBeShorterThanSix;
                return false;
            }
            if (!PasswordContainsTwoKindCharactorsAtLeast())
            {
                ErrorMsg = Properties.Resources.PasswordContainsAtLeastTwoKindCharactors;
                return false;
            }
            if (UserRepo.IsPasswordUsed(User.Id, NewPassword))
            {
                ErrorMsg =Properties.Resources.PasswordUsedBefore;
                return false;
            }

            // The confirmation is compared last, with exact string equality, so a mismatch shows
            // only after the new password passes every other rule.
            if (NewPassword != ConfirmNewPassword)
            {
                ErrorMsg = Properties.Resources.ChangePasswordNewPasswordNotSame;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check NewPassword is not made of letters only, digits only or symbols only
        /// </summary>
        /// <returns>True if it mixes at least two kinds of characters else returns False</returns>
        public bool PasswordContainsTwoKindCharactorsAtLeast()
        {
            // An empty NewPassword matches all three patterns; ValidatePasswordInput rejects empty
            // input before calling this. For example, "abc123" matches none of the patterns and
            // returns true, while "123456" matches the digits-only pattern and returns false.
            if (Regex.IsMatch(NewPassword, @"\A[A-Za-z]*\z"))
            {
                return false;
            }
            if (Regex.IsMatch(NewPassword, @"\A\d*\z"))
            {
                return false;
            }
            if (Regex.IsMatch(NewPassword, @"\A\W*\z"))
            {
                return false;
            }
            return true;
        }
    }
}
