/*
 * Hosts arbitrary content under a text header inside a drop-down popup, lets the user drag thumbs
 * to resize it within fixed bounds, and closes the popup on request. Once loaded, it walks up the
 * visual tree to strip the corner radius, border and margins of the surrounding chrome. Resizing
 * is gated by the CanResize dependency property, which defaults to true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DevComponents.WpfRibbon;
using System.Windows.Markup;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Interaction logic for ResizableContainer.xaml
    /// </summary>
    public partial class ResizableContainer : UserControl
    {
        #region Constant
        /// <summary>
        /// Upper and lower bounds, in device-independent units, applied to both Width and Height
        /// while a thumb is dragged.
        /// </summary>
        private const int MaxSize = 1536;
        private const int MinSize = 250;

        #endregion

        #region Members
        public static readonly DependencyProperty CanResizeProperty =
            DependencyProperty.Register("CanResize", typeof(bool), typeof(ResizableContainer), new UIPropertyMetadata(true));

        #endregion

        #region Constructor
        public ResizableContainer()
        {
            // The ancestors changed by the handler only exist once the control sits in a visual
            // tree, so the chrome is adjusted on Loaded rather than in the constructor.
            Loaded += ResizableContainerLoaded;
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the default constructor first, because Content and Header write to named
        /// elements that exist only after InitializeComponent.
        /// </summary>
        public ResizableContainer(object content, string header) : this()
        {
            Content = content;
            Header = header;
        }
        #endregion 

        #region Event
        private void ResizableContainerLoaded(object sender, RoutedEventArgs e)
        {
            /* Collasped Processing Decision Tree grid display */
            var lParent = VisualTreeUtilities.FindVisualParent<Border>(this);

            if (lParent != null)
            {
                // Searches again from the first Border's parent, so only the second Border above
                // this control loses its rounded corners and border; the nearest Border keeps
                // them.
                lParent = VisualTreeUtilities.FindVisualParent<Border>(VisualTreeHelper.GetParent(lParent));

                if (lParent != null)
                {
                    lParent.CornerRadius = new CornerRadius(0);
                    lParent.BorderThickness = new Thickness(0);
                }
            }

            // Need to set margin to 0 and .Net stop complain about .Borderless binding error
            var lContentParent = VisualTreeUtilities.FindVisualParent<ContentPresenter>(this);

            if (lContentParent != null)
            {
                // Same two-step search: the margin is cleared on the second ContentPresenter
                // ancestor, not on the nearest one.
                lContentParent = VisualTreeUtilities.FindVisualParent<ContentPresenter>(VisualTreeHelper.GetParent(lContentParent));

                if (lContentParent != null)
                {
                    lContentParent.Margin = new Thickness(0);
                }
            }

            var lItemPresenter = VisualTreeUtilities.FindVisualParent<ItemsPresenter>(this);
            
            if (lItemPresenter != null)
            {
                lItemPresenter.Margin = new Thickness(0);
            }
        }

        private void ThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (!CanResize)
            {
                return;
            }

            var thumb = sender as Thumb;
            // The thumb's cursor picks the axis: SizeWE changes the width, SizeNS the height, and
            // SizeNWSE both.
            if (thumb.Cursor == Cursors.SizeWE || thumb.Cursor == Cursors.SizeNWSE)
            {
                // Clamped to MinSize..MaxSize; for example, Width 300 with a change of -80 gives
                // Max(220, 250) = 250, and 1500 plus 100 gives Min(1536, 1600) = 1536.
                Width = Math.Min(ResizableContainer.MaxSize, Math.Max(Width + e.HorizontalChange, ResizableContainer.MinSize));
            }
            if (thumb.Cursor == Cursors.SizeNS || thumb.Cursor == Cursors.SizeNWSE)
            {
                Height = Math.Min(ResizableContainer.MaxSize, Math.Max(Height + e.VerticalChange, ResizableContainer.MinSize));
            }
        }

        private void ButtonCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region Methods
        public void Close()
        {
            // Does nothing when the control is not hosted under a ButtonDropDown in the logical
            // tree.
            var buttonDropDown = LogicalTreeUtilities.FindLogicalParent<ButtonDropDown>(this);
            if (buttonDropDown != null)
            {
                buttonDropDown.IsPopupOpen = false;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Forwards to the ContentPresenter named in the markup, which is only set after
        /// InitializeComponent has run.
        /// </summary>
        public object Content
        {
            get
            {
                return _ContentPresenter.Content;
            }
            set
            {
                _ContentPresenter.Content = value;
            }
        }

        public string Header
        {
            get
            {
                return _Header.Text;
            }
            set
            {
                _Header.Text = value;
            }
        }

        public bool CanResize
        {
            get { return (bool)GetValue(CanResizeProperty); }
            set { SetValue(CanResizeProperty, value); }
        }

        #endregion
    }
}
