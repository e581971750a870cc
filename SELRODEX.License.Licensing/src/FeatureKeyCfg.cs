/*
 * Holds one feature's key settings (feature id, key type, network server address, HASP key id,
 * persistence scope and the NLCC account fields) as observable properties whose setters raise a
 * change notification only when the value actually changes. CopyDataFrom goes through those
 * setters, so a bound view sees each changed field, while Clone writes the fields straight into a
 * fresh object without any notification. Equals, GetHashCode and the == and != operators all cover
 * the same ten instance fields, with some strings compared without regard to letter case, so a
 * copy or a clone compares equal to its source.
 */
using System;
using SELRODEX.MicroMvvm;


namespace SELRODEX.License.Licensing
{
    /// <summary>
    /// 特性-授权配置类。
    /// </summary>
    [Serializable]
    public class FeatureKeyCfg : ObservableObject, IEquatable<FeatureKeyCfg>, ICloneable
    {
        /// <summary>
        /// Static and shared by every instance, so it is not one of the fields that are copied,
        /// cloned, compared or hashed below.
        /// </summary>
        internal static readonly Version Version = new Version("0.9.2.0");// 兼容的最低版本：_AppFeatureKeyCfg.Version >= KeyCfg.Version


        private int _FeatureId;
        private ProtectionKeyType _KeyType;
        /// <summary>
        /// The string fields start empty rather than null, but the setters accept null, which is
        /// why GetHashCode still guards each string with ??.
        /// </summary>
        private string _NetworkKeyAddress = string.Empty;
        private string _HaspKeyId = string.Empty;
        /// <summary>
        /// New configurations default to the all-users scope unless a caller changes it.
        /// </summary>
        private UserScope _PersistenceScope = UserScope.AllUsers;

        private string _NlccAccountNameOrEmail=string.Empty;
        private string _NlccAccountPassword = string.Empty;
        private bool _NlccAccountForceLogin;
        private bool _NlccRememberAccount;
        private string _NlccServerUrl= string.Empty;


        /// <summary>
        /// 获取或设置许可保护特性的编码内容。
        /// </summary>
        public int FeatureId
        {
            get { return _FeatureId; }
            set
            {
                // Each setter compares first, so assigning the current value raises nothing. The
                // name passed to RaisePropertyChanged must match the public property name for
                // listeners to react.
                if (_FeatureId != value)
                {
                    _FeatureId = value;
                    RaisePropertyChanged("FeatureId");
                }
            }
        }

        /// <summary>
        /// 获取或设置保护密钥的类型。
        /// </summary>
        public ProtectionKeyType KeyType
        {
            get { return _KeyType; }
            set
            {
                if (_KeyType != value)
                {
                    _KeyType = value;
                    RaisePropertyChanged("KeyType");
                }
            }
        }


        /// <summary>
        /// 获取或设置使用网络并发密钥服务器时的地址。
        /// </summary>
        public string NetworkKeySrvAddress
        {
            get { return _NetworkKeyAddress; }
            set
            {
                // The != here is ordinal and case-sensitive, so a change of letter case alone
                // still notifies, even though Equals treats the two addresses as equal.
                if (_NetworkKeyAddress != value)
                {
                    _NetworkKeyAddress = value;
                    // The notification carries the public name NetworkKeySrvAddress, not the
                    // field's name, because listeners match on the property.
                    RaisePropertyChanged("NetworkKeySrvAddress");
                }
            }
        }

        /// <summary>
        /// 获取或设置配置文件的保存类型。
        /// </summary>
        public UserScope PersistenceScope
        {
            get { return _PersistenceScope; }
            set
            {
                if (_PersistenceScope != value)
                {
                    _PersistenceScope = value;
                    RaisePropertyChanged("PersistenceScope");
                }
            }
        }

        // HASP平台下使用的加密锁的ID

        /// <summary>
        /// 获取或设置加密锁的内置标识（默认通过本机查找）。
        /// </summary>
        public string HaspKeyId
        {
            get { return _HaspKeyId; }
            set
            {
                if (_HaspKeyId != value)
                {
                    _HaspKeyId = value;
                    RaisePropertyChanged("HaspKeyId");
                }
            }
        }


        // NLCC平台下使用的账号信息

        /// <summary>
        /// 获取或设置NLCC账号的名称或邮箱。
        /// </summary>
        public string NlccAccountNameOrEmail
        {
            get { return _NlccAccountNameOrEmail; }
            set
            {
                if (_NlccAccountNameOrEmail != value)
                {
                    _NlccAccountNameOrEmail = value;
                    RaisePropertyChanged("NlccAccountNameOrEmail");
                }
            }
        }

        /// <summary>
        /// This is the NLCC account password. Equals compares it ordinally, so two configurations
        /// whose passwords differ only in letter case are unequal.
        /// </summary>
        public string NlccAccountPassword
        {
            get { return _NlccAccountPassword; }
            set
            {
                if (_NlccAccountPassword != value)
                {
                    _NlccAccountPassword = value;
                    RaisePropertyChanged("NlccAccountPassword");
                }
            }
        }

        public bool NlccAccountForceLogin
        {
            get { return _NlccAccountForceLogin; }
            set
            {
                if (_NlccAccountForceLogin != value)
                {
                    _NlccAccountForceLogin = value;
                    RaisePropertyChanged("NlccAccountForceLogin");
                }
            }
        }

        public bool NlccRememberAccount
        {
            get { return _NlccRememberAccount; }
            set
            {
                if (_NlccRememberAccount != value)
                {
                    _NlccRememberAccount = value;
                    RaisePropertyChanged("NlccRememberAccount");
                }
            }
        }

