/*
 * Code-behind for the page that chooses between activation modes. It sets the page's wizard id and
 * returns a new PageSelectActivationModeViewModel to the base page.
 */
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for PageSelectActivationMode.xaml
    /// </summary>
    internal partial class PageSelectActivationMode : PageBase
    {
        public PageSelectActivationMode()
        {
            InitializeComponent();
            PageId = WizardPageId.PageSelectActivationMode;
        }

        protected override PageViewModelBase CreatePageViewModel()
        {
            return new PageSelectActivationModeViewModel();
        }
    }
}
