/*
 * Code-behind for the printing options page view; construction runs the base setup, then loads the
 * XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Interaction logic for PrintingOptionsPageView.xaml
    /// </summary>
    public partial class PrintingOptionsPageView : BaseOptionsView
    {
        public PrintingOptionsPageView()
            : base()
        {
            InitializeComponent();
        }
    }
}
