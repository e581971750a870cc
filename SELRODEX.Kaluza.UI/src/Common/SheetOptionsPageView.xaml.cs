/*
 * Code-behind for the sheet options view; its constructor only loads the XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Interaction logic for SheetOptionsPageView.xaml
    /// </summary>
    public partial class SheetOptionsPageView : BaseOptionsView
    {
        public SheetOptionsPageView()
        {
            InitializeComponent();
        }
    }
}
