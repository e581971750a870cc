/*
 * Wraps a Gate as a bindable item holding a name, a colour and an enabled flag. The name and
 * colour are copied from the gate once at construction. The setters raise PropertyChanged only
 * when the value actually changes, so bound views refresh without redundant notifications.
 */
using System.Windows;
using System.ComponentModel;

namespace SELRODEX.Kaluza.Model
{
    public class ColorEventGate : INotifyPropertyChanged
    {
        private string _Name;
        private bool _IsColorEventEnabled;
        private ColorPattern _Color;

        public ColorEventGate(Gate gate)
        {
            _Name = gate.Name;
            _Color = gate.Color;
            // New entries start enabled and are marked as not an input gate.
            _IsColorEventEnabled = true;
            IsNotInputGate = true;
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        public bool IsColorEventEnabled
        {
            get
            {
                return _IsColorEventEnabled;
            }
            set
            {
                if (_IsColorEventEnabled != value)
                {
                    _IsColorEventEnabled = value;
                    this.OnPropertyChanged("IsColorEventEnabled");
                }
            }
        }

        public ColorPattern Color
        {
            get
            {
                return _Color;
            }
            set
            {
                if (_Color != value)
                {
                    _Color = value;
                    this.OnPropertyChanged("Color");
                }
            }
        }
        /// <summary>
        /// This is an auto-property, so changing it raises no PropertyChanged notification.
        /// </summary>
        public bool IsNotInputGate { get; set; }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is checked for null first because raising an event with no subscribers would
        /// throw.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
