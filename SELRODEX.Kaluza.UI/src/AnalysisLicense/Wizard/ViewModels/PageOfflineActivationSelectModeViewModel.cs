/*
 * Lets the user choose between importing a license file and generating a fingerprint file for
 * offline activation. Next opens the import page when IsImportLicenseSelected is true and the
 * fingerprint export page otherwise. Back returns to the activation mode selection.
 */
using System.Collections.Generic;
using System.Windows;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels
{
    internal class PageOfflineActivationSelectModeViewModel : PageViewModelBase
    {
        protected override string CurrentPageDescription
        {
            get
            {
                return Properties.Resources.License_PageDescription_SelectOfflineActivationMode;
            }
        }


        protected override void SetWizardControlButtonVisibilites(Dictionary<WizardButtonId, Visibility> btnVisibilities)
        {
            btnVisibilities[WizardButtonId.ButtonBack] = Visibility.Visible;
            btnVisibilities[WizardButtonId.ButtonNext] = Visibility.Visible;
        }

        protected override void OnButtonNextClicked()
        {
            // Only this one flag is kept, so any choice other than import leads to the fingerprint
            // page, and neither target receives page data.
            WizardPageId nextPageId = IsImportLicenseSelected ? WizardPageId.PageOfflineActivationImportLicenseFile : WizardPageId.PageOfflineActivationExportFingerprint;
            MyPage.ConfigurationContext.SwitchPageTo(nextPageId, null);
        }

        protected override void OnButtonBackClicked()
        {
            MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageSelectActivationMode, null);
        }

        public bool IsImportLicenseSelected
        {
            get
            {
                return _IsImportLicenseSelected;
            }
            set
            {
                if(_IsImportLicenseSelected != value)
                {
                    _IsImportLicenseSelected = value;
                    RaisePropertyChanged("IsImportLicenseSelected");
                }
            }
        }

        /// <summary>
        /// Import is preselected, so pressing Next without changing anything opens the import page.
        /// </summary>
        private bool _IsImportLicenseSelected = true;
    }
}
