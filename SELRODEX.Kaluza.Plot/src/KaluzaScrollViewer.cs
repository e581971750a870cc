/*
 * Subclasses the WPF ScrollViewer only to expose its protected ScrollInfo publicly as
 * KaluzaScrollInfo.
 */
using SELRODEX.Kaluza.Model;
using System.Windows.Controls.Primitives;

namespace SELRODEX.Kaluza.Plot
{
	public class KaluzaScrollViewer:System.Windows.Controls.ScrollViewer
	{
		public IScrollInfo KaluzaScrollInfo
		{
			get
			{
				return this.ScrollInfo;
			}
		}
	}
}
