/*
 * Runs the wizard page where the user keeps a list of shared site license servers and picks the
 * default one before connecting. On first entry, InitializeRemoteServers merges the servers known
 * to ServerAddressAdmin with the address stored in the configuring key into RemoteServers. The add
 * and remove commands edit that collection, and each of them, like the first build, ends with
 * UpdateTheDefaultSrv, which marks a default whenever a non-empty list has none. Next writes the
 * default server's name back to the configuring key and applies it. It then resets the admin
 * server list to the page's entries and moves to the finish page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.AnalysisLicense.Internal;
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.License.Admin;
using SELRODEX.License.Licensing;
using SELRODEX.MicroMvvm;
using SafeNet.Sentinel;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels
{
    internal class PageConfigSiteLicenseViewModel : PageViewModelBase
    {
        protected override void OnEnterView()
        {
            InitializeRemoteServers();
        }

        protected override string CurrentPageDescription
        {
            get
            {
                return Resources.License_PageDescription_ManageSharedSiteServers;
            }
        }

        protected override void SetWizardControlButtonVisibilites(Dictionary<WizardButtonId, Visibility> btnVisibilities)
        {
            btnVisibilities[WizardButtonId.ButtonBack] = Visibility.Visible;
            btnVisibilities[WizardButtonId.ButtonNext] = Visibility.Visible;
        }

        /// <summary>
        /// Next is enabled only while the list holds at least one server, which together with
        /// UpdateTheDefaultSrv gives OnButtonNextClicked a default entry to pick.
        /// </summary>
        protected override bool ButtonNextCanExecute()
        {
            return RemoteServers.Any();
        }

        protected override void OnButtonNextClicked()
        {
            // First throws if no entry is marked default, so this depends on UpdateTheDefaultSrv
            // having marked one whenever the list is non-empty.
            var site = RemoteServers.First(server => server.IsDefault);
            // The address is stored before ApplySentinelKey runs, so it stays in the configuring
            // key even when applying fails and the page remains open.
            DefaultSiteSrvAddress = site.ServerName;

            if (MyPage.ConfigurationContext.ApplySentinelKey(OwnerWindow))
            {
                // Names are de-duplicated ignoring case, so entries "Srv1" and "SRV1" are handed
                // to ResetAllRemoteServersWithoutScanTo once.
                List<string> allSrvNames = RemoteServers.Select(server => server.ServerName).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                ServerAddressAdmin.ResetAllRemoteServersWithoutScanTo(allSrvNames);

                MyPage.ConfigurationContext.Configure2NewKeySuccessfully(true);

                FeatureKeyStatus? status = LicensesProvider.AppLicense.LastSuccessStatus;
                // The finish page shows the key host from the last successful status when there is
                // one, otherwise the address the user chose as default.
                string serverName = (status == null) ? DefaultSiteSrvAddress : status.Value.Key.KeyHostName;
                var dataContext = new FinishePageDataContext()
                {
                    PageDescription = Resources.License_PageDescription_SuccessfullyConnectedToSiteLicense,
                    ResultDescription = string.Format(CultureInfo.CurrentCulture, Resources.License_Common_Label_HostIpAddress + "{0}", serverName)
                };
                MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageFinish, dataContext);
            }
        }

        protected override void OnButtonBackClicked()
        {
            MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageSelectLicenseOption, null);
        }

        private void InitializeRemoteServers()
        {
            // The list is built only while RemoteServers is still null, so later entries into the
            // view keep the existing entries and their edits.
            if (RemoteServers != null)
                return;

            bool hasConfiguredDefaultSrv = !string.IsNullOrWhiteSpace(DefaultSiteSrvAddress);
            var allRemoteSrvs = ServerAddressAdmin.GetRemoteServers();
            // Example: with "srv3" configured and admin servers "srv1" and "srv2", "srv3" is
            // appended at the end; with " SRV1" configured it matches "srv1" through IsSameServer
            // and nothing is added.
            if (hasConfiguredDefaultSrv && !allRemoteSrvs.Any(elem => SharedSiteServer.IsSameServer(elem, DefaultSiteSrvAddress)))
            {
                allRemoteSrvs.Add(DefaultSiteSrvAddress);
            }
            
            // Each name is paired with whether it matches the configured default, so the matching
            // entry starts with IsDefault set. Without a configured default every entry starts
            // unmarked, and UpdateTheDefaultSrv then marks the first.
            var remoteServers = allRemoteSrvs.Select(srvName => new {srvName, isDefault = hasConfiguredDefaultSrv && SharedSiteServer.IsSameServer(srvName, DefaultSiteSrvAddress)}).Select(a =>
                new SharedSiteServer()
                {
                    IsDefault = a.isDefault,
                    ServerName = a.srvName
                });

            RemoteServers = new ObservableCollection<SharedSiteServer>(remoteServers.ToList());

            UpdateTheDefaultSrv();
        }

        private void AddNewSiteServer()
        {
            if (!IsUniqueOrPrompt())
                return;

            var win = new WaitingWindowForAsyncExcecution();
            string waitMessage = string.Format(CultureInfo.CurrentCulture, Resources.License_Common_ConnectingTo_1Site, NewSharedSiteSrvAddress);
            // The connection attempt runs inside the waiting window, and only an
            // AdminStatus.SP_SUCCESS result counts as success.
            bool isSuccess = win.ExecuteAndWait<bool>(OwnerWindow, 
                                                             waitMessage,
                                                             () =>
                                                             {
                                                                 string errInfo = string.Empty;
                                                                 return 
                                                                    ServerAddressAdmin.AddAndScanRemoteServer(NewSharedSiteSrvAddress,
                                                                                                              ref errInfo) == AdminStatus.SP_SUCCESS;
                                                             }
                                                            );
            if (isSuccess)
            {
                RemoteServers.Add(new SharedSiteServer(){ServerName = NewSharedSiteSrvAddress});
                NewSharedSiteSrvAddress = string.Empty;
            }
            else
            {
                // An unreachable server can still be added if the user agrees; answering No leaves
                // both the list and the typed address unchanged.
                string msg = string.Format(CultureInfo.CurrentCulture, Resources.License_ErrorMsg_NoAccessToSiteKeySrvChoose2AddOrNot, NewSharedSiteSrvAddress);
                bool userConfirm = MessageBoxResult.Yes == ShowMessageBox(msg, MessageBoxButton.YesNo, MessageBoxImage.Warning, Resources.License_MsgTitle_AddingSiteKeySrv);
                if (userConfirm)
                {
                    RemoteServers.Add(new SharedSiteServer() { ServerName = NewSharedSiteSrvAddress });
                    NewSharedSiteSrvAddress = string.Empty;
                }
            }

            // New entries start with IsDefault false, so when the list was empty the newly added
            // server becomes the default here.
            UpdateTheDefaultSrv();
        }

        private bool IsUniqueOrPrompt()
        { 
            if (RemoteServers.All(elem => !SharedSiteServer.IsSameServer(elem.ServerName, NewSharedSiteSrvAddress)))
                return true;

            string msg = string.Format(CultureInfo.CurrentCulture, Resources.License_ErrorMsg_SiteKeySrvExistsAlready, NewSharedSiteSrvAddress);
            ShowMessageBox(msg, MessageBoxButton.OK, MessageBoxImage.Warning, Resources.License_MsgTitle_AddingSiteKeySrv);

            return false;
        }

        private string DefaultSiteSrvAddress
        {
            get
            {
                return MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.NetworkKeySrvAddress;
            }
            set
            {
                // Null becomes empty and the value is trimmed. Example: with "Host" stored,
                // setting " host " compares equal ignoring case and nothing is written, so a
                // change of letter case alone is not stored.
                string addr = (value ?? string.Empty).Trim();
                if (string.Compare(addr, MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.NetworkKeySrvAddress, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.NetworkKeySrvAddress = addr;
                }
            }
        }

        /// <summary>
        /// An existing default is left alone; otherwise the first entry of a non-empty list becomes
        /// default, and an empty list stays without one.
        /// </summary>
        private void UpdateTheDefaultSrv()
        {
            if (RemoteServers.Any(elem => elem.IsDefault))
                return;

            if (RemoteServers.Count > 0)
                RemoteServers[0].IsDefault = true;
        }

        public string NewSharedSiteSrvAddress
        {
            get
            {
                return _NewSharedSiteSrvAddress;
            }
            set
            {
                // Input that differs only in surrounding spaces or letter case is ignored, so the
                // stored text keeps its earlier form and no change is raised.
                if (SharedSiteServer.IsSameServer(value, _NewSharedSiteSrvAddress))
                    return;

                _NewSharedSiteSrvAddress = (value ?? string.Empty).Trim();
                RaisePropertyChanged("NewSharedSiteSrvAddress");
            }
        }

        public ObservableCollection<SharedSiteServer> RemoteServers
        {
            get
            {
                return _RemoteServers;
            }
            private set
            {
                if (value == _RemoteServers)
                    return;

                _RemoteServers = value;
                RaisePropertyChanged("RemoteServers");
            }
        }

        public SharedSiteServer SelectedSiteServer
        {
            get
            {
                return _SelectedSiteServer;
            }
            set
            {
                // IsEqual compares name and default flag, so an entry that matches the current one
                // in both counts as no change; null still clears a non-null selection because
                // IsEqual(null) is false.
                if (_SelectedSiteServer != null && _SelectedSiteServer.IsEqual(value))
                    return;

                _SelectedSiteServer = value;
                RaisePropertyChanged("SelectedSiteServer");
            }
        }


        private string _NewSharedSiteSrvAddress;
        private ObservableCollection<SharedSiteServer> _RemoteServers;
        private SharedSiteServer _SelectedSiteServer;


        public RelayCommand AddNewSiteServerCommand
        {
            get
            {
                if (_AddNewSiteServerCommand == null)
                {
                    _AddNewSiteServerCommand = new RelayCommand(AddNewSiteServer, () => !string.IsNullOrWhiteSpace(NewSharedSiteSrvAddress));
                }
                return _AddNewSiteServerCommand;
            }
        }
        
        public RelayCommand RemoveSiteServerCommand
        {
            get
            {
                if (_RemoveSiteServerCommand == null)
                {
                    _RemoveSiteServerCommand = new RelayCommand(RemoveSelectedSiteServer);
                }
                return _RemoveSiteServerCommand;
            }
        }

        private RelayCommand _AddNewSiteServerCommand;
        private RelayCommand _RemoveSiteServerCommand;

        private void RemoveSelectedSiteServer()
        {
            // With nothing selected, Remove finds no match and the list stays as it is; if the
            // default entry is removed, UpdateTheDefaultSrv promotes the new first entry.
            RemoteServers.Remove(SelectedSiteServer);
            UpdateTheDefaultSrv();
        }
    }
}
