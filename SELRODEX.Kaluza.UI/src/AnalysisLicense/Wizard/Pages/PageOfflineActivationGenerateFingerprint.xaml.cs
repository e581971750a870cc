/*
 * Code-behind for the offline fingerprint-generation page. It loads its XAML, tags itself with its
 * wizard page id, and supplies a new view model when PageBase calls CreatePageViewModel.
 */
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    /// <summary>
    /// PageOfflineActivationGenerateFingerprint.xaml 的交互逻辑
    /// </summary>
    partial class PageOfflineActivationGenerateFingerprint : PageBase
    {
        public PageOfflineActivationGenerateFingerprint()
        {
            InitializeComponent();
            // This matches the key under which GetPage caches and creates the page.
            PageId = WizardPageId.PageOfflineGenerateFingerprint;
        }

        protected override PageViewModelBase CreatePageViewModel()
        {
            return new PageOfflineActivationGenerateFingerprintViewModel();
        }
    }
}
