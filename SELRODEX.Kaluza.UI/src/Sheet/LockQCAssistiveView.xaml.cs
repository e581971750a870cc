using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Interaction logic for LockQCAssistiveView.xaml
    /// </summary>
    public partial class LockQCAssistiveView : UserControl
    {
        /// <summary>
        /// Code-behind for the quality-control lock view; it only loads the XAML markup.
        /// </summary>
        public LockQCAssistiveView()
        {
            this.InitializeComponent();
        }
    }
}
