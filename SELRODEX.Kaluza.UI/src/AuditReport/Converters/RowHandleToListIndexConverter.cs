/*
 * Turns a DevExpress grid row handle into a one-based row number string for display in XAML.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using DevExpress.Xpf.Grid;

namespace SELRODEX.Kaluza.UI.AuditReport.Converters
{
	/// <summary>
	/// Converts the DevExpress GridControl View's data row handler into the index of the grid's ItemSource list.
	/// </summary>
	public class RowHandleToListIndexConverter : MarkupExtension, IMultiValueConverter
	{
		/// <summary>
		/// Returns itself so the converter can be used inline as a markup extension.
		/// </summary>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return this;
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Expects the GridControl first and an int row handle second; otherwise null is
			// returned.
			var grid = values[0] as GridControl;
			if (grid == null)
				return null;
			if (!(values[1] is int))
				return null;

			var listIndex = grid.GetListIndexByRowHandle((int)values[1]);
			// The list index is shifted by one for display, so list index 4 becomes the string
			// "5".
			var rowNumberingString = (listIndex + 1).ToString();

			return rowNumberingString;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

}
