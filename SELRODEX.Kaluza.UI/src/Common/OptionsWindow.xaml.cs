/*
 * Resolves how a page number sheet item's text looks and how much room it needs. Each Get
 * extension returns the item's own TextFormat value when it has one and otherwise falls back to a
 * default. The background comes from the system window color; bold, font family, size and color
 * come from user settings; italic and underline are always off. EstimateSize combines those
 * results to measure a sample label, and PopulateFormat writes every default into a TextFormat,
 * which DefaultTextFormat uses to build a fully filled format.
 */
using System;
using System.Windows;
using SELRODEX.Kaluza.UI;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Common
{
	public static class PageNumberFormatUtilities
	{
		public static Model.ColorPattern DefaultBackground
		{
			get
			{
				// Reads the current window color from application resources, so this needs a
				// running Application with that resource reachable.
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
				return new Model.ColorPattern()
					{ Color = Properties.Settings.Default.User_Options_ContentFontColor, Pattern = Model.Pattern.Solid };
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

		public static System.Windows.Media.Brush GetBackgroundBrush(this SELRODEX.Kaluza.Model.PageNumberSheetItem model)
		{
			System.Windows.Media.Brush brush = ColorPalette.BrushFromPatternColor((model.TextFormat.BackgroundColor.HasValue ? model.TextFormat.BackgroundColor.Value : DefaultBackground));
			// Freezing makes the brush unmodifiable, which lets WPF share it and use it across
			// threads.
			brush.Freeze();
			return brush;
		}

		public static System.Windows.Media.FontFamily GetFontFamily(this SELRODEX.Kaluza.Model.PageNumberSheetItem model)
		{
			return (!string.IsNullOrEmpty(model.TextFormat.FontFamily) ? new System.Windows.Media.FontFamily(model.TextFormat.FontFamily) : DefaultFontFamily);
		}

		public static double GetFontSize(this SELRODEX.Kaluza.Model.PageNumberSheetItem model)
		{
			double value = (model.TextFormat.FontSize.HasValue ? model.TextFormat.FontSize.Value : DefaultFontSize);
			// Font sizes are held in points and converted here to the unit used for rendering.
			return SELRODEX.Kaluza.Core.UnitConverter.PointsToUnits(value);
		}

		public static FontStyle GetFontStyle(this SELRODEX.Kaluza.Model.PageNumberSheetItem model)
		{
			if (model.TextFormat.Italic.HasValue)
			{
				return model.TextFormat.Italic.Value ? FontStyles.Italic : FontStyles.Normal;
			}

			return DefaultItalicSetting ? FontStyles.Italic : FontStyles.Normal;
		}

		public static FontWeight GetFontWeight(this SELRODEX.Kaluza.Model.PageNumberSheetItem model)
		{
			if (model.TextFormat.Bold.HasValue)
			{
				return model.TextFormat.Bold.Value ? FontWeights.Bold : FontWeights.Normal;
			}

			return DefaultBoldSetting ? FontWeights.Bold : FontWeights.Normal;
		}

		public static System.Windows.Media.Brush GetForegroundBrush(this SELRODEX.Kaluza.Model.PageNumberSheetItem model)
		{
			System.Windows.Media.Brush brush = ColorPalette.BrushFromPatternColor((model.TextFormat.ForegroundColor.HasValue ? model.TextFormat.ForegroundColor.Value : DefaultForeground));
			brush.Freeze();
			return brush;
		}

		public static bool GetUnderline(this SELRODEX.Kaluza.Model.PageNumberSheetItem model)
		{
			return model.TextFormat.Underline.HasValue ? model.TextFormat.Underline.Value : DefaultUnderlineSetting;
		}

		public static Model.TextFormat DefaultTextFormat
		{
			get
			{
				// Builds a new TextFormat on each access, so callers can change the result without
				// affecting other callers.
				var format = new Model.TextFormat();
				PopulateFormat(format);
				return format;
			}
		}

		public static Model.SizeM EstimateSize(this SELRODEX.Kaluza.Model.PageNumberSheetItem model)
		{
			// Page 999 of 999 serves as a wide sample, so the estimate leaves room for three-digit
			// page numbers in the item's format.
			string text = GenerateText(model.PageNumberFormat, 999, 999);

			var typeface = new System.Windows.Media.Typeface(model.GetFontFamily(), model.GetFontStyle(), model.GetFontWeight(), FontStretches.Normal);
			var formattedText = new System.Windows.Media.FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, model.GetFontSize(), model.GetForegroundBrush());
			formattedText.Trimming = TextTrimming.CharacterEllipsis;

			System.Windows.Thickness padding = (System.Windows.Thickness)Application.Current.Resources["defaultPadding"];

			// Text size plus padding on both sides is rounded up, converted to inches and capped
			// at the item's maximum. Example: a width of 80.2 with left and right padding of 4
			// each gives 88.2, rounded up to 89 before conversion.
			return new Model.SizeM(
				Math.Min(SELRODEX.Kaluza.Core.UnitConverter.UnitsToInches(System.Math.Ceiling(formattedText.Width + padding.Left + padding.Right)), SELRODEX.Kaluza.Model.PageNumberSheetItem.MaximumWidth),
				Math.Min(SELRODEX.Kaluza.Core.UnitConverter.UnitsToInches(System.Math.Ceiling(formattedText.Height + padding.Top + padding.Bottom)), SELRODEX.Kaluza.Model.PageNumberSheetItem.MaximumHeight));
		}

		public static string GenerateText(this SELRODEX.Kaluza.Model.PageNumberFormat format, int pageNumber, int totalPages)
		{
			// Long uses both the page number and the total, while CurrentPageOf and Short use only
			// the page number. Any other format value throws NotImplementedException.
			switch (format)
			{
				case Model.PageNumberFormat.Long:
					return string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Common_PageNumberFormat_Long, pageNumber, totalPages);

				case Model.PageNumberFormat.CurrentPageOf:
					return string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Common_PageNumberFormat_CurrentPage, pageNumber);

				case Model.PageNumberFormat.Short:
					return string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Common_PageNumberFormat_Short, pageNumber);

				default:
					throw new NotImplementedException();
			}
		}

		public static void PopulateFormat(Model.TextFormat format)
		{
			format.BackgroundColor = DefaultBackground;
			format.Bold = DefaultBoldSetting;
			// The font family is stored as its display name rather than as a FontFamily object.
			format.FontFamily = DefaultFontFamily.DisplayNameWithFallback();
			format.FontSize = DefaultFontSize;
			format.ForegroundColor = DefaultForeground;
			format.Italic = DefaultItalicSetting;
			format.Underline = DefaultUnderlineSetting;
		}
	}
}
