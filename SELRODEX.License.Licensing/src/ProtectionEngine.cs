/*
 * Wraps the Aladdin HASP API for one protected feature. Static methods query installed keys, read
 * the host fingerprint or apply updates through Hasp.GetInfo and Hasp.Update, choosing a scope XML
 * string for local software keys, local hardware keys, any local key or a remote license manager.
 * An instance binds a Hasp object to the feature id and vendor code, logs in through one of
 * several scopes, then reads session info and turns it into FeatureKeyStatus lists through
 * HaspOutputXmlParser. QureyFeatureStatus returns nothing unless a login has succeeded, and
 * Dispose logs out before releasing the Hasp object.
 */
using System;
using System.Collections.Generic;
using Aladdin.HASP;
using SELRODEX.License.Licensing.HaspWrapper;
using SystemLicense= SELRODEX.License.NlccClient;


namespace SELRODEX.License.Licensing
{
    public class ProtectionEngine : IDisposable
    {
        /// <summary>
        /// Scope strings are XML. Those containing {0} are filled with string.Format, so a key id
        /// or host name is inserted verbatim.
        /// </summary>
        private const string ScopeXml_General_UselocalLM = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?> <haspscope>    <license_manager hostname =\"localhost\" /> </haspscope>";

        private const string ScopeXml_Detached_UselocalLM = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><haspscope>    <hasp type=\"HASP-SL-AdminMode\" >        <license_manager hostname=\"localhost\" />    </hasp></haspscope>";

        private const string ScopeXml_HardwareKey_UselocalLM = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><haspscope>    <hasp type=\"HASP-HL\" >        <license_manager hostname=\"localhost\" />    </hasp></haspscope>";

        private const string ScopeXml_SpecifiedKeyId_UselocalLM = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><haspscope>    <hasp id=\"{0}\" /></haspscope>";

        private const string ScopeXml_UseremoteLM = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><haspscope>    <license_manager hostname=\"{0}\" /></haspscope>";

        private const string ScopeXml_Default_DummyLocal = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><haspscope>    <license_manager hostname=\"~localhost\" /></haspscope>";

        private const string FormaterXml_HostFingerprint = "<haspformat format=\"host_fingerprint\"/>";

        private const string FormaterXml_ContextOrUpdateinfo = "<haspformat format=\"updateinfo\"/>";

        /// <summary>
        /// This format asks for each key's manager host name, id, type and detach state, plus
        /// per-feature attributes. Its output is what HaspOutputXmlParser.ParseToKeyStatus reads.
        /// </summary>
        private const string FormaterXml_LmLocated = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><haspformat root=\"hasp_info\">    <hasp> \t\t   <license_manager>             <attribute name=\"hostname\"/>        </license_manager>        <attribute name=\"id\" />        <attribute name=\"type\" />        <attribute name=\"detachable\" />        <attribute name=\"attached\" />        <attribute name=\"recipient\" />        <feature>            <attribute name=\"id\" />            <attribute name=\"name\" />            <attribute name=\"concurrency\"/>            <attribute name=\"license\"/>            <attribute name=\"locked\" />            <attribute name=\"expired\" />            <attribute name=\"disabled\" />            <attribute name=\"usable\" />         </feature>    </hasp></haspformat>";

        private readonly Hasp _Hasp;

        private readonly string _VendorCode;

        public ProtectionEngine(Feature feature, string vendorCode)
        {
            _VendorCode = vendorCode;
            // The Hasp object is bound to the feature id here; the later logins only choose where
            // to look for a key.
            this._Hasp = new Hasp(Aladdin.HASP.HaspFeature.FromFeature(feature.Id));
        }
        
        public static HaspStatus GetLocalComputerFingerprintXml(string vendorCode, out string fingerprint)
        {
            fingerprint = string.Empty;
            // fingerprint starts empty and is filled through the ref argument; the returned status
            // tells whether it holds a result.
            return Hasp.GetInfo(ScopeXml_General_UselocalLM, FormaterXml_HostFingerprint, vendorCode, ref fingerprint);
        }

        // Sentinel Key: Edit, Cancel-Edit, Confirm-Edit（May throw HaspException）
        public static HaspStatus UpdateKey(string v2cUpdateXml)
        {
            var err = string.Empty;
            // The error text that Update fills in is discarded; only the status is returned.
            return Hasp.Update(v2cUpdateXml, ref err);
        }


        // 查询本机/指定机器安装了加密锁的情况
        public static Tuple<HaspStatus, List<FeatureKeyStatus>> QueryLocalInstalledSoftwareKeys(string vendorCode) // 通过本机查询软件锁
        {
            return QueryInstalledLicense(vendorCode, ScopeXml_Detached_UselocalLM);
        }

        public static Tuple<HaspStatus, List<FeatureKeyStatus>> QueryLocalInstalledHardwareKeys(string vendorCode) // 通过本机查询物理锁
        {
            return QueryInstalledLicense(vendorCode, ScopeXml_HardwareKey_UselocalLM);
        }

        public static Tuple<HaspStatus, List<FeatureKeyStatus>> QueryLocalInstalledKeys(string vendorCode) // 通过本机查询
        {
            return QueryInstalledLicense(vendorCode, ScopeXml_General_UselocalLM);
        }

        public static Tuple<HaspStatus, List<FeatureKeyStatus>> QueryRemoteInstalledKeys(string vendorCode, string networkAddress)  // 通过网络查询
        {
            // The address is placed into the hostname attribute of the remote scope.
            return QueryInstalledLicense(vendorCode, string.Format(ScopeXml_UseremoteLM, networkAddress));
        }

