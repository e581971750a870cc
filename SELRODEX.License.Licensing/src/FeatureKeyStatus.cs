/*
 * Describes the licensing state of one protected feature as read from a key: which key and
 * feature, the license type, the expiry, the seats and whether the feature can be used. The
 * properties are set only inside the assembly, except through a static factory that returns a
 * fixed trial status. LicenseTerms turns the license type into display text from resources,
 * choosing NLCC or Sentinel wording by the key's category. CompareTo ranks statuses by usability,
 * expiry state, license-type priority, expiration date, key kind and seat count, in that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SELRODEX.License.Licensing.Properties;


namespace SELRODEX.License.Licensing
{
    /// <summary>
    /// 表示被保护特性对应的许可状态。
    /// </summary>
	public struct FeatureKeyStatus : IEquatable<FeatureKeyStatus>, IComparable<FeatureKeyStatus>
    {
        /// <summary>
        /// The factory below uses this one value both as the reported expiration date and for its
        /// expiry check.
        /// </summary>
        private static readonly DateTime _EvaluationExpirationDate = new DateTime(2018, 12, 31);

        public static FeatureKeyStatus GetBelvitroAppInterviewDummyStatus(int appFeatureId, string appName)
        {
	        // Builds a trial status that is always Usable, with zero seats and a non-detachable
	        // HASP_SL key profile. IsExpired is worked out from the local clock at the moment of
	        // the call, yet Usable stays true either way.
	        var status = new FeatureKeyStatus
	        {
		        FeatureId = appFeatureId,
		        FeatureName = appName,
		        LicenseType = LicenseType.Trial,
		        ExpirationDate = _EvaluationExpirationDate,
		        IsExpired = DateTime.Now > _EvaluationExpirationDate,
		        Seats = 0,
		        IsNetworkKey = false,
		        Usable = true,
                Key = new ProtectionKeyProfile {KeyId = "Prerelease Evaluation Key", KeyCategory = ProtectionKeyCategory.HASP_SL, Detachable = false}
			};
	        return status;
        }


        /// <summary>
        /// 被保护特性相关的密钥的标识符。
        /// </summary>
		public ProtectionKeyProfile Key { get; internal set; }

        /// <summary>
        /// 被保护特性的内部编码。
        /// </summary>
		public int FeatureId { get; internal set; }

        /// <summary>
        /// 被保护特性的业务名称。
        /// </summary>
		public string FeatureName { get; internal set; }

        /// <summary>
        /// 被保护特性的授权类型。
        /// </summary>
	    public LicenseType LicenseType { get; internal set; }

        /// <summary>
        /// 被保护特性的授权有效期。
        /// </summary>
		public DateTime ExpirationDate { get; internal set; }

        /// <summary>
        /// 被保护特性的授权是否已经过期。
        /// </summary>
		public bool IsExpired { get; internal set; }

        /// <summary>
        /// 被保护特性的授权并发数。
        /// </summary>
		public int Seats { get; internal set; }

        /// <summary>
        /// 被保护特性绑定的密钥相关的标识密钥是否为网络并发密钥。
        /// </summary>
		public bool IsNetworkKey { get; internal set; }

        /// <summary>
        /// 被保护特性的勾选结果是否可用（可以使用被保护特性）。
        /// </summary>
		public bool Usable { get; internal set; }



	    public string LicenseTerms
	    {
		    get
		    {
                // Only the NlccNetwork category uses the NLCC wording; every other category falls
                // through to the Sentinel wording.
                if (Key.KeyCategory == ProtectionKeyCategory.NlccNetwork)
                {
                    return CreateNlccAccountKeyLicenseTerms();
                }

			    return CreateSentinelKeyLicenseTerms();
			}
	    }

	    private string CreateNlccAccountKeyLicenseTerms()
	    {
		    // NLCC keys have text only for Time and Perpetual licenses; any other type gives an
		    // empty string.
		    switch (LicenseType)
		    {
		        case LicenseType.Time:
		            return string.Format(CultureInfo.CurrentCulture, Resources.Hasp_LicenseType_Time, ExpirationDate.ToShortDateString());
		        case LicenseType.Perpetual:
		            return Resources.Hasp_LicenseType_Perpetual;
		    }

		    return string.Empty;
	    }

        private string CreateSentinelKeyLicenseTerms()
	    {
		    switch (LicenseType)
		    {
			    case LicenseType.Trial:
				    return string.Format(CultureInfo.CurrentCulture, Resources.Hasp_LicenseType_Trial, ExpirationDate.ToShortDateString());
			    case LicenseType.Time:
				    // For Time licenses, a HASP_HL key gets the subscription text and any other
				    // key gets the time text. Both are filled with the short expiration date in
				    // the current culture.
				    return string.Format(CultureInfo.CurrentCulture, Key.KeyCategory == ProtectionKeyCategory.HASP_HL ? Resources.Hasp_LicenseType_Subscription : Resources.Hasp_LicenseType_Time, ExpirationDate.ToShortDateString());
			    case LicenseType.Perpetual:
				    return Resources.Hasp_LicenseType_Perpetual;
			    case LicenseType.Detached:
				    // Detached licenses pass both the short date and the short time of expiry to
				    // the resource format.
				    return string.Format(CultureInfo.CurrentCulture, Resources.Hasp_LicenseType_Detached, ExpirationDate.ToShortDateString(), ExpirationDate.ToShortTimeString());
			    case LicenseType.Executions:
				    return Resources.Hasp_LicenseType_Executions;
			    default:
				    return string.Empty;
		    }
	    }

	    /// <summary>
	    /// A Seats value of -1 shows as an empty string, matching the no-limit meaning that
	    /// CompareTo gives it. For example, Seats 5 shows as "5".
	    /// </summary>
	    public string SeatsDescription => Seats != -1 ? Seats.ToString(CultureInfo.CurrentCulture) : string.Empty;



	    public bool Equals(FeatureKeyStatus other)
        {
            // Compares all nine properties. FeatureName uses the string == operator, which is
            // ordinal and case-sensitive.
            return
                    this.Key == other.Key &&
                    this.FeatureId == other.FeatureId &&
                    this.FeatureName == other.FeatureName &&
                    this.LicenseType == other.LicenseType &&
                    this.ExpirationDate == other.ExpirationDate &&
                    this.IsExpired == other.IsExpired &&
                    this.Seats == other.Seats &&
                    this.IsNetworkKey == other.IsNetworkKey &&
                    this.Usable == other.Usable;
        }

        public override bool Equals(object obj)
        {
            // A boxed FeatureKeyStatus compares by content; null or any other type returns false.
            if (obj is FeatureKeyStatus)
                return Equals((FeatureKeyStatus)obj);

            return false;
        }

        public override int GetHashCode()
        {
            // Combines the same nine properties by XOR, hashing a null FeatureName as empty.
            return 
                this.Key.GetHashCode() ^
                this.FeatureId.GetHashCode() ^
                (this.FeatureName ?? string.Empty).GetHashCode() ^
                this.LicenseType.GetHashCode() ^
                this.ExpirationDate.GetHashCode() ^
                this.IsExpired.GetHashCode() ^
                this.Seats.GetHashCode() ^
                this.IsNetworkKey.GetHashCode() ^
                this.Usable.GetHashCode();
        }

        public static bool operator ==(FeatureKeyStatus obj1, FeatureKeyStatus obj2)
        {
            return obj1.Equals(obj2);
        }

        public static bool operator !=(FeatureKeyStatus obj1, FeatureKeyStatus obj2)
        {
            return !(obj1 == obj2);
        }

        public int CompareTo(FeatureKeyStatus other)
        {
            // Equal statuses return 0 at once; otherwise the first criterion below that differs
            // decides the order.
            if (this == other)
                return 0;

            // A usable status ranks above an unusable one, whatever the remaining fields hold.
            if (Usable != other.Usable)
                return Usable ? 1 : -1;

            if (IsExpired != other.IsExpired)
                return IsExpired ? 1 : -1;

            // License types rank by the table in CompareLicenseType. For example, Trial against
            // Perpetual compares 1 with 5 and returns -1.
            if (LicenseType != other.LicenseType)
                return CompareLicenseType(LicenseType, other.LicenseType);

            // When the license types match, the later expiration date ranks higher.
            if (ExpirationDate != other.ExpirationDate)
                return ExpirationDate.CompareTo(other.ExpirationDate);

            // A network key ranks below a non-network one.
            if (IsNetworkKey != other.IsNetworkKey)
                return IsNetworkKey ? -1 : 1;

            // Seats break ties only between two network keys, with -1 ranking above any finite
            // count. For example, 10 against -1 returns -1, and 3 against 10 also returns -1.
            if (IsNetworkKey)
            {
                if (Seats == other.Seats)
                    return 0;

                if (Seats == -1)
                    return 1;  // 无并发上限认为优于具有并发上限的（因此大于）。

                if (other.Seats == -1)
                    return -1;

                return Seats.CompareTo(other.Seats);
            }
            

            // Non-network statuses still tied after the checks above rank the same, even if their
            // Key or FeatureName differ.
            return 0;
        }

        private static int CompareLicenseType(LicenseType first, LicenseType second)
        {
            // The table is rebuilt on each call. A LicenseType not listed here makes the indexer
            // throw KeyNotFoundException.
            var priorities = new Dictionary<LicenseType, int>
                {
                    {LicenseType.Unknown, 0},
                    {LicenseType.Trial, 1},
                    {LicenseType.Detached, 2},
                    {LicenseType.Executions, 3},
                    {LicenseType.Time, 4},
                    {LicenseType.Perpetual, 5},
                };

            return priorities[first].CompareTo(priorities[second]);
        }
    }
}
