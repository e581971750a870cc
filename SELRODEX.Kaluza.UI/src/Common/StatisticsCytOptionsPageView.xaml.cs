/*
 * Code-behind for the statistics options view; its constructor only loads the XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Interaction logic for StatisticsCytOptionsPageView.xaml
    /// </summary>
    public partial class StatisticsCytOptionsPageView : BaseOptionsView
    {
        public StatisticsCytOptionsPageView()
        {
            InitializeComponent();
        }
    }
}
