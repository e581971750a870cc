/*
 * Holds one license session as plain settable properties: identifiers, descriptions and
 * workstation details as strings, plus a disconnect flag. Equality is by value.
 * Equals(WorkstationSession) compares the properties, and Equals(object) and both operators route
 * to it. GetHashCode folds the property hashes together so instances can serve as keys or set
 * members.
 */
using System;
using System.Collections.Concurrent;
using SafeNet.Sentinel;
using SELRODEX.License.Admin.Internal;
namespace SELRODEX.License.Admin
{
    public class WorkstationSession: IEquatable<WorkstationSession>
    {
        public string SessionId { set; get; }

        #region Features key
        public string VendorId { set; get; }
        public string HaspId { set; get; }
        #endregion

        #region Protection key
        public string ProductId { set; get; }
        public string ProductDescription { set; get; }
        #endregion
        #region License info
        public string FeatureId { set; get; }
        public string FeatureDescription { set; get; }
        #endregion

        #region Workstation info
        public string WorkstationLocation { set; get; }
        public string WorkstationMachineName { set; get; }
        public string WorkstationLicenseUsingProcessId { set; get; }  
        public string WorkstationUsername { set; get; }
        public string WorkstationLoginTime { set; get; }
        public string WorkstationRemainingTime { set; get; }
        #endregion

        public bool CanbeDisconnect { set; get; }

        #region Equals and operator== and ToString
        /// <summary>
        /// The `other == null` test goes to the overloaded operator, which takes its null branch
        /// and does not recurse. After the same-reference shortcut, all fourteen properties must
        /// match. String == is ordinal and case-sensitive, so "PC1" and "pc1" differ, and a null
        /// property equals only another null.
        /// </summary>
        public bool Equals(WorkstationSession other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return
                SessionId == other.SessionId
                && VendorId == other.VendorId
                && HaspId == other.HaspId
                && ProductId == other.ProductId
                && ProductDescription == other.ProductDescription
                && FeatureId == other.FeatureId
                && FeatureDescription == other.FeatureDescription
                && WorkstationLocation == other.WorkstationLocation
                && WorkstationMachineName == other.WorkstationMachineName
                && WorkstationLicenseUsingProcessId == other.WorkstationLicenseUsingProcessId
                && WorkstationLoginTime == other.WorkstationLoginTime
                && WorkstationRemainingTime == other.WorkstationRemainingTime
                && WorkstationUsername == other.WorkstationUsername
                && CanbeDisconnect == other.CanbeDisconnect
                ;
        }

        /// <summary>
        /// `as` yields null for any other type, so comparing with a non-session object returns
        /// false instead of throwing.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            WorkstationSession lResult = obj as WorkstationSession;
            if (lResult == null)
            {
                return false;
            }
            return Equals(lResult);
        }

        /// <summary>
        /// A null property hashes as an empty string, so unset properties never throw. XOR ignores
        /// order, so swapping two values between properties leaves the hash unchanged.
        /// </summary>
        public override int GetHashCode()
        {
            return (SessionId ?? string.Empty).GetHashCode()
                   ^ (VendorId ?? string.Empty).GetHashCode()
                   ^ (VendorId ?? string.Empty).GetHashCode()
                   ^ (ProductId ?? string.Empty).GetHashCode()
                   ^ (ProductDescription ?? string.Empty).GetHashCode()
                   ^ (FeatureId ?? string.Empty).GetHashCode()
                   ^ (FeatureDescription ?? string.Empty).GetHashCode()
                   ^ (WorkstationLocation ?? string.Empty).GetHashCode()
                   ^ (WorkstationMachineName ?? string.Empty).GetHashCode()
                   ^ (WorkstationLicenseUsingProcessId ?? string.Empty).GetHashCode()
                   ^ (WorkstationLoginTime ?? string.Empty).GetHashCode()
                   ^ (WorkstationRemainingTime ?? string.Empty).GetHashCode()
                   ^ (WorkstationUsername ?? string.Empty).GetHashCode()
                   ^ CanbeDisconnect.GetHashCode()
                   ;
        }

        /// <summary>
        /// When either side is null, object.Equals returns true only if both are null.
        /// ReferenceEquals is used here because `obj1 == null` would call this operator again.
        /// </summary>
        public static bool operator ==(WorkstationSession obj1, WorkstationSession obj2)
        {
            if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
            {
                return object.Equals(obj1, obj2);
            }

            return obj1.Equals(obj2);
        }

        /// <summary>
        /// Mirrors operator ==, so a != b is always the negation of a == b, including the null
        /// cases.
        /// </summary>
        public static bool operator !=(WorkstationSession obj1, WorkstationSession obj2)
        {
            if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
            {
                return !object.Equals(obj1, obj2);
            }

            return !obj1.Equals(obj2);
        }
        # endregion
    }
}
