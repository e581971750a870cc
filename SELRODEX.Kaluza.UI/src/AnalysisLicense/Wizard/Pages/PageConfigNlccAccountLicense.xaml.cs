/*
 * Wizard page for configuring an NLCC account license: it sets its page id on construction and
 * supplies its own view model. On entering, it moves keyboard focus to the site-address box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for PageConfigNlccAccountLicense.xaml
    /// </summary>
    internal partial class PageConfigNlccAccountLicense : PageBase
    {
        private ViewModels.PageConfigNlccAccountLicenseViewModel _MyModel;

        public PageConfigNlccAccountLicense()
        {
            InitializeComponent();
            PageId = WizardPageId.PageConfigNlccAccount;
        }

        protected override ViewModels.PageViewModelBase CreatePageViewModel()
        {
            _MyModel = new ViewModels.PageConfigNlccAccountLicenseViewModel();
            return _MyModel;
        }

        public override void Enter()
        {
            base.Enter();

            // Focus is queued at Render priority, so it runs after base.Enter has made the page
            // visible and layout has been applied.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new System.Action(
                () => { _TextBoxSiteAddress.Focus(); }));
        }
    }
}
