/*
 * Code-behind for the parameter options page view, whose constructor runs the base setup and then
 * loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Interaction logic for ParameterOptionsPageView.xaml
    /// </summary>
    public partial class ParameterOptionsPageView : BaseOptionsView
    {
        public ParameterOptionsPageView()
            : base()
        {
            InitializeComponent();
        }
    }
}
