using System.Windows;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Interaction logic for RegularSheetTabControls.xaml
    /// </summary>
    public partial class RegularSheetTabControls
    {
        public RegularSheetTabControls()
        {
            InitializeComponent();
        }
        public ZoomControl ZoomControl
        {
            get
            {
                return _ZoomControl;
            }
        }

        /// <summary>
        /// Sets the components to display to just the QC Report controls
        /// </summary>        
        public void SetQCReportTabControl()
        {
            // Hides the new-sheet menu and shows the QC sheet button; nothing here reverses this,
            // so a control switched to QC mode stays that way.
            _NewSheetMenu.Visibility = Visibility.Collapsed;
            _NewQCSheet.Visibility = Visibility.Visible;
        }
    }
}
