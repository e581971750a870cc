using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Common
{
	/// <summary>
	/// A <see cref="TextBox"/> that attempts to be a little more like a NumericUpDown in the preferred size it reports.
	/// </summary>
    public class GridTextBox : TextBox
    {
        protected override Size MeasureOverride(Size constraint)
        {
            // Limit the preferred width.
            constraint.Width = System.Math.Min(20, constraint.Width);
            return base.MeasureOverride(constraint);
        }
    }
}
