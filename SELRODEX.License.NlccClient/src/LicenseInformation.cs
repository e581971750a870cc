/*
 * Public snapshot of the license state, writable only inside the library. A new instance starts as
 * NotLoggedIn, and Clone copies all four values, so the dashboard can store instances and hand out
 * separate ones.
 */
using System;

namespace SELRODEX.License.NlccClient
{
    public class LicenseInformation
    {
        public LicenseInformation()
        {
            this.Status = LicenseStatus.NotLoggedIn;
        }

        public DateTime? KaluzaAnalysisLicenseDueDateTime { get; internal set; }

        public LicenseStatus Status { get; internal set; }

        public string SessionId { get; internal set; }

        public int SeatsCount { get; internal set; }

        internal LicenseInformation Clone()
        {
            return new LicenseInformation
            {
                SessionId = this.SessionId,
                KaluzaAnalysisLicenseDueDateTime = this.KaluzaAnalysisLicenseDueDateTime,
                Status = this.Status,
                SeatsCount = this.SeatsCount
            };
        }
    }

}
