/*
 * Code-behind for the fonts options page view; the constructor only runs the base setup and loads
 * the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Interaction logic for FontsOptionsPageView.xaml
    /// </summary>
    public partial class FontsOptionsPageView : BaseOptionsView
    {
        public FontsOptionsPageView()
            : base()
        {
            InitializeComponent();
        }
    }
}
