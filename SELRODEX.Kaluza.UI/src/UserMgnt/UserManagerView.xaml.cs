/*
 * Window code-behind for user management. It builds a view model around an interactions object
 * over this window and offers a two-item choice between a grid layout and a card layout.
 * Double-clicks in either layout go to the view model's modify dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.UserMgnt.Internal;
using DevExpress.Xpf.Grid;


namespace SELRODEX.Kaluza.UI.UserMgnt
{
    /// <summary>
    /// Interaction logic for UserManagerView.xaml
    /// </summary>
    public partial class UserManagerView
    {
        #region Properties
        private UserManagerViewModel UserManagerVM { get; set; }
        #endregion Properties

        #region Constructor

        public UserManagerView()
        {
            InitializeComponent();
            UserManagerViewInteractions UI = new UserManagerViewInteractions(this);
            UserManagerVM = new UserManagerViewModel(UI);
            this.DataContext = UserManagerVM;
            // Item order matters: the selection handler treats index 1 as the card view and every
            // other index as the grid view.
            this.GridViewStyle.Items.Add(Properties.Resources.User_Management_Grid_View);
            this.GridViewStyle.Items.Add(Properties.Resources.User_Management_Card_View);
            GridViewStyle.SelectedIndex = 0;
            // Visibility is set here as well as in the selection handler, so the grid view starts
            // shown and the card view collapsed.
            this.GridView.Visibility = Visibility.Visible;
            this.CardView.Visibility = Visibility.Collapsed;

        }
        #endregion Constructor

        #region Event Handlers
        private void GridViewStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.GridViewStyle.SelectedIndex == 1)
            {
                this.GridView.Visibility = Visibility.Collapsed;
                this.CardView.Visibility = Visibility.Visible;
            }
            else
            {
                this.GridView.Visibility = Visibility.Visible;
                this.CardView.Visibility = Visibility.Collapsed;
            }
        }

        private void TableView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            UserManagerVM.ShowModifyDialog();
        }

        private void view_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            UserManagerVM.ShowModifyDialog();
        }

        private void TableView_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            TableView view = sender as TableView;
            // The grid menu event is marked handled whenever the sending TableView does not allow
            // editing, and left unhandled when it does.
            e.Handled = !view.AllowEditing;
        }

        #endregion EventHandlers




    }
}
