using System.ComponentModel;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Wraps a sheet and notifies listeners when the sheet's name has changed.
    /// </summary>
    public class SheetWrapper : INotifyPropertyChanged, IUpdateable
    {
        private SELRODEX.Kaluza.Model.Sheet _Sheet;
        private string _CurrentName;

        public SheetWrapper(SELRODEX.Kaluza.Model.Sheet sheet)
        {
            _Sheet = sheet;
            _CurrentName = _Sheet.Name;
        }

        public string Name
        {
            get { return _CurrentName; }
        }

        public SELRODEX.Kaluza.Model.Sheet Sheet
        {
            get { return _Sheet; }
        }

        public bool IsPlotSheet
        {
            get { return _Sheet is SELRODEX.Kaluza.Model.PlotSheet; }
        }

        /// <summary>
        /// Refreshes the cached name and raises PropertyChanged if it differs from the sheet's name.
        /// </summary>
        public void Update()
        {
            // Compares against the cached name, so listeners only hear about real renames and
            // Update can be called as often as needed without raising events.
            if (string.Equals(_CurrentName, _Sheet.Name))
                return;

            _CurrentName = _Sheet.Name;

            // The handler is copied to a local so a listener unsubscribing between the null check
            // and the call cannot cause a null invocation. The empty property name tells WPF
            // bindings that every property may have changed, so Name is read again.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(string.Empty));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
