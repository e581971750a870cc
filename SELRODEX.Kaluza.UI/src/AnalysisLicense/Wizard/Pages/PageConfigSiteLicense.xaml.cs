/*
 * Code-behind for the site-license configuration page. It tags itself with its PageId and keeps
 * the view model it creates, so MyModel gives typed access to it.
 */
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels;
using System.Windows;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    /// <summary>
    /// PageConfigSiteLicense.xaml 的交互逻辑
    /// </summary>
    partial class PageConfigSiteLicense : PageBase
    {
        private PageConfigSiteLicenseViewModel _MyModel;

        public PageConfigSiteLicenseViewModel MyModel { get { return _MyModel; } }

        public PageConfigSiteLicense()
        {
            InitializeComponent();
            PageId = WizardPageId.PageConfigSiteLicense;
        }

        protected override PageViewModelBase CreatePageViewModel()
        {
            // Assigns the field and returns the same instance to PageBase in a single expression.
            return _MyModel = new PageConfigSiteLicenseViewModel();
        }
    }
}
