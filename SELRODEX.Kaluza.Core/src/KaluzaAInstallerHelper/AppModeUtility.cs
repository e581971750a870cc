/*
 * Stores the application mode as an encrypted value under HKEY_LOCAL_MACHINE, with the key taken
 * from a salt GUID that SaltedInfo keeps in a file. SetAppModeToRegistryAndWriteSaltFile writes a
 * fresh salt file and then the value encrypted with that salt. GetApplicationMode reverses these
 * steps, and DeleteAppModeAndSaltFile removes both the value and the file. The registry value can
 * be read only with the salt file written alongside it, so the two must be changed together.
 */
using System;
using Microsoft.Win32;

namespace SELRODEX.Kaluza.Core.KaluzaAInstallerHelper
{
    public static class AppModeUtility
    {
        private const string KaluzaSubKeyName = "Software\\Oblerel Dorvinia\\Flow Cytometry\\Kaluza Analysis";

        private const string AppModeRegistryKey = "ApplicationMode";

        /// <summary>
        /// Returns null if the key or value is missing or empty, the salt file can't be read, the
        /// decrypted text isn't an integer, or the integer isn't a defined KaluzaModes value. Any
        /// exception is logged and also gives null.
        /// </summary>
        public static KaluzaModes? GetApplicationMode()
        {
            RegistryKey subKey = null;
            try
            {
                string registryValue = string.Empty;
                RegistryKey hklm = Registry.LocalMachine;
                subKey = hklm.OpenSubKey(KaluzaSubKeyName);
                if (subKey != null)
                {
                    object returnValue = subKey.GetValue(AppModeRegistryKey);
                    if (returnValue != null)
                    {
                        registryValue = returnValue.ToString();
                    }

                    subKey.Close();
                }

                if (string.IsNullOrEmpty(registryValue))
                {
                    return null;
                }

                // A new SaltedInfo holds a random GUID; Deserialize replaces it with the stored
                // salt.
                var saltedInfo = new SaltedInfo();
                var result = saltedInfo.Deserialize();
                if (result)
                {
                    // If decryption fails, Decrypt returns its input unchanged, which then goes
                    // through the same integer and enum checks.
                    var modeString = EnDecrypt.Decrypt(registryValue, saltedInfo.SaltID);
                    int appMode = -1;
                    if (int.TryParse(modeString, out appMode))
                    {
                        if (Enum.IsDefined(typeof(KaluzaModes), appMode))
                        {
                            return (KaluzaModes)appMode;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                if (subKey != null)
                {
                    subKey.Close();
                }

                ExceptionLoggerUtilities.AppendExceptionToLogFile(exception);
            }

            return null;
        }

        /// <summary>
        /// Example: "2" gives mode 2 if KaluzaModes defines it; "abc" or an undefined number gives
        /// null.
        /// </summary>
        public static KaluzaModes? ParseApplicationMode(string applicationMode)
        {
            int modeInt = -1;
            if (int.TryParse(applicationMode, out modeInt))
            {
                if (Enum.IsDefined(typeof(KaluzaModes), modeInt))
                {
                    return (KaluzaModes)modeInt;
                }
            }

            return null;
        }

        public static void SetAppModeToRegistryAndWriteSaltFile(KaluzaModes mode)
        {
            // Each call writes a new salt, so an earlier registry value can no longer be
            // decrypted; it is overwritten just below.
            var salt = WriteSaltFileAndHide();

            // The text form of the enum's integer is what gets encrypted.
            string value = EnDecrypt.Encrypt(((int)mode).ToString(), salt);
            RegistryKey rk = Registry.LocalMachine.CreateSubKey(KaluzaSubKeyName);
            if (rk != null)
            {
                rk.SetValue(AppModeRegistryKey, value);
                rk.Close();
            }
        }

        private static string WriteSaltFileAndHide()
        {
            var saltedInfo = new SaltedInfo();
            saltedInfo.Serialize();
            return saltedInfo.SaltID;
        }

        public static void DeleteAppModeAndSaltFile()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KaluzaSubKeyName, true))
            {
                if (key != null)
                {
                    // Passing false makes a missing value no error.
                    key.DeleteValue(AppModeRegistryKey, false);
                }
            }

            var saltedInfo = new SaltedInfo();
            saltedInfo.DeleteSaltedFile();
        }
    }
}
