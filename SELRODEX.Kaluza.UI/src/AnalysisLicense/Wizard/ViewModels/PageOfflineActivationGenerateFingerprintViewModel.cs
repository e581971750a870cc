/*
 * Writes a computer fingerprint file for offline activation. On entering the view, the path is
 * preset to a default file name in the user's Documents folder, passed through
 * FileChecker.GetAvailableNameIfThereExistsSameFile. The Select button can replace that path
 * through a save dialog. Next checks the path, asks before overwriting an existing file, gets the
 * local fingerprint XML from ProtectionEngine and writes it out. It then moves to the finish page
 * with the file path, where the file can be shown in Explorer. Back returns to the offline mode
 * selection page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels
{
    internal class PageOfflineActivationGenerateFingerprintViewModel : PageViewModelBase
    {
        public PageOfflineActivationGenerateFingerprintViewModel()
        {
            ButtonSelectCommand = new RelayCommand(OnButtonSelectClicked);
        }

        protected override string CurrentPageDescription
        {
            get
            {
                return Resources.License_PageDescription_GenerateComputerFingerprint;
            }
        }

        protected override void SetWizardControlButtonVisibilites(Dictionary<WizardButtonId, Visibility> btnVisibilities)
        {
            btnVisibilities[WizardButtonId.ButtonBack] = Visibility.Visible;
            btnVisibilities[WizardButtonId.ButtonNext] = Visibility.Visible;
        }

        protected override void OnEnterView()
        {
            base.OnEnterView();

            // The path is recomputed each time the view is entered, so a path chosen on an earlier
            // visit is replaced by the default.
            FingerprintFilePath = CreateDefaultFileName();
        }

        protected override void OnButtonNextClicked()
        {
            // The setter turns null into empty and trims, so a blank path is caught here.
            if (string.IsNullOrEmpty(FingerprintFilePath))
            {
                ShowMessageBox(Resources.License_ErrorMsg_SelectAFileName, MessageBoxButton.OK, MessageBoxImage.Information, Resources.License_MsgTitle_NoFileIsSelected);
                return;
            }

            try
            {
                if (File.Exists(FingerprintFilePath))
                {
                    string msg = string.Format(CultureInfo.CurrentCulture, Resources.License_ErrorMsg_FileAlreadyExist_1File, FingerprintFilePath);
                    string msgTitle = Resources.License_MsgTitle_FileAlreadyExist;
                    // Any answer other than Yes to the overwrite question leaves the user on this
                    // page.
                    if (ShowMessageBox(msg, MessageBoxButton.YesNo, MessageBoxImage.Warning, msgTitle) != MessageBoxResult.Yes)
                        return;
                }
            }
            catch(Exception)
            {
                // Any exception while checking the file is reported as an access failure, and the
                // page stays open.
                string msg = string.Format(CultureInfo.CurrentCulture, Resources.License_ErrorMsg_FailedToAccessTo_1File, FingerprintFilePath);
                string msgTitle = Resources.License_MsgTitle_FailedAccessToFile;
                ShowMessageBox(msg, MessageBoxButton.OK, MessageBoxImage.Error, msgTitle);
                return;
            }
            
            // GenerateFingerprintFile has already shown its own message on failure, so this only
            // stops.
            if (!GenerateFingerprintFile(FingerprintFilePath))
                return;

            var dataContext = new FinishePageDataContext()
            {
                PageDescription = Resources.License_PageDescription_ComputerFingerprintGenerated,
                ResultDescription = string.Format(CultureInfo.CurrentCulture, Resources.License_Common_FingerprintFile_1File, FingerprintFilePath),
                HintMessage = Resources.License_CommonMsg_SentFileToOblerelForLicense,
                SavedFileFullPath = FingerprintFilePath
            };
            MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageFinish, dataContext);
        }

        protected override void OnButtonBackClicked()
        {
            MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageOfflineActivationSelectMode, null);
        }

        public string FingerprintFilePath
        {
            get
            {
                return _FingerprintFilePath;
            }
            set
            {
                string path = (value ?? string.Empty).Trim();
                // The value is trimmed and compared ignoring case, so changing only the letter
                // case of the path is not applied and raises nothing.
                if (!string.Equals(_FingerprintFilePath, path, StringComparison.OrdinalIgnoreCase))
                {
                    _FingerprintFilePath = path;
                    RaisePropertyChanged("FingerprintFilePath");
                }
            }
        }

        public ICommand ButtonSelectCommand
        {
            get
            {
                return _ButtonSelectCommand;
            }
            set
            {
                if (_ButtonSelectCommand != value)
                {
                    _ButtonSelectCommand = value;
                    RaisePropertyChanged("ButtonSelectCommand");
                }
            }
        }

        private string _FingerprintFilePath;
        private ICommand _ButtonSelectCommand;

        private void OnButtonSelectClicked()
        {
            string path = SelectFileToSave();

            // A cancelled dialog yields an empty string, which keeps the current path.
            if (!string.IsNullOrEmpty(path))
            {
                FingerprintFilePath = path;
            }
        }

        private string SelectFileToSave()
        {
            // Only the file name part of the default path is suggested, with the Documents folder
            // as the starting directory and a file type list holding only C2V.
            var result = FileDialogUtilities.ShowSaveDialog(Resources.License_SaveFileDialogTitle_SelectAFingerprintFileToSave,
                                                                 Path.GetFileName(CreateDefaultFileName()),
                                                                 new List<Core.FileType>() { Core.FileType.C2V},
                                                                 DefaultInitialDirectory);

            if (!result.OK)
            {
                return string.Empty;
            }

            // When the dialog reports OK, the first returned path is used.
            return result.Paths[0];
        }

        private string CreateDefaultFileName()
        {
            string defaultFilePath = Path.Combine(DefaultInitialDirectory, DefaultFingerprintFileName);
            return FileChecker.GetAvailableNameIfThereExistsSameFile(defaultFilePath);
        }

        private bool GenerateFingerprintFile(string filePath)
        {
            try
            {
                string fingerprintData;
                // Any status other than StatusOk is reported before the file is opened, so nothing
                // is written in that case.
                if (ProtectionEngine.GetLocalComputerFingerprintXml(LicensesProvider.VendorCode, out fingerprintData) != Aladdin.HASP.HaspStatus.StatusOk)
                {
                    string msg = string.Format(CultureInfo.CurrentCulture, Resources.License_ErrorMsg_FailedToGenerateFingerprintTo_1File, FingerprintFilePath);
                    ShowMessageBox(msg, MessageBoxButton.OK, MessageBoxImage.Error, Resources.License_MsgTitle_GenerateFingerprintFailed);
                    return false;
                }
                // Passing false makes StreamWriter overwrite an existing file instead of appending
                // to it, which matches the overwrite confirmation in OnButtonNextClicked.
                using (var writer = new StreamWriter(filePath, false))
                {
                    writer.Write(fingerprintData);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from either the fingerprint call or the file write end here; they are
                // logged and reported as an export failure, and the method returns false.
                LicenseErrorLogger.Log(ex, "PageOfflineActivationGenerateFingerprintViewModel.GenerateFingerprintFile");
                ShowMessageBox(CommonMessages.ExportDataFailedError(filePath).Message, MessageBoxButton.OK, MessageBoxImage.Error, Resources.License_MsgTitle_SaveFingerprintFileFailed);
                return false;
            }
            return true;
        }

        private string DefaultInitialDirectory
        {
            get
            {
                // SpecialFolder.Personal is the user's Documents folder.
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }

        private string DefaultFingerprintFileName
        {
            get
            {
                return "Kaluza-Fingerprint.c2v";
            }
        }
    }
}
