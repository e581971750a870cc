/*
 * Manages a protected feature's license through a replaceable core: an NLCC account core when the
 * key configuration names an NLCC account key, otherwise a Sentinel key core built with the vendor
 * code. ConnectToLicense creates or reuses that core, forwards the core's query-error event to
 * this object and copies its last good status. QueryStatus then delegates to the core and keeps
 * the last non-null result. DisconnectToLicense unhooks the event and tears the core down, and
 * Dispose also tears it down.
 */
using SELRODEX.License.Licensing.LicenseManagement.Internal;
using SELRODEX.License.Licensing.HaspWrapper;


namespace SELRODEX.License.Licensing
{
    /// <summary>
    /// 对指定特性实施受许可证保护的管理器。
    /// </summary>
	public class FeatureLicense : FeatureLicenseBase
	{
		#region Constructor

        /// <summary>
        /// 初始化 <see cref="FeatureLicense"/> 类的新实例。
        /// </summary>
        /// <param name="protectedFeature">受此类型的许可证管理机制保护的特性。</param>
        /// <param name="vendorCode">供应商码。</param>
        public FeatureLicense(Feature protectedFeature, string vendorCode)
        {
            this.ProtectedFeature = protectedFeature;
            _VendorCode = vendorCode;

            // The starting configuration carries the feature id with an Unknown key type, so
            // connecting builds a Sentinel key core until KeyType is set to the NLCC account key.
            this.KeyConfig = new FeatureKeyCfg {FeatureId = this.ProtectedFeature.Id, KeyType = ProtectionKeyType.Unknown, PersistenceScope = UserScope.AllUsers};

        }


        /// <summary>
        /// 初始化 <see cref="FeatureLicense"/> 类的新实例。
        /// </summary>
        /// <param name="vendorCode">供应商码。</param>
        /// <param name="featureId">特性编码。</param>
        /// <param name="featureDescription">特性描述。</param>
        /// <param name="developMemo">特性备忘（研发人员使用）。</param>
        public FeatureLicense(string vendorCode, int featureId, string featureDescription, string developMemo = "")
        : this(new Feature {Id = featureId, Description = featureDescription, DevelopMemo = developMemo}, vendorCode)
        {
        }

		#endregion Constructor
		
		#region Fields/Properties

	    /// <summary>
	    /// This is null until ConnectToLicense runs, and null again after DestroyCore.
	    /// </summary>
	    private IFeatureLicense _LicenseCore;

	    private readonly string _VendorCode;
		#endregion Fields/Properties

		#region Methods

        /// <summary>
        /// 初始化与服务器的连接。
        /// </summary>
        public override void ConnectToLicense()
        {
            // Rebuilding is skipped only for an NLCC account key whose NLCC core is already in
            // place. In every other case, including an already connected Sentinel core, the core
            // is replaced on each call.
            if (Need2CreateCore())
            {
                // Disconnecting first unhooks and disposes any old core before its replacement is
                // created.
                DisconnectToLicense();

                CreateCore();

                _LicenseCore.QueryStatusErrorOccured += OnQueryStatusErrorOccured;
            }


            // A reused NLCC core keeps the subscription it got when it was created, so the handler
            // is added only once per core.
            _LicenseCore.ConnectToLicense();

            LastSuccessStatus = _LicenseCore.LastSuccessStatus;
        }


        /// <summary>
        /// 释放与服务器的连接。
        /// </summary>
        public override void DisconnectToLicense()
        {
            if(_LicenseCore != null)
                _LicenseCore.QueryStatusErrorOccured -= OnQueryStatusErrorOccured;

            DestroyCore();
        }


        /// <summary>
        /// 查询被保护的特性的授权管理状态。
        /// </summary>
        /// <param name="allowRaiseQueryStatusErrorOccured">是否允许引发查询状态出错的事件。</param>
        /// <returns>如果成功，则返回被保护特性的许可状态，否则返回空。</returns>
        public override FeatureKeyStatus? QueryStatus(bool allowRaiseQueryStatusErrorOccured = true)
        {
            // Relies on ConnectToLicense having created the core. A null result leaves
            // LastSuccessStatus as it was.
            var result = _LicenseCore.QueryStatus(allowRaiseQueryStatusErrorOccured);
            

            if(result != null)
                LastSuccessStatus = result;


            return result;
        }

		#endregion Methods

        protected override void Dispose(bool disposing)
        {
            if(IsDisposed)
                return;

            // Only explicit disposal tears down the core; the finalizer path leaves it alone and
            // goes straight to the base.
            if (disposing)
            {
                DestroyCore();
            }

            base.Dispose(disposing);
        }

        private void CreateCore()
        {
            if (KeyConfig.KeyType == ProtectionKeyType.NlccAccountKey)
            {
                _LicenseCore = new FeatureLicenseNlccAccountKey
                {
                    ProtectedFeature = ProtectedFeature
                };
            }
            else
            {
                _LicenseCore = new FeatureLicenseSentinelKey(ProtectedFeature, _VendorCode);
            }

            // The core receives this object's KeyConfig reference rather than a copy, so both work
            // on the same configuration object.
            _LicenseCore.KeyConfig = KeyConfig;
        }

        private bool Need2CreateCore()
        {
            bool need2CreateCore = true;
            if (KeyConfig.KeyType == ProtectionKeyType.NlccAccountKey)
            {
                if (_LicenseCore is FeatureLicenseNlccAccountKey)
                {
                    need2CreateCore = false;
                }
            }

            return need2CreateCore;
        }

        private void DestroyCore()
        {
            if (_LicenseCore != null)
            {
                _LicenseCore.DisconnectToLicense();
                _LicenseCore.Dispose();
                _LicenseCore = null;
            }
        }
    }
}
