using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// A selection of sheet items that show the events of a data set through an input gate.
    /// </summary>
    public interface IDisplaysGatedEventsSelection : IDisplaysEventsSelection
    {
        IEnumerable<IDisplaysGatedEvents> GetIDisplaysGatedEventsItems(IModel model);
    }
}
