/*
 * Carries a protocol's new stop condition status to event handlers; the status is fixed when the
 * arguments are created.
 */
using System;

namespace SELRODEX.Kaluza.Compute
{
    public class ComputeEngineStopConditionStatusChangedEventArgs : EventArgs
    {
        private readonly ComputeEngineStopConditionStatus _Status;

        internal ComputeEngineStopConditionStatusChangedEventArgs(ComputeEngineStopConditionStatus status)
        {
            _Status = status;
        }

        public ComputeEngineStopConditionStatus Status
        {
            get { return _Status; }
        }
    }
}
