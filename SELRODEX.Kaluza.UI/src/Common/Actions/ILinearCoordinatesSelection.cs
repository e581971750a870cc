using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    /// <summary>
    /// A selection of gates or markers that lie between two x values at one height.
    /// </summary>
    public interface ILinearCoordinatesSelection : ISelection
    {
        int Count { get; }

        /// <summary>
        /// Gets the name of the first gate or marker selected.
        /// </summary>
        string FirstName { get; }

        IEnumerable<ILinearCoordinates> GetILinearCoordinatesItems(IModel model);
    }
}
