using System;

namespace SELRODEX.License.Licensing
{
    /// <summary>
    /// Holds the feature, its key configuration, the last good status and the error event that
    /// every licence shares.
    /// </summary>
    public abstract class FeatureLicenseBase : IFeatureLicense
    {
        public Feature ProtectedFeature { get; set; }

        public FeatureKeyCfg KeyConfig { get; set; }

        public FeatureKeyStatus? LastSuccessStatus { get; protected set; }

        public event EventHandler<LicenseErrorEventArgs> QueryStatusErrorOccured;

        protected bool IsDisposed { get; private set; }

        public abstract void ConnectToLicense();

        public abstract void DisconnectToLicense();

        public abstract FeatureKeyStatus? QueryStatus(bool allowRaiseQueryStatusErrorOccured = true);

        public void TransferQueryStatusErrorOccuredEventSubscribersTo(IFeatureLicense other)
        {
            var handlers = this.QueryStatusErrorOccured;
            if (handlers == null)
            {
                return;
            }

            foreach (EventHandler<LicenseErrorEventArgs> handler in handlers.GetInvocationList())
            {
                this.QueryStatusErrorOccured -= handler;
                other.QueryStatusErrorOccured += handler;
            }
        }

        /// <summary>
        /// Hands the error on to this licence's own subscribers, so they see it as raised here.
        /// </summary>
        protected void OnQueryStatusErrorOccured(object sender, LicenseErrorEventArgs e)
        {
            var handler = this.QueryStatusErrorOccured;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Runs the query until it succeeds, or until it fails and no subscriber asks for a retry
        /// (or raising is not allowed): then null. A success becomes the last good status.
        /// </summary>
        protected FeatureKeyStatus? QueryStatusWithRetry(Func<FeatureKeyStatus> query, bool allowRaiseQueryStatusErrorOccured)
        {
            while (true)
            {
                try
                {
                    var status = query();
                    LastSuccessStatus = status;
                    return status;
                }
                catch (LicenseException exception)
                {
                    if (!allowRaiseQueryStatusErrorOccured)
                    {
                        return null;
                    }

                    var args = new LicenseErrorEventArgs(exception);
                    OnQueryStatusErrorOccured(this, args);
                    if (!args.Retry)
                    {
                        return null;
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }
    }
}
