namespace SELRODEX.Kaluza.Model
{
    using System.Collections.Generic;
    using SELRODEX.Kaluza.Core;

    /// <summary>
    /// A selection whose objects belong to protocols; the model synchronizes those protocols after
    /// an action on the selection.
    /// </summary>
    public interface IProtocolSelection
    {
        IEnumerable<Protocol> GetAssociatedProtocols(IModel model);
    }
}
