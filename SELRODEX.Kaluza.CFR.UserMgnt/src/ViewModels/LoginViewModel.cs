/*
 * Backs the login dialog. It holds the typed user name and password, validates the name through
 * IDataErrorInfo and Validator, and signs in through a lazily created user repository. The
 * repository's LoginResult becomes either an error message or a LoginViewResult, followed by
 * closing the owner window. Errors flow through ErrorMesage, which also notifies HasError, and the
 * HasError getter in turn sets ErrorImageSource. Unless built for unit tests, the constructor
 * starts the database context, and Login waits for the database before calling the repository.
 * IsAdminAccount checks whether the typed name is the built-in admin account.
 */
using System;
using System.ComponentModel;
using SELRODEX.Kaluza.CFR.UserMgnt.AuditTrail;
using SELRODEX.Kaluza.CFR.UserMgnt.Constants;
using SELRODEX.Kaluza.CFR.UserMgnt.Properties;
using SELRODEX.Kaluza.CFR.UserMgnt.Utilities;
using SELRODEX.Kaluza.CFR.UserMgnt.Views;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Database.Internal.DbContexts;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Database.Repositories.UserMgnt;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SELRODEX.MicroMvvm;
using RelayCommand = SELRODEX.MicroMvvm.RelayCommand;

namespace SELRODEX.Kaluza.CFR.UserMgnt.ViewModels
{
    public class LoginViewModel : ObservableObject, IDisposable, IDataErrorInfo
    {
        #region private member

        private ICFRViewInteractions ViewInteraction { get; set; }

        private string _Username;
        private string _Password;
        private string _ErrorMesage;
        private string _ErrorImageSource;
        private bool _IsAccountLocked;
        private bool _IsNotUnitTest;
        private int _LoginAttemptCounter;

        public int PasswordWillExpireInDays { get; private set; }

        #endregion

        public LoginViewModel(ICFRViewInteractions viewInteraction, bool IsNotUnitTest = true)
        {
            this.ViewInteraction = viewInteraction;
            this._IsAccountLocked = false;

            _IsNotUnitTest = IsNotUnitTest;

            // Database startup begins here, and Login calls WaitForKaluzaDatabaseInitialized
            // before using the repository. Both steps are skipped when IsNotUnitTest is false, so
            // tests can run against an assigned UserRepo.
            if (IsNotUnitTest)
            {
                DbContextInstance.InitializeDbContext();
            }
        }

        public string UserName
        {
            get
            {
                return _Username;
            }

            set
            {
                if (!_Username.EqualOrdinal(value, true))
                {
                    this._Username = value;
                    this.RaisePropertyChanged("UserName");
                }
            }
        }

        public string Password
        {
            get
            {
                return _Password;
            }

            set
            {
                if (!_Password.EqualOrdinal(value))
                {
                    this._Password = value;
                    this.RaisePropertyChanged("Password");
                }
            }
        }

        public string ErrorMesage
        {
            get
            {
                return _ErrorMesage;
            }

            set
            {
                if (!_ErrorMesage.EqualOrdinal(value))
                {
                    _ErrorMesage = value;
                    this.RaisePropertyChanged("ErrorMesage");
                    // HasError is notified too because it is derived from ErrorMesage. A binding
                    // that re-reads it also triggers the ErrorImageSource update in its getter.
                    this.RaisePropertyChanged("HasError");
                }
            }
        }

        public string ErrorImageSource
        {
            get
            {
                return _ErrorImageSource;
            }

            set
            {
                if (!_ErrorImageSource.EqualOrdinal(value,true))
                {
                    _ErrorImageSource = value;
                    this.RaisePropertyChanged("ErrorImageSource");
                }
            }
        }

