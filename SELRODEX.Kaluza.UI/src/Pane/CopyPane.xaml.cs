/*
 * Code-behind for a pane that re-raises its button clicks as public events, exposes its data-set
 * list box, and flips its chrome between left- and right-aligned layouts. Each private click
 * handler passes its RoutedEventArgs to a matching On... method, which raises the corresponding
 * public event with the pane as sender. The LeftAlign dependency property's change callback
 * rewrites paddings, margins and corner radii, and switches which drawer rectangle is shown.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Themes;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Interaction logic for CopyPane.xaml
    /// </summary>
    public partial class CopyPane
    {
        // Routed event
        public event RoutedEventHandler HideClick;
        public event RoutedEventHandler SelectAllClick;
        public event RoutedEventHandler SelectNoneClick;
        public event RoutedEventHandler DoCopyClick;
        public event RoutedEventHandler CancelCopyClick;

        public CopyPane()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands out the lbDataSets element so owners can fill the list and read its selection
        /// directly.
        /// </summary>
        public ListBox ListBox
        {
            get { return lbDataSets; }
        }

        void OnHideClick(RoutedEventArgs e)
        {
            // Raising the event with no subscribers would throw NullReferenceException, so every
            // On... method checks for null first.
            if (HideClick != null)
            {
                HideClick(this, e);
            }
        }

        void OnSelectAllClick(RoutedEventArgs e)
        {
            if (SelectAllClick != null)
            {
                SelectAllClick(this, e);
            }
        }

        void OnSelectNoneClick(RoutedEventArgs e)
        {
            if (SelectNoneClick != null)
            {
                SelectNoneClick(this, e);
            }
        }

        void OnDoCopyClick(RoutedEventArgs e)
        {
            if (DoCopyClick != null)
            {
                DoCopyClick(this, e);
            }
        }

        void OnCancelCopyClick(RoutedEventArgs e)
        {
            if (CancelCopyClick != null)
            {
                CancelCopyClick(this, e);
            }
        }

        /// <summary>
        /// The original sender is dropped and only e is forwarded, so subscribers receive the pane,
        /// not the button, as sender.
        /// </summary>
        private void ButtonHide_Click(object sender, RoutedEventArgs e)
        {
            OnHideClick(e);
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            OnSelectAllClick(e);
        }

        private void SelectNone_Click(object sender, RoutedEventArgs e)
        {
           OnSelectNoneClick(e);
        }
        
        private void DoCopy_Click(object sender, RoutedEventArgs e)
        {
            OnDoCopyClick(e);
        }

        private void CancelCopy_Click(object sender, RoutedEventArgs e)
        {
            OnCancelCopyClick(e);
        }

        #region Dependency Properties

        /// <summary>
        /// The default is false and the callback only runs when the value actually changes, so a
        /// pane never set to true keeps whatever layout its markup defines.
        /// </summary>
        public static readonly DependencyProperty LeftAlignProperty =
            DependencyProperty.Register(
                                        "LeftAlign",
                                        typeof( bool ),
                                        typeof( CopyPane ),
                                        new UIPropertyMetadata( false, LeftAlignChanged ) );
        
        public bool LeftAlign
        {
            get { return (bool)GetValue( LeftAlignProperty ); }
            set { SetValue( LeftAlignProperty, value ); }
        }
        
        static void LeftAlignChanged( DependencyObject sender,
                                      DependencyPropertyChangedEventArgs e )
        {
            // The property is registered on CopyPane only, so the sender is expected to be a
            // CopyPane here.
            CopyPane pane = sender as CopyPane;

            if( pane.LeftAlign )
            {
                // Left alignment: CornerRadius runs top-left, top-right, bottom-right,
                // bottom-left, so (10,0,0,5) rounds only the left corners, and the shadow is
                // offset to the left and bottom.
                pane.tbHeader.Padding = new Thickness( 0, 0, 5, 0 );
                pane.dockPanel.Margin = new Thickness( 5, 0, 0, 0 );


                pane.bdrHeader.CornerRadius = new CornerRadius( 10, 0, 0, 5 );
                pane.bdrHeader.Margin = new Thickness( 5, 0, 0, 0 );

                pane.bdrChrome.CornerRadius = new CornerRadius( 10, 0, 0, 10);

                pane.dropShadow.Margin = new Thickness(4, 0, 0, 4);

                // show left hand drawer
                pane.rectDrawerLeft.Visibility = Visibility.Visible;
                pane.rectDrawerRight.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Right alignment mirrors the left case: (0,10,5,0) rounds the right corners. The
                // shadow moves to the top and right, not to the bottom.
                pane.tbHeader.Padding = new Thickness( 5, 0, 0, 0 );
                pane.dockPanel.Margin = new Thickness( 0, 0, 5, 0 );
            
                pane.bdrHeader.CornerRadius = new CornerRadius( 0, 10, 5, 0 );
                pane.bdrHeader.Margin = new Thickness( 0, 0, 5, 0 );

                pane.bdrChrome.CornerRadius = new CornerRadius(0, 10, 10, 0);

                pane.dropShadow.Margin = new Thickness( 0, 4, 4, 0 );

                // show right hand drawer
                pane.rectDrawerRight.Visibility = Visibility.Visible;
                pane.rectDrawerLeft.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
