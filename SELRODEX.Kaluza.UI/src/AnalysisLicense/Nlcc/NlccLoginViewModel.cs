/*
 * Backs the network-license login window. It loads the server URL, account, password and remember
 * flag from the application license's key configuration and mirrors every accepted edit into an
 * NlccAccountStatusHelper. On Login it writes the values back into the key configuration and
 * connects behind a waiting window. A successful connection saves the account for the current user
 * and sets the owner window's DialogResult to true. If the server reports that the account is
 * logged in elsewhere or that no seat is free, the user is asked whether to force a relogin.
 * Forced attempts repeat while the user agrees, and other failures are shown through
 * CurrentLoginException. An exception passed to the constructor is handled only once, on the first
 * activation of the owner window.
 */
namespace SELRODEX.Kaluza.UI.AnalysisLicense.Nlcc
{
    using System;
    using System.Globalization;
    using System.Windows;

    using SELRODEX.License.Licensing;
    using SELRODEX.License.Licensing.Nlcc;
    using SELRODEX.MicroMvvm;
    using SELRODEX.Kaluza.UI.Common;
    using SELRODEX.Kaluza.UI.Common.Controls;
    using SELRODEX.Kaluza.UI.AnalysisLicense.Internal;

    using _Rex = SELRODEX.Kaluza.UI.Properties.Resources;


    internal class NlccLoginViewModel : ObservableObject
    {
        /// <summary>
        /// Holds the last login failure, and its setter keeps AccountStatus in step with it.
        /// </summary>
        private LicenseException _CurrentLoginException;

        #region Login related properties

        private String _NlccServerUrl;
        private String _UsernameOrEmail;
        private String _Password;
        private Boolean _RememberAccount;
        private RelayCommand _LoginCommand;

        #endregion


        #region Properties
        /// <summary>
        /// Receives every accepted URL, account and password value, plus the current error text.
        /// </summary>
        public NlccAccountStatusHelper AccountStatus { get; private set; }

        private Window OwnerWindow { get; set; }

        /// <summary>
        /// Starts as Unknown and is set to Success only by a successful LoginCore.
        /// </summary>
        public NlccLoginViewResult LoginViewResult { get; set; }
        #endregion Properties



        #region Initialize & Load

        //first active the window to accept passed in LoginException
        private Boolean _IsFirstActivated = true;

        /// <summary>
        /// LoadNlccLicenseConfig goes through the property setters, so the loaded strings are
        /// trimmed, a null becomes empty, and AccountStatus is filled before the view binds.
        /// </summary>
        public NlccLoginViewModel(Window ownerWindow, LicenseException exception = null)
        {
            this.LoginViewResult = NlccLoginViewResult.Unknown;

            this.OwnerWindow = ownerWindow;
            this.AccountStatus = new NlccAccountStatusHelper(ownerWindow);

            this.LoadNlccLicenseConfig();

            // Activated fires on every activation, and the lambda captures the constructor's
            // exception; the _IsFirstActivated check inside the handler makes it act only the
            // first time.
            this.OwnerWindow.Activated += (s, e) =>
            {
                this.ProcessPassedInLicenseException(exception);
            };
        }


        #endregion Initialize & Load



        #region Login related properties

        public String NlccServerUrl
        {
            get { return _NlccServerUrl; }
            set
            {
                var new_value = value;
                // AreEquals normalizes new_value in place. For example, with the stored value
                // "host", the input " Host " becomes "Host", which compares equal ignoring case,
                // so the stored value stays "host" and no change is raised.
                if (!AreEquals(_NlccServerUrl, ref new_value, StringComparison.OrdinalIgnoreCase))
                {
                    this.AccountStatus.NlccServerUrl = new_value;
                    _NlccServerUrl = new_value;
                    RaisePropertyChanged("NlccServerUrl");
                }
            }
        }

        public String UsernameOrEmail
        {
            get { return _UsernameOrEmail; }
            set
            {
                var new_value = value;
                if (!AreEquals(_UsernameOrEmail, ref new_value, StringComparison.OrdinalIgnoreCase))
                {
                    this.AccountStatus.UsernameOrEmail = new_value;

                    _UsernameOrEmail = new_value;
                    //clear exceptiow when editing contents
                    this.CurrentLoginException = null;
                    RaisePropertyChanged("UsernameOrEmail");
                }
            }
        }

