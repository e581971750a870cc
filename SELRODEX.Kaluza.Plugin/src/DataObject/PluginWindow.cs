using DevComponents.WpfRibbon;

namespace SELRODEX.Kaluza.Plugin.DataObject
{
	/// <summary>
	/// Window for plug-ins.
	/// </summary>
	public class PluginWindow : AdvWindow
	{
	}
}
