using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// A selection of sheet items that show the events of a data set.
    /// </summary>
    public interface IDisplaysEventsSelection : ISelection
    {
        IEnumerable<IDisplaysEvents> GetIDisplaysEventsItems(IModel model);

        Protocol GetProtocol(IModel model);

        Model.Sheet GetSheet(IModel model);
    }
}