        public String Password
        {
            get { return _Password; }
            set
            {
                var new_value = value;
                // Ordinal comparison makes "abc" and "ABC" count as different. AreEquals still
                // trims leading and trailing spaces before the value is stored.
                if (!AreEquals(_Password, ref new_value, StringComparison.Ordinal))   //no 'ignore case compare for Password
                {
                    this.AccountStatus.Password = new_value;

                    _Password = new_value;
                    //clear exceptiow when editing contents
                    this.CurrentLoginException = null;
                    RaisePropertyChanged("Password");
                }
            }
        }

        public Boolean RememberAccount
        {
            get { return _RememberAccount; }
            set
            {
                if (_RememberAccount != value)
                {
                    _RememberAccount = value;
                    RaisePropertyChanged("RememberAccount");
                }
            }
        }

        public RelayCommand LoginCommand
        {
            get
            {
                // The command is created lazily on first access and reused afterwards. No
                // can-execute condition is supplied.
                return _LoginCommand
                    ?? (_LoginCommand = new RelayCommand(() => this.Login()));
            }
        }

        #region For Color Indicator

        public LicenseException CurrentLoginException
        {
            get { return _CurrentLoginException; }
            set
            {
                // The comparison is by reference, so assigning a different exception instance with
                // the same content still updates the status.
                if (!Object.ReferenceEquals(_CurrentLoginException, value))
                {
                    _CurrentLoginException = value;

                    if (value == null)
                    {
                        this.AccountStatus.ResetAccountStatus();
                    }
                    else
                    {
                        var errMsg = value.MessageBoxMessageWithoutErrorId;
                        this.AccountStatus.UpdateAccountStatus(false, errMsg);
                    }

                    RaisePropertyChanged("CurrentLoginException");
                }
            }
        }

        #endregion For Color Indicator

        #endregion Login related properties



        #region Private methods

        private void ProcessPassedInLicenseException(LicenseException loginException)
        {
            // One-shot guard: every activation after the first returns here.
            if (_IsFirstActivated)
            {
                _IsFirstActivated = false;
            }
            else
            {
                return;
            }


            //license is initalized by app once before the user configs license the first time 
            //so the exception thrown is NetworkLicense is passed in as parameter when open this window the first time
            if (loginException == null)
                return;

            // These two statuses need a relogin prompt. Answering Yes runs a forced Login, while
            // answering No sets no error.
            if (loginException.NlccLicenseStatus == NlccLicenseStatusCode.HasLoggedInFromAnother
                || loginException.NlccLicenseStatus == NlccLicenseStatusCode.NoEmptySeat)
            {
                var isConfirmToRelogin =
                    ThemedMessageBox.Show(this.OwnerWindow,
                        false,
                        String.Format(Kaluza.UI.Properties.Resources.License_MsgTitle_NlccReloginRequired_1Arg, ApplicationName.Name),
                        loginException.MessageBoxMessageWithoutErrorId,
                        this.OwnerWindow.Title,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning, MessageBoxResult.None) == MessageBoxResult.Yes;

                if (isConfirmToRelogin)
                {
                    this.Login(true);
                }
            }
            else
            {
                this.CurrentLoginException = loginException;
            }
        }

