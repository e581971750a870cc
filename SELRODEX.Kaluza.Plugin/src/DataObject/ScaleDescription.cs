using SELRODEX.Kaluza.Plugin;

namespace SELRODEX.Kaluza.Plugin.DataObject
{
	/// <summary>
	/// Scale Description.
	/// </summary>
	public static class ScaleDescription
	{
		/// <summary>
		/// Description of the Specified Scale.
		/// </summary>
		/// <param name="value">value of Scale to describe.</param>
		/// <returns>Description of the Scale.</returns>
		public static string Description(this StatisticsScale value)
		{
			// The cast relies on StatisticsScale sharing its underlying values with Core.Scale.
			Core.Scale scale = (Core.Scale)value;
			return Kaluza.UI.Sheet.ScaleDescriptionExtension.Description(scale);
		}
	}
}
