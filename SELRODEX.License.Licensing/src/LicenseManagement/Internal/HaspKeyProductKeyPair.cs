/*
 * Holds a HASP key id paired with a product key, and notifies about product key changes through
 * the ObservableObject base. The key id is fixed at construction. The product key can be
 * reassigned, and it raises a ProductKey change only when its trimmed value differs ignoring case.
 * Equality, hashing and the == and != operators compare both stored strings exactly, case
 * included.
 */
namespace SELRODEX.License.Licensing.LicenseManagement.Internal
{
    using System;
    using System.Globalization;

    using SELRODEX.MicroMvvm;

    /// <summary>
    ///     Class represents an abstraction on a pair of 'Hasp Key Id as well as Product Key that is hard-coded in this
    ///     pair'
    /// </summary>
    internal class HaspKeyProductKeyPair : ObservableObject, IEquatable<HaspKeyProductKeyPair>, ICloneable
    {
        private readonly string m_HaspKeyId = string.Empty;

        private string m_ProductKey = string.Empty;

        public HaspKeyProductKeyPair(string haspKeyId, string productKey)
        {
            // Both values must contain non-whitespace text; they are stored trimmed, so " AB12 "
            // is kept as "AB12".
            if (string.IsNullOrWhiteSpace(haspKeyId))
            {
                throw new ArgumentOutOfRangeException("haspKeyId", "haspKeyId shall not be null or empty");
            }

            if (string.IsNullOrWhiteSpace(productKey))
            {
                throw new ArgumentOutOfRangeException("productKey", "productKey shall not be null or empty");
            }

            m_HaspKeyId = haspKeyId.Trim();
            m_ProductKey = productKey.Trim();
        }

        #region Public properties

        /// <summary>
        ///     Gets or sets product key value in this pair of Hasp Key Id and Product Key
        /// </summary>
        public string ProductKey
        {
            get
            {
                return m_ProductKey;
            }

            set
            {
                var realValue = (value ?? string.Empty).Trim();
                // The comparison ignores case, so changing "ab12" to "AB12" neither stores the new
                // text nor raises a notification, while Equals would treat those two values as
                // different.
                var changed = string.Compare(realValue, m_ProductKey, true, CultureInfo.InvariantCulture) != 0;
                if (changed)
                {
                    m_ProductKey = realValue;
                    RaisePropertyChanged("ProductKey");
                }
            }
        }

        /// <summary>
        ///     Gets the identity of Hasp Key
        /// </summary>
        public string HaspKeyId
        {
            get
            {
                return m_HaspKeyId;
            }
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // The clone is built through the constructor, so it goes through the same validation
            // and trimming.
            var clone = new HaspKeyProductKeyPair(HaspKeyId, ProductKey);
            return clone;
        }

        #endregion

        #region IEquatable<HaspKeyProductKeyPair> Members

        public bool Equals(HaspKeyProductKeyPair other)
        {
            // This uses the overloaded == operator, which returns false for a null other without
            // recursing back into Equals.
            if (other == default(HaspKeyProductKeyPair))
            {
                return false;
            }

            if (m_HaspKeyId == other.m_HaspKeyId && m_ProductKey == other.m_ProductKey)
            {
                return true;
            }

            return false;
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var other = obj as HaspKeyProductKeyPair;
            if (other == default(HaspKeyProductKeyPair))
            {
                return false;
            }

            return Equals(other);
        }

        public override int GetHashCode()
        {
            // XOR of the two strings' hashes, matching the case-sensitive comparison in Equals.
            return m_HaspKeyId.GetHashCode() ^ m_ProductKey.GetHashCode();
        }

        public static bool operator ==(HaspKeyProductKeyPair obj1, HaspKeyProductKeyPair obj2)
        {
            // When either side is null, the static object.Equals gives true only if both are null,
            // which avoids calling an instance method on null.
            if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
            {
                return Equals(obj1, obj2);
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(HaspKeyProductKeyPair obj1, HaspKeyProductKeyPair obj2)
        {
            if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
            {
                return !Equals(obj1, obj2);
            }

            return !obj1.Equals(obj2);
        }
    }
}
