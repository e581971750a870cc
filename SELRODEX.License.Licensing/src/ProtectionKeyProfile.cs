/*
 * Describes one protection key as read from a HASP query, with setters limited to this assembly,
 * and gives it value equality over all five properties.
 */
namespace SELRODEX.License.Licensing
{
    public struct ProtectionKeyProfile : System.IEquatable<ProtectionKeyProfile>
    {
        public string KeyId { get; internal set; }

        public ProtectionKeyCategory KeyCategory { get; internal set; }

        public bool Detachable { get; internal set; }

        public bool IsDetached { get; internal set; }

        public string KeyHostName { get; internal set; }

        public bool Equals(ProtectionKeyProfile other)
        {
            // Host names compare ordinally ignoring case, and a null host equals only another
            // null; the other four fields must match exactly.
            return KeyId == other.KeyId
                && KeyCategory == other.KeyCategory
                && Detachable == other.Detachable
                && IsDetached == other.IsDetached
                && string.Compare(KeyHostName, other.KeyHostName, System.StringComparison.OrdinalIgnoreCase) == 0;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ProtectionKeyProfile))
            {
                return false;
            }

            return Equals((ProtectionKeyProfile)obj);
        }

        public override int GetHashCode()
        {
            // Null strings hash as empty, so a default-constructed profile can be hashed without
            // throwing.
            return (KeyId ?? string.Empty).GetHashCode()
                ^ KeyCategory.GetHashCode()
                ^ Detachable.GetHashCode()
                ^ IsDetached.GetHashCode()
                ^ (KeyHostName ?? string.Empty).GetHashCode();
        }

        public static bool operator ==(ProtectionKeyProfile obj1, ProtectionKeyProfile obj2)
        {
            return obj1.Equals(obj2);
        }

        public static bool operator !=(ProtectionKeyProfile obj1, ProtectionKeyProfile obj2)
        {
            return !(obj1 == obj2);
        }
    }
}
