/*
 * Code-behind that limits the NumberDecimalPlaces control to the same minimum and maximum settings
 * that the presenter's setter enforces.
 */
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common 
{
    /// <summary>
    /// Interaction logic for CompensationOptionsPageView.xaml
    /// </summary>
    public partial class CompensationOptionsPageView : BaseOptionsView
    {
        public CompensationOptionsPageView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, because the named control exists only once the XAML
            // has been loaded.
            NumberDecimalPlaces.Minimum = Properties.Settings.Default.Options_MinDecimalPlaces;
            NumberDecimalPlaces.Maximum = Properties.Settings.Default.Options_MaxDecimalPlaces;
        }
    }
}
