using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.AnalysisLicense.Internal;
using SELRODEX.Kaluza.UI.AnalysisLicense.Nlcc;
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.License.Licensing;

namespace SELRODEX.Kaluza.UI.AnalysisLicense
{
    /// <summary>
    /// Make all necessary preparation in advance before the application starts
    ///  1) Load license configuration from persisted file
    ///  2) Detect if there is an existing valid license, and then create a corresponding license and connect (to start usage count-down)
    /// </summary>
    public static class LicensesProvider
    {
        #region Create and initialize all app services
        /// <summary>
        /// One lock policy key for all other protection keys: Sentinel, NLCC and Software Activation etc
        /// </summary>
        public static string VendorCode
        {
            // Assigned lazily on first read, and LicenseFinder is given the same code at that
            // moment, so anything that reads LicenseFinder.VendorCode before this getter runs sees
            // no code.
            get
            {
                if (string.IsNullOrEmpty(_VendorCode))
                {
                    _VendorCode = "YOUR_VENDOR_CODE";
                    LicenseFinder.VendorCode = _VendorCode;
                }
                return _VendorCode;
            }
        }

        /// <summary>
        /// Replaced by InitializeAppLicense before anything is loaded; every lookup in the
        /// dictionary and in the saved settings is keyed by this id.
        /// </summary>
        private static int _AppFeatureId = 1000; // by default is 1000, also see '_ApplicationName'
        private static string _ApplicationName = "Kaluza Analysis";

        /// <summary>
        /// Filled by LoadAllLicensesConfigurations; InitializeProductAppLicense indexes it
        /// directly, so calling that before loading throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<int, IFeatureLicense> _DictFeature2License = new Dictionary<int, IFeatureLicense>();

        /// <summary>
        /// Add a scope for it's featureKeyCfgs: AllUsers
        /// </summary>
        private static IFeatureKeyCfgSerializer _AllUsersScopeFeatureKeyCfgs = null;

        private static string _VendorCode = null;
        public static IFeatureLicense AppLicense { get; private set; }

        private enum LicenseUserChoice
        {
            Retry = 0,
            SelectAnotherLicense = 1,
            ExitApp = 2,
        }

        /// <summary>
        /// Reads and writes go through the AllUsers settings, so LoadFeatureLiceneseConfig must
        /// have run first. Setting null removes the entry, setting a new value stores a clone when
        /// none exists, and otherwise copies into the existing entry so the stored object keeps its
        /// identity.
        /// </summary>
        private static FeatureKeyCfg AppLicenseCfg
        {
            get
            {
                return FindFeatureKeyCfgById(_AppFeatureId);
            }
            set
            {
                FeatureKeyCfg existingOne = FindFeatureKeyCfgById(_AppFeatureId);
                if (existingOne == null)
                {
                    if (value != null)
                    {
                        _AllUsersScopeFeatureKeyCfgs.FeatureKeySettings.Add(
                            (FeatureKeyCfg)value.Clone());
                    }
                }
                else
                {
                    if (value != null)
                    {
                        existingOne.CopyDataFrom(value);
                    }
                    else
                    {
                        _AllUsersScopeFeatureKeyCfgs.FeatureKeySettings.Remove(existingOne);
                    }
                }

                // The online account is saved per user, separately from the all-users settings,
                // whatever branch above was taken.
                if (value != null && value.KeyType == ProtectionKeyType.NlccAccountKey)
                {
                    value.SaveNlccAccountForCurrentUser();
                }
            }
        }

        /// <summary>
        /// The config is stored before the old license is disposed, so the new license is given the
        /// stored entry read back through AppLicenseCfg, not the caller's object. Status-error
        /// subscribers move to the new license before disposal so their handlers keep firing.
        /// </summary>
        internal static void ReplaceAppLicense(IFeatureLicense newAppLicense, FeatureKeyCfg newAppLicenseCfg)
        {
            AppLicenseCfg = newAppLicenseCfg;

            if (AppLicense != null)
            {
                AppLicense.TransferQueryStatusErrorOccuredEventSubscribersTo(newAppLicense);
                AppLicense.Dispose();
            }
            _DictFeature2License[_AppFeatureId] = newAppLicense;

            AppLicense = newAppLicense;
            AppLicense.KeyConfig = AppLicenseCfg;
        }

