/*
 * Tests the feature key settings store for the all-users scope: settings and product keys added
 * through one serializer are written to its file and read back by a second serializer created for
 * the same application name. Writes happen only once Load has run, a malformed file makes Load
 * throw without blocking later saves, and a file without a version yields nothing. The last test
 * round-trips account details through NlccAcountEncryption.
 */
using System;
using System.IO;
using System.Xml;
using SELRODEX.License.Licensing;
using SELRODEX.License.Licensing.Nlcc;
using Xunit;

namespace SELRODEX.License.Licensing.Tests
{
    public class FeatureKeyCfgSerializerTests : IDisposable
    {
        /// <summary>
        /// A fresh name per test instance gives each test its own folder under the common
        /// application data folder, and Dispose removes that folder with its contents.
        /// </summary>
        private readonly string _ApplicationName = "LicensingTests-" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _ApplicationName);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        private static FeatureKeyCfg Cfg()
        {
            return new FeatureKeyCfg
            {
                FeatureId = 1000,
                KeyType = ProtectionKeyType.NetworkConcurrentKey,
                NetworkKeySrvAddress = "license-server",
                HaspKeyId = "12345",
                PersistenceScope = UserScope.AllUsers,
                NlccServerUrl = "http://localhost:1/",
            };
        }

        [Fact]
        public void SettingsAreWrittenOnChangeAndReadBack()
        {
            var serializer = IFeatureKeyCfgSerializerCreator.Create(UserScope.AllUsers, _ApplicationName);
            var cfg = Cfg();
            serializer.FeatureKeySettings.Add(cfg);
            // Before Load, adding a setting leaves no file on disk.
            Assert.False(File.Exists(serializer.ConfigFileFullPathName));

            serializer.Load();
            // With no file present, Load keeps the very instance that was added earlier.
            Assert.Same(cfg, Assert.Single(serializer.FeatureKeySettings));
            cfg.NlccAccountPassword = "secret";
            // Setting only the password after Load still writes nothing.
            Assert.False(File.Exists(serializer.ConfigFileFullPathName));
            serializer.AddProductKey(" ABC ", "product-1");
            // Keys are trimmed and matched without regard to case, so this entry replaces the one
            // for " ABC " and any casing later finds product-2.
            serializer.AddProductKey("abc", "product-2");
            cfg.HaspKeyId = "67890";

            var reader = IFeatureKeyCfgSerializerCreator.Create(UserScope.AllUsers, _ApplicationName);
            reader.Load();

            var read = Assert.Single(reader.FeatureKeySettings);
            var expected = Cfg();
            expected.HaspKeyId = "67890";
            Assert.Equal(expected, read);
            // The password does not come back through the file.
            Assert.Equal(string.Empty, read.NlccAccountPassword);
            Assert.Equal("product-2", reader.FindProductKey("Abc"));
            // An unknown key yields an empty string rather than null.
            Assert.Equal(string.Empty, reader.FindProductKey("other"));
        }

        [Fact]
        public void MalformedFileThrowsOnLoadAndLaterChangesStillSave()
        {
            var serializer = IFeatureKeyCfgSerializerCreator.Create(UserScope.AllUsers, _ApplicationName);
            File.WriteAllText(serializer.ConfigFileFullPathName, "<feature_key_cfgs version=\"0.9.2.0\"><feature_key_cfg");

            // ThrowsAny also accepts exception types derived from XmlException.
            Assert.ThrowsAny<XmlException>(() => serializer.Load());
            Assert.Empty(serializer.FeatureKeySettings);

            // A setting added after the failed Load is saved, so the reader loads a valid file
            // holding just this setting.
            serializer.FeatureKeySettings.Add(Cfg());
            var reader = IFeatureKeyCfgSerializerCreator.Create(UserScope.AllUsers, _ApplicationName);
            reader.Load();
            Assert.Equal(Cfg(), Assert.Single(reader.FeatureKeySettings));
        }

        [Fact]
        public void FileWithoutVersionLoadsNothing()
        {
            var serializer = IFeatureKeyCfgSerializerCreator.Create(UserScope.AllUsers, _ApplicationName);
            File.WriteAllText(serializer.ConfigFileFullPathName,
                "<feature_key_cfgs><feature_key_cfg id=\"1000\"/><product_keys><key hasp_id=\"1\" product_key=\"p\"/></product_keys></feature_key_cfgs>");

            // Without a version attribute, neither the setting nor the product key is loaded.
            serializer.Load();

            Assert.Empty(serializer.FeatureKeySettings);
            Assert.Equal(string.Empty, serializer.FindProductKey("1"));
        }

        [Fact]
        public void AccountDetailsSurviveEncryption()
        {
            var encrypted = NlccAcountEncryption.EncryptAccount("user@example.org", "pass word");
            Assert.DoesNotContain("pass word", encrypted);

            string user, password;
            NlccAcountEncryption.DecryptAccount(encrypted, out user, out password);

            Assert.Equal("user@example.org", user);
            Assert.Equal("pass word", password);
        }
    }
}
