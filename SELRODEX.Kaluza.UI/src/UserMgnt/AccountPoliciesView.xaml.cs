/*
 * Opens the account policies window and binds it to a view model, which reaches back to this
 * window through a CFRViewInteractions wrapper, for example to close it.
 */
using System.Windows;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using SELRODEX.Kaluza.UI.UserMgnt.Internal;
using DevComponents.WpfRibbon;

namespace SELRODEX.Kaluza.UI.UserMgnt
{
    public partial class AccountPoliciesView : AdvWindow
    {
        private AccountPoliciesViewModel AccountPoliciesVM { get; set; }

        public AccountPoliciesView()
        {
            InitializeComponent();
            var vi = new CFRViewInteractions(this);
            AccountPoliciesVM = new AccountPoliciesViewModel(vi);
            DataContext = AccountPoliciesVM;
        }
    }
}
