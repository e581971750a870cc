/*
 * Base for view models; subclasses call OnPropertyChanged with a property's name to notify
 * bindings.
 */
namespace SELRODEX.Kaluza.Core
{
    using System.ComponentModel;

    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The local copy keeps the call from hitting null if the last handler unsubscribes
            // after the check.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