        private static Tuple<HaspStatus, List<FeatureKeyStatus>> QueryInstalledLicense(string vendorCode, string scope) // 根据scope查询
        {
            var keysProfile = new List<FeatureKeyStatus>();
            var licenseXml = string.Empty;
            var status = Hasp.GetInfo(scope, FormaterXml_LmLocated, vendorCode, ref licenseXml);
            // On any status other than StatusOk the list stays empty, so callers get the status
            // together with an empty list.
            if (status == HaspStatus.StatusOk)
            {
                keysProfile = HaspOutputXmlParser.ParseToKeyStatus(licenseXml);
            }

            return Tuple.Create(status, keysProfile);
        }


        // Sentinel Key: Detach Key -> creat v2c and send to SELRODEX
        public HaspStatus CreateC2V(out string c2vXml)
        {
            c2vXml = string.Empty;
            // Reads update info from the current login session of this instance's Hasp object.
            return _Hasp.GetSessionInfo(FormaterXml_ContextOrUpdateinfo, ref c2vXml);
        }


        public HaspStatus LoginLocalSoftwareKey(string haspKeyId = "")
        {
            // A null or empty key id uses the HASP-SL-AdminMode scope; otherwise the scope names
            // that key id.
            var scope = string.IsNullOrEmpty(haspKeyId) ? ScopeXml_Detached_UselocalLM : string.Format(ScopeXml_SpecifiedKeyId_UselocalLM, haspKeyId);

            var status = _Hasp.Login(_VendorCode, scope);
            return status;
        }

        public HaspStatus LoginLocalHardwareKey()
        {
            var status = _Hasp.Login(_VendorCode, ScopeXml_HardwareKey_UselocalLM);
            return status;
        }

        public HaspStatus LoginNetworkKey(string networkKeySrvAddress)
        {
            var status = _Hasp.Login(_VendorCode, string.Format(ScopeXml_UseremoteLM, networkKeySrvAddress));
            // When the fallback login runs, its status is the one returned.
            if (status != HaspStatus.StatusOk)
            {
                // 连接远程服务器失败，可能网络未开通 。此处尝试登陆本地是否可用，只是为了确定本机有网络并发锁驱动。
                status = _Hasp.Login(_VendorCode, ScopeXml_Default_DummyLocal);
            }
            return status;
        }

        // 查询被保护特性及其对应加密锁的状态
        public Tuple<HaspStatus,List<FeatureKeyStatus>> QureyFeatureStatus(ProtectionKeyType keyType)
        {
            // Without a login, the method returns AlreadyLoggedOut and an empty list without
            // calling the API.
            var status = HaspStatus.AlreadyLoggedOut;
            var keysPrfolie = new List<FeatureKeyStatus>();
            if (IsLoggedIn)
            {
                // Network keys are probed first, so a dropped session is reported before session
                // info is read. A failed probe returns early with an empty list.
                if (keyType == ProtectionKeyType.NetworkConcurrentKey)
                {
                    status = GetNetworkStatus();
                    if (status != HaspStatus.StatusOk)
                    {
                        return Tuple.Create(status, keysPrfolie);
                    }
                }

                var haspinfo = string.Empty;
                status = _Hasp.GetSessionInfo(FormaterXml_LmLocated, ref haspinfo);
                if (status == HaspStatus.StatusOk)
                {
                    keysPrfolie = HaspOutputXmlParser.ParseToKeyStatus(haspinfo);
                }
            }

            return Tuple.Create(status, keysPrfolie);
        }


        // Sentinel Key: Get status of current Network license
        private HaspStatus GetNetworkStatus()
        {
            // 不能直接使用HaspOutputXmlParser.FormaterXml_NetworkActivityInfo进行查询。原因：未经登陆的连接方式（而是更新、检出等操作）不应该调用期对应的API。

            var dummyNetHaspFile = _Hasp.GetFile(HaspFileId.ReadOnly);
            var buffer = new byte[1];
            // The one-byte read from the read-only file serves only as a probe; the byte itself is
            // never used.
            var status = dummyNetHaspFile.Read(buffer, 0, 1);
            if (status == HaspStatus.LocalCommErr)
            {
                status = HaspStatus.BrokenSession; // 本地通信错误视为会话中断。
            }

            return status;
        }


        public bool IsLoggedIn
        {
            // The checks short-circuit, so IsLoggedIn is asked only of a non-null, valid Hasp
            // object.
            get { return _Hasp != null && _Hasp.IsValid() && _Hasp.IsLoggedIn(); }
        }
        


        public void Logout()
        {
            // This calls Logout without first checking IsLoggedIn, unlike Dispose.
            _Hasp.Logout();
        }



		#region IDisposable Members

        private bool _IsDisposed;

		public void Dispose()
		{
			Dispose(true);
			// SuppressFinalize stops the finalizer from running after explicit disposal.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_IsDisposed)
				return;

			// Managed cleanup happens only on explicit disposal; the finalizer path just marks the
			// object as disposed.
			if (disposing && _Hasp != null)
			{
				// Logs out only a valid, logged-in session, then disposes the Hasp object.
				if (_Hasp.IsValid() && _Hasp.IsLoggedIn())
				{
					_Hasp.Logout();
				}

				_Hasp.Dispose();
			}

			_IsDisposed = true;
		}

		~ProtectionEngine()
		{
			Dispose(false);
		}

	#endregion IDisposable Members
	}
}
