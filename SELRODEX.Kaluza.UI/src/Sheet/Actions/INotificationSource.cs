using System.Collections.Generic;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// An action that gathers messages for the user while it runs.
    /// </summary>
    public interface INotificationSource
    {
        IList<KaluzaMessage> Messages { get; }
    }
}
