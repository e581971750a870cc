/*
 * Code-behind for the offline activation mode page. It tags the page with its wizard id and gives
 * the base page a new PageOfflineActivationSelectModeViewModel.
 */
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for PageOfflineActivationSelectMode.xaml
    /// </summary>
    internal partial class PageOfflineActivationSelectMode : PageBase
    {
        public PageOfflineActivationSelectMode()
        {
            InitializeComponent();
            PageId = WizardPageId.PageOfflineActivationSelectMode;
        }

        protected override PageViewModelBase CreatePageViewModel()
        {
            return new PageOfflineActivationSelectModeViewModel();
        }
    }
}
