/*
 * Works out how a DateTimeSheetItem is drawn and how big it is. Each getter reads the item's
 * TextFormat, and where a property is null it falls back to a default taken from the user
 * settings, from the window color resource or from a fixed false. GenerateText builds the shown
 * string, and EstimateSize lays that string out with the resolved typeface, size and brush, adds
 * padding and caps the result. DefaultTextFormat and PopulateFormat copy the same defaults into a
 * TextFormat so that no field is left null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common
{
    public static class DateTimeFormatUtilities
    {
        /// <summary>
        /// Reads the system window color from the running application's resources on each access,
        /// so Application.Current must exist; only Color is set, and Pattern keeps its default
        /// value.
        /// </summary>
        public static ColorPattern DefaultBackground
        {
            get
            {
                var systemWindowBackground =
                    (Color) Application.Current.FindResource(SystemColors.WindowColorKey);
                return new ColorPattern {Color = ColorPalette.ColorToInt(systemWindowBackground)};
            }
        }

        public static bool DefaultBoldSetting
        {
            get { return Properties.Settings.Default.User_Options_ContentIsBold; }
        }

        public static FontFamily DefaultFontFamily
        {
            get { return CommonExtensionMethods.FontFamilyClass(Properties.Settings.Default.User_Options_ContentFontFamily); }
        }

        public static double DefaultFontSize
        {
            get { return Properties.Settings.Default.User_Options_ContentFontSize; }
        }

        public static ColorPattern DefaultForeground
        {
            get
            {
                return new ColorPattern
                {
                    Color = Properties.Settings.Default.User_Options_ContentFontColor,
                    Pattern = Pattern.SOLID
                };
            }
        }

        public static bool DefaultItalicSetting
        {
            get { return false; }
        }

        public static bool DefaultUnderlineSetting
        {
            get { return false; }
        }

        public static Brush GetBackgroundBrush(this DateTimeSheetItem model)
        {
            // Freezing makes the brush unmodifiable, which lets WPF share it and use it from other
            // threads; a new brush is built on each call.
            Brush brush = ColorPalette.BrushFromPatternColor(model.TextFormat.BackgroundColor ?? DefaultBackground);
            brush.Freeze();
            return brush;
        }

        public static FontFamily GetFontFamily(this DateTimeSheetItem model)
        {
            // An empty or null family name falls back to the user's configured content font.
            if (!String.IsNullOrEmpty(model.TextFormat.FontFamily))
            {
                return new FontFamily(model.TextFormat.FontFamily);
            }
            return DefaultFontFamily;

        }

        public static double GetFontSize(this DateTimeSheetItem model)
        {
            // The stored size and the default setting are both taken as points and converted to
            // layout units in the same way.
            return (model.TextFormat.FontSize ?? DefaultFontSize).PointsToUnits();
        }

        public static FontStyle GetFontStyle(this DateTimeSheetItem model)
        {
            if (model.TextFormat.Italic != null)
            {
                // Null means the item sets no italic value and takes the default; an explicit
                // false gives Normal and true gives Italic.
                return model.TextFormat.Italic.Value == false ? FontStyles.Normal : FontStyles.Italic;
            }
            return DefaultItalicSetting == false ? FontStyles.Normal : FontStyles.Italic;
        }

        public static FontWeight GetFontWeight(this DateTimeSheetItem model)
        {
            if (model.TextFormat.Bold != null)
            {
                // Same null fallback as for italic, but the default comes from the user's bold
                // setting rather than a fixed false.
                return model.TextFormat.Bold.Value == false ? FontWeights.Normal : FontWeights.Bold;
            }
            return DefaultBoldSetting == false ? FontWeights.Normal : FontWeights.Bold;

        }

        public static Brush GetForegroundBrush(this DateTimeSheetItem model)
        {
            Brush brush = ColorPalette.BrushFromPatternColor(model.TextFormat.ForegroundColor ?? DefaultForeground);
            brush.Freeze();
            return brush;
        }

        public static Boolean GetUnderline(this DateTimeSheetItem model)
        {
            // A null Underline takes the default, which is always false.
            return model.TextFormat.Underline ?? DefaultUnderlineSetting;
        }

        public static TextFormat DefaultTextFormat
        {
            get {
                // Each access builds a new instance, so a caller can change the returned format
                // without touching anyone else's copy.
                TextFormat initialFormat = new TextFormat();
                PopulateFormat(initialFormat);
                return initialFormat;
            }
        }

        public static SizeM EstimateSize(this DateTimeSheetItem model)
        {
                // Create the initial formatted text string.
            String formattedText = GenerateText(model);

                // Build the typeface from the item's format.
            Typeface typeface = new Typeface(GetFontFamily(model), GetFontStyle(model), GetFontWeight(model), FontStretches.Normal);

                // Create the formatted text based on the properties set.
            FormattedText text = new FormattedText(formattedText,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        typeface,
                        GetFontSize(model),
                        GetForegroundBrush(model))
                    {Trimming = TextTrimming.CharacterEllipsis};
            // The application resources must hold a Thickness under this key, or the cast throws.
            Thickness padding = (Thickness)Application.Current.Resources["defaultPadding"];
            // Each side adds padding to the measured text, rounds up to whole units, converts to
            // inches and then caps at the item's maximum. For example, a width of 95.2 with 4 on
            // the left and 4 on the right becomes 103.2, which rounds up to 104 units before
            // conversion.
            return new SizeM(
                Math.Min(Math.Ceiling(text.Width + padding.Left + padding.Right).UnitsToInches(), DateTimeSheetItem.MaximumWidth),
                Math.Min(Math.Ceiling(text.Height + padding.Top + padding.Bottom).UnitsToInches(), DateTimeSheetItem.MaximumHeight));
        }

        public static String GenerateText(this DateTimeSheetItem modelDefinition)
        {
            // Uses the standard .NET specifiers in the current culture: D for long date, f for
            // long date with short time, d for short date, g for short date with short time, and t
            // for short time. Any other enum value throws, and EstimateSize passes that exception
            // on.
            switch(modelDefinition.DateTimeFormat)
            {
                case DateTimeFormat.LongDate:
                    return modelDefinition.SignaturePrefix
                        + modelDefinition.LastUpdate.ToString("D", CultureInfo.CurrentCulture);
                case DateTimeFormat.LongDateTime:
                    return modelDefinition.SignaturePrefix
                        + modelDefinition.LastUpdate.ToString("f", CultureInfo.CurrentCulture);
                case DateTimeFormat.ShortDate:
                    return modelDefinition.SignaturePrefix
                        + modelDefinition.LastUpdate.ToString("d", CultureInfo.CurrentCulture);
                case DateTimeFormat.ShortDateTime:
                    return modelDefinition.SignaturePrefix
                        + modelDefinition.LastUpdate.ToString("g", CultureInfo.CurrentCulture);
                case DateTimeFormat.TimeOnly:
                    return modelDefinition.SignaturePrefix
                        + modelDefinition.LastUpdate.ToString("t", CultureInfo.CurrentCulture);
                default:
                    throw new InvalidOperationException();
            }
        }

        public static void PopulateFormat(TextFormat format)
        {
            format.BackgroundColor = DefaultBackground;
            format.Bold = DefaultBoldSetting;
            // The family is stored as a name string, and GetFontFamily rebuilds a FontFamily from
            // it later.
            format.FontFamily = DefaultFontFamily.DisplayNameWithFallback();
            format.FontSize = DefaultFontSize;
            format.ForegroundColor = DefaultForeground;
            format.Italic = DefaultItalicSetting;
            format.Underline = DefaultUnderlineSetting;
        }
    }
}
