/*
 * Code-behind for the page that saves a license obtained through online activation. Besides
 * creating its view model, it handles the Browse button, which opens a save dialog prefilled from
 * the view model and writes the chosen path back into it.
 */
using System.Collections.Generic;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for PageOnLineActivationSaveLicense.xaml
    /// </summary>
    internal partial class PageOnLineActivationSaveLicense : PageBase
    {
        public PageOnLineActivationSaveLicense()
        {
            InitializeComponent();
        }

        protected override PageViewModelBase CreatePageViewModel()
        {
            return new PageOnlineActivationSaveLicenseViewModel();
        }

        /// <summary>
        /// ViewModel is cast to the type returned by CreatePageViewModel. The dialog starts from
        /// that view model's default file name and folder and offers only the license file type.
        /// Cancelling leaves LicenseFileFullPathName unchanged, and on OK the first returned path
        /// is stored.
        /// </summary>
        private void ButtonBrowse_OnClick(object sender, RoutedEventArgs e)
        {
            var licenseSaveVm = ViewModel as PageOnlineActivationSaveLicenseViewModel;

            var fileName = licenseSaveVm.DefaultLicenseFileName;
            var initialDir = licenseSaveVm.DefaultInitialDirectory;

            FileDialogUtilities.Result fileDialogResult = FileDialogUtilities.ShowSaveDialog(Properties.Resources.License_SaveFileDialog_SaveKaluzaLicenseToFile, fileName, new List<FileType> { FileType.License }, initialDir);
            if (fileDialogResult.OK)
            {
                licenseSaveVm.LicenseFileFullPathName = fileDialogResult.Paths[0];
            }
        }
    }
}
