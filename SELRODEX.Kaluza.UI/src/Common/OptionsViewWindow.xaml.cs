/*
 * Shows the options dialog modally over the application's main window. It wires a new
 * OptionsPresenter for the given model to the dialog's view in both directions and has it build
 * its pages before display. Once the dialog closes, the presenter and view are unlinked. While the
 * system caption menu is enabled, the window also swallows right-button releases on its title text
 * and icon.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELRODEX.Kaluza.Core;
using DevComponents.WpfRibbon;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Interaction logic for OptionsViewWindow.xaml
    /// </summary>
    public partial class OptionsViewWindow : AdvWindow
    {
        public static void LaunchOptionsDialog( IModel model )
        {
            OptionsViewWindow optionsDialog = OptionsViewWindow.BuildDialog( model );
            optionsDialog.Owner = Application.Current.MainWindow;
            optionsDialog.ShowDialog();
            // ShowDialog blocks until the window closes, so this unlinking runs only afterwards;
            // the presenter is unlinked before the view.
            optionsDialog.view.Presenter.Unlink();
            optionsDialog.view.Unlink();
        }

        private static OptionsViewWindow BuildDialog( IModel model )
        {
            OptionsViewWindow dialog = new OptionsViewWindow();
            OptionsPresenter presenter = new OptionsPresenter( model );
            // The view and presenter are linked both ways before ConstructPages runs.
            dialog.view.Link( presenter );
            presenter.Link( dialog.view );
            presenter.ConstructPages();

            return dialog;
        }

        private OptionsViewWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// This method is inherited from the Window class and responds when
        /// a user clicks the right mouse button on the object.
        /// </summary>
        /// <param name="e"> event arguments </param>
        protected override void OnMouseRightButtonUp( System.Windows.Input.MouseButtonEventArgs e )
        {
            // When the caption menu is enabled, a release on the element named WindowTitleText or
            // WinIcon is marked handled and the base handler is skipped; any other source falls
            // through to the base handler.
            if( EnableSystemCaptionMenu == true )
            {
                if( e.OriginalSource is System.Windows.FrameworkElement )
                {
                    if( ( e.OriginalSource as System.Windows.FrameworkElement ).Name == "WindowTitleText" ||
                        ( e.OriginalSource as System.Windows.FrameworkElement ).Name == "WinIcon" )
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
            base.OnMouseRightButtonUp( e );
        }
    }
}
