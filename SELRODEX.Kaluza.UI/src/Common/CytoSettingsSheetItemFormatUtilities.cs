/*
 * Resolves the effective text formatting of a CytoSettingsSheetItem: each getter uses the item's
 * TextFormat value when one is set and otherwise falls back to a default. The defaults come from
 * user settings or, for the background, the system window color. PopulateFormat writes those same
 * defaults into a TextFormat. EstimateSize and ComputeTableHeaderSize measure one cell with the
 * font converters. They then either shrink cells to fit the page or split a given size among the
 * cells, and store the cell size in the model's TableHeaderSize and DesColumnHeight.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Model;
using SELRODEX.MicroMvvm;
using System.Windows.Threading;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Pane;

namespace SELRODEX.Kaluza.UI.Common
{
    public static class CytoSettingsSheetItemFormatUtilities
    {
        public static Model.ColorPattern DefaultBackground
        {
            get
            {
                // FindResource throws if the key is missing, so this getter needs a running
                // Application whose resources resolve the system window color.
                System.Windows.Media.Color color = (System.Windows.Media.Color)Application.Current.FindResource(SystemColors.WindowColorKey);
                return new Model.ColorPattern() { Color = ColorPalette.ColorToInt(color) };
            }
        }

        public static bool DefaultBoldSetting
        {
            get { return Properties.Settings.Default.User_Options_ContentIsBold; }
        }

        public static System.Windows.Media.FontFamily DefaultFontFamily
        {
            get { return Properties.Settings.Default.User_Options_ContentFontFamily.FontFamilyClass(); }
        }

        public static double DefaultFontSize
        {
            get { return Properties.Settings.Default.User_Options_ContentFontSize; }
        }

        public static Model.ColorPattern DefaultForeground
        {
            get
            {
                return new Model.ColorPattern() { Color = Properties.Settings.Default.User_Options_ContentFontColor, Pattern = Model.Pattern.Solid };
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

        public static System.Windows.Media.Brush GetBackgroundBrush(this CytoSettingsSheetItem model)
        {
            // Freezing makes the brush unmodifiable, so it can be shared and used across threads.
            // A new brush is built on every call.
            System.Windows.Media.Brush brush = ColorPalette.BrushFromPatternColor(model.TextFormat.BackgroundColor ?? DefaultBackground);
            brush.Freeze();
            return brush;
        }

        public static System.Windows.Media.FontFamily GetFontFamily(this CytoSettingsSheetItem model)
        {
            if (!String.IsNullOrEmpty(model.TextFormat.FontFamily))
            {
                return new System.Windows.Media.FontFamily(model.TextFormat.FontFamily);
            }
            return DefaultFontFamily;
        }

        public static double GetFontSize(this CytoSettingsSheetItem model)
        {
            // The stored or default size is in points and is converted to layout units here, so
            // callers always receive units, never points.
            return (model.TextFormat.FontSize ?? DefaultFontSize).PointsToUnits();
        }

        public static FontStyle GetFontStyle(this CytoSettingsSheetItem model)
        {
            if (model.TextFormat.Italic != null)
            {
                return model.TextFormat.Italic.Value ? FontStyles.Italic : FontStyles.Normal;
            }
            return DefaultItalicSetting ? FontStyles.Italic : FontStyles.Normal;
        }

        public static FontWeight GetFontWeight(this CytoSettingsSheetItem model)
        {
            if (model.TextFormat.Bold != null)
            {
                return model.TextFormat.Bold.Value ? FontWeights.Bold : FontWeights.Normal;
            }
            return DefaultBoldSetting ? FontWeights.Black : FontWeights.Normal;
        }

        public static System.Windows.Media.Brush GetForegroundBrush(this CytoSettingsSheetItem model)
        {
            System.Windows.Media.Brush brush = ColorPalette.BrushFromPatternColor(model.TextFormat.ForegroundColor ?? DefaultForeground);
            brush.Freeze();
            return brush;
        }

        public static bool GetUnderline(this CytoSettingsSheetItem model)
        {
            return model.TextFormat.Underline ?? DefaultUnderlineSetting;
        }

        public static TextFormat DefaultTextFormat
        {
            get
            {
                TextFormat format = new TextFormat();
                // PopulateFormat sets every field, so the returned format has no null entries.
                PopulateFormat(format);
                return format;
            }
        }

        /// <summary>
        /// Every field is overwritten, so any explicit values already in format are lost. The font
        /// family is stored as its display-name string, which GetFontFamily can turn back into a
        /// FontFamily.
        /// </summary>
        public static void PopulateFormat(TextFormat format)
        {
            format.BackgroundColor = DefaultBackground;
            format.Bold = DefaultBoldSetting;
            format.FontFamily = DefaultFontFamily.DisplayNameWithFallback();
            format.FontSize = DefaultFontSize;
            format.ForegroundColor = DefaultForeground;
            format.Italic = DefaultItalicSetting;
            format.Underline = DefaultUnderlineSetting;
        }

        public static SizeM EstimateSize(this CytoSettingsSheetItem model, bool isShowDiscriminator)
        {
            // create functors from values
            Resources.FontToWidthConverter fontToWidthConverter = new Resources.FontToWidthConverter();
            Resources.FontToHeightConverter fontToHeightConverter = new Resources.FontToHeightConverter();

            // call converters as done by XAML
            Object[] widthParameters = new Object[] { model.GetFontFamily(), model.GetFontSize(), FontStretches.Normal, model.GetFontStyle(), model.GetFontWeight() };
            // The width of one cell is the rendered width of -500 formatted with the user's
            // configured decimal places. With 2 places the sample is the formatted form of
            // -500.00, so cell width grows with the decimal setting.
            int decimalPlaces = Properties.Settings.Default.User_Options_Compensation_NumberDecimalPlaces;
            String sampleWidthText = CommonUtilities.FormatNumberWithDecimalPlaces(-500, decimalPlaces);
            double cellWidth = (double)fontToWidthConverter.Convert(widthParameters, typeof(double), sampleWidthText, CultureInfo.CurrentCulture);

            Object[] heightParameters = new Object[] { model.GetFontFamily(), model.GetFontSize(), FontStretches.Normal, model.GetFontStyle(), model.GetFontWeight() };
            // Cell height is measured on the text "10" in the item's effective font.
            double cellHeight = (double)fontToHeightConverter.Convert(heightParameters, typeof(double), "10", CultureInfo.CurrentCulture);

            // desHeight keeps the unclamped height, so description lines are never shrunk by the
            // page-height limit below.
            double desHeight = cellHeight;

            // determine number of lines
            int desLineCount = model.GetVisualBasicDescriptionLineCount();

            // determine the full estimated table size
            SizeM tableDims = model.GetVisualTableSize(isShowDiscriminator);
            int numCols = (int)tableDims.Width;
            int numRows = (int)tableDims.Height;

            // restrict width to the allowed paper width

            double estWidth = numCols * cellWidth;
            double pageWidth = model.GetMaximumWidth().InchesToUnits();
            // If the table is too wide, the page width is split evenly over the columns. For
            // example, 4 columns at 80 units give 320. A page of 300 units then gives cells of 75
            // units.
            if (estWidth > pageWidth && numCols > 0)
            {
                cellWidth = (pageWidth) / (numCols);
            }

            // restrict height to the allowed paper height

            double estHeight = numRows * cellHeight;
            double pageHeight = model.GetMaximumHeight().InchesToUnits();
            if (estHeight > pageHeight && numCols > 0)
            {
                // If the table is too tall, the page height is split evenly over the rows.
                cellHeight = (pageHeight) / (numRows);
            }

            // The model keeps the possibly shrunk cell size and the description line height as
            // side effects, alongside the returned size.
            model.TableHeaderSize = new SizeM(cellWidth, cellHeight);
            model.DesColumnHeight = desHeight;
            // now that we know the desired size, convert to units which are inches
            return new SizeM(Math.Ceiling(cellWidth * numCols).UnitsToInches(), Math.Ceiling(cellHeight * (numRows) + desHeight * desLineCount).UnitsToInches());
        }

        /// <summary>
        /// This method will calculate the cell width/height based on given new size
        /// </summary>
        /// <param name="model">CytoSettingsSheetItem</param>
        /// <param name="newSize">this SizeM will update Cytometer settings cell dimension to fix the new size</param>
        /// <param name="showDiscriminator">is show discriminator</param>
        public static void ComputeTableHeaderSize(this CytoSettingsSheetItem model, SizeM newSize, bool showDiscriminator = true)
        {
            // create functors from values
            Resources.FontToHeightConverter fontToHeightConverter = new Resources.FontToHeightConverter();

            // call converters as done by XAML
            Object[] heightParameters = new Object[] { model.GetFontFamily(), model.GetFontSize(), FontStretches.Normal, model.GetFontStyle(), model.GetFontWeight() };
            // The description line height always comes from the font, even though the cell height
            // is derived from newSize below.
            double cellHeight = (double)fontToHeightConverter.Convert(heightParameters, typeof(double), "10", CultureInfo.CurrentCulture);
            model.DesColumnHeight = cellHeight;

            // determine number of lines
            int desLineCount = model.GetVisualBasicDescriptionLineCount();

            // determine the full estimated table size
            SizeM tableDims = model.GetVisualTableSize(showDiscriminator);
            int numCols = (int)tableDims.Width;
            int numRows = (int)tableDims.Height;

            // The requested width is split evenly over the columns. A table with no columns gets
            // width 0 instead of a division by zero.
            double cellWidth = numCols == 0 ? 0 : (newSize.Width) / (numCols);
            // The description lines' share is removed first, with the rest clamped at zero. For
            // example, a height of 200, 2 lines of 20 and 8 rows gives (200 - 40) / 8 = 20. With
            // no rows the height is 0.
            double desHeight = numRows == 0 ? 0 : Math.Max(newSize.Height - desLineCount * cellHeight, 0) / (numRows);

            // This sets the same model property that EstimateSize sets, so whichever of the two
            // methods runs last decides the cell size.
            model.TableHeaderSize = new SizeM(cellWidth, desHeight);
        }
    }
}
