/*
 * Code-behind for the license option selection page. It sets the page's wizard id and returns a
 * new PageSelectLicenseOptionViewModel to the base page.
 */
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for PageSelectLicenseOption.xaml
    /// </summary>
    internal partial class PageSelectLicenseOption : PageBase
    {
        public PageSelectLicenseOption()
        {
            InitializeComponent();
            PageId = WizardPageId.PageSelectLicenseOption;
        }

        protected override PageViewModelBase CreatePageViewModel()
        {
            return new PageSelectLicenseOptionViewModel();
        }
    }
}
