using System;

namespace SELRODEX.License.Licensing
{
    /// <summary>
    /// A licence of one protected feature, bound to a key configuration.
    /// </summary>
    public interface IFeatureLicense : IDisposable
    {
        Feature ProtectedFeature { get; set; }

        FeatureKeyCfg KeyConfig { get; set; }

        /// <summary>
        /// The status of the last query that succeeded; null until one does.
        /// </summary>
        FeatureKeyStatus? LastSuccessStatus { get; }

        /// <summary>
        /// Raised when a status query fails; a handler may ask for a retry.
        /// </summary>
        event EventHandler<LicenseErrorEventArgs> QueryStatusErrorOccured;

        /// <summary>
        /// Logs in to the configured key; throws LicenseException when that fails.
        /// </summary>
        void ConnectToLicense();

        void DisconnectToLicense();

        FeatureKeyStatus? QueryStatus(bool allowRaiseQueryStatusErrorOccured = true);

        /// <summary>
        /// Moves the handlers of QueryStatusErrorOccured to another licence.
        /// </summary>
        void TransferQueryStatusErrorOccuredEventSubscribersTo(IFeatureLicense other);
    }
}
