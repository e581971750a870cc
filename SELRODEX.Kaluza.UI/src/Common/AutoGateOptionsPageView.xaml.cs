/*
 * Code-behind for the auto-gate options view; the constructor only loads the XAML layout, and
 * binding comes from linking the view to a presenter.
 */
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Interaction logic for AutoGateOptionsPageView.xaml
    /// </summary>
    public partial class AutoGateOptionsPageView : BaseOptionsView
    {
        public AutoGateOptionsPageView()
        {
            this.InitializeComponent();
        }
    }
}
