/*
 * Resolves display formatting for a TextSheetItem. Each getter uses the item's TextFormat value
 * when one is set, and otherwise falls back to a default. The defaults come from user settings,
 * the system window color resource, or a fixed false. DefaultTextFormat and PopulateFormat write
 * all the defaults into a TextFormat, so it holds explicit values instead of nulls. Brushes are
 * frozen before they are returned.
 */
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common
{
    public static class TextSheetItemFormatUtilities
    {
        public static SELRODEX.Kaluza.Model.ColorPattern DefaultBackground
        {
            get
            {
                // Looked up on every read rather than cached, and it needs a current Application
                // to resolve the resource.
                var color = (Color)Application.Current.FindResource(SystemColors.WindowColorKey);
                return new ColorPattern { Color = ColorPalette.ColorToInt(color) };
            }
        }
        public static bool DefaultBoldSetting
        {
            get { return Properties.Settings.Default.User_Options_ContentIsBold; }
        }
        public static FontFamily DefaultFontFamily
        {
            get { return Properties.Settings.Default.User_Options_ContentFontFamily.FontFamilyClass(); }
        }
        public static double DefaultFontSize
        {
            get { return Properties.Settings.Default.User_Options_ContentFontSize; }
        }
        public static ColorPattern DefaultForeground
        {
            get { return new ColorPattern { Color = Properties.Settings.Default.User_Options_ContentFontColor, Pattern = Pattern.Solid }; }
        }
        public static bool DefaultItalicSetting
        {
            get { return false; }
        }
        public static bool DefaultUnderlineSetting
        {
            get { return false; }
        }

        public static Brush GetBackgroundBrush(this TextSheetItem model)
        {
            // Freezing makes the brush read-only, so it can be shared and used from other threads.
            var backgroundBrush = (model.TextFormat.BackgroundColor ?? DefaultBackground).BrushFromPatternColor();
            backgroundBrush.Freeze();
            return backgroundBrush;
        }
        public static FontFamily GetFontFamily(this TextSheetItem model)
        {
            // An empty name falls back to the default just as null does.
            return (string.IsNullOrEmpty(model.TextFormat.FontFamily) 
                        ? DefaultFontFamily 
                        : new FontFamily(model.TextFormat.FontFamily));
        }
        public static double GetFontSize(this TextSheetItem model)
        {
            // The item's size and the default size both go through PointsToUnits, so they are
            // treated as the same unit.
            return ((model.TextFormat.FontSize ?? DefaultFontSize).PointsToUnits());
        }
        public static FontStyle GetFontStyle(this TextSheetItem model)
        {
            var setting = model.TextFormat.Italic;
            if (setting != null)
                return setting.Value ? FontStyles.Italic : FontStyles.Normal;
            return DefaultItalicSetting ? FontStyles.Italic : FontStyles.Normal;
        }
        public static FontWeight GetFontWeight(this TextSheetItem model)
        {
            var setting = model.TextFormat.Bold;
            if (setting != null)
                return setting.Value ? FontWeights.Bold : FontWeights.Normal;
            // The fallback weight differs from the explicit one. With Bold unset and
            // User_Options_ContentIsBold true the result is FontWeights.Black (900). With Bold
            // explicitly true it is FontWeights.Bold (700).
            return DefaultBoldSetting ? FontWeights.Black : FontWeights.Normal;
        }
        public static Brush GetForegroundBrush(this TextSheetItem model)
        {
            var foregroundBrush = (model.TextFormat.ForegroundColor ?? DefaultForeground).BrushFromPatternColor();
            foregroundBrush.Freeze();
            return foregroundBrush;
        }
        public static bool GetUnderline(this TextSheetItem model)
        {
            var setting = model.TextFormat.Underline;
            // Null means not set and gives the default, false.
            return setting == null ? DefaultUnderlineSetting : setting.Value;
        }
        public static TextFormat DefaultTextFormat
        {
            get
            {
                var result = new TextFormat();
                PopulateFormat(result);
                return result;
            }
        }
        public static void PopulateFormat(TextFormat format)
        {
            format.BackgroundColor = DefaultBackground;
            format.Bold = DefaultBoldSetting;
            // Stored as a string, which GetFontFamily later turns back into a FontFamily when it
            // is not empty.
            format.FontFamily = DefaultFontFamily.DisplayNameWithFallback();
            // Stored unconverted, because GetFontSize applies PointsToUnits when it reads the
            // value.
            format.FontSize = DefaultFontSize;
            format.ForegroundColor = DefaultForeground;
            format.Italic = DefaultItalicSetting;
            format.Underline = DefaultUnderlineSetting;
        }
    }
}
