using System;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Common;

using Microsoft.Win32;
using Core = SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Interaction logic for Element.xaml
    /// </summary>
    public partial class Element : UserControl
    {
        #region Events and Methods

        /// <summary>
        /// Occurs when the user clicked the hide button of the element
        /// </summary>
        public event EventHandler HideButtonClicked;

        /// <summary>
        /// The handler is read again at each use, so if a subscriber leaves between the check and
        /// the call, this can fail.
        /// </summary>
        void OnHideButtonClicked(EventArgs e)
        {
            if (HideButtonClicked != null)
                HideButtonClicked(this, e);
        }

        /// <summary>
        /// Occurs when the user clicked either the maximize or restore button in the element
        /// </summary>
        public event EventHandler MaximizeClicked;

        void OnMaximizeClicked(EventArgs e)
        {
            if (MaximizeClicked != null)
                MaximizeClicked(this, e);
        }

        /// <summary>
        /// Occurs if either the MinSize or IdealSize properties changed
        /// </summary>
        public event EventHandler SizesChanged;

        /// <summary>
        /// Raised from SizesChangedCallback for changes to MinSize and IdealSize. Listeners read
        /// both values from the element.
        /// </summary>
        void OnSizesChanged(EventArgs e)
        {
            if (SizesChanged != null)
                SizesChanged(this, e);
        }

        #endregion // Events and Methods

        #region Constructors

        /// <summary>
        /// Creates a new Element of the class 'Element'
        /// </summary>
        public Element()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new Element of the class 'Element' with a defined Header, Sizes and View
        /// </summary>
        /// <param name="header">Name of the Element's header (displayed top left)</param>
        /// <param name="minSize">The minimum Size of the Element</param>
        /// <param name="idealSize">The Size of the Element when it first opens</param>
        /// <param name="view">The view shown inside the element</param>
        public Element(string header, Size minSize, Size idealSize, BaseView view)
        {
            // InitializeComponent runs first, so the template parts exist before the properties
            // are set.
            InitializeComponent();
            this.Header = header;
            this.MinSize = minSize;
            this.IdealSize = idealSize;
            this.View = view;
        }

        #endregion // Constructors

        #region Gui Events and callbacks
        private void ButtonHide_Click(object sender, RoutedEventArgs e)
        {
            this.OnHideButtonClicked(EventArgs.Empty);

        }

        /// <summary>
        /// The cast is safe because this callback is registered only for properties owned by
        /// Element.
        /// </summary>
        private static void SizesChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as Element).OnSizesChanged(EventArgs.Empty);
        }
        #endregion // Gui Events and callbacks

        #region Properties

        #region DependenyProperties
        /// <summary>
        /// The name of the Element's header (displayed top left)
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(Element),
            new FrameworkPropertyMetadata("Header",
                        FrameworkPropertyMetadataOptions.AffectsMeasure |
                        FrameworkPropertyMetadataOptions.AffectsArrange |
                        FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The name of the Element's header (displayed top left)
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// The minimum Size of the Element
        /// </summary>
        public static readonly DependencyProperty MinSizeProperty =
            DependencyProperty.Register("MinSize", typeof(Size), typeof(Element),
            new FrameworkPropertyMetadata(new Size(25,25),
                        FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                        FrameworkPropertyMetadataOptions.AffectsParentArrange |
                        FrameworkPropertyMetadataOptions.AffectsMeasure |
                        FrameworkPropertyMetadataOptions.AffectsArrange |
                        FrameworkPropertyMetadataOptions.NotDataBindable,
                        new PropertyChangedCallback(SizesChangedCallback)),
                        new ValidateValueCallback(ValidateSizeCallback));

        /// <summary>
        /// Used for both MinSize and IdealSize. Negative widths or heights are rejected, and
        /// SetValue throws for them. Zero is allowed, and NaN fails both comparisons, so it is
        /// rejected too.
        /// </summary>
        private static bool ValidateSizeCallback(object size)
        {
            Size inSize = (Size)size;
            return (inSize.Height >=0 && inSize.Width >= 0);
        }

        /// <summary>
        /// The minimum Size of the Element
        /// </summary>
        public Size MinSize
        {
            // Changing this property asks the parent to measure and arrange again, so the
            // surrounding pane layout adapts to the new size.
            get { return (Size)GetValue(MinSizeProperty); }
            set { SetValue(MinSizeProperty, value); }
        }

        /// <summary>
        /// The Size of the Element when it first opens
        /// </summary>
        public static readonly DependencyProperty IdealSizeProperty =
            DependencyProperty.Register("IdealSize", typeof(Size), typeof(Element),
            new FrameworkPropertyMetadata(new Size(30, 30),
                        FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                        FrameworkPropertyMetadataOptions.AffectsParentArrange |
                        FrameworkPropertyMetadataOptions.AffectsMeasure |
                        FrameworkPropertyMetadataOptions.AffectsArrange |
                        FrameworkPropertyMetadataOptions.NotDataBindable,
                        new PropertyChangedCallback(SizesChangedCallback)),
                        new ValidateValueCallback(ValidateSizeCallback));

        /// <summary>
        /// The Size of the Element when it first opens
        /// </summary>
        public Size IdealSize
        {
            get { return (Size)GetValue(IdealSizeProperty); }
            set { SetValue(IdealSizeProperty, value); }
        }

        /// <summary>
        /// The view shown inside the element
        /// </summary>
        public static readonly DependencyProperty ViewProperty =
            DependencyProperty.Register("View", typeof(BaseView), typeof(Element),
            new FrameworkPropertyMetadata(null,
                        FrameworkPropertyMetadataOptions.AffectsMeasure |
                        FrameworkPropertyMetadataOptions.AffectsArrange |
                        FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The view shown inside the element
        /// </summary>
        public BaseView View
        {
            get { return (BaseView)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        /// <summary>
        /// Determines whether an Maximize button is shown in this Element.
        /// When it is pressed, the MaximizeClick Method will be executed.
        /// Set to false to hide the button
        /// </summary>
        public static readonly DependencyProperty ShowMaximizeProperty =
            DependencyProperty.Register("ShowMaximize", typeof(bool), typeof(Element),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Determines whether an Maximize button is shown in this Element.
        /// When it is pressed, the MaximizeClick Method will be executed
        /// Set to false to hide the button
        /// </summary>
        public bool ShowMaximize
        {
            get { return (bool)GetValue(ShowMaximizeProperty); }
            set { SetValue(ShowMaximizeProperty, value); }
        }
        #endregion // DependenyProperties
        #endregion // Properties
        #region Functions
        /// <summary>
        /// The routed args are passed through as plain EventArgs, so subscribers cannot tell
        /// whether maximize or restore was pressed.
        /// </summary>
        private void MaximizeClick(object sender, RoutedEventArgs e)
        {
            OnMaximizeClicked(e);
        }


        #endregion // Functions
    }
}
