/*
 * Code-behind for a user editing dialog. A view model assigned from outside becomes the data
 * context, and the constructor sets the first keyboard focus. Closing is guarded so that an edit
 * the view model reports as in progress needs a Yes answer before the window may close.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.UserMgnt
{
    /// <summary>
    /// Interaction logic for UserEditorView.xaml
    /// </summary>
    public partial class UserEditorView
    {
        #region Fields
        UserEditorViewModel _ViewModel;
        #endregion Fields

        #region Properties
        public UserEditorViewModel ViewModel
        {
            get { return _ViewModel; }
            // Setting the view model also replaces the DataContext, so XAML bindings move to the
            // new instance and the two stay in step.
            set
            {
                _ViewModel = value;
                this.DataContext = value;
            }
        }
        #endregion Properties

        #region Constructor
        public UserEditorView()
        {
            InitializeComponent();

            // This runs right after InitializeComponent, before any ViewModel is assigned, so the
            // enabled state is whatever the XAML sets up. A disabled username box sends focus to
            // the full-name box instead.
            if (this._TextBoxUsername.IsEnabled)
            {
                this._TextBoxUsername.Focus();
            }
            else
            {
                this._TextBoxFullname.Focus();
            }
        }
        #endregion Constructor

        #region Event Handlers
        private void _ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void cl_Closing(object sender, CancelEventArgs e)
        {
            // While the view model reports an edit in progress, only a Yes answer lets the close
            // go ahead, and No sets Cancel to keep the window open. With no edit in progress the
            // close is never blocked.
            if (_ViewModel.IsEditing() == true)
            {
                bool result = ThemedMessageBox.Show(this,
                                                    false,
                                                    string.Empty,
                                                    Properties.Resources.User_Management_Abort_Change,
                                                    Properties.Resources.Confirm_Dialog_Title,
                                                    MessageBoxButton.YesNo,
                                                    MessageBoxImage.Warning,
                                                    MessageBoxResult.OK) == MessageBoxResult.Yes;
                if (result)
                {
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }

                return;
            }
            else
            {
                e.Cancel = false;
            }

        }

        private void ChangeAvatar(object sender, MouseButtonEventArgs e)
        {
            this.ViewModel.ChangePhoto();
        }
        #endregion Event Handlers
    }
}
