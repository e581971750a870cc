using System;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// Reports whether the engine became busy or idle; the flag is set once, at construction, and
    /// only read afterwards.
    /// </summary>
    public class ComputeEngineBusyChangedEventArgs : EventArgs
    {
        private readonly bool _IsBusy;

        internal ComputeEngineBusyChangedEventArgs(bool isBusy)
        {
            _IsBusy = isBusy;
        }

        public bool IsBusy
        {
            get { return _IsBusy; }
        }
    }
}
