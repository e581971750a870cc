/*
 * Code-behind for the coloring options page; its handler makes the color picker's palette match
 * the presenter's background setting.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Common 
{
    /// <summary>
    /// Interaction logic for ColoringOptionsPageView.xaml
    /// </summary>
    public partial class ColoringOptionsPageView : BaseOptionsView
    {
        public ColoringOptionsPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Expects Presenter to be a ColoringOptionsPagePresenter. It swaps the palette for the
        /// current background and replaces DefaultGateColor with the color saved in user settings
        /// for that background.
        /// </summary>
        private void ColorPicker_SetSourceColors(object sender, RoutedEventArgs e)
        {
            ColoringOptionsPagePresenter presenter = this.Presenter as ColoringOptionsPagePresenter;

            if (presenter.UseBlackBackgrounds)
            {
                ColorPicker.SetSourceColors(cPicker, ColorPalette.BlackBackgroundColors);
                // The color comes from the User_ settings rather than from the presenter, so a
                // gate color that has not been applied is replaced by the last applied one.
                presenter.DefaultGateColor = new ColorPattern() { Color = SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_DefaultGateColorInBlackBackground, Pattern = Pattern.None };
            }
            else
            {
                ColorPicker.SetSourceColors(cPicker, ColorPalette.WhiteBackgroundColors);
                presenter.DefaultGateColor = new ColorPattern() { Color = SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_DefaultGateColorInWhiteBackground, Pattern = Pattern.None };
            }
        }
    }
}