        /// <summary>
        /// The server URL is compared without regard to letter case in Equals, so URLs differing
        /// only in case still count as equal.
        /// </summary>
        public string NlccServerUrl
        {
            get { return _NlccServerUrl; }
            set
            {
                if (_NlccServerUrl != value)
                {
                    _NlccServerUrl = value;
                    RaisePropertyChanged("NlccServerUrl");
                }
            }
        }

        /// <summary>
        /// 从指定的配置复制全部数据。
        /// </summary>
        /// <param name="other">数据来源的配置。</param>
        public void CopyDataFrom(FeatureKeyCfg other)
        {
            // Each assignment goes through the public setter, so this instance raises
            // PropertyChanged once for each field whose value differs and none for equal ones.
            // other must not be null, since its members are read directly.
            this.FeatureId = other.FeatureId;
            this.KeyType = other.KeyType;
            this.NetworkKeySrvAddress = other.NetworkKeySrvAddress;
            this.HaspKeyId = other.HaspKeyId;
            this.PersistenceScope = other.PersistenceScope;

            this.NlccAccountForceLogin = other.NlccAccountForceLogin;
            this.NlccAccountNameOrEmail = other.NlccAccountNameOrEmail;
            this.NlccAccountPassword = other.NlccAccountPassword;
            this.NlccRememberAccount = other.NlccRememberAccount;
            this.NlccServerUrl = other.NlccServerUrl;
        }

        /// <summary>
        /// 深度克隆对象。
        /// </summary>
        /// <returns>克隆的对象。</returns>
        public object Clone()
        {
            // Fields are set directly in the initializer, so the clone raises no notifications and
            // starts with no handlers subscribed. Strings are immutable, so sharing their
            // references is as good as copying them.
            var clone = new FeatureKeyCfg
            {
                _FeatureId = this._FeatureId,
                _KeyType = this._KeyType,
                _NetworkKeyAddress = this._NetworkKeyAddress,
                _HaspKeyId = this._HaspKeyId,
                _PersistenceScope = this._PersistenceScope,

                _NlccAccountNameOrEmail = this._NlccAccountNameOrEmail,
                _NlccAccountPassword = this._NlccAccountPassword,
                _NlccAccountForceLogin = this._NlccAccountForceLogin,
                _NlccRememberAccount = this._NlccRememberAccount,
                _NlccServerUrl = this._NlccServerUrl
            };

            return clone;
        }
        #region IEquatable<MyObservableCfg> Members

        public bool Equals(FeatureKeyCfg other)
        {
            // other == null goes through the overloaded operator, which for a null argument
            // returns via object.Equals without calling back into this method.
            if(other == null)
                return false;
            // The address, account name and server URL ignore letter case; the HASP key id and the
            // password do not. For example, addresses "Server1" and "server1" are equal, while key
            // ids "A1" and "a1" are not.
            return
                this._FeatureId == other._FeatureId &&
                this._KeyType == other._KeyType &&
                string.Equals(this._NetworkKeyAddress, other._NetworkKeyAddress, StringComparison.OrdinalIgnoreCase) &&
                this._HaspKeyId == other._HaspKeyId &&
                this._PersistenceScope == other._PersistenceScope &&

                string.Equals(this._NlccAccountNameOrEmail, other._NlccAccountNameOrEmail, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(this._NlccAccountPassword, other._NlccAccountPassword, StringComparison.Ordinal) && // 密码大小敏感
                this._NlccAccountForceLogin == other._NlccAccountForceLogin &&
                this._NlccRememberAccount == other._NlccRememberAccount &&
                string.Equals(this._NlccServerUrl, other._NlccServerUrl, StringComparison.OrdinalIgnoreCase);
        }

        #endregion IEquatable<MyObservableCfg> Members


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Any object that is not a FeatureKeyCfg yields null from the as cast and so returns
            // false.
            var other = obj as FeatureKeyCfg;
            return other != null && Equals(other);
        }

        public override int GetHashCode()
        {
            // XORs the hashes of the same ten fields that Equals compares, hashing a null string
            // as empty so a null field does not throw.
            return
                this._FeatureId.GetHashCode() ^
                this._KeyType.GetHashCode() ^
                (this._NetworkKeyAddress ?? string.Empty).GetHashCode() ^
                (this._HaspKeyId ?? string.Empty).GetHashCode() ^
                this._PersistenceScope.GetHashCode() ^
                (this._NlccAccountNameOrEmail ?? string.Empty).GetHashCode() ^
                (this._NlccAccountPassword ?? string.Empty).GetHashCode() ^
                this._NlccAccountForceLogin.GetHashCode() ^
                this._NlccRememberAccount.GetHashCode() ^
                (this._NlccServerUrl ?? string.Empty).GetHashCode();
        }


        public static bool operator ==(FeatureKeyCfg obj1, FeatureKeyCfg obj2)
        {
            // ReferenceEquals avoids re-entering this operator. When either side is null,
            // object.Equals returns true only if both sides are null.
            if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
                return Equals(obj1, obj2); // 两个任意一个为Null，则等同于引用比较。
            return obj1.Equals(obj2);
        }

        /// <summary>
        /// This mirrors == branch for branch, so a != b is always the negation of a == b.
        /// </summary>
        public static bool operator !=(FeatureKeyCfg obj1, FeatureKeyCfg obj2)
        {
            if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
                return !Equals(obj1, obj2); // 两个任意一个为Null，则等同于引用比较。


            return !obj1.Equals(obj2);
        }

    }
}
