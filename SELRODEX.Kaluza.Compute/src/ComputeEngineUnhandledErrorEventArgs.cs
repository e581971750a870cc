using System;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// An error raised by the engine thread; a handler sets Handled to stop it going further up.
    /// </summary>
    public class ComputeEngineUnhandledErrorEventArgs : EventArgs
    {
        private readonly Exception _Error;

        internal ComputeEngineUnhandledErrorEventArgs(Exception error)
        {
            _Error = error;
        }

        public Exception Error
        {
            get { return _Error; }
        }

        public bool Handled { get; set; }
    }
}
