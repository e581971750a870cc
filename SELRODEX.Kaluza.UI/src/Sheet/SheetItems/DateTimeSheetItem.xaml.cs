/*
 * Shows a date/time sheet item at a fixed size. RefreshOverride copies the background, foreground,
 * font settings, underline flag and text from its DateTimeSheetItemPresenter onto the view's own
 * properties. IsUnderlined and Text are dependency properties flagged AffectsRender, so each value
 * copied in makes WPF redraw the item. CanBeResized reports false, and Resize ignores any size it
 * is given.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Interaction logic for DateTimeSheetItemView.xaml
    /// </summary>
    public partial class DateTimeSheetItemView : BaseSheetItemView
    {
        #region Constants
        /// <summary>
        /// Defaults to false. AffectsRender makes WPF invalidate the visual whenever the value
        /// changes, so the value set in RefreshOverride is repainted.
        /// </summary>
        public static readonly DependencyProperty IsUnderlinedProperty =
            DependencyProperty.Register(
                "IsUnderlined", typeof( bool ), typeof( DateTimeSheetItemView ),
                new FrameworkPropertyMetadata( false, FrameworkPropertyMetadataOptions.AffectsRender ) );
        /// <summary>
        /// Reuses TextBlock's Text property identifier through AddOwner rather than registering a
        /// new one. It gets its own metadata here: a null default, and a re-render on every change.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            TextBlock.TextProperty.AddOwner(
                typeof( DateTimeSheetItemView ),
                new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.AffectsRender ) );
        #endregion // Constants

        #region Construction
        public DateTimeSheetItemView()
        {
            InitializeComponent();
        } // ctor
        #endregion // Construction

        #region Public Properties
        /// <summary>
        /// False marks the item as fixed size, which matches the empty Resize below.
        /// </summary>
        public override bool CanBeResized
        {
            get { return false; }
        } // CanBeResized
        [ SuppressMessage( "Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Because this is view logic, not Model, and should not have Property Change notifications.  This is suffecient for View's." ) ]
        public bool IsUnderlined
        {
            get { return (bool)GetValue( IsUnderlinedProperty ); }
            set { SetValue( IsUnderlinedProperty, value ); }
        } // property IsUnderlined
        /// <summary>
        /// Hides the base Presenter with a typed one. The cast throws InvalidCastException if the
        /// base presenter is some other type, and a null base presenter yields null.
        /// </summary>
        public new DateTimeSheetItemPresenter Presenter
        {
            get { return (DateTimeSheetItemPresenter) base.Presenter; }
        } // Presenter
        public string Text
        {
            get { return (string)GetValue( TextProperty ); }
            set { SetValue( TextProperty, value ); }
        } // Text
        #endregion // Public Properties

        #region Protected Methods
        /// <summary>
        /// Reads every value from Presenter, so a presenter must be attached before this runs. With
        /// a null Presenter, the first assignment throws.
        /// </summary>
        protected override void RefreshOverride()
        {
            Background = Presenter.Background;
            Foreground = Presenter.Foreground;
            FontFamily = Presenter.FontFamily;
            FontSize = Presenter.FontSize;
            FontStyle = Presenter.FontStyle;
            FontWeight = Presenter.FontWeight;
            IsUnderlined = Presenter.IsUnderlined;
            Text = Presenter.Text;
        } // RefreshOverride
        #endregion // Protected Methods

        #region Public Methods
        /// <summary>
        /// Ignores both arguments, so the item keeps whatever size its content gives it.
        /// </summary>
        public override void Resize( double height, double width )
        {
            // This is a noop, because this is an automatic (fixed sized) sheet item.
        } // Resize
        #endregion // Public Methods
    } // class DateTimeSheetItemView
} // namespace
