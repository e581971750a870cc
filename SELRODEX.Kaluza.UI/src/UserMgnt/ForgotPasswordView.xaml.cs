/*
 * Shows the forgot-password dialog for one username: the view model produces a request code that
 * is shown in a text box, and on OK the typed response code is copied into the view model before
 * Submit is called.
 */
using System.Windows;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using SELRODEX.Kaluza.UI.UserMgnt.Internal;
using DevComponents.WpfRibbon;

namespace SELRODEX.Kaluza.UI.UserMgnt
{
    public partial class ForgotPasswordView : AdvWindow
    {
        private ForgotPasswordViewModel ForgotPwdVM  { get; set; }
        public bool IsAdminAccount { get; set; }

        public ForgotPasswordView(string username)
        {
            InitializeComponent();
            var vi = new CFRViewInteractions(this);
            ForgotPwdVM = new ForgotPasswordViewModel(vi, username);
            DataContext = ForgotPwdVM;

            RequestCodeTextBox.Text = ForgotPwdVM.NewRequestCode;
        }

        private void _ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            ForgotPwdVM.ResponseCode = ResponseCodeTextBox.Text;
            ForgotPwdVM.Submit();
        }
    }
}
