/*
 * Placeholder radial page that only exposes the header and icon path it was built with and ignores
 * selection updates.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for NotSupportedPage.xaml
    /// </summary>
    public partial class NotSupportedPage : UserControl, IRadialPage
    {
        private string _Header;
        private string _Icon;
        public NotSupportedPage(string header, string icon)
        {
            // Assigned before InitializeComponent, so both values are already set when the XAML
            // loads.
            _Header = header;
            _Icon = icon;
            InitializeComponent();
        }

        /// <summary>
        /// Intentionally empty: the page shows the same content for every selection.
        /// </summary>
        public void Update(SelectionState state)
        {
        }   
        public string Header
        {
            get { return _Header; }
        }

        public string IconPath
        {
            get { return _Icon; }
        }
        
    }
}
