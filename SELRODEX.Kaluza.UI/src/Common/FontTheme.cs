using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Class to define font styles for our text
    /// </summary>
    public class FontTheme
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public FontTheme()
        {

        }

        /// <summary>
        /// Property to define the font size of the font
        /// </summary>
        public double FontSize { get; set; }
        
        /// <summary>
        /// Property to define the font family of the font
        /// </summary>
        public FontFamily FontFamily { get; set; }

        /// <summary>
        /// Property to define the font style of the font
        /// </summary>
        public FontStyle FontStyle { get; set; }

        /// <summary>
        /// Property to define the font weight of the font
        /// </summary>
        public FontWeight FontWeight { get; set; }
    }
}
