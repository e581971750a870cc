/*
 * Keeps a handler on the PropertyChanged event of each item while it is in the collection. Each
 * item change is forwarded through ContainedElementChanged with the item as sender. Inserting,
 * setting, removing and clearing move the subscription along with the items, so items that leave
 * stop reporting.
 */
namespace SELRODEX.License.Licensing.LicenseManagement.Internal
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    /// <summary>
    /// A collection that also reports the property changes of the items it holds.
    /// </summary>
    internal class ObservableCollectionEx<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler ContainedElementChanged;

        protected override void InsertItem(int index, T item)
        {
            item.PropertyChanged += this.OnItemPropertyChanged;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].PropertyChanged -= this.OnItemPropertyChanged;
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            // The replaced item is unsubscribed before the base call, since only then does
            // this[index] still return it.
            this[index].PropertyChanged -= this.OnItemPropertyChanged;
            item.PropertyChanged += this.OnItemPropertyChanged;
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            // Every item is unsubscribed before the base clear, because after it the items can no
            // longer be reached.
            foreach (var item in this)
            {
                item.PropertyChanged -= this.OnItemPropertyChanged;
            }

            base.ClearItems();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Copying the handler first means a subscriber leaving between the check and the call
            // cannot cause a null call.
            var handler = this.ContainedElementChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
