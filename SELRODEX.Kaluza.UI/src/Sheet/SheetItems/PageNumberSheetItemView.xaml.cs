using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Interaction logic for PageNumberSheetItemView
    /// </summary>
    public partial class PageNumberSheetItemView : BaseSheetItemView
    {
        public PageNumberSheetItemView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets whether this item can be resized.
        /// </summary>
        public override bool CanBeResized
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Shares the underline property with the date-time item view, so both kinds of text item
        /// bind it the same way.
        /// </summary>
        public static readonly DependencyProperty IsUnderlinedProperty
            = DateTimeSheetItemView.IsUnderlinedProperty.AddOwner(typeof(PageNumberSheetItemView));

        /// <summary>
        /// Gets or sets whether the text item has an underline.
        /// </summary>
        public bool IsUnderlined
        {
            get { return (bool)this.GetValue(IsUnderlinedProperty); }
            set { this.SetValue(IsUnderlinedProperty, value); }
        }

        /// <summary>
        /// Gets the text item presenter.
        /// </summary>
        public new PageNumberSheetItemPresenter Presenter
        {
            get { return (PageNumberSheetItemPresenter)base.Presenter; }
        }

        /// <summary>
        /// Reuses TextBlock's Text property with AffectsRender, so setting new text redraws the
        /// item without a separate invalidation.
        /// </summary>
        public static readonly DependencyProperty TextProperty
            = TextBlock.TextProperty.AddOwner(typeof(PageNumberSheetItemView),
                                              new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the text displayed in this item.
        /// </summary>
        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Refreshes all values from the model.
        /// </summary>
        protected override void RefreshOverride()
        {
            this.Background = Presenter.Background;
            this.Foreground = Presenter.Foreground;
            this.FontFamily = Presenter.FontFamily;
            this.FontSize = Presenter.FontSize;
            this.FontStyle = Presenter.FontStyle;
            this.FontWeight = Presenter.FontWeight;
            this.IsUnderlined = Presenter.IsUnderlined;
            this.Text = Presenter.Text;

            base.RefreshOverride();
        }

        /// <summary>
        /// Empty on purpose to match CanBeResized returning false; any size change from the host is
        /// ignored.
        /// </summary>
        public override void Resize(double height, double width)
        {
            // Does nothing - this item should  not be resized.
        }
    }
}
