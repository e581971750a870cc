/*
 * Code-behind for the general finish page. Unlike the other pages shown, it sets no PageId, and it
 * supplies a fresh view model when PageBase asks.
 */
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    /// <summary>
    /// PageGeneralFinish.xaml 的交互逻辑
    /// </summary>
    partial class PageGeneralFinish : PageBase
    {
        public PageGeneralFinish()
        {
            InitializeComponent();
        }

        protected override PageViewModelBase CreatePageViewModel()
        {
            return new PageGeneralFinishViewModel();
        }
    }
}