        /// <summary>
        /// Returns the first entry with this feature id, or null. For an online-account key the
        /// current user's saved account is merged in on every lookup, so the result depends on who
        /// is logged on.
        /// </summary>
        private static FeatureKeyCfg FindFeatureKeyCfgById(int featureId)
        {
            var featureKeyCfg = _AllUsersScopeFeatureKeyCfgs.FeatureKeySettings.FirstOrDefault(
                featureCfg => featureCfg.FeatureId == featureId);

            if (featureKeyCfg != null && featureKeyCfg.KeyType == ProtectionKeyType.NlccAccountKey)
            {
                var nlccAccount = NlccAccountSettings.LoadCurrentUserAccount();
                if (nlccAccount.RememberAccount)
                {
                    featureKeyCfg.SetNlccAccount(nlccAccount);
                }
                else
                {
                    featureKeyCfg.NlccRememberAccount = false;
                }
            }

            return featureKeyCfg;
        }

        public static string FindProductKey(string haspKeyId)
        {
            return _AllUsersScopeFeatureKeyCfgs.FindProductKey(haspKeyId);
        }

        public static void AddProductKey(string haspKeyId, string productKey)
        {
            // Blank or whitespace ids and keys are ignored silently.
            if (string.IsNullOrWhiteSpace(haspKeyId) || string.IsNullOrWhiteSpace(productKey)) return;
            _AllUsersScopeFeatureKeyCfgs.AddProductKey(haspKeyId, productKey);
        }

        /// <summary>
        /// Runs only once; later calls keep the serializer that is already loaded.
        /// </summary>
        private static void LoadFeatureLiceneseConfig()
        {
            if (_AllUsersScopeFeatureKeyCfgs != null)
            {
                return;
            }

            _AllUsersScopeFeatureKeyCfgs = IFeatureKeyCfgSerializerCreator.Create(UserScope.AllUsers, _ApplicationName);
            try
            {
                // A parse failure is only logged. The serializer is still kept, so startup goes on
                // and a missing entry later leads to the configuration wizard.
                _AllUsersScopeFeatureKeyCfgs.Load(); // reload file with newest version format
            }
            catch (Exception exception)
            {
                ExceptionLoggerUtilities.AppendWarningToLogFile("The license configuration file cannot be parsed, it may be edited out of Kaluza Analysis.");
                ExceptionLoggerUtilities.AppendExceptionToLogFile(exception);
            }
        }
        #endregion

        #region Main routine playing the game
        /// <summary>
        /// Entry point for all other UI codes to call to initialize application license
        /// Return false means that the application cannot start normally for licensing issues
        /// </summary>
        /// <param name="appFeatureId"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        public static bool InitializeAppLicense(int appFeatureId, string applicationName)
        {
            // These must be set before loading, because the feature license and the settings file
            // are both created from them.
            _AppFeatureId = appFeatureId;
            _ApplicationName = applicationName;

            LoadAllLicensesConfigurations();

            return InitializeProductAppLicense();
        }

        /// <summary>
        /// Make a decision 'how the product application will run' according to current license
        /// Return true if it's all right for the application to go further
        /// Return false if Not!!
        /// </summary>
        /// <returns></returns>
        private static bool InitializeProductAppLicense()
        {
            // An id with no entry in the dictionary throws here.
            AppLicense = _DictFeature2License[_AppFeatureId];

            // Why don't we just use IFeatureLicense.LastSuccessStatus to determine whether to config or not.
            //   It is because the rebind option is allowed, which is available when prompting a failure connection
            bool justConfiguredSuccessfully = false;
            // Both a missing entry and an entry marked NotConfig go to configuration; if the user
            // ends it without a key, startup fails.
            if (AppLicenseCfg == null || (
                AppLicenseCfg != null && AppLicenseCfg.KeyType == ProtectionKeyType.Unknown))
            {
                // need to pop up a license wizard to setup one
                if (ConfigLicenseKey())
                {
                    justConfiguredSuccessfully = true;
                }
                else
                {
                    return false; // by some reason user didn't configure a key
                }
            }

            // AppLicenseCfg is verified to be ok at this point
            AppLicense.KeyConfig = AppLicenseCfg;
            // Online-account keys sign in through a login window, and every other key type
            // connects as a Sentinel key.
            bool connected = AppLicense.KeyConfig.KeyType == ProtectionKeyType.NlccAccountKey
                ? Connect2NlccKey(justConfiguredSuccessfully)
                : Connect2SentinelKey();
            // The expiration check reads LastSuccessStatus, so it runs only after a successful
            // connection.
            return connected && CheckLicenseExpiration();
        }

