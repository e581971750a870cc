/*
 * Displays the image resource whose key is IconName, scaled uniformly so it keeps its proportions.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Shows the image that the shared styles hold under the icon's name.
    /// </summary>
    public class Icon : Image
    {
        public static readonly DependencyProperty IconNameProperty = DependencyProperty.Register(
            "IconName", typeof(string), typeof(Icon), new FrameworkPropertyMetadata(null, OnIconNameChanged));

        public Icon()
        {
            Stretch = Stretch.Uniform;
        }

        public string IconName
        {
            get { return (string)GetValue(IconNameProperty); }
            set { SetValue(IconNameProperty, value); }
        }

        private static void OnIconNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var icon = (Icon)d;
            // This is a resource reference, not a one-time lookup, so the image follows the
            // resource under that key when it is replaced or first found.
            icon.SetResourceReference(SourceProperty, e.NewValue);
        }
    }
}
