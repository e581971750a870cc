using System;

namespace SELRODEX.Kaluza.Compute
{
    public class ComputeEngineQCDataChangedEventArgs : EventArgs
    {
        private readonly bool _DataChanged;

        internal ComputeEngineQCDataChangedEventArgs(bool dataChanged)
        {
            _DataChanged = dataChanged;
        }

        /// <summary>
        /// True when data was appended since the flag was last reset.
        /// </summary>
        public bool DataChanged
        {
            get { return _DataChanged; }
        }
    }
}
