/*
 * Defines what a license wizard page exposes and a base UserControl that implements it. Enter
 * builds the page's view model once through the subclass's CreatePageViewModel, hands the page to
 * it, binds it as DataContext and shows the page. Exit only hides the page, so the same view model
 * and its state are reused when the page is entered again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    internal interface ILicensePage
    {
        LicenseWizardFrameViewModel ConfigurationContext { get; set; }
        WizardPageId PageId { get; set; }
        UserControl PageControl { get; } // self controls' ref

        void Enter();
        void Exit();

        object DataPassedFromPreviousPage { get; set; }
    }

    internal abstract class PageBase : UserControl, ILicensePage
    {
        private PageViewModelBase _ViewModel = null;

        public LicenseWizardFrameViewModel ConfigurationContext { get; set; }
        public WizardPageId PageId { get; set; }
        public UserControl PageControl { get { return this; } }

        public virtual void Enter()
        {
            if (_ViewModel == null)
            {
                _ViewModel = CreatePageViewModel();
            }

            // EnterPage runs before DataContext is set, so the view model receives the page before
            // any bindings read from it.
            _ViewModel.EnterPage(this);
            DataContext = _ViewModel;
            Visibility = Visibility.Visible;
        }

        public virtual void Exit()
        {
            Visibility = Visibility.Hidden;
        }

        protected abstract PageViewModelBase CreatePageViewModel();

        public object DataPassedFromPreviousPage { get; set; }

        /// <summary>
        /// gets the page's view model
        /// </summary>
        protected PageViewModelBase ViewModel
        {
            // Null until the first Enter call.
            get { return _ViewModel; }
        }
    }
}
