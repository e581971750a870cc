/*
 * Turns the XML text returned by a HASP key query into a flat list of per-feature status records,
 * one for each feature element under each hasp element of the root. ParseToKeyStatus reads the
 * key-level attributes once into a ProtectionKeyProfile. For each feature it combines that profile
 * with the feature's own attributes, using the private helpers to map seat counts and type strings
 * and to compute an expiration date. The license type is refined in steps: detached keys override
 * the reported type, trials longer than the trial window become time licenses, and perpetual
 * features get the largest possible date.
 */
namespace SELRODEX.License.Licensing.HaspWrapper
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using SELRODEX.License.Licensing.XmlNodeExtension;

    static internal class HaspOutputXmlParser
    {
        const int TrailLicenseDays = 31;        // This value is hardcoded when generate trial license
        /// <summary>
        /// Trial window in seconds: 31 * 24 * 3600 = 2,678,400; a trial feature whose total_time
        /// exceeds this is reclassified as Time.
        /// </summary>
        const long TrailLicenseDurationSeconds = TrailLicenseDays * 24 * 3600L;    

        /// <summary>
        /// Parse xml output to a live feature key status
        /// </summary>
        /// <param name="xml">Xml is outputed by HASP API FilterQuery with </param>
        /// <returns>Collection of live feature key status</returns>
        internal static List<FeatureKeyStatus> ParseToKeyStatus(string xml)
        {
            var result = new List<FeatureKeyStatus>();
            // Any exception while loading or reading the XML ends parsing and returns whatever
            // records were added before it, so malformed input gives an empty or partial list
            // instead of propagating.
            try
            {
                var xmlDoc = new XmlDocument();
                // Clearing the resolver stops the document from resolving external entities or
                // DTDs referenced by the input.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xml);

                var root = xmlDoc.DocumentElement;
                if (root != null)
                {
                    // Only direct children of the root named hasp are read; each one is a single
                    // protection key.
                    var nodes = root.SelectNodes("hasp");
                    if (nodes != null)
                    {
                        foreach (XmlElement node in nodes)
                        {
                            // key
                            var key = new ProtectionKeyProfile();
                            // Defaults are set before each lookup; the flags below become true
                            // only when the attribute reads exactly "true", case included.
                            var id = string.Empty;
                            var type = string.Empty;
                            var detachable = string.Empty;
                            var attached = string.Empty;
                            var recipient = string.Empty;
                            node.TryGetAttributeValue("id", ref id);
                            node.TryGetAttributeValue("type", ref type);
                            node.TryGetAttributeValue("detachable", ref detachable);
                            node.TryGetAttributeValue("attached", ref attached);
                            node.TryGetAttributeValue("recipient", ref recipient);

                            key.KeyId = id; 
                            key.KeyCategory = ParseHaspType(type);
                            key.Detachable = (detachable == "true");
                            // A key counts as detached only when it is both attached and marked as
                            // recipient; this flag later forces every feature on the key to
                            // LicenseType.Detached.
                            key.IsDetached = (attached == "true") && (recipient == "true");
                            
                            // The host name is set only when a license_manager child exists;
                            // otherwise KeyHostName keeps the struct's default.
                            var license_manager = node.SelectSingleNode("license_manager");
                            if (license_manager != null)
                            {
                                string hostname;
                                license_manager.TryGetAttributeValue("hostname", out hostname);
                                key.KeyHostName = hostname;
                            }

                            // features
                            var featureNodes = node.SelectNodes("feature");
                            if (featureNodes != null)
                            {
                                foreach (XmlElement featureNode in featureNodes)
                                {
                                    // Every feature record of this hasp element gets the same key
                                    // profile filled in above.
                                    var keyStatus = new FeatureKeyStatus {Key = key};
                                    
                                    var featureId = 0;
                                    featureNode.TryGetAttributeValue("id", ref featureId);
                                    keyStatus.FeatureId = featureId;
                                    
                                    var featureName = string.Empty;
                                    featureNode.TryGetAttributeValue("name", ref featureName);
                                    keyStatus.FeatureName = featureName;
                                    
                                    var export = string.Empty;
                                    featureNode.TryGetAttributeValue("export", ref export);
                                    // This is a substring test, so any export value containing
                                    // network marks the feature as a network key.
                                    keyStatus.IsNetworkKey =  export.Contains("network");
                                    
                                    var seats = string.Empty;
                                    featureNode.TryGetAttributeValue("seats", ref seats);
                                    keyStatus.Seats = ParseSeats(seats);
                                    
                                    var license_type = string.Empty;
                                    featureNode.TryGetAttributeValue("license_type", ref license_type);
                                    // For detached keys the Detached type wins over whatever
                                    // license_type the feature reports.
                                    keyStatus.LicenseType = key.IsDetached
                                        ? LicenseType.Detached
                                        : ParseLicenseType(license_type);

                                    if (keyStatus.LicenseType == LicenseType.Trial)
                                    {
                                        var totalTime = string.Empty;
                                        featureNode.TryGetAttributeValue("total_time", ref totalTime);
                                        long duration;
                                        // If total_time does not parse as a number, a trial stays
                                        // Trial. For example, a total_time of 2678400 stays Trial,
                                        // while 2678401 becomes Time.
                                        if (long.TryParse(totalTime, out duration))
                                        {
                                            // If duration > 31 days * 24 hours * 3600 seconds, it's a time license
                                            if (duration > TrailLicenseDurationSeconds)
                                            {
                                                keyStatus.LicenseType = LicenseType.Time;
                                            }
                                        }
                                    }

                                    // Perpetual features get DateTime.MaxValue; Trial, Time,
                                    // Executions, Detached and Unknown all go through
                                    // FindExpirationDate.
                                    if (keyStatus.LicenseType == LicenseType.Perpetual)
                                    {
                                        keyStatus.ExpirationDate = DateTime.MaxValue;
                                    }
                                    else
                                    {
                                        keyStatus.ExpirationDate = FindExpirationDate(featureNode);
                                    }
                                    
                                    var usable = string.Empty;
                                    featureNode.TryGetAttributeValue("usable", ref usable);
                                    keyStatus.Usable = (usable == "true");

                                    var expired = string.Empty;
                                    featureNode.TryGetAttributeValue("expired", ref expired);
                                    keyStatus.IsExpired = (expired == "true");
                                    
                                    result.Add(keyStatus);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// "unlimited" maps to -1; otherwise the text is parsed, and because int.TryParse yields 0
        /// on failure, "5" gives 5 while an empty or non-numeric value gives 0.
        /// </summary>
        private static int ParseSeats(string seats)
        {
            int result;
            switch (seats)
            {
                case "unlimited":
                    result = -1;
                    break;

                default:
                    int.TryParse(seats, out result);
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Only HASP-SL and HASP-HL are recognised, matched case-sensitively; anything else,
        /// including an empty type, is Unknown.
        /// </summary>
        private static ProtectionKeyCategory ParseHaspType(string keyType)
        {
            switch (keyType)
            {
                case "HASP-SL":
                    return ProtectionKeyCategory.HASP_SL;
                   
                case "HASP-HL":
                    return ProtectionKeyCategory.HASP_HL;

                default:
                    return ProtectionKeyCategory.Unknown;
            }
        }

        /// <summary>
        /// Maps the feature's license_type text, with expiration mapping to Time; any unrecognised
        /// value gives Unknown.
        /// </summary>
        private static LicenseType ParseLicenseType(string licenseType)
        {
            switch (licenseType)
            {
                case "perpetual":
                    return LicenseType.Perpetual;

                case "trial":
                    return LicenseType.Trial;

                case "expiration":
                    return LicenseType.Time;

                case "executions":
                    return LicenseType.Executions;
            }

            return LicenseType.Unknown;
        }

        /// <summary>
        /// Prefers time_start plus total_time, both in seconds, with time_start counted from the
        /// Unix epoch, or taken as the current time when it reads uninitialized. Example:
        /// time_start 0 and total_time 86400 give one day after the epoch, shifted to local time.
        /// If that pair cannot be parsed, it falls back to exp_date, also in seconds since the
        /// epoch. If that fails too, DateTime.MinValue is returned.
        /// </summary>
        private static DateTime FindExpirationDate(XmlElement xml)
        {
            var result = DateTime.MinValue;
            var startDateStr = string.Empty;
            xml.TryGetAttributeValue("time_start", ref startDateStr);
            var totalSecondsStr = string.Empty;
            xml.TryGetAttributeValue("total_time", ref totalSecondsStr);
            var expDeadlineStr = string.Empty;
            xml.TryGetAttributeValue("exp_date", ref expDeadlineStr);
            
            long startDataSeconds = 0;
            long totalSeconds = 0;
            long expDeadlineSeconds = 0;
            if (long.TryParse(totalSecondsStr, out totalSeconds)
                && (startDateStr == "uninitialized" || long.TryParse(startDateStr, out startDataSeconds)))
            {
                var startDateTimeUtc = startDateStr == "uninitialized" ? DateTime.Now : new DateTime(1970, 1, 1).AddSeconds(startDataSeconds);
                var startDateTimeLocal = startDateTimeUtc.ToLocalTime();
                result = startDateTimeLocal.Add(TimeSpan.FromSeconds(totalSeconds));
            }
            else if (long.TryParse(expDeadlineStr, out expDeadlineSeconds))
            {
                // ToLocalTime treats the unspecified-kind epoch value as UTC, so the stored
                // seconds are read as UTC before conversion.
                result = (new DateTime(1970,1,1)).Add(TimeSpan.FromSeconds(expDeadlineSeconds)).ToLocalTime();
            }

            return result;
        }
    }
}
