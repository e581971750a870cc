using SELRODEX.License.Admin;
using SELRODEX.License.Licensing;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Globalization;
using System.Windows;
namespace SELRODEX.Kaluza.UI.AnalysisLicense.Internal
{
    /// <summary>
    /// Using given configuration to check if it is a good sentinel key configuration.
    /// </summary>
    internal class SentinelKeySetupChecker
    {
        public SentinelKeySetupChecker(FeatureKeyCfg keyCfg,Feature appFeature,string vendorCode,Window ownerWindow)
        {
            // The configuration is cloned so the caller's object is not touched by the test.
            _KeyCfg = (FeatureKeyCfg)keyCfg.Clone();
            _AppFeature = appFeature;
            _VendorCode = vendorCode;
            _OwnerWindow = ownerWindow;
        }

        private readonly FeatureKeyCfg _KeyCfg;
        private readonly Feature _AppFeature;
        private readonly string _VendorCode;
        private readonly Window _OwnerWindow;

        /// <summary>
        /// Try check if the given configuration is usable by connecting to the Sentinel Key.
        /// </summary>
        /// <param name="keepConnectionAfterTest">if set to <c>true</c> [keep connection after test]; otherwise, will disconnect immediately and return <c>null</c> appLicense.</param>
        /// <param name="outAppLicense">if <c>true</c> is returned, an active license object which was connected to license backend service will be output.</param>
        /// <returns><c>true</c> if the test was completed successfully.</returns>
        /// <remarks>If user choose to help search network license server while connecting to sentinel key, we need to update license server node configuration file to connect new addresses.
        /// The license library will contain the information, however we need to notify license backend service to re-read confiugration and searching the network.
        /// This may cause some extra waiting time, so we popup a pleasent information dialog to avoid user anxiety while doing key detection.</remarks>
        public bool TryCheckByLogin(bool keepConnectionAfterTest,out IFeatureLicense outAppLicense)
        {
            outAppLicense = null;//Wait for test results
            var testpassed = false;
            FeatureKeyCfg mostUsableCfg = null;
            switch (_KeyCfg.KeyType)
            {
                // Hardware and trial keys ignore the given configuration and use the best local
                // key for this feature. If none is found, the test fails.
                case ProtectionKeyType.LocalHardwareKey:
                    //Checkout all available local keys to find out a good one.
                    mostUsableCfg = LicenseFinder.FindLocalMostUsableHardwareKeyCfg(_AppFeature.Id);
                    break;
                // These key types test exactly the given configuration.
                case ProtectionKeyType.SiteDetachedKey:
                case ProtectionKeyType.LocalSoftwareKey:
                case ProtectionKeyType.NetworkConcurrentKey:
                    //Checkout given configuration.
                    mostUsableCfg = _KeyCfg;
                    break;
                case ProtectionKeyType.TrialKey:
                    //Checkout all available local keys to find out a good one.
                    mostUsableCfg = LicenseFinder.FindLocalMostUsableTrailKeyCfg(_AppFeature.Id);
                    break;
                // Any other key type throws.
                default:
                    throw new NotImplementedException(string.Format(CultureInfo.CurrentCulture,"key type: {0} is not implemented", _KeyCfg.KeyType));
            }
            if (mostUsableCfg != null)
            {//Test key availability.
                Tuple<bool, IFeatureLicense> result;
                //Update remote sentinel server address, it may take some seconds, so needs show a waiting status window.  
                if (_KeyCfg.KeyType == ProtectionKeyType.NetworkConcurrentKey)
                {
                    var waitDialog = new WaitingWindowForAsyncExcecution();
                    var msg = string.Format(CultureInfo.CurrentCulture,Resources.License_Common_ConnectingTo_1Site, _KeyCfg.NetworkKeySrvAddress);
                    result = waitDialog.ExecuteAndWait(_OwnerWindow, msg, () => ConnectToSentinelKey(mostUsableCfg));

                }
                else
                {
                    //Skip show up a wait dialog because the connecting time should be rapid, and sentinel return status code is staightforward.
                    result = ConnectToSentinelKey(mostUsableCfg);
                }
                testpassed = result.Item1;
                if (testpassed)
                {
                    //Keep the good license as an active one to restore user license selection.
                    var theAppLicense = result.Item2;
                    if (keepConnectionAfterTest)
                    {
                        outAppLicense = theAppLicense;
                    }
                    else
                    {
                        // With keepConnectionAfterTest false, a usable licence is disposed and
                        // outAppLicense stays null.
                        theAppLicense.Dispose();
                    }
                }
               
            }
            return testpassed;
        }

        private Tuple<bool, IFeatureLicense> ConnectToSentinelKey(FeatureKeyCfg keyCfg)
        {
            var found = false;
            IFeatureLicense appLicense = null;
            // Each attempt uses its own clone, so connecting cannot change mostUsableCfg.
            var tempfeatureLicense = new FeatureLicense(_AppFeature, _VendorCode)
            {
                KeyConfig = (FeatureKeyCfg)keyCfg.Clone()
            };
            try
            {
                // The server address is registered and a scan is started before connecting, so the
                // licence service can find the new server.
                if (_KeyCfg.KeyType == ProtectionKeyType.NetworkConcurrentKey)
                {
                    UpdateServerAddress(tempfeatureLicense.KeyConfig.NetworkKeySrvAddress);
                }
                tempfeatureLicense.ConnectToLicense();
                // Status errors are not raised here. A null status or an unusable status counts as
                // failure.
                var result= tempfeatureLicense.QueryStatus(allowRaiseQueryStatusErrorOccured: false);
                if (result != null)
                {
                    if (result.Value.Usable)
                    {
                        found = true;
                    }
                }
                if (found)
                {
                    appLicense = tempfeatureLicense;
                }
                else
                {
                    tempfeatureLicense.Dispose();
                }
            }
            catch (Exception ex)
            {
                AnalysisLicense.LicenseErrorLogger.Log(ex,"class LicenseWizardFrameViewModel, method: public Tuple<FeatureKeyStatus?, FeatureKeyCfg> CheckSentinelKeyUsability(): Check license avialbe failed: ");
            }
            return Tuple.Create(found, appLicense);
            
                    
        }

        private static void UpdateServerAddress(string newServerAddress)
        {
            var opErrorMsg = string.Empty;
            var status = ServerAddressAdmin.AddAndScanRemoteServer(newServerAddress, ref opErrorMsg);
            // A failed address update is only logged and the connection attempt still goes ahead.
            if (status != SafeNet.Sentinel.AdminStatus.Success)
            {
                AnalysisLicense.LicenseErrorLogger.Log($"class LicenseWizardFrameViewModel, method: UpdateServerAddress failed: {opErrorMsg} status code:{status}");
            }
        }
    }
}
