/*
 * Keeps the feature key settings and a list of pairs mapping a protection key ID to a product key
 * in two observable collections, and rewrites one configuration file with both whenever either
 * changes. The file path is fixed at construction from the user scope, application name and
 * version. Nothing is written until Load has run once, whether it succeeded or not. From then on,
 * each collection change and each contained-element change, except those of a few account
 * properties, triggers a full save through FeatureKeyCfgXmlParser.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel; 
using System.IO;
using System.Linq;
using System.ComponentModel;

namespace SELRODEX.License.Licensing.LicenseManagement.Internal
{
    internal class FeatureKeyCfgSerializer : IFeatureKeyCfgSerializer
    {
        private const string ConfigFileName = @"LicenseKeyConfig";

        #region Private Members
        private readonly UserScope _Scope;
        private readonly string  _ApplicationName;
        private readonly Version _AppVersion;
        #endregion

        /// <summary>
        ///  Creates an instance of the configure serializer
        /// </summary>
        /// <param name="scope">Serializer scpoe</param>
        /// <param name="applicationName">The application name, initialized once by the library user</param>
        /// <param name="appVersion">The application version</param>
        public FeatureKeyCfgSerializer(UserScope scope, string applicationName, Version appVersion)
        {
            this._Scope = scope;
            this._ApplicationName = applicationName;
            this._AppVersion = appVersion;

            this.ConfigFileFullPathName = CreateConfigFileFullPathName();

            // Configure serializer always observes and tracks the changes of the configure item
            var cfgSettings = new ObservableCollectionEx<FeatureKeyCfg>();
            // Handlers are attached before the collection is published, so every later change
            // reaches SaveWhenChanged, which still ignores it until Load has set the tracking
            // flag.
            cfgSettings.ContainedElementChanged += this.FeatureKeySettings_ContainedElementChanged;
            cfgSettings.CollectionChanged += this.FeatureKeySettings_CollectionChanged;
            this.FeatureKeySettings = cfgSettings;

            var hkketPairs = new ObservableCollectionEx<HaspKeyProductKeyPair>();
            // The product key pairs use no property filter: any change inside a pair or to the
            // list causes a save.
            hkketPairs.ContainedElementChanged += (s, e) => { this.SaveWhenChanged(); };
            hkketPairs.CollectionChanged += (s, e) => { this.SaveWhenChanged(); };

            this._ProductKeysCfg = hkketPairs;
        }

        public string ConfigFileFullPathName { get; private set; }

        /// <summary>
        /// Gets the Configure settings
        /// </summary>
        /// <returns>if no setting, the list is empty</returns>
        public ObservableCollection<FeatureKeyCfg> FeatureKeySettings { get; private set; }

        /// <summary>
        ///  Retrieve the entire  Configure settings from storage.
        /// </summary>
        public void Load()
        {
            try
            {
                // Retrieve the entire settings
                if (File.Exists(this.ConfigFileFullPathName))
                {
                    try
                    {
                        List<FeatureKeyCfg> featureKeyCfgs;
                        List<KeyValuePair<string, string>> ketCfgs;

                        // Both lists are read completely before the collections are cleared, so a
                        // read failure leaves the current settings in place.
                        FeatureKeyCfgXmlParser.Load(out featureKeyCfgs, out ketCfgs, this.ConfigFileFullPathName); 

                        // Update the settings
                        FeatureKeySettings.Clear();
                        _ProductKeysCfg.Clear();

                        // On the first Load the tracking flag is still false, so these clears and
                        // adds write nothing; on a later Load the flag is already true, and every
                        // clear and add rewrites the file.
                        foreach (var item in featureKeyCfgs)
                        {
                            FeatureKeySettings.Add(item);
                        }

                        foreach (var pair in ketCfgs)
                        {
                            _ProductKeysCfg.Add(new HaspKeyProductKeyPair(pair.Key, pair.Value));
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

            }
            finally
            {
                // Set even when the file is missing or reading throws, so changes made after any
                // Load call are saved.
                _Need2TrackChanges = true;
            }
        }

        /// <summary>
        ///  Find product key according to haspKeyId, if not return string.Empty
        /// </summary>
        public string FindProductKey(string haspKeyId)
        {
            // The given ID is trimmed and compared ignoring case with the invariant culture, and
            // the first matching pair wins; for example " ab12 " finds a pair stored as "AB12". A
            // null, empty or blank ID returns an empty string, as does no match.
            string k =  (haspKeyId ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(haspKeyId))
            {
                return string.Empty;
            }
            
            foreach (HaspKeyProductKeyPair pair in _ProductKeysCfg)
            {
                if (string.Compare(pair.HaspKeyId, k, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    return pair.ProductKey;
                }
            }
            return string.Empty;
        }

        public void AddProductKey(string haspKeyId, string productKey)
        {
            // Both arguments are required; a null or blank value throws
            // ArgumentOutOfRangeException.
            if (string.IsNullOrWhiteSpace(haspKeyId))
            {
                throw new ArgumentOutOfRangeException("haspKeyId", "haspKeyId shall not be null or empty");
            }

            if (string.IsNullOrWhiteSpace(productKey))
            {
                throw new ArgumentOutOfRangeException("productKey", "productKey shall not be null or empty");
            }

            string k =  haspKeyId.Trim();
            string v = productKey.Trim();
            // An existing pair with the same ID, compared as in FindProductKey, has its product
            // key replaced, so this method never adds a second pair for an ID; otherwise a new
            // trimmed pair is appended, which raises CollectionChanged and saves.
            foreach (HaspKeyProductKeyPair pair in _ProductKeysCfg)
            {
                if (string.Compare(pair.HaspKeyId, k, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    pair.ProductKey = v;
                    return;
                }
            }
            
            _ProductKeysCfg.Add(new HaspKeyProductKeyPair(k, v));
        }

        
        private void Save()
        {
            try
            {
                // Writes the complete state of both collections each time; any exception from the
                // write is caught and dropped, so the change that triggered the save never sees
                // it.
                FeatureKeyCfgXmlParser.Save(this.FeatureKeySettings.ToList(), _ProductKeysCfg.ToList() , this.ConfigFileFullPathName);
            }
            catch(Exception)
            {
               
            }
        }

        /// <summary>
        /// Property names whose changes on a FeatureKeyCfg element do not by themselves trigger a
        /// save.
        /// </summary>
        private static List<string> _IgnorePersistenceProperties = new List<string>()
        {
            "NlccAccountPassword", "NlccAccountNameOrEmail", "NlccAccountForceLogin", "NlccRememberAccount"
        };
        private void FeatureKeySettings_ContainedElementChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_IgnorePersistenceProperties.Any(property => property == e.PropertyName))
            {
                return;
            }
            SaveWhenChanged();
        }

        private void FeatureKeySettings_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SaveWhenChanged();
        }

        private void SaveWhenChanged()
        {
            if (_Need2TrackChanges)
            {
                this.Save();
            }
        }

        /// <summary>
        /// False until Load finishes; gates every automatic save.
        /// </summary>
        private bool _Need2TrackChanges;

        #region Helpers

        private string CreateConfigFileFullPathName()
        {
            // The directory comes from Utilities.CreateConfigureFullPath, and the file name is the
            // fixed LicenseKeyConfig with no extension.
            string configDir = Utilities.CreateConfigureFullPath(this._Scope, this._ApplicationName, this._AppVersion);

            return Path.Combine(configDir, ConfigFileName);
        }
        private readonly ObservableCollection<HaspKeyProductKeyPair> _ProductKeysCfg;

        #endregion 
    }

}
