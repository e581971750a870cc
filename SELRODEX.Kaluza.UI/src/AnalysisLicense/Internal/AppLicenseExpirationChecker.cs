using System;
using System.Globalization;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.License.Licensing;
using LicensingResources = SELRODEX.License.Licensing.Properties.Resources;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Internal
{
    /// <summary>
    /// Tells from the application licence's status whether the licence has expired, or expires
    /// soon enough that the user is told at start. The notice comes at most once a day for a key:
    /// the last time it came is read and written through the given delegates.
    /// </summary>
    internal sealed class AppLicenseExpirationChecker
    {
        /// <summary>
        /// A licence with this many days or fewer left is about to expire.
        /// </summary>
        private const int NotifyDaysBeforeExpiration = 14;

        private readonly FeatureKeyStatus _Status;

        private readonly int _RemainingDays;

        public AppLicenseExpirationChecker(FeatureKeyStatus status, Func<DateTime> getLastCheckTime, Action<DateTime> setLastCheckTime)
        {
            _Status = status;
            var now = DateTime.Now;

            // Trial, time and detached licences end at their expiration date; the others only
            // when the key says so.
            var hasExpirationDate = status.LicenseType == LicenseType.Trial
                || status.LicenseType == LicenseType.Time
                || status.LicenseType == LicenseType.Detached;
            IsExpired = status.IsExpired || (hasExpirationDate && status.ExpirationDate <= now);

            // Days are rounded up, as the licence wizard counts them: a few hours left is 1.
            _RemainingDays = hasExpirationDate ? Math.Max(0, (status.ExpirationDate - now).Days + 1) : int.MaxValue;
            NeedToNotifyLicenseIsAboutToExpire = !IsExpired
                && _RemainingDays <= NotifyDaysBeforeExpiration
                && getLastCheckTime().Date < now.Date;
            if (NeedToNotifyLicenseIsAboutToExpire)
            {
                setLastCheckTime(now);
            }
        }

        public bool IsExpired { get; private set; }

        public bool NeedToNotifyLicenseIsAboutToExpire { get; private set; }

        /// <summary>
        /// The message for an expired trial, detached or other (subscription) licence.
        /// </summary>
        public string ExpirationMessage
        {
            get
            {
                switch (_Status.LicenseType)
                {
                    case LicenseType.Trial:
                        return Resources.Common_ExpirationTrial_Message;
                    case LicenseType.Detached:
                        return Resources.Common_ExpirationDetached_Message;
                    default:
                        return Resources.Common_ExpirationSubscription_Message;
                }
            }
        }

        /// <summary>
        /// The licence terms and the days left, e.g. "Trial until 1/31/2020 (expires in 3 days)".
        /// </summary>
        public string LicenseIsAboutToExpireMessage
        {
            get
            {
                return _Status.LicenseTerms + " " +
                    string.Format(CultureInfo.CurrentCulture, LicensingResources.Common_ExpireIn, _RemainingDays);
            }
        }
    }
}
