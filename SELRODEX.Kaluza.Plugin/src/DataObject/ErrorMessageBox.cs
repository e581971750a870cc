/*
 * Wraps a plug-in error text as a single model message and shows it in a themed message box over a
 * window.
 */
using System.Collections.Generic;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

#pragma warning disable 1591
namespace SELRODEX.Kaluza.Plugin.DataObject
{
	public static class ErrorMessageBox
	{
		public static void ShowErrorMessageBox(object owner, string error)
		{
			// Any non-Window owner, including null, shows nothing.
			if (owner is Window owner_window)
			{
				IList<KaluzaMessage> messages = new List<KaluzaMessage>();
				ModelMessage message = ModelMessages.PluginErrorMessage(error);
				messages.Add(message);
				ThemedMessageBox.Show(owner_window, messages);
			}
		}
	}
}
#pragma warning restore
