/*
 * Code-behind for the placeholder view; the constructor only loads the content defined in XAML.
 */
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Interaction logic for PlaceholderSheetItemView.xaml
    /// </summary>
    public partial class PlaceholderSheetItemView : BaseSheetItemView
    {
        public PlaceholderSheetItemView()
        {
            InitializeComponent();
        }
    }
}
