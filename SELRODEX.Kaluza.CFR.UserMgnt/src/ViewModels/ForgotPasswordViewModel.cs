/*
 * Resets a user's password through a code exchange. The constructor makes a fresh Guid and derives
 * NewRequestCode from it with KeyCodeEncoder. Submit accepts a ResponseCode only if it matches
 * KeyCodeEncoder.Encode of that Guid and the current NewRequestCode. On a match, the user named by
 * UserName is unlocked and given UserConstants.DefaultPassword through a lazily created
 * repository. Messages and window closing go through the view interaction.
 */
using SELRODEX.Kaluza.CFR.UserMgnt.Constants;
using SELRODEX.Kaluza.CFR.UserMgnt.Encryption;
using SELRODEX.Kaluza.CFR.UserMgnt.Properties;
using SELRODEX.Kaluza.CFR.UserMgnt.Views;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Database.Repositories.UserMgnt;
using SELRODEX.MicroMvvm;
using System;
using System.Windows;

namespace SELRODEX.Kaluza.CFR.UserMgnt.ViewModels
{
    public class ForgotPasswordViewModel : ObservableObject, IDisposable
    {
        #region private member
        private ICFRViewInteractions ViewInteraction { get; set; }

        // the 'NewRequestCode' is created based on '_newGuid'.
        private readonly Guid _newGuid;

        #endregion

        #region properties
        public string UserName { get; set; }

        public string NewRequestCode
        {
            get
            {
                return _NewRequestCode;
            }

            set
            {
                if (!_NewRequestCode.EqualOrdinal(value))
                {
                    _NewRequestCode = value;
                    this.RaisePropertyChanged("NewRequestCode");
                }
            }
        }
        private string _NewRequestCode;

        public string ResponseCode
        {
            get
            {
                return _ResponseCode;
            }

            set
            {
                if (!_ResponseCode.EqualOrdinal(value))
                {
                    _ResponseCode = value;
                    this.RaisePropertyChanged("ResponseCode");
                }
            }
        }
        private string _ResponseCode;

        #endregion
 
        public ForgotPasswordViewModel(ICFRViewInteractions viewInteraction, string username)
        {
            _newGuid = Guid.NewGuid();
            // The Guid is readonly and set once per instance, so each new dialog gets a new
            // request code. Assigning through the property also raises its change notification.
            this.NewRequestCode = KeyCodeEncoder.GetNewCode(_newGuid);
            this.ViewInteraction = viewInteraction;
            this.UserName = username;
        }

        #region dispose
        public void Dispose()
        {
            // Setting UserRepo to null lets a later read build a fresh repository.
            if (this.UserRepo != null)
            {
                this.UserRepo.Dispose();
                this.UserRepo = null;
            }
        }

        private IUserRepository _UserRepo;
        internal IUserRepository UserRepo
        {
            get
            {
                // The repository is created on first read; the setter lets a test supply its own.
                if (_UserRepo == null)
                {
                    _UserRepo = RepositoryFactory.CreateUserRepository();
                }
                return _UserRepo;
            }
            set
            {
                // this is for UT
                _UserRepo = value;
            }
        }

        #endregion

        internal Guid GetGuid()
        {
            return _newGuid;
        }

        /// <summary>
        /// Closes the window; the password stays as it is.
        /// </summary>
        public RelayCommand ButtonCancelCommand
        {
            get { return _ButtonCancelCommand ?? (_ButtonCancelCommand = new RelayCommand(() => ViewInteraction.CloseOwnerWindow())); }
        }
        private RelayCommand _ButtonCancelCommand;

        public void Submit()
        {
            // An empty response stops here with a warning, before any encoding or repository call.
            if (string.IsNullOrEmpty(ResponseCode))
            {
                ViewInteraction.ShowMessageBox(Resources.ResponseCodeCannotBeEmpty, Resources.Confirm_Dialog_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The current NewRequestCode is encoded, so a value later assigned through its public
            // setter changes the expected response.
            string code = KeyCodeEncoder.Encode(_newGuid, NewRequestCode);
            if (ResponseCode.EqualOrdinal(code, true))
            {
                try
                {
                    var adminUser = this.UserRepo.GetUserByUsername(this.UserName);
                    // An unknown user name ends Submit silently: no message is shown and the
                    // window stays open.
                    if (adminUser == null)
                    {
                        return;
                    }
                    // The unlock runs before the password reset. If ChangePassword throws after
                    // the unlock, the account stays unlocked and the catch reports failure.
                    this.UserRepo.UnlockUser(adminUser.Id);
                    this.UserRepo.ChangePassword(adminUser.Id, UserConstants.DefaultPassword);

                    ViewInteraction.ShowMessageBox(Resources.ResetAdminPasswordSuccess, Resources.Confirm_Dialog_Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    ViewInteraction.CloseOwnerWindow();
                }
                catch (Exception)
                {
                    // Any exception reports failure and closes the window, so a retry needs a new
                    // dialog and therefore a new request code.
                    ViewInteraction.ShowMessageBox(Resources.ResetPasswordFailed, Resources.Confirm_Dialog_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    ViewInteraction.CloseOwnerWindow();
                }
            }
            else
            {
                // A wrong code leaves the window open with the same request code, so another
                // response can be tried.
                ViewInteraction.ShowMessageBox(Resources.ResetAdminPasswordIncorrectCode, Resources.Confirm_Dialog_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