        public bool HasError
        {
            get
            {
                // Reading this property has a side effect. It sets ErrorImageSource to the error
                // icon when the message has visible text and clears it otherwise, so the icon
                // follows the message only once HasError is read.
                bool hasError = !string.IsNullOrWhiteSpace(ErrorMesage);

                if (hasError)
                {
                    this.ErrorImageSource = "/Kaluza.UI;component/Common/Images/32x32/error.png";

                }
                else
                {
                    this.ErrorImageSource = null;
                }

                return hasError;
            }
        }

        public string BackgroundImage
        {
            get
            {
                if (ApplicationMode.CurrentMode == KaluzaModes.Analysis)
                {
                    return "../Common/images/splash/AnalysisSplashFinal.png";
                }

                if (ApplicationMode.CurrentMode == KaluzaModes.Clinical)
                {
                    return "../Common/images/splash/ClinicalSplashFinal.png";
                }

                // Modes other than Analysis and Clinical get no background image.
                return string.Empty;
            }

        }

        public bool IsAccountLocked
        {
            get
            {
                return _IsAccountLocked;
            }

            set
            {
                // Set to true on a locked result; nothing in this class sets it back to false.
                if (_IsAccountLocked != value)
                {
                    _IsAccountLocked = value;

                    this.RaisePropertyChanged("IsAccountLocked");
                }
            }
        }

        /// <summary>
        /// The sign-ins of this dialog that the repository refused; the forgot-password button
        /// shows once one has failed.
        /// </summary>
        public int LoginAttemptCounter
        {
            get
            {
                return _LoginAttemptCounter;
            }

            set
            {
                if (_LoginAttemptCounter != value)
                {
                    _LoginAttemptCounter = value;
                    this.RaisePropertyChanged("LoginAttemptCounter");
                }
            }
        }

        #region fields

