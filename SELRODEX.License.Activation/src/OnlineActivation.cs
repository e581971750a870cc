/*
 * Public entry point that runs one activation through an IActivator and reports failures through
 * events instead of exceptions. Activate raises ActivationStarted, calls the activator, raises
 * ErrorOccurred when a LicenseException escapes, and raises ActivationEnded from a finally block
 * before returning. The activator defaults to EmsActivator and can be replaced from within the
 * assembly. The three events use hand-written accessors that update their backing delegates with
 * compare-and-swap loops, so concurrent subscribers don't overwrite each other.
 */
namespace SELRODEX.License.Activation
{
    using System;
    using SELRODEX.License.Activation.Internal;
    using SELRODEX.License.Licensing;
    using Aladdin.HASP;
    using System.Threading;

    /// <summary>
    /// Activation service
    /// </summary>
    public class OnlineActivation
    {
        /// <summary>
        /// Backing delegates for the three events; null means no subscribers.
        /// </summary>
        private EventHandler _ActivationStarted;
        private EventHandler _ActivationEnded;
        private EventHandler<OnlineActivationEventArgs> _ErrorOccurred;

        /// <summary>
        /// Gets or sets the service instance.
        /// </summary>
        /// <value>
        /// The service instance.
        /// </value>
        internal IActivator Activator { get; set; }

        /// <summary>
        /// Occurs when [activation processing started].
        /// </summary>
        public event EventHandler ActivationStarted
        {
            add
            {
                // Reads the current list, builds a new combined delegate and publishes it only if
                // the field still holds the one read; if another thread changed it meanwhile,
                // CompareExchange returns that newer value and the loop retries with it.
                EventHandler original;
                EventHandler assumed;
                do
                {
                    original = _ActivationStarted;
                    assumed = (EventHandler)Delegate.Combine(original, value);
                }
                while ((object)Interlocked.CompareExchange(ref _ActivationStarted, assumed, original) != (object)original);
            }
            remove
            {
                // Same loop with Delegate.Remove; removing a handler that was never added leaves
                // the list as it was.
                EventHandler original;
                EventHandler assumed;
                do
                {
                    original = _ActivationStarted;
                    assumed = (EventHandler)Delegate.Remove(original, value);
                }
                while ((object)Interlocked.CompareExchange(ref _ActivationStarted, assumed, original) != (object)original);
            }
        }

        /// <summary>
        /// Occurs when [activation processing ended].
        /// </summary>
        public event EventHandler ActivationEnded
        {
            add
            {
                // Same compare-and-swap accessors as ActivationStarted.
                EventHandler original;
                EventHandler assumed;
                do
                {
                    original = _ActivationEnded;
                    assumed = (EventHandler)Delegate.Combine(original, value);
                }
                while ((object)Interlocked.CompareExchange(ref _ActivationEnded, assumed, original) != (object)original);
            }
            remove
            {
                EventHandler original;
                EventHandler assumed;
                do
                {
                    original = _ActivationEnded;
                    assumed = (EventHandler)Delegate.Remove(original, value);
                }
                while ((object)Interlocked.CompareExchange(ref _ActivationEnded, assumed, original) != (object)original);
            }
        }

        /// <summary>
        /// Occurs when [error occurred].
        /// </summary>
        public event EventHandler<OnlineActivationEventArgs> ErrorOccurred
        {
            add
            {
                // Same compare-and-swap accessors, typed for OnlineActivationEventArgs.
                EventHandler<OnlineActivationEventArgs> original;
                EventHandler<OnlineActivationEventArgs> assumed;
                do
                {
                    original = _ErrorOccurred;
                    assumed = (EventHandler<OnlineActivationEventArgs>)Delegate.Combine(original, value);
                }
                while ((object)Interlocked.CompareExchange(ref _ErrorOccurred, assumed, original) != (object)original);
            }
            remove
            {
                EventHandler<OnlineActivationEventArgs> original;
                EventHandler<OnlineActivationEventArgs> assumed;
                do
                {
                    original = _ErrorOccurred;
                    assumed = (EventHandler<OnlineActivationEventArgs>)Delegate.Remove(original, value);
                }
                while ((object)Interlocked.CompareExchange(ref _ErrorOccurred, assumed, original) != (object)original);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OnlineActivation"/> class.
        /// </summary>
        public OnlineActivation()
        {
            // By default, use internal implementation
            var activator = new Internal.EmsActivator();
            
            // Code in this assembly can swap the activator through the internal setter.
            this.Activator = activator;
        }

        /// <summary>
        /// Activates the specified info.
        /// </summary>
        /// <param name="info">The info.</param>
        public Tuple<string, string> Activate(ActivationInformation info)
        {
            // These empty strings are what callers receive when a LicenseException occurs, because
            // that exception goes to ErrorOccurred and is not rethrown.
            var ret = Tuple.Create(string.Empty, string.Empty);

            // Raised outside the try, so an exception from a Started handler skips both the
            // activation and ActivationEnded.
            this.OnActivationStarted();
            try
            {
                ret = this.Activator.Activate(info);
            }
            catch (LicenseException ex)
            {
                // Only LicenseException is caught; any other exception reaches the caller after
                // ActivationEnded has run. Without an ErrorOccurred subscriber, a failure shows
                // only as the empty result.
                this.OnErrorOccurred(ex);
            }
            finally
            {
                this.OnActivationEnded();
            }

            return ret;
        }

        private void OnActivationStarted()
        {
            // Handlers run synchronously on the calling thread in subscription order.
            if (this._ActivationStarted != null)
            {
                this._ActivationStarted(this, EventArgs.Empty);
            }
        }

        private void OnActivationEnded()
        {
            if (this._ActivationEnded != null)
            {
                this._ActivationEnded(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when [error occurred].
        /// </summary>
        /// <param name="exception">The exception.</param>
        protected void OnErrorOccurred(LicenseException exception)
        {
            if (this._ErrorOccurred != null)
            {
                // Handlers receive the caught exception instance itself, wrapped in
                // OnlineActivationEventArgs.
                this._ErrorOccurred(this, new OnlineActivationEventArgs(exception));
            }
        }
    }
}
