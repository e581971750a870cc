/*
 * Code-behind for the keywords options page; it only loads its XAML.
 */
namespace SELRODEX.Kaluza.UI.Common
{
    public partial class KeywordsOptionsPageView : BaseOptionsView
    {
        public KeywordsOptionsPageView()
        {
            this.InitializeComponent();
        }
    }
}
