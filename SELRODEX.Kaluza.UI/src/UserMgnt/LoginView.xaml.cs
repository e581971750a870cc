/*
 * Shows the login window and binds it to a LoginViewModel that reaches back through a
 * CFRViewInteractions instance, which LoginAssistant also uses for its follow-up message boxes.
 * The view model holds the result read after the window closes; the Exit button sets ExitApp, and
 * the text-change handlers clear any error message and the locked flag.
 */
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using SELRODEX.Kaluza.UI.UserMgnt.Internal;

namespace SELRODEX.Kaluza.UI.UserMgnt
{
    public partial class LoginView : System.Windows.Window
    {
        private readonly LoginViewModel _LoginVM;

        public LoginViewModel ViewModel
        {
            get { return _LoginVM; }
        }
        public LoginView()
        {
            InitializeComponent();
            ViewInteractions = new CFRViewInteractions(this);
            _LoginVM = new LoginViewModel(ViewInteractions, true);
            this.DataContext = _LoginVM;
            _TextBoxUsername.Focus();
        }

        /// <summary>
        /// Set in the constructor before the view model is created, because the view model is given
        /// this same instance.
        /// </summary>
        public CFRViewInteractions ViewInteractions { get; set; }
       
        public LoginViewResult LoginViewResult
        {
            get { return _LoginVM.LoginViewResult; }
            private set { _LoginVM.LoginViewResult = value; }
        }

        private void _ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            // Setting the result before Close lets LoginAssistant see ExitApp once ShowDialog
            // returns.
            LoginViewResult = LoginViewResult.ExitApp;
            Close();
        }

        private void ForgotPasswordButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The forgot-password dialog opens only for an admin account; for any other account
            // the button does nothing.
            if (_LoginVM.IsAdminAccount())
            {
                var frw = new ForgotPasswordView(_LoginVM.UserName) {Owner = this};
                frw.ShowDialog();
            }
        }

        #region Event Handling.
        private void TextBoxContentChanged(object sender, TextChangedEventArgs e)
        {
            ClearErrorMsg();
        }

        private void PasswordTextBoxContentChanged(object sender, RoutedEventArgs e)
        {
            // A password box cannot be bound, so each edit copies it into the view model.
            _LoginVM.Password = _PasswordBoxLogin.Password;
            ClearErrorMsg();
        }

        private void ClearErrorMsg()
        {
            _LoginVM.ErrorMesage = string.Empty;
            _LoginVM.IsAccountLocked = false;
        }
        #endregion Event Handling.
    }
}
