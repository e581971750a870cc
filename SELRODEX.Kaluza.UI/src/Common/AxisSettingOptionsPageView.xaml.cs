/*
 * Code-behind for the axis-setting options view; the constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Common
{
    public partial class AxisSettingOptionsPageView : BaseOptionsView
    {
        public AxisSettingOptionsPageView()
        {
            InitializeComponent();
        }
    }
}
