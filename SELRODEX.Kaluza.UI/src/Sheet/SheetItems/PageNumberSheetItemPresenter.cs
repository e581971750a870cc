/*
 * Presents a page-number sheet item. UpdatePropertiesFromModel caches the brushes, font settings
 * and underline from the model and formats the display text from the stored page number and total.
 * SetPageInformation changes those two numbers, regenerates the text and refreshes the view if one
 * exists. The view's RefreshOverride then copies these properties onto itself. Until
 * SetPageInformation is called, both numbers are 0.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using System.Windows.Media;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    public class PageNumberSheetItemPresenter : BaseSheetItemPresenter
    {
        /// <summary>
        /// Kept so that a later model update can regenerate the text with the last page information
        /// it received.
        /// </summary>
        private int PageNumber;
        private int TotalPageCount;

        public PageNumberSheetItemPresenter(ISheetItemHost host, SheetItemNode node)
            : base(host, node)
        {
        }

        protected internal override BaseSheetItemView CreateView()
        {
            return new PageNumberSheetItemView();
        }


        public Brush Background { get; private set; }
        public Brush Foreground { get; private set; }
        public string Text { get; private set; }
        public FontFamily FontFamily { get; private set; }
        public double FontSize { get; private set; }
        public System.Windows.FontStyle FontStyle { get; private set; }
        public System.Windows.FontWeight FontWeight { get; private set; }
        public bool IsUnderlined { get; private set; }

        public void SetPageInformation(int currentPage, int totalPages)
        {
            // A hard cast, so a node item of another type throws here, whereas
            // UpdatePropertiesFromModel uses an as-cast.
            PageNumberSheetItem pageItem = (PageNumberSheetItem)this.Node.Item;

            this.PageNumber = currentPage;
            this.TotalPageCount = totalPages;
            this.Text = PageNumberFormatUtilities.GenerateText(
                							pageItem.PageNumberFormat, 
                							this.PageNumber, 
                							this.TotalPageCount);
            // Without a view only the cached text changes, and it is shown the next time the view
            // refreshes from this presenter.
            if (this.View != null)
            {
                this.View.Refresh();
            }
        }

        protected override void UpdatePropertiesFromModel()
        {
            PageNumberSheetItem pageItem = this.Node.Item as PageNumberSheetItem;

            this.Background = PageNumberFormatUtilities.GetBackgroundBrush(pageItem);
            this.Foreground = PageNumberFormatUtilities.GetForegroundBrush(pageItem);
            this.FontFamily = PageNumberFormatUtilities.GetFontFamily(pageItem);
            this.FontSize = PageNumberFormatUtilities.GetFontSize(pageItem);
            this.FontStyle = PageNumberFormatUtilities.GetFontStyle(pageItem);
            this.FontWeight = PageNumberFormatUtilities.GetFontWeight(pageItem);
            this.IsUnderlined = PageNumberFormatUtilities.GetUnderline(pageItem);
            // The text is regenerated with the last stored page numbers, so a format change keeps
            // the current page and total.
            this.Text = PageNumberFormatUtilities.GenerateText(pageItem.PageNumberFormat, this.PageNumber, this.TotalPageCount);

            base.UpdatePropertiesFromModel();
        }
    }
}