        /// <summary>
        /// Loop trace: a normal attempt gets NoEmptySeat, the user answers Yes, and LoginCore(true)
        /// retries. The loop continues until an attempt succeeds, the user answers No (false), or a
        /// failure of another kind leaves userChoiceForceLogin null.
        /// </summary>
        private void Login(Boolean isForcedLogin = false)
        {
            Boolean? userChoiceForceLogin;

            if (this.LoginCore(isForcedLogin, out userChoiceForceLogin))
            {
                return;
            }

            while (userChoiceForceLogin.HasValue
                   && userChoiceForceLogin.Value)
            {
                if (this.LoginCore(true, out userChoiceForceLogin))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Returns true on success. userChoiceForceLogin stays null unless the relogin prompt was
        /// shown.
        /// </summary>
        private Boolean LoginCore(Boolean isForcedLogin, out Boolean? userChoiceForceLogin)
        {
            var appLicense = LicensesProvider.AppLicense;
            userChoiceForceLogin = null;

            // The work is handed to the waiting window, which returns the tuple. Only
            // LicenseException is caught inside it.
            Func<Tuple<Boolean, LicenseException>> asyncWorkFunc =
                    () =>
                    {
                        var loginSucceeded = false;
                        LicenseException loginLicenseExcpetion = null;

                        try
                        {
                            // Copies the edited fields and the force flag into the shared key
                            // configuration before connecting.
                            this.SetNlccLicenseConfig(appLicense, isForcedLogin);

                            appLicense.ConnectToLicense();

                            loginSucceeded = true;

                            //save account
                            var nlccAccount = appLicense.KeyConfig.GetNlccAccount();
                            NlccAccountSettings.SaveForCurrentUser(nlccAccount);
                        }
                        catch (LicenseException lex)
                        {
                            loginLicenseExcpetion = lex;
                        }

                        //clear tmp flag for force login 
                        appLicense.KeyConfig.NlccAccountForceLogin = false;

                        return new Tuple<bool, LicenseException>(loginSucceeded, loginLicenseExcpetion);
                    };


            var waitingWin = new WaitingWindowForAsyncExcecution();
            var connectingMessage = String.Format(
                        CultureInfo.CurrentCulture,
                        _Rex.License_Common_ConnectingTo_1Site,
                        NlccServerUrl);

            var loginResult = waitingWin.ExecuteAndWait(this.OwnerWindow,
                                connectingMessage,
                                asyncWorkFunc);

            if (loginResult.Item1)
            {
                this.LoginViewResult = NlccLoginViewResult.Success;
                // For a window shown as a dialog, setting DialogResult closes it.
                this.OwnerWindow.DialogResult = true;

                return true;
            }
            else
            {
                // Item1 is false only when the catch ran before loginSucceeded was set, so Item2
                // holds that exception.
                var loginException = loginResult.Item2;

                if (loginException.NlccLicenseStatus == NlccLicenseStatusCode.HasLoggedInFromAnother
                    || loginException.NlccLicenseStatus == NlccLicenseStatusCode.NoEmptySeat)
                {
                    var isConfirmToRelogin =
                        ThemedMessageBox.Show(this.OwnerWindow,
                            false,
                            String.Format(Kaluza.UI.Properties.Resources.License_MsgTitle_NlccReloginRequired_1Arg, ApplicationName.Name),
                            loginException.MessageBoxMessageWithoutErrorId,
                            this.OwnerWindow.Title,
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Warning, MessageBoxResult.None) == MessageBoxResult.Yes;

                    // True makes Login retry with a forced attempt, and false ends the loop.
                    userChoiceForceLogin = isConfirmToRelogin;
                }
                else
                {
                    this.CurrentLoginException = loginException;
                }

                return false;
            }
        }

        /// <summary>
        /// Writes the normalized value back through ref. For example, with oldValue null, a null
        /// newValue becomes "". String.Compare("", null) is nonzero, so the first assignment of an
        /// empty value is still stored and raised.
        /// </summary>
        private static Boolean AreEquals(String oldValue, ref String newValue, StringComparison comparisonOption = StringComparison.OrdinalIgnoreCase)
        {
            newValue = (newValue ?? String.Empty).Trim();
            var equals = String.Compare(newValue, oldValue, comparisonOption) == 0;
            return equals;
        }

        #endregion Private methods



        #region Network license methods

        /// <summary>
        /// Assigning through the setters applies the same trimming and status updates as user
        /// edits.
        /// </summary>
        private void LoadNlccLicenseConfig()
        {
            var appLicense = LicensesProvider.AppLicense;

            this.NlccServerUrl = appLicense.KeyConfig.NlccServerUrl;
            this.UsernameOrEmail = appLicense.KeyConfig.NlccAccountNameOrEmail;
            this.Password = appLicense.KeyConfig.NlccAccountPassword;
            this.RememberAccount = appLicense.KeyConfig.NlccRememberAccount;
        }

        /// <summary>
        /// Mutates LicensesProvider.AppLicense.KeyConfig, and is called from inside the work
        /// function.
        /// </summary>
        private void SetNlccLicenseConfig(IFeatureLicense appLicense, Boolean isForcedLogin = false)
        {
            appLicense.KeyConfig.NlccServerUrl = this.NlccServerUrl;
            appLicense.KeyConfig.NlccAccountNameOrEmail = this.UsernameOrEmail;
            appLicense.KeyConfig.NlccAccountPassword = this.Password;   //this doesn't use secure string, one concern is how to set nlcc account password in secure string to AppDomian in public property
            appLicense.KeyConfig.NlccRememberAccount = this.RememberAccount;

            appLicense.KeyConfig.NlccAccountForceLogin = isForcedLogin;
        }

        #endregion Network license methods
    }
}
