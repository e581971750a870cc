/*
 * Supplies the file-name options view together with its helpers: the choice record shown in each
 * list, a converter that maps an enum value to a checked state and back, and the mapping from each
 * delimiter to its separator character.
 */
using System.Windows.Data;

namespace SELRODEX.Kaluza.UI.Common
{
    public partial class FileNameOptionsPageView : BaseOptionsView
    {
        public FileNameOptionsPageView()
        {
            this.InitializeComponent();
        }
    }

    public class FileNameChoice
    {
        public string DisplayText { get; private set; }

        public string Value { get; private set; }

        public string ToolTip { get; private set; }

        public FileNameChoice(string displayText, string value, string toolTip)
        {
            this.DisplayText = displayText;
            this.Value = value;
            this.ToolTip = toolTip;
        }
    }

    internal class FileNameDelimiterConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // True only when the bound value equals the converter parameter; a null value always
            // gives false.
            return value != null && value.Equals(parameter);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a true state returns the parameter; false yields Binding.DoNothing, so clearing
            // one option does not overwrite the source.
            return value is bool && (bool)value ? parameter : Binding.DoNothing;
        }
    }

    public static class FileNameDelimiterUtil
    {
        public static char ToCharacter(this FileNameDelimiter value)
        {
            switch (value)
            {
                case FileNameDelimiter.Space: return ' ';
                case FileNameDelimiter.Underscore: return '_';

                case FileNameDelimiter.Hyphen:
                default: return '-';
            }
        }
    }
}