        /// <summary>
        /// The repository is created on first read through RepositoryFactory; the setter lets tests
        /// supply a substitute.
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
                // this is for UT
                _UserRepo = value;
            }
        }
        private IUserRepository _UserRepo;

        #endregion

        /// <summary>
        /// Left unset until Login sees Successful or PasswordExpired. It is assigned before
        /// CloseOwnerWindow, so the outcome is in place when the window closes.
        /// </summary>
        public LoginViewResult LoginViewResult { get; set; }

        #region IDisposable

        public void Dispose()
        {
            if (this.UserRepo != null)
            {
                // Nulling the field lets a later read create a fresh repository.
                this.UserRepo.Dispose();
                this.UserRepo = null;
            }
        }


        #endregion

        #region LoginCommand

        public RelayCommand LoginCommand
        {
            get
            {
                return _LoginCommand
                    ?? (_LoginCommand = new RelayCommand(Login));
            }
        }

        private RelayCommand _LoginCommand;

        #endregion

        // The below functions are for UT
        #region LoginWithNewPassword
        public LoginResult LoginWithNewPassword(string username, string newPassword)
        {
            // Calls the repository directly, skipping validation, the audit trail, the counter and
            // LoginViewResult.
            return UserRepo.Login(username, newPassword);
        }

        #endregion

        internal void Login()
        {
            // The user name is validated first through IDataErrorInfo, then the password is
            // checked for being non-empty. Either failure shows its message and returns before the
            // repository is touched.
            if (!string.IsNullOrEmpty(this.Error))
            {
                this.ErrorMesage = this.Error;
                return;
            }

            if (string.IsNullOrEmpty(Password))
            {
                this.ErrorMesage = Resources.PasswordCannotBeNullOrOnlyWhiteSpace;
                return;
            }
            
            // Clears any earlier message before the attempt, so stale text does not remain beside
            // a new result.
            this.ErrorMesage = string.Empty;

            if (_IsNotUnitTest)
            {
                DbContextInstance.WaitForKaluzaDatabaseInitialized();
            }

            LoginResult result = UserRepo.Login(UserName, Password);
            switch (result)
            {
                case LoginResult.UserIsDisabled:
                    // Disabled, locked and invalid-credential results each add one to
                    // LoginAttemptCounter. The counter is never reset here, so three failures in
                    // one dialog leave it at 3.
                    LoginAttemptCounter++;
                    this.ErrorMesage = Resources.FailedToLoginAccountDisabled;
                    break;
                case LoginResult.UserIsLocked:
                    IsAccountLocked = true;
                    LoginAttemptCounter++;
                    // The remaining lock time is fetched after the failed attempt and becomes the
                    // message's format argument; a return of 12 is formatted in as 12.
                    int lockedMinutes = UserRepo.GetRemainingLockedDurationInMinutes(this.UserName);
                    this.ErrorMesage = string.Format(Resources.FailedToLoginAccountLocked,lockedMinutes);
                    break;
                case LoginResult.InvalidUsernameOrPassword:
                    var user = UserRepo.GetUserByUsername(this.UserName);
                    // A failed login is audited only when the name matches a user, so an unknown
                    // name leaves no audit entry. Unlike the success entry, this one is written
                    // even when IsNotUnitTest is false.
                    if (user != null)
                    {
                        UserManagementAuditTrail.AddAuditTrailForFailedLogin(user);
                    }

                    LoginAttemptCounter++;
                    ErrorMesage = Resources.FailedToLoginInvalidUserNameOrPassword;
                    break;
                case LoginResult.Successful:
                    if (_IsNotUnitTest)
                    {
                        UserManagementAuditTrail.AddAuditTrailForSucceededLogin();
                    }

                    // The default-password check comes first, so a user still on
                    // UserConstants.DefaultPassword gets NeedChangePassword even when an expiry
                    // reminder is due. PasswordWillExpireInDays is set only in the reminder
                    // branch.
                    if (Password.EqualOrdinal(UserConstants.DefaultPassword,true))
                    {
                        LoginViewResult = ViewModels.LoginViewResult.NeedChangePassword;
                    }
                    else if (this.UserRepo.ShouldShowPasswordExpireReminder(UserName, out int days))
                    {
                        LoginViewResult = ViewModels.LoginViewResult.PasswordWillExpired;
                        PasswordWillExpireInDays = days;
                    }
                    else
                    {
                        LoginViewResult = ViewModels.LoginViewResult.Success;
                    }

                    ViewInteraction.CloseOwnerWindow();

                    break;
                case LoginResult.PasswordExpired:
                    LoginViewResult = ViewModels.LoginViewResult.PasswordIsExpired;
                    ViewInteraction.CloseOwnerWindow();
                    break;
                default:
                    // Any LoginResult not listed above throws NotImplementedException.
                    throw new NotImplementedException("LoginViewResult: " + LoginViewResult + " is not implemented.");
            }   
        }

        #region forgot password

        public bool IsAdminAccount()
        {
            // Only null is caught here; an empty or blank name goes on to the repository lookup.
            if (this.UserName == null)
            {
                this.ErrorMesage = Resources.UserNameCannotBeNullOrOnlyWhiteSpace;
                return false;
            }

            var user = this.UserRepo.GetUserByUsername(this.UserName);
            if (user == null)
            {
                this.ErrorMesage = Resources.ForgotPasswordInvalidUserName;
                return false;
            }

            // Returns true only for a built-in user whose name matches
            // UserConstants.AdminAccountName. Every false result also sets ErrorMesage, so the
            // view can show why.
            if (user.IsBuiltin && user.Username.EqualOrdinal(UserConstants.AdminAccountName, true))
            {
                return true;
            }
            else
            {
                this.ErrorMesage = Resources.ForgotPasswordOtherUser;
            }

            return false;
        }

        #endregion

        #region IDataErrorInfo support
        public string Error
        {
            get
            {
                // Only the UserName column is validated, so Error reflects the user name alone;
                // the password is checked separately in Login.
                string error = this["UserName"];
                if (!string.IsNullOrEmpty(error))
                {
                    return error;
                }

                return string.Empty;
            }
        }

        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "UserName":
                        return Validator.ValidateUserName(this.UserName);
                }


                // Any other column name reports no error.
                return string.Empty;
            }
        }
        #endregion
    }
}