        /// <summary>
        /// 1) prompt to select Retry, Exit UI, Choose different license
        /// 2) stay in this loop circumstance as long as user selects Retry
        /// </summary>
        /// <returns>return if connected successfully</returns>
        private static bool Connect2SentinelKey()
        {
            // The loop runs again only while the user picks Retry; after a key change through the
            // wizard it is also treated as a retry.
            bool connected = false;

            bool repeat;
            do
            {
                try
                {
                    AppLicense.ConnectToLicense(); // this would trigger HASP_MAX_USERS if there is not available usage left
                    connected = true;
                    repeat = false;
                }
                catch (LicenseException ex)
                {
                    LicenseErrorLogger.Log(ex);

                    LicenseUserChoice userChoice = LicenseUserChoice.Retry; // Retry immediately whatever the exception type is 
                    PromptUser2SelectHowtoConnectSentinelKey(out userChoice, ex); // pop up a message box with some typical exception message
                    switch (userChoice)
                    {
                        case LicenseUserChoice.Retry:
                            break;
                        case LicenseUserChoice.SelectAnotherLicense:
                            var wizard = new LicenseWizardFrame(AppLicense.KeyConfig,
                                Wizard.WizardPageId.PageCurrentLicense) { ShowInTaskbar = true };
                            wizard.ShowDialog();
                            // Turning this into Retry makes the loop try again with whatever
                            // config the wizard left behind, even if the wizard was cancelled.
                            userChoice = LicenseUserChoice.Retry; // anyway change to choose another license, just retry to connect the license
                            break;
                        case LicenseUserChoice.ExitApp:
                            break;
                    }

                    // stay in the loop as long as the user selects 'Retry'
                    repeat = !connected && userChoice == LicenseUserChoice.Retry;
                }
            } while (repeat);
            return connected;
        }

        /// <summary>
        /// Choices map by button index: 0 is Retry, 1 is change license, 2 is Exit. Any other
        /// result, such as a closed dialog, counts as Exit.
        /// </summary>
        private static void PromptUser2SelectHowtoConnectSentinelKey(out LicenseUserChoice userChoice, LicenseException ex)
        {
            //show error message with given 3 options
            var selection = ThemedMessageBox.Show(ex.ToKaluaException(), new[]
                {
                    Resources.Common_Retry,
                    SELRODEX.License.Licensing.Properties.Resources.Common_Button_ChangeLicense_Text,
                    Resources.Common_Exit
                }, true);

            switch (selection)
            {
                case 0:
                    userChoice = LicenseUserChoice.Retry;
                    break;
                case 1:
                    userChoice = LicenseUserChoice.SelectAnotherLicense;
                    break;
                case 2:
                    userChoice = LicenseUserChoice.ExitApp;
                    break;
                default:
                    userChoice = LicenseUserChoice.ExitApp;
                    break;
            }
        }

        /// <summary>
        /// A key configured just now that already answers a status query, without connecting, is
        /// accepted without a login. Every other case needs a successful login.
        /// </summary>
        private static bool Connect2NlccKey(bool justConfiguredSuccessfully)
        {
            var connected = false;
            
            if (justConfiguredSuccessfully)
            {
                var checkResult = AppLicense.QueryStatus(false);
                if (checkResult != null) // check it without connecting to the key, in case of something unexpected
                {
                    return true;
                }
                // else pop up login window to get a new web session authorization
            }

            var nlccLoginView = new NlccLoginView(null, null) { ShowInTaskbar = true };
            nlccLoginView.ShowDialog();
            switch (nlccLoginView.LoginViewResult)
            {
                case NlccLoginViewResult.Success:
                    connected = true;
                    break;

                // Closing the window counts the same as Exit, so connected stays false.
                case NlccLoginViewResult.Unknown: // user might have closed login form directly
                case NlccLoginViewResult.ExitApp:
                    break;
            }
            return connected;
        }

        /// <summary>
        /// A usable local key is taken without any prompt. Only when none is found does the wizard
        /// open, and it counts only if it reports a new key that is not null.
        /// </summary>
        private static bool ConfigLicenseKey()
        {
            bool justConfiguredSuccessfully = false;
            var firstLicense = LicenseFinder.FindLocalMostUsableKeyCfg(_AppFeatureId);
            if (firstLicense != null)
            {
                AppLicenseCfg = firstLicense;
                justConfiguredSuccessfully = true;
            }
            else
            {
                // no usable local license available, prompt user to configure one
                var wizard = new LicenseWizardFrame(null, Wizard.WizardPageId.PageSelectLicenseOption)
                { ShowInTaskbar = true };
                wizard.ShowDialog();
                if (wizard.IsConfigChangedToNew && wizard.NewConfiguredKey != null)
                {
                    AppLicenseCfg = wizard.NewConfiguredKey;
                    justConfiguredSuccessfully = true;
                }
            }
            return justConfiguredSuccessfully;
        }

