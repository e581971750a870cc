/*
 * Code-behind for the current-license wizard page. It sets the page's wizard id, fills the key id
 * label from a shared helper, and hands the base page a new PageCurrentLicenseViewModel.
 */
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for PageCurrentLicense.xaml
    /// </summary>
    internal partial class PageCurrentLicense : PageBase
    {
        public PageCurrentLicense()
        {
            InitializeComponent();
            _TextBlockKeyId.Text = _TextBlockKeyId.Text = AnalysisLicense.Internal.LicenseKeyIdHelper.KeyIdLabelText;
            PageId = WizardPageId.PageCurrentLicense;
        }

        protected override PageViewModelBase CreatePageViewModel()
        {
            return new PageCurrentLicenseViewModel();
        }
    }
}
