using SELRODEX.License.Licensing;
using System;
using System.Windows;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Nlcc
{
    /// <summary>
    /// Interaction logic for NlccLoginView.xaml
    /// </summary>
    public partial class NlccLoginView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NlccLoginView"/> class.
        /// </summary>
        public NlccLoginView(LicenseException loginException = null, Func<bool> saveAction = null)
        {
            InitializeComponent();
            LoginViewModel = new NlccLoginViewModel(this, loginException);
            DataContext = LoginViewModel;
            SaveAction = saveAction;
            // Save and Exit is hidden when no save action is given, so its click handler never
            // runs with a null action.
            _ButtonSaveAndExit.Visibility = saveAction == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>Gets or sets loginViewModel</summary> 
        private NlccLoginViewModel LoginViewModel { get; set; }
        /// <summary>Gets or sets the save action when click Save and Exit.</summary>
        private Func<bool> SaveAction { get; set; }

        private void ButtonChangeLicense_Click(object sender, RoutedEventArgs e)
        {
            var licenseCfgView = new LicenseWizardFrame(LicensesProvider.AppLicense.KeyConfig, SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.WizardPageId.PageCurrentLicense)
            {
                ShowInTaskbar = false,
                Owner = this,
            };
            licenseCfgView.ShowDialog();
           
            // A wizard closed without a new licence signs nobody in: the login stays open as it was.
            if (!licenseCfgView.IsConfigChangedToNew)
            {
                return;
            }

            // A new licence configuration means the app must restart, so the dialog is left open.
            LoginViewResult = NlccLoginViewResult.ShouldResetApp;
        }

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            LoginViewModel.LoginViewResult = NlccLoginViewResult.ExitApp;
            DialogResult = false;
        }
        
        private void ButtonSaveAndExt_Click(object sender, RoutedEventArgs e)
        {
            
            // The window stays open if the save fails.
            if (!SaveAction.Invoke()) return;


            // A successful save still exits the application.
            LoginViewModel.LoginViewResult = NlccLoginViewResult.ExitApp;
            DialogResult = false;
        }

        /// <summary>
        /// Gets the log in result state.
        /// </summary>
        /// <value>
        /// <c>Success</c> if user logged in or changed a license which indicates they can run software, remaining values alway mean the software should exit.
        /// </value>
        public NlccLoginViewResult LoginViewResult {
            get { return LoginViewModel.LoginViewResult; }
            private set { LoginViewModel.LoginViewResult = value; }
        }
    }
}