        /// <summary>
        /// The license object is recreated on each call, but the settings file is loaded only the
        /// first time.
        /// </summary>
        private static void LoadAllLicensesConfigurations()
        {
            // initialize all feature licences, so that they can be accessed anytime within LicenseProvider
            _DictFeature2License[_AppFeatureId] = new FeatureLicense(VendorCode,
                _AppFeatureId, FeatureIDsDescription.GetLicenseFeatureDescription(_AppFeatureId),
                "Kaluza Application");

            LoadFeatureLiceneseConfig();
        }

        #endregion

        #region Evaluation version will not check on-line(internal) license, which would return 'Activation Code'
        /// <summary>
        /// Only an expired status blocks startup; when there is no status at all, the evaluation
        /// goes ahead.
        /// </summary>
        private static bool InitializeEvaluationAppLicense()
        {
            AppLicense = new EvaluationDummyAppLicense(_AppFeatureId, _ApplicationName);

            var checkResult = AppLicense.LastSuccessStatus;
            if (checkResult != null)
            {
                FeatureKeyStatus keyStatus = checkResult.Value;
                if (keyStatus.IsExpired)
                {
                    string expFormat =
                        "Thank you for your evaluation of Kaluza Analysis {0} Prerelease version. " + Environment.NewLine +
                        "The evaluation license expired in {1}, " + Environment.NewLine +
                        "please contact Example Instruments Corp. to acquire a new evaluation or release version." + Environment.NewLine +
                        "Click \"OK\" the application will exit.";

                    ThemedMessageBox.Show(null, true, string.Empty,
                    string.Format(CultureInfo.CurrentCulture, expFormat,
                    VersionUtilities.VersionToString(),
                    checkResult.Value.ExpirationDate.ToShortDateString()),
                    Resources.Common_Expiration_Caption, new[] { "OK" }, MessageBoxImage.Asterisk, 0);

                    return false;
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Prompt times are stored per key id, which lets the about-to-expire notice be
        /// rate-limited across runs.
        /// </summary>
        private static bool CheckLicenseExpiration()
        {
            var promptHistory = new LicenseKeysExpirationPromptHistory();
            string keyId = AppLicense.LastSuccessStatus.Value.Key.KeyId;
            var expirationChecker = new AppLicenseExpirationChecker(AppLicense.LastSuccessStatus.Value,
                () => promptHistory.GetKeyLastCheckTime(keyId),
                checkTime => promptHistory.SetKeyLastCheckTime(keyId, checkTime));

            bool authorized = false;
            if (expirationChecker.IsExpired)
            {
                // the license is already expired
                int choice = ThemedMessageBox.Show(null, true, string.Empty, expirationChecker.ExpirationMessage,
                    Resources.Common_Expiration_Caption,
                    new[] { SELRODEX.License.Licensing.Properties.Resources.Common_Button_ChangeLicense_Text }, MessageBoxImage.Asterisk, 0);
                // The only button is Change License, so any other result, such as closing the
                // dialog, exits.
                if (choice != 0)
                    return false; // exit the app

                // if user clicked 'Change License', prompt wizard to let him choose a new key
                var wizard = new LicenseWizardFrame(AppLicense.KeyConfig,
                    Wizard.WizardPageId.PageCurrentLicense) { ShowInTaskbar = true };
                wizard.ShowDialog();

                // Even after the user changes the config, startup is authorized without
                // reconnecting to the new key.
                authorized = wizard.IsConfigChangedToNew;
            }
            else if (expirationChecker.NeedToNotifyLicenseIsAboutToExpire)
            {
                // Authorized whichever button is chosen; OK at index 1 is the default.
                authorized = true;
                int choice = ThemedMessageBox.Show(null, true, string.Empty, expirationChecker.LicenseIsAboutToExpireMessage, 
                    Resources.Common_Expiration_Caption, new[] { SELRODEX.License.Licensing.Properties.Resources.Common_Button_ChangeLicense_Text, Resources.Common_OK }, 
                    MessageBoxImage.Asterisk, 1);
                if (choice == 0)
                {
                    var wizard = new LicenseWizardFrame(AppLicense.KeyConfig,
                    SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.WizardPageId.PageCurrentLicense)
                    { ShowInTaskbar = true };
                    wizard.ShowDialog();
                }
            }
            else
            {
                authorized = true;
            }

            return authorized;
        }
    }
}
