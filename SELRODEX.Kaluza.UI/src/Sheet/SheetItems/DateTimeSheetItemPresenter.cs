using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Provides a presentation model for a date/time sheet item.
    /// </summary>
    public class DateTimeSheetItemPresenter : BaseSheetItemPresenter
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeSheetItemPresenter" /> class.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="node">The node.</param>
        public DateTimeSheetItemPresenter(ISheetItemHost host, Model.SheetItemNode node)
            : base(host, node)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the Background property for the view.
        /// </summary>
        public Brush Background { get; set; }

        /// <summary>
        /// Gets or sets the Foreground property for the view.
        /// </summary>
        public Brush Foreground { get; set; }

        /// <summary>
        /// Gets the text to display.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Gets the font family.
        /// </summary>
        public System.Windows.Media.FontFamily FontFamily { get; private set; }

        /// <summary>
        /// Gets the font size.
        /// </summary>
        public double FontSize { get; private set; }

        /// <summary>
        /// Gets the font style.
        /// </summary>
        public FontStyle FontStyle { get; private set; }

        /// <summary>
        /// Gets the font weight.
        /// </summary>
        public FontWeight FontWeight { get; private set; }

        /// <summary>
        /// Gets a value indicating whether to underline the text.
        /// </summary>
        public bool IsUnderlined { get; private set; }

        #endregion

        #region Protected and Internal Methods

        /// <summary>
        /// Creates an appropriate view for this presenter.
        /// </summary>
        /// <returns>
        /// A newly created view framework element for display.
        /// </returns>
        protected internal override BaseSheetItemView CreateView()
        {
            return new DateTimeSheetItemView();
        }

        /// <summary>
        /// Updates the properties from model.
        /// </summary>
        protected override void UpdatePropertiesFromModel()
        {
            // Every display property comes from DateTimeFormatUtilities for the item, so this
            // presenter adds no formatting of its own.
            var item = this.Node.Item as Model.DateTimeSheetItem;
            this.Background = DateTimeFormatUtilities.GetBackgroundBrush(item);
            this.Foreground = DateTimeFormatUtilities.GetForegroundBrush(item);
            this.FontFamily = DateTimeFormatUtilities.GetFontFamily(item);
            this.FontSize = DateTimeFormatUtilities.GetFontSize(item);
            this.FontStyle = DateTimeFormatUtilities.GetFontStyle(item);
            this.FontWeight = DateTimeFormatUtilities.GetFontWeight(item);
            this.IsUnderlined = DateTimeFormatUtilities.GetUnderline(item);
            this.Text = DateTimeFormatUtilities.GenerateText(item);

            // The base update runs after these properties are set.
            base.UpdatePropertiesFromModel();
        }

        #endregion
    }
}
