/*
 * Shows one IRadialPage as a menu page, with the page's Header as the title. The close button
 * shuts the RadialMenuHost that holds the page.
 */
using System.Windows;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu
{
    /// <summary>
    /// Interaction logic for RadialMenuPage.xaml
    /// </summary>
    public partial class RadialMenuPage
    {
        private IRadialPage _Content;

        public RadialMenuPage(IRadialPage page)
        {
            this.InitializeComponent();
            _Content = page;
            _PageContentPresenter.Content = _Content;
            _PageHeader.Text = page.Header;
        }

        public IRadialPage PageContent
        {
            get { return _Content; }
        }
        private void ButtonCloseClick(object sender, RoutedEventArgs e)
        {
            // When FindLogicalParent finds no host, the click does nothing.
            RadialMenuHost host = this.FindLogicalParent<RadialMenuHost>();
            if (host != null)
            {
                host.IsOpen = false;
            }
        }
    }
}
