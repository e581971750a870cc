using System.Windows.Media;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// This class helps with the functionality that Sheet Items can implement
    /// to std the annotation text.
    /// </summary>
    public static class AnnotationFormatUtilities
    {
        /// <summary>
        /// The default background that should be used if no background color is specified
        /// </summary>
        public static ColorPattern DefaultBackground
        {
            get
            {
                // The window system colour is read on every call, so the default follows the
                // current theme.
                Color annotationBackgroundColor = (Color)System.Windows.Application.Current.FindResource(System.Windows.SystemColors.WindowColorKey);
                // Alpha 255 * 65 / 100 is 165 in integer arithmetic, about 65% opacity; the RGB
                // channels keep the system colour.
                annotationBackgroundColor.A = 255 * 65 / 100; // Make annotation background partially transparent - set at 65% opacity.
                return new ColorPattern() { Color = ColorPalette.ColorToInt(annotationBackgroundColor) };
            }
        }

        /// <summary>
        /// The default <see cref="SELRODEX.Kaluza.Model.TextFormat"/> to use when none is specified for
        /// either an <see cref="SELRODEX.Kaluza.Model.Annotation"/> or a SheetItem that includes a component with an 
        /// <see cref="SELRODEX.Kaluza.Model.Annotation"/>
        /// </summary>
        public static TextFormat DefaultTextFormat
        {
            get
            {
                // A new instance is built on each call from the current user settings, so callers
                // may change it without affecting other callers.
                return new TextFormat()
                {
                    Underline = DefaultUnderlineSetting,
                    Italic = DefaultItalicSetting,
                    Bold = DefaultBoldSetting,
                    BackgroundColor = DefaultBackground,
                    ForegroundColor = DefaultForeground,
                    FontFamily = DefaultFontFamily.DisplayNameWithFallback(),
                    FontSize = DefaultFontSize
                };
            }
        }

        /// <summary>
        /// The default setting to use if no bold setting is specified
        /// </summary>
        public static bool DefaultBoldSetting 
        {
            get { return Properties.Settings.Default.User_Options_ContentIsBold; }
        }

        /// <summary>
        /// The default font family to use if no font family is specified
        /// </summary>
        public static FontFamily DefaultFontFamily
        {
            get { return Properties.Settings.Default.User_Options_ContentFontFamily.FontFamilyClass(); }
        }

        /// <summary>
        /// The default font size to use if no font size is specified
        /// </summary>
        public static double DefaultFontSize
        {
            get { return Properties.Settings.Default.User_Options_ContentFontSize; }
        }

        /// <summary>
        /// The default foreground colorpattern
        /// </summary>
        public static ColorPattern DefaultForeground
        {
            get
            {
                return new ColorPattern
                    {
                        Color = Properties.Settings.Default.User_Options_ContentFontColor,
                        Pattern = Pattern.SolidColor
                    };
            }

        }

        /// <summary>
        /// The default setting to use if no italic setting is specified
        /// </summary>
        public static bool DefaultItalicSetting
        {
            get { return false; }
        }

        /// <summary>
        /// Default setting to use if no underline setting is specified
        /// </summary>
        public static bool DefaultUnderlineSetting           
        {
            get { return false; }
        }

        /// <summary>
        /// Returns the color for the background, falling back to the default if none is specified
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static ColorPattern GetBackgroundColor(this Model.Annotation model)
        {
            return model.TextFormat.BackgroundColor ?? DefaultBackground;
        }

        /// <summary>
        /// Returns a brush for the background of the model, falling back to the <see cref="DefaultBackground"/>
        /// if none is specified
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static Brush GetBackgroundBrush(this Model.Annotation model)
        {
            // The brush is frozen so it can be shared and used off the UI thread; it cannot be
            // changed afterwards.
            var brush = ColorPalette.BrushFromPatternColor(model.TextFormat.BackgroundColor ?? DefaultBackground);
            brush.Freeze();
            return brush;
        }
        
        /// <summary>
        /// Returns the font families for the model, falling back to the default it none are specified
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static FontFamily GetFontFamily(this Model.Annotation model)
        {
            // Both null and empty names fall back to the default font family from user settings.
            if (!string.IsNullOrEmpty(model.TextFormat.FontFamily))
                return new FontFamily(model.TextFormat.FontFamily);
            return DefaultFontFamily;
        }

        /// <summary>
        /// Returns the font size for the model, falling back to the default if none is specified
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static double GetFontSize(this Model.Annotation model)
        {
            // Font sizes are stored in points and converted to display units here, so the default
            // setting is also taken as points.
            return UnitConverter.PointsToUnits(model.TextFormat.FontSize ?? DefaultFontSize);
        }

        /// <summary>
        /// Returns the font style for the model, falling back to Normal if none is specified
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static System.Windows.FontStyle GetFontStyle(this Model.Annotation model)
        {
            // A stored value, true or false, always wins; only a null value falls back to the
            // default.
            if (model.TextFormat.Italic != null)
                return model.TextFormat.Italic.Value ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
            else
                return DefaultItalicSetting ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
        }

        /// <summary>
        /// Returns the font weight of the model, falling back to normal if none is specified
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static System.Windows.FontWeight GetFontWeight(this Model.Annotation model)
        {
            if (model.TextFormat.Bold != null)
                return model.TextFormat.Bold.Value ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            else
                return DefaultBoldSetting ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
        }

        /// <summary>
        /// Returns the foreground color for the model, falling back to <see cref="DefaultForeground"/>
        /// if none is specified
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static ColorPattern GetForegroundColor(this Model.Annotation model)
        {
            return model.TextFormat.ForegroundColor ?? DefaultForeground;
        }

        /// <summary>
        /// Returns the foreground brush for the model, falling back to <see cref="DefaultForeground"/>
        /// if none is specified.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static Brush GetForegroundBrush(this Model.Annotation model)
        {
            // Frozen for the same reason as the background brush; callers must not change the
            // returned brush.
            var brush = ColorPalette.BrushFromPatternColor(model.TextFormat.ForegroundColor ?? DefaultForeground);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Returns the underline setting for the model, falling back
        /// to <see cref="DefaultUnderlineSetting"/> if none is specified
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static bool GetUnderline(this Model.Annotation model)
        {
            return model.TextFormat.Underline ?? DefaultUnderlineSetting;
        }
    }
}
