/*
 * Uses reflection to read the non-public m_BackChrome and m_TitlePanel fields of the ribbon's
 * PART_RCP template part. It finds the label named SysTitleLabel and clears its local FontSize, so
 * the size comes from styles or inheritance again. The template must already be applied, because
 * FindName only searches the applied template.
 */
using System.Reflection;
using System.Windows.Controls;
using DevComponents.WpfRibbon;

namespace SELRODEX.Kaluza.UI.Common
{
	public static class RibbonHelpers
	{
		public static void ClearLocallySetTitleFont(Ribbon ribbon)
		{
			var rcp = (RibbonContentPanel) ribbon.Template.FindName("PART_RCP", ribbon);
			var bcField = rcp.GetType().GetField("m_BackChrome", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
			var bcValue = (RibbonBackgroundChrome) bcField.GetValue(rcp);
			var tpField = bcValue.GetType().GetField("m_TitlePanel", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
			var tpValue = (TitlePanel) tpField.GetValue(bcValue);
			for (var i = 0; i < tpValue.Children.Count; i++)
			{
				var label = tpValue.Children[i] as Label;
				if (label == null) continue;
				if (label.Name != "SysTitleLabel") continue;
				label.ClearValue(Control.FontSizeProperty);
				// Stops after the first matching label.
				return;
			}
		}
	}
}
