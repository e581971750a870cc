/*
 * Code-behind for the display options page; it only loads its XAML.
 */
namespace SELRODEX.Kaluza.UI.Common
{
    public partial class DisplayOptionsPageView : BaseOptionsView
    {
        public DisplayOptionsPageView()
        {
            this.InitializeComponent();
        }
    }
}
