/*
 * A per-feature license entry (feature id and due time) read from login and heartbeat replies,
 * plus an extension that rewrites the due time in place from UTC to local time.
 */
using System;
using System.Runtime.Serialization;

using SELRODEX.License.NlccClient.Extensions;

namespace SELRODEX.License.NlccClient.ApiClient.Models
{
    internal class FeatureLicense
    {
        [DataMember(Name = "FeatureId")]
        public int FeatureId { get; set; }

        [DataMember(Name = "DueDateTime")]
        public DateTime DueDateTime { get; set; }
    }

    internal static class FeatureLicenseExtensions
    {
        public static void ConvertDueDateTimeFormUtcToLocal(this FeatureLicense license)
        {
            // Only values other than DateTime.MaxValue are converted, so a maximum due time stays
            // the maximum.
            if (license.DueDateTime != DateTime.MaxValue && license.DueDateTime != DateTime.MaxValue)
            {
                license.DueDateTime = license.DueDateTime.ConvertUtcToLocalTime();
            }
        }
    }
}
