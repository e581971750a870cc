/*
 * Imports a license file for offline activation and applies the resulting key. Next uses the
 * entered path when that file exists and otherwise opens a file dialog. The file's text goes to
 * ProtectionEngine.UpdateKey. After a successful update, ApplyImportedKey picks the most usable
 * local software key for the application's protected feature, copies it into the configuring key
 * and applies it. Only when both steps succeed is the new key marked as configured and the finish
 * page shown; otherwise the page stays open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.AnalysisLicense.Internal;
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard;
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.License.Licensing;
using SELRODEX.MicroMvvm;
using Aladdin.HASP;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels
{
    internal class PageOfflineActivationImportLicenseViewModel : PageViewModelBase
    {
        public PageOfflineActivationImportLicenseViewModel()
        {
            ButtonBrowseCommand = new RelayCommand(OnButtonBrowseClicked);
        }

        protected override string CurrentPageDescription
        {
            get
            {
                return Resources.License_PageDescription_ImportALicense;
            }
        }

        protected override void SetWizardControlButtonVisibilites(Dictionary<WizardButtonId, Visibility> btnVisibilities)
        {
            btnVisibilities[WizardButtonId.ButtonBack] = Visibility.Visible;
            btnVisibilities[WizardButtonId.ButtonNext] = Visibility.Visible;
        }

        protected override void OnButtonBackClicked()
        {
            MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageOfflineActivationSelectMode, null);
        }

        protected override void OnButtonNextClicked()
        {
            // A missing or nonexistent path does not end the step. The user is asked to pick a
            // file, and cancelling the dialog leaves the page unchanged.
            if (string.IsNullOrEmpty(LicenseFileFullPath) || !File.Exists(LicenseFileFullPath))
            {
                string fileName = SelectLicenseFile();
                if (string.IsNullOrEmpty(fileName))
                    return;

                LicenseFileFullPath = fileName;
            }

            // The && order means the key is applied only after the import succeeded.
            if (ImportLicense(LicenseFileFullPath) && ApplyImportedKey())
            {
                MyPage.ConfigurationContext.Configure2NewKeySuccessfully(true);
                
                var dataContext = new FinishePageDataContext()
                {
                    PageDescription = CurrentPageDescription,
                    ResultDescription = Resources.License_Common_LicenseFileImportSuccessfully
                };
                MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageFinish, dataContext);
            }
        }

        public string LicenseFileFullPath
        {
            get
            {
                return _LicenseFileFullPath;
            }
            set
            {
                string path = (value ?? string.Empty).Trim();
                // The value is trimmed, with null as empty, and a change of letter case alone is
                // not applied.
                if (!string.Equals(_LicenseFileFullPath, path, StringComparison.OrdinalIgnoreCase))
                {
                    _LicenseFileFullPath = path;
                    RaisePropertyChanged("LicenseFileFullPath");
                }
            }
        }

        public ICommand ButtonBrowseCommand
        {
            get
            {
                return _ButtonBrowseCommand;
            }
            set
            {
                if (_ButtonBrowseCommand != value)
                {
                    _ButtonBrowseCommand = value;
                    RaisePropertyChanged("ButtonBrowseCommand");
                }
            }
        }

        private string _LicenseFileFullPath;
        private ICommand _ButtonBrowseCommand;

        private void OnButtonBrowseClicked()
        {
            string path = SelectLicenseFile();

            if (!string.IsNullOrEmpty(path))
            {
                LicenseFileFullPath = path;
            }
        }

        private string SelectLicenseFile()
        {
            var result = FileDialogUtilities.ShowOpenDialog(Resources.License_OpenFileDialogTitle_OpenKaluzaLicenseFile,
                                                                2,
                                                                false,
                                                                false,
                                                                DefaultInitialDirectory,
                                                                string.Empty,
                                                                new List<Core.FileType>() { Core.FileType.License});

            if (!result.OK)
            {
                return string.Empty;
            }

            // Only the first selected path is used.
            return result.Paths[0];
        }

        private string DefaultInitialDirectory
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }

        private bool ImportLicense(string licenseFile)
        {
            bool result = false;
            string errMsg = null;
            try
            {
                using (StreamReader reader = new StreamReader(licenseFile))
                {
                    // The whole file is read as text and handed to UpdateKey as it is.
                    string key = reader.ReadToEnd();
                    HaspStatus? status = ProtectionEngine.UpdateKey(key);

                    // UpdateAlreadyAdded also counts as success, so importing the same license
                    // file again still goes on to apply the key. Example: a null status compares
                    // unequal to every value here and falls through to the generic invalid-file
                    // message.
                    if (status == HaspStatus.StatusOk || status == HaspStatus.UpdateAlreadyAdded)
                    {
                        result = true;
                    }
                    else if (status == HaspStatus.CloneDetected)
                    {
                        errMsg = Resources.License_ErrorMsg_LicenseFileBelongsToAnotherComputer;
                    }
                    else
                    {
                        errMsg = string.Format(Resources.License_ErrorMsg_LicenseFileIsInvalid_1Arg, ApplicationName.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                // Read errors and exceptions from UpdateKey end here and are shown as a failure to
                // open the file.
                LicenseErrorLogger.Log(ex, "PageOfflineActivationImportLicenseViewModel.ImportLicense");
                errMsg = Resources.License_ErrorMsg_FailedToOpenFile;
            }

            // errMsg stays null only on success, so a failed import shows one message box and a
            // successful one shows none.
            if (errMsg != null)
            {
                ShowMessageBox(errMsg, MessageBoxButton.OK, MessageBoxImage.Error, Resources.License_MsgTitle_FailedToImportLicenseFile);
            }

            return result;
        }

        private bool ApplyImportedKey()
        {
            // The key is looked up by the id of the application's protected feature; a null result
            // means no usable local software key was found.
            var mostUsableKey = LicenseFinder.FindLocalMostUsableSoftwareKeyCfg(LicensesProvider.AppLicense.ProtectedFeature.Id);

            if (mostUsableKey != null)
            {
                // The found key's data replaces the configuring key's data, and the result of
                // ApplySentinelKey then decides whether the step succeeds.
                MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.CopyDataFrom(mostUsableKey);
                return MyPage.ConfigurationContext.ApplySentinelKey(OwnerWindow);
            }
            
            ShowMessageBox(string.Format(Resources.License_ErrorMsg_LicenseFileIsInvalid_1Arg, ApplicationName.Name), MessageBoxButton.OK, MessageBoxImage.Error, Resources.License_MsgTitle_FailedToImportLicenseFile);
            return false;
        }
    }
}
