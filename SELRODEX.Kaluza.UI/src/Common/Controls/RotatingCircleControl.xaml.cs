namespace SELRODEX.Kaluza.UI.Common.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for RotatingCircleControl.xaml
    /// </summary>
    public partial class RotatingCircleControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RotatingCircleControl" /> class.
        /// </summary>
        public RotatingCircleControl()
        {
            // Loading starts the XAML storyboard, which spins endlessly, one turn per second.
            this.InitializeComponent();
        }
    }
}
