using System.Collections.ObjectModel;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Puts an updated item in place of the item at an index of a collection being updated.
    /// </summary>
    public delegate void Replace<TUpdated, TToUpdate>(ObservableCollection<TToUpdate> toUpdate, int index, TUpdated newItem);
}
