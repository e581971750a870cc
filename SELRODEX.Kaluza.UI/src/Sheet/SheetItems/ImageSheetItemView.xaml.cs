#region 

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;

#endregion

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Kaluza image sheet item UI.
    /// </summary>
    public partial class ImageSheetItemView : BaseSheetItemView
    {
        #region Image Data DependencyProperty

        /// <summary>
        /// This is the static instance of the Image Data DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ImageDataProperty =
            DependencyProperty.Register(
            "ImageData",
            typeof(BitmapImage),
            typeof(ImageSheetItemView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region Stretch Mode DependencyProperty

        /// <summary>
        /// This is the static instance of the Stretch Mode DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty StretchModeProperty =
            DependencyProperty.Register(
                "StretchMode",
                typeof(Stretch),
                typeof(ImageSheetItemView),
                new UIPropertyMetadata(Stretch.Uniform));

        #endregion

        #region Is Editable DependencyProperty

        /// <summary>
        /// The key is private, so only this view can set IsEditable; other code can only read it.
        /// </summary>
        private static readonly DependencyPropertyKey IsEditablePropertyKey =
            DependencyProperty.RegisterReadOnly(
                "IsEditable",
                typeof(bool),
                typeof(ImageSheetItemView),
                new UIPropertyMetadata(true));

        /// <summary>
        /// This is the static instance of the Is Editable DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            IsEditablePropertyKey.DependencyProperty;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageSheetItemView"/> class.
        /// </summary>
        public ImageSheetItemView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the image data.
        /// </summary>
        /// <value>The image data.</value>
        public BitmapImage ImageData
        {
            get { return (BitmapImage)this.GetValue(ImageDataProperty); }
            set { this.SetValue(ImageDataProperty, value); }
        }

        /// <summary>
        /// Gets or sets the stretch mode.
        /// </summary>
        /// <value>The stretch mode.</value>
        public Stretch StretchMode
        {
            get { return (Stretch)this.GetValue(StretchModeProperty); }
            set { this.SetValue(StretchModeProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is editable.
        /// </summary>
        /// <value><c>true</c> if this instance is editable; otherwise, <c>false</c>.</value>
        public bool IsEditable
        {
            // Reads through the key's DependencyProperty, which is the same property published as
            // IsEditableProperty.
            get { return (bool)this.GetValue(IsEditablePropertyKey.DependencyProperty); }
            private set { this.SetValue(IsEditablePropertyKey, value); }
        }

        /// <summary>
        /// Refreshes the view from the presenter.
        /// </summary>
        protected override void RefreshOverride()
        {
            // The presenter must be an ImageSheetItemPresenter; any other presenter makes this
            // null and the next line throws.
            var imagePresenter = this.Presenter as ImageSheetItemPresenter;

            // The image can be edited only when the host is in Interactive mode; every other mode
            // makes it read-only.
            this.IsEditable = imagePresenter.Host.InteractionMode == InteractionMode.Interactive;
            this.ImageData = imagePresenter.Image;
            // The presenter's fit setting is turned into a WPF Stretch value each refresh, so it
            // overrides the Uniform default.
            this.StretchMode = imagePresenter.Fit.AsStretch();

            // The base refresh runs after the image properties are set, so it sees the new values.
            base.RefreshOverride();
        }

        /// <summary>
        /// Handles the Click event to load the image.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void BrowseClicked(object sender, RoutedEventArgs e)
        {
            // Starts the file dialog in the folder of the last import, taken from the presenter.
            var initialPath = ((ImageSheetItemPresenter)this.Presenter).LastImportPath;
            // The worklist entry index plus the node identify this sheet item, so the action
            // replaces the image in this item and no other.
            var idSelection = new SheetItemSelection(
                this.Presenter.Host.WorklistEntryIndex,
                this.Presenter.Node);
            SetImageAction.BrowseForImage((AnalysisModel)this.Model, initialPath, idSelection);
        }
    }
}
