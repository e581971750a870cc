/*
 * Code-behind for the scale mode options view; its constructor only loads the XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Interaction logic for ScaleModeOptionsPageView.xaml
    /// </summary>
    public partial class ScaleModeOptionsPageView : BaseOptionsView
    {
        public ScaleModeOptionsPageView()
        {
            InitializeComponent();
        }
    }
}
