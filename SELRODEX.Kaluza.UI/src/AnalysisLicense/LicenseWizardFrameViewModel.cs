/*
 * Backs the license wizard window: it holds one command and visibility pair per wizard button, and
 * it moves between cached pages that each drive those buttons. SwitchPageTo leaves the current
 * page, fetches or creates the target page, gives it this object and any passed data, enters it,
 * and then hands its control to the host through the setPageTo callback. Pages call
 * ConfigWizardUiToPage or ChangeButtonVisibility to restyle the buttons, and every change flows
 * through change-notifying properties to the bound view. ApplySentinelKey and ApplyNlccAccountKey
 * check ConfiguratingAppLicenseKey and swap the application license in LicensesProvider. The
 * outcome is reported through IsKeyChangedToNew and the window's DialogResult.
 */
using SELRODEX.Kaluza.UI.AnalysisLicense.Internal;
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard;
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.License.Licensing;
using SELRODEX.MicroMvvm;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELRODEX.Kaluza.UI.AnalysisLicense
{
    class LicenseWizardFrameViewModel:ObservableObject
    {
        /// <summary>
        /// Host callback that puts a page's control into the frame; it is called at the end of
        /// every page switch.
        /// </summary>
        private readonly Action<UserControl> _SetPageTo;
        /// <summary>
        /// Backing store for all button properties: one WizardButtonConfig per button id, filled in
        /// the constructor before any page is entered.
        /// </summary>
        private readonly Dictionary<WizardButtonId, WizardButtonConfig> _DictControlButtonCfg;
        /// <summary>
        /// Per button, delegates that assign through the public properties, so that updates raise
        /// PropertyChanged instead of writing the store silently.
        /// </summary>
        private readonly Dictionary<WizardButtonId, WizardButtonBindingPropertiesChanger> _DictControlButtonBindingPropertiesChanger;
        /// <summary>
        /// Page cache filled lazily by GetPage, so revisiting a page reuses the same instance and
        /// its state.
        /// </summary>
        private readonly Dictionary<WizardPageId, ILicensePage> _DictWizardPages;
        private ILicensePage _CurrentPage;
        private readonly FeatureKeyCfg _CurrentKeyCfg;
        private string _CurrentPageDescription;

        #region ctor
        public LicenseWizardFrameViewModel(FeatureKeyCfg appCurrentKeyCfg,
            Window wizardFrameWindow, Action<UserControl> setPageTo,
            WizardPageId startPageId = WizardPageId.PageCurrentLicense)
        {
            // Builds a new key config for the app's protected feature with all-users scope,
            // carrying over only the network key server address; that address is empty when no
            // current config is given. AppLicense reads LicensesProvider here, so that provider
            // must already hold a license.
            ConfiguratingAppLicenseKey = new FeatureKeyCfg
            {
                FeatureId = AppLicense.ProtectedFeature.Id,
                PersistenceScope = UserScope.AllUsers,
                NetworkKeySrvAddress = appCurrentKeyCfg==null?string.Empty:appCurrentKeyCfg.NetworkKeySrvAddress
            };
            // Taken from the caller's config, or from the new config when the caller passed null,
            // and reported through CurrentKeyCfg.
            _CurrentKeyCfg = (FeatureKeyCfg)(appCurrentKeyCfg ?? ConfiguratingAppLicenseKey).Clone();

            WizardFrameWindow = wizardFrameWindow;
            _SetPageTo = setPageTo;

            _DictControlButtonCfg = new Dictionary<WizardButtonId, WizardButtonConfig>();
            // Every button id gets a default entry up front, so the property getters never look up
            // a missing key, even during the first page's Enter.
            foreach (WizardButtonId btnId in Enum.GetValues(typeof(WizardButtonId)))
            {
                _DictControlButtonCfg[btnId] = new WizardButtonConfig();
            }

            // ConfigWizardUiToPage indexes this map with every WizardButtonId value, so each enum
            // member needs an entry here.
            _DictControlButtonBindingPropertiesChanger = new Dictionary<WizardButtonId, WizardButtonBindingPropertiesChanger>
            {
                {
                    WizardButtonId.ButtonBack,
                    new WizardButtonBindingPropertiesChanger(cmd => ButtonBackCommand = cmd,
                        visibility => ButtonBackVisibility = visibility)
                },
                {
                    WizardButtonId.ButtonCancel,
                    new WizardButtonBindingPropertiesChanger(cmd => ButtonCancelCommand = cmd,
                        visibility => ButtonCancelVisibility = visibility)
                },
                {
                    WizardButtonId.ButtonChange,
                    new WizardButtonBindingPropertiesChanger(cmd => ButtonChangeCommand = cmd,
                        visibility => ButtonChangeVisibility = visibility)
                },
                {
                    WizardButtonId.ButtonFinish,
                    new WizardButtonBindingPropertiesChanger(cmd => ButtonFinishCommand = cmd,
                        visibility => ButtonFinishVisibility = visibility)
                },
                {
                    WizardButtonId.ButtonNext,
                    new WizardButtonBindingPropertiesChanger(cmd => ButtonNextCommand = cmd,
                        visibility => ButtonNextVisibility = visibility)
                }
            };

            _DictWizardPages = new Dictionary<WizardPageId, ILicensePage>();
            // StartPageId is assigned before the first switch so that the entered page can read
            // it.
            StartPageId = startPageId;
            // Enters the start page inside the constructor: Enter and _SetPageTo both run here, so
            // every field above must already be set.
            SwitchPageTo(startPageId);
        }
        #endregion

        #region internal app dependencies and ui information
        public FeatureKeyCfg ConfiguratingAppLicenseKey { get; private set; }
        /// <summary>
        /// Reads the provider on each access, so after ReplaceAppLicense this returns the
        /// replacement license.
        /// </summary>
        public IFeatureLicense AppLicense { get { return LicensesProvider.AppLicense; } }

        public WizardPageId StartPageId { get; private set; }

        public Window WizardFrameWindow { get; private set; }
        #endregion

        #region wizard result
        /// <summary>
        /// True if user changes to a new key successfully
        /// In other words, if whether the current key works is not concerned.
        /// </summary>
        public bool IsKeyChangedToNew { get; private set; }

        public FeatureKeyCfg CurrentKeyCfg { get { return _CurrentKeyCfg; } }
        #endregion

        #region call pages

        /// <summary>
        /// Configure wizard ui based on pagedescription and pagecfg
        /// </summary>
        public void ConfigWizardUiToPage(WizardPageId pageId, string currentPageDescription, IDictionary<WizardButtonId, WizardButtonConfig> pageCfg)
        {
            // pageCfg must hold an entry for every WizardButtonId, or the lookup throws
            // KeyNotFoundException; CreateEmptyWizardButtonsConfig yields such a complete map. The
            // setters compare before storing, so values that are unchanged raise no notification.
            CurrentPageDescription = currentPageDescription;
            foreach (WizardButtonId btnId in Enum.GetValues(typeof(WizardButtonId)))
            {
                var item = _DictControlButtonBindingPropertiesChanger[btnId];
                item.ChangeCommandAction.Invoke(pageCfg[btnId].Command);
                item.ChangeVisibilityAction.Invoke(pageCfg[btnId].Visibility);
            }
        }

        /// <summary>
        /// Gives pages a full starting layout to adjust. Every button is collapsed except Cancel,
        /// which is visible and bound to Cancel; a page then sets the buttons it needs and passes
        /// the map to ConfigWizardUiToPage.
        /// </summary>
        public Dictionary<WizardButtonId, WizardButtonConfig> CreateEmptyWizardButtonsConfig()
        {
            var result = new Dictionary<WizardButtonId, WizardButtonConfig>();
            foreach (WizardButtonId btnId in Enum.GetValues(typeof(WizardButtonId)))
            {
                result[btnId] = new WizardButtonConfig
                {
                    Visibility = Visibility.Collapsed
                };
            }

            result[WizardButtonId.ButtonCancel].Visibility = Visibility.Visible;
            result[WizardButtonId.ButtonCancel].Command = new RelayCommand(Cancel);
            return result;
        }

        public void CloseWizard(bool isSuccesfullyCompleted)
        {
            // The result is recorded before DialogResult is set, because setting DialogResult on a
            // window shown with ShowDialog closes it; the caller then reads IsKeyChangedToNew once
            // ShowDialog returns.
            Configure2NewKeySuccessfully(isSuccesfullyCompleted);
            WizardFrameWindow.DialogResult = isSuccesfullyCompleted;
        }

        public void Configure2NewKeySuccessfully(bool isSuccess)
        {
            IsKeyChangedToNew = isSuccess;
        }

        public void Cancel()
        {
            // Closes with a false result and leaves IsKeyChangedToNew as it was.
            WizardFrameWindow.DialogResult = false;
        }

        public void SwitchPageTo(WizardPageId pageId, object dataPassed2NextPage = null)
        {
            // Null only on the first switch, from the constructor; later switches let the outgoing
            // page run Exit first.
            if (_CurrentPage != null)
            {
                _CurrentPage.Exit();
            }

            _CurrentPage = GetPage(pageId);
            _CurrentPage.ConfigurationContext = this;
            // Overwritten on every switch, so a cached page entered again without data sees null,
            // not the data from its earlier visit.
            _CurrentPage.DataPassedFromPreviousPage = dataPassed2NextPage;

            // Enter runs before the control is shown, so the page can configure the buttons and
            // description first.
            _CurrentPage.Enter();
            _SetPageTo(_CurrentPage.PageControl);
        }

        public void ChangeButtonVisibility(WizardButtonId buttonId, Visibility visibility)
        {
            var item = _DictControlButtonBindingPropertiesChanger[buttonId];
            item.ChangeVisibilityAction(visibility);
        }

        /// <summary>
        /// On success, replaces the app license with the new license and that license's own
        /// KeyConfig, then returns true. On failure it shows a warning whose title and text depend
        /// on ConfiguratingAppLicenseKey.KeyType and returns false; a key type not listed below
        /// gets an empty title and message.
        /// </summary>
        public bool ApplySentinelKey(Window ownerWindow)
        {
            IFeatureLicense newPersistenceScopeLicense = null;
            var sk = new SentinelKeySetupChecker
            (
                ConfiguratingAppLicenseKey,
                AppLicense.ProtectedFeature,
                LicensesProvider.VendorCode, ownerWindow);
            if (sk.TryCheckByLogin(true, out newPersistenceScopeLicense))
            {
                LicensesProvider.ReplaceAppLicense(newPersistenceScopeLicense,
                    newPersistenceScopeLicense.KeyConfig);
                return true;
            }

            var failureMsgTitle = string.Empty;
            var failureReason = string.Empty;
            switch (ConfiguratingAppLicenseKey.KeyType)
            {
                case ProtectionKeyType.LocalHardwareKey:
                    failureMsgTitle = Resources.License_MsgTitle_ApplyingUSBKey;
                    failureReason = Resources.License_ErrorMsg_NoValidUsbKeyFound;
                    break;
                case ProtectionKeyType.NetworkConcurrentKey:
                    failureMsgTitle = Resources.License_MsgTitle_ApplyingSiteKey;
                    // The site-server message is a format string into which the configured server
                    // address is placed, using the current culture.
                    failureReason = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                        Resources.License_ErrorMsg_NoAccessToSiteLicenseServer,
                        ConfiguratingAppLicenseKey.NetworkKeySrvAddress);
                    break;
                case ProtectionKeyType.TrialKey:
                    failureMsgTitle = Resources.License_MsgTitle_ApplyingTrailKey;
                    failureReason = Resources.License_ErrorMsg_NoTrailKeyFound;
                    break;
                case ProtectionKeyType.LocalSoftwareKey:
                    failureMsgTitle = Resources.License_MsgTitle_ApplyingSingleUserKey;
                    failureReason = Resources.License_ErrorMsg_InvalidSingleUserKey;
                    break;
                case ProtectionKeyType.SiteDetachedKey:
                    failureMsgTitle = Resources.License_MsgTitle_ApplyingDetachedKey;
                    failureReason = Resources.License_ErrorMsg_NoDetachedSiteKeyFound;
                    break;
            }

            ShowMessageBox(failureReason, MessageBoxButton.OK, MessageBoxImage.Warning, failureMsgTitle);
            return false;
        }

        public MessageBoxResult ShowMessageBox(string detailedMsg, MessageBoxButton msgBoxButton, MessageBoxImage msgBoxImage, string msgHeader = "", MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            // Owned by the wizard window; the caption is always the license-management resource,
            // and msgHeader and detailedMsg are placed within the box.
            return ThemedMessageBox.Show(WizardFrameWindow, false, msgHeader, detailedMsg,
                Resources.License_LicenseManagement, msgBoxButton, msgBoxImage, defaultResult);
        }

        /// <summary>
        /// userChooseForceLogin is whatever the checker reports, whether or not it succeeds. On
        /// success, the new license is stored with ConfiguratingAppLicenseKey as its key config,
        /// unlike ApplySentinelKey. On failure, no message is shown here, so the caller must report
        /// it.
        /// </summary>
        public bool ApplyNlccAccountKey(bool forceLogin, Window ownUi, out bool? userChooseForceLogin)
        {
            IFeatureLicense nlccLicense;
            var nlcc = new NlccAccountKeySetupChecker(ConfiguratingAppLicenseKey, AppLicense.ProtectedFeature, LicensesProvider.VendorCode, ownUi);
            if (nlcc.TryCheckByLogin(forceLogin, true, out userChooseForceLogin, out nlccLicense))
            {
                LicensesProvider.ReplaceAppLicense(nlccLicense, ConfiguratingAppLicenseKey);
                return true;
            }

            return false;
        }
        
        #endregion

        #region UI Control information
        public string CurrentPageDescription
        {
            get { return _CurrentPageDescription; }
            set
            {
                // Raises PropertyChanged only on a real change, so that repeated page
                // configuration causes no needless refresh.
                if (_CurrentPageDescription != value)
                {
                    _CurrentPageDescription = value;
                    RaisePropertyChanged("CurrentPageDescription");
                }
            }
        }

        #region ButtonChange
        public ICommand ButtonChangeCommand
        {
            // Each button command and visibility property reads and writes its slot in
            // _DictControlButtonCfg and notifies only when the value differs; the bound view sees
            // nothing else.
            get { return _DictControlButtonCfg[WizardButtonId.ButtonChange].Command; }
            set
            {
                if (_DictControlButtonCfg[WizardButtonId.ButtonChange].Command != value)
                {
                    _DictControlButtonCfg[WizardButtonId.ButtonChange].Command = value;
                    RaisePropertyChanged("ButtonChangeCommand");
                }
            }
        }

        public Visibility ButtonChangeVisibility
        {
            get { return _DictControlButtonCfg[WizardButtonId.ButtonChange].Visibility; }
            set
            {
                if (_DictControlButtonCfg[WizardButtonId.ButtonChange].Visibility != value)
                {
                    _DictControlButtonCfg[WizardButtonId.ButtonChange].Visibility = value;
                    RaisePropertyChanged("ButtonChangeVisibility");
                }
            }
        }
        #endregion

        #region ButtonCancel
        public ICommand ButtonCancelCommand
        {
            // Commands are compared by reference, so assigning a new RelayCommand built around the
            // same method still counts as a change.
            get { return _DictControlButtonCfg[WizardButtonId.ButtonCancel].Command; }
            set
            {
                if (_DictControlButtonCfg[WizardButtonId.ButtonCancel].Command != value)
                {
                    _DictControlButtonCfg[WizardButtonId.ButtonCancel].Command = value;
                    RaisePropertyChanged("ButtonCancelCommand");
                }
            }
        }

        public Visibility ButtonCancelVisibility
        {
            get { return _DictControlButtonCfg[WizardButtonId.ButtonCancel].Visibility; }
            set
            {
                if (_DictControlButtonCfg[WizardButtonId.ButtonCancel].Visibility != value)
                {
                    _DictControlButtonCfg[WizardButtonId.ButtonCancel].Visibility = value;
                    RaisePropertyChanged("ButtonCancelVisibility");
                }
            }
        }

        #endregion

        #region ButtonBack

        public ICommand ButtonBackCommand
        {
            // Pages usually reach this through ConfigWizardUiToPage rather than setting it
            // directly.
            get { return _DictControlButtonCfg[WizardButtonId.ButtonBack].Command; }
            set
            {
                if (_DictControlButtonCfg[WizardButtonId.ButtonBack].Command != value)
                {
                    _DictControlButtonCfg[WizardButtonId.ButtonBack].Command = value;
                    RaisePropertyChanged("ButtonBackCommand");
                }
            }
        }

        public Visibility ButtonBackVisibility
        {
            get { return _DictControlButtonCfg[WizardButtonId.ButtonBack].Visibility; }
            set
            {
                if (_DictControlButtonCfg[WizardButtonId.ButtonBack].Visibility != value)
                {
                    _DictControlButtonCfg[WizardButtonId.ButtonBack].Visibility = value;
                    RaisePropertyChanged("ButtonBackVisibility");
                }
            }
        }

        #endregion

        #region ButtonNext
        public ICommand ButtonNextCommand
        {
            get { return _DictControlButtonCfg[WizardButtonId.ButtonNext].Command; }
            set
            {
                if (_DictControlButtonCfg[WizardButtonId.ButtonNext].Command != value)
                {
                    _DictControlButtonCfg[WizardButtonId.ButtonNext].Command = value;
                    RaisePropertyChanged("ButtonNextCommand");
                }
            }
        }

        public Visibility ButtonNextVisibility
        {
            // Visibility is an enum, so setting the same value again causes no notification.
            get { return _DictControlButtonCfg[WizardButtonId.ButtonNext].Visibility; }
            set
            {
                if (_DictControlButtonCfg[WizardButtonId.ButtonNext].Visibility != value)
                {
                    _DictControlButtonCfg[WizardButtonId.ButtonNext].Visibility = value;
                    RaisePropertyChanged("ButtonNextVisibility");
                }
            }
        }

        #endregion

        #region ButtonFinish
        public ICommand ButtonFinishCommand
        {
            get { return _DictControlButtonCfg[WizardButtonId.ButtonFinish].Command; }
            set
            {
                // Setting this through the changer map keeps the view bound to the latest Finish
                // command of the current page.
                if (_DictControlButtonCfg[WizardButtonId.ButtonFinish].Command != value)
                {
                    _DictControlButtonCfg[WizardButtonId.ButtonFinish].Command = value;
                    RaisePropertyChanged("ButtonFinishCommand");
                }
            }
        }

        public Visibility ButtonFinishVisibility
        {
            get { return _DictControlButtonCfg[WizardButtonId.ButtonFinish].Visibility; }
            set
            {
                if (_DictControlButtonCfg[WizardButtonId.ButtonFinish].Visibility != value)
                {
                    _DictControlButtonCfg[WizardButtonId.ButtonFinish].Visibility = value;
                    RaisePropertyChanged("ButtonFinishVisibility");
                }
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Creates a page only on its first request and caches it, so there is one instance per id
        /// for the life of the wizard.
        /// </summary>
        private ILicensePage GetPage(WizardPageId id)
        {
            if (!_DictWizardPages.ContainsKey(id))
            {
                // The factory map is rebuilt on every cache miss; an id without a factory here
                // throws KeyNotFoundException.
                var createPageActionDict = new Dictionary<WizardPageId, Func<ILicensePage>>
                        {
                            {WizardPageId.PageCurrentLicense, ()=> new PageCurrentLicense()},
                            {WizardPageId.PageSelectLicenseOption, ()=> new PageSelectLicenseOption()},
                            {WizardPageId.PageSelectActivationMode, ()=> new PageSelectActivationMode()},
                            {WizardPageId.PageInputProductKey, ()=> new PageOnLineActivatonInputProductKey()},
                            {WizardPageId.PageSaveLicense,()=>new PageOnLineActivationSaveLicense()} ,
                            {WizardPageId.PageOfflineActivationSelectMode, ()=> new PageOfflineActivationSelectMode()},
                            {WizardPageId.PageOfflineGenerateFingerprint, ()=> new PageOfflineActivationGenerateFingerprint()},
                            {WizardPageId.PageOfflineImportLicenseFile, ()=> new PageOfflineActivationImportLicense()},
                            {WizardPageId.PageFinish, ()=> new PageGeneralFinish()},
                            {WizardPageId.PageConfigSiteLicense, ()=> new PageConfigSiteLicense()},
                            {WizardPageId.PageConfigNlccAccount, ()=> new PageConfigNlccAccountLicense()}
                        };
                _DictWizardPages[id] = createPageActionDict[id].Invoke();
            }

            return _DictWizardPages[id];
        }
    }
}
