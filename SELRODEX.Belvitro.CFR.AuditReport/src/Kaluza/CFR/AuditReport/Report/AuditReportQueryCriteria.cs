/*
 * Holds the user and time filters of an audit query and turns them into the display texts that the
 * report puts in its user and time-range parameters.
 */
namespace SELRODEX.Kaluza.CFR.AuditReport.Report {
    using System;
    using SELRODEX.Kaluza.CFR.AuditReport.Properties;

    public class AuditReportQueryCriteria {
        public string Username { get; set; }

        public string UserFullName { get; set; }

        public string RecordFilter { get; set; }

        public DateTime? StartTimestamp { get; set; }

        public DateTime? EndTimestamp { get; set; } 

        public string UserDescription {
            get {
                // A blank or whitespace username means all users, even when a full name is set.
                if (string.IsNullOrWhiteSpace(Username)) {
                    return Resources.AuditReport_QueryCriteria_AllUsers;
                } else {
                    // With a username but no full name, the unspecified text is passed as the
                    // second format argument.
                    string fullName = string.IsNullOrWhiteSpace(UserFullName) ? Resources.AuditReport_Common_Unspecified : UserFullName;
                    return string.Format(Resources.AuditReport_QueryCriteria_UserDescription2Args, Username, fullName);
                }
            }
        }

        public string TimeRangeDescription {
            get {
                // Only when both bounds are missing is the all-time text returned; a single
                // missing bound shows the unspecified text on its side of the dash.
                if (StartTimestamp == null && EndTimestamp == null) {
                    return Resources.AuditReport_QueryCriteria_AllTimeRange;
                }

                string start = StartTimestamp == null ? Resources.AuditReport_Common_Unspecified : StartTimestamp.Value.ToString("yyyy-MM-dd HH:mm:ss");
                string end = EndTimestamp == null ? Resources.AuditReport_Common_Unspecified : EndTimestamp.Value.ToString("yyyy-MM-dd HH:mm:ss");
                return string.Format("{0} - {1}", start, end);
            }
        }
    }
}
