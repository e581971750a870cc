using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.License.Licensing;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Internal
{
    /// <summary>
    /// Display different descriptions for different protection key types.
    /// </summary>
    /// <remarks>For the Sentinel keys, it display "Serial Number", for network login license, it display "Site Address".</remarks>
    internal sealed class LicenseKeyIdHelper
    {
        public static string KeyIdLabelText
        {
            get
            {
                // NetworkLogin keys get the site address label and every other key type gets the
                // serial number label.
                var keyIdlbltext = LicensesProvider.AppLicense.KeyConfig.KeyType==ProtectionKeyType.NlccAccountKey?Resources.License_Nlcc_KeyIdDescription_Label:Resources.Hasp_SerialNumber;
                return keyIdlbltext;
            }
        }
    }
}
