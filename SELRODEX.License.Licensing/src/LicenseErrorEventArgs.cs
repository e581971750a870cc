/*
 * Carries a LicenseException to event handlers, along with a Retry flag that starts false and that
 * handlers may set.
 */
using System;


namespace SELRODEX.License.Licensing
{
    public class LicenseErrorEventArgs : EventArgs
    {
        public LicenseErrorEventArgs(LicenseException exception)
        {
            this.Exception = exception;
            this.Retry = false;
        }

        public bool Retry { get; set; }

        public LicenseException Exception { get; internal set; }
    }
}
