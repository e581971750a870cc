namespace SELRODEX.License.Activation
{
    using System;
    using SELRODEX.License.Licensing;

    /// <summary>
    /// Online activation event arguments
    /// </summary>
    public class OnlineActivationEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the exception.
        /// </summary>
        /// <value>
        /// The exception.
        /// </value>
        public LicenseException Exception { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:OnlineActivationEventArgs"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public OnlineActivationEventArgs(LicenseException exception)
        {
            // Stored as given. A null exception is not rejected.
            this.Exception = exception;
        }
    }
}
