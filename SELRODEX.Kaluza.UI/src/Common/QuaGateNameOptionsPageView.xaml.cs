/*
 * Code-behind for the quadrant gate naming options view; its constructor only loads the XAML
 * layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Interaction logic for QuaGateNameOptionsPageView.xaml
    /// </summary>
    public partial class QuaGateNameOptionsPageView : BaseOptionsView
    {
        public QuaGateNameOptionsPageView()
        {
            InitializeComponent();
        }
    }
}
