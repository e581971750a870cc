using SELRODEX.Kaluza.Core;
using System;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// An error of the compute engine, carrying its <see cref="DeviceError"/>.
    /// </summary>
    [Serializable]
    public class ComputeEngineException : KaluzaException
    {
        private readonly DeviceError _Error;

        public ComputeEngineException(DeviceError error)
            : base(ComputeEngineMessages.GetMessage(error))
        {
            _Error = error;
        }

        public DeviceError Error
        {
            get { return _Error; }
        }

        public bool IsOutOfGatesException
        {
            get { return _Error == DeviceError.OutOfGates; }
        }

        /// <summary>
        /// Finds the engine error in the exception or its inner exceptions; null when there is
        /// none.
        /// </summary>
        public static ComputeEngineException FromException(Exception exception)
        {
            while (exception != null && !(exception is ComputeEngineException))
            {
                exception = exception.InnerException;
            }

            return (ComputeEngineException)exception;
        }
    }
}
