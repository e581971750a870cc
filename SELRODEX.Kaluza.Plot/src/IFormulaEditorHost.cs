/*
 * Gives a formula editor its host's font family, stretch, style, weight and size, along with a
 * scale and the host's child element collection. It also exposes Unloaded and LayoutUpdated events
 * and a Focus call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot
{
	public interface IFormulaEditorHost
	{
		FontFamily FontFamily
		{
			get;
		}

		FontStretch FontStretch
		{
			get;
		}

		FontStyle FontStyle
		{
			get;
		}

		FontWeight FontWeight
		{
			get;
		}

		double FontSize
		{
			get;
		}

		double Scale
		{
			get;
		}

		UIElementCollection Children
		{
			get;
		}

        event RoutedEventHandler Unloaded;
		event EventHandler LayoutUpdated;

		bool Focus();
	}
}
