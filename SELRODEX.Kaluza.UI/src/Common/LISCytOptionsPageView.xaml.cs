/*
 * Loads the XAML-defined layout of the LIS cytometer options page; the page's behaviour comes from
 * the presenter it is linked to.
 */
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Properties;



namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Interaction logic for LISCytOptionsPageView.xaml
    /// </summary>
    public partial class LISCytOptionsPageView
    {
        public LISCytOptionsPageView()
        {
            InitializeComponent();
        }
    }
}
