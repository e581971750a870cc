/*
 * Code-behind for the page that imports a license file during offline activation. It only tags the
 * page with its wizard id and supplies a new view model when the base page asks for one.
 */
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for PageOfflineActivationImportLicense.xaml
    /// </summary>
    internal partial class PageOfflineActivationImportLicense : PageBase
    {
        public PageOfflineActivationImportLicense()
        {
            InitializeComponent();
            PageId = WizardPageId.PageOfflineImportLicenseFile;
        }

        protected override PageViewModelBase CreatePageViewModel()
        {
            return new PageOfflineActivationImportLicenseViewModel();
        }
    }
}
