/*
 * User information panel that binds to a view model built from the logged-in user. It opens the
 * user, policy, password, audit report and audit archive dialogs. Each dialog handler follows the
 * same order: call BeginLongOperation, create the window, make the application main window its
 * owner, and show it modally, so the handler does not return until that dialog closes. Logout sets
 * a static flag and then closes the main window, and the avatar click hands the change to the view
 * model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using SELRODEX.Kaluza.CFR.UserMgnt.Views;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SELRODEX.Kaluza.UI.AuditLogArchive;
using SELRODEX.Kaluza.UI.AuditReport;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.UserMgnt.Internal;

namespace SELRODEX.Kaluza.UI.UserMgnt
{
    /// <summary>
    /// Interaction logic for UserInfoCtrl.xaml
    /// </summary>
    public partial class UserInfoCtrl : BaseView
    {


        #region Properties

        private UserInfoViewModel ViewModel { get; set; }

        /// <summary>
        /// This is static, so every instance shares it. Within this class it is only ever set to
        /// true, in the logout handler, and never reset.
        /// </summary>
        public static bool IsLoggingOut { get; private set; }

        #endregion Properties
        #region Constructor
        public UserInfoCtrl()
        {
            InitializeComponent();

            // UserSession.CurrentLoginUser is read once, when the control is constructed, and the
            // resulting view model is the data context for all bindings.
            ViewModel = new UserInfoViewModel(UserSession.CurrentLoginUser);
            this.DataContext = ViewModel;
        }


        #endregion Constructor

        #region Event Handlers
        private void UserMgntButton_OnClick(object sender, RoutedEventArgs e)
        {
            MouseUtilities.BeginLongOperation();
            UserManagerView view = new UserManagerView();
            view.Owner = Application.Current.MainWindow;
            view.ShowDialog();
        }

        private void AccountPolicyButton_OnClick(object sender, RoutedEventArgs e)
        {
            MouseUtilities.BeginLongOperation();
            AccountPoliciesView view = new AccountPoliciesView();
            view.Owner = Application.Current.MainWindow;
            view.ShowDialog();
        }

        private void ChangePasswordButton_OnClick(object sender, RoutedEventArgs e)
        {
            MouseUtilities.BeginLongOperation();
            ChangePasswordView view = new ChangePasswordView();
            view.Owner = Application.Current.MainWindow;
            view.ShowDialog();
        }

        private void LogoutButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The flag is set before the main window is asked to close, so it already reads true
            // while that close is in progress.
            IsLoggingOut = true;
            Application.Current.MainWindow.Close();
        }

        private void ViewUserAuditReportButton_OnClick(object sender, RoutedEventArgs e)
        {
            MouseUtilities.BeginLongOperation();
            UserManagementAuditReportWindow win = new UserManagementAuditReportWindow();
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();
        }

        private void ViewProtocolAuditReportButton_OnClick(object sender, RoutedEventArgs e)
        {
            MouseUtilities.BeginLongOperation();
            ProtocolAuditReportWindow win = new ProtocolAuditReportWindow();
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();
        }

        private void AuditLogArchiveButton_OnClick(object sender, RoutedEventArgs e)
        {
            MouseUtilities.BeginLongOperation();
            AuditLogArchiveWindow win = new AuditLogArchiveWindow();
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();
        }

        private void UserAvatar_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The interactions object is built over the main window rather than over this control.
            // It is passed to the view model, which carries out the avatar change.
            CFRViewInteractions ui = new CFRViewInteractions(Application.Current.MainWindow);
            ViewModel.ChangeAvatar(ui);

        }

        #endregion Event Handlers

    }
}
