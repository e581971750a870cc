using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using System.Collections.Specialized;
using System.Reflection;
using SELRODEX.Kaluza.Entities.UserConfigs;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Database.Repositories.UserConfigs;
using System.Linq;
using System.Globalization;
using SELRODEX.Kaluza.Database;
using SELRODEX.Kaluza.Core.Utilities;



namespace SELRODEX.Kaluza.Model.UserConfigs
{
    /// <summary>
    /// Provide necessary method to do some ApplicationSettings Object processes.
    /// </summary>
    public static class ApplicationSettingsEx
    {
        /// <summary>
        /// Will noly add the database property provider if it is in cluster mode.
        /// </summary>
        /// <param name="settings">the settings object that want to change collections properties provider</param>
        public static void SetDatabaseProviderIfNeeded(this ApplicationSettingsBase settings)
        {
            // Standalone mode keeps the default providers, so no database access happens.
            if (ApplicationMode.CurrentMode == KaluzaModes.Unknown)
            {
                return;
            }

            var databaseProvider = new DatabaseSettingsProvider();
            // Reuses a provider that was already registered under the same name, so repeated calls
            // do not add duplicates.
            if (settings.Providers[databaseProvider.Name] == null)
            {
                settings.Providers.Add(databaseProvider);
            }
            else
            {
                databaseProvider = settings.Providers[databaseProvider.Name] as DatabaseSettingsProvider;
            }


            foreach (SettingsProperty prop in settings.Properties)
            {
                // Only user-scoped properties are moved to the database. Application-scoped ones
                // keep their original provider.
                bool isApplicationScope = prop.Attributes.ContainsKey(typeof(ApplicationScopedSettingAttribute));
                if (!isApplicationScope)
                {
                    prop.Provider = databaseProvider;
                }
            }
        }
    }
    
   

    /// <summary>
    /// Use to provide database based settings provider which is based on user role and also configuration id from the database
    /// </summary>
    public class DatabaseSettingsProvider : SettingsProvider, IApplicationSettingsProvider
    {
        /// <summary>
        /// get the name of this provider
        /// </summary>
        public override string Name
        {
            get { return "DatabaseSettingsProvider"; }
        }


        /// <summary>
        /// get the properties value from database
        /// </summary>
        /// <param name="context"></param>
        /// <param name="collection"></param>
        /// <returns></returns>
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            string configId = this.GetConfigId(context);
            SettingsPropertyValueCollection result = new SettingsPropertyValueCollection();

            try
            {
                // With no logged-in user the list stays empty, and every property is returned with
                // its default value.
                List<UserConfiguration> configs = new List<UserConfiguration>();
                User loginUser = UserSession.CurrentLoginUser;
                if (loginUser != null)
                {
                    using (IUserConfigRepository configRepository = RepositoryFactory.CreateUserConfigRepository())
                    {
                        configs = configRepository.GetUserConfigurations(loginUser.Id, configId).ToList();
                    }
                }
                foreach (SettingsProperty propertyDef in collection)
                {
                    var propertyValue = new SettingsPropertyValue(propertyDef);
                    // A value that fails to decode is logged and the property keeps its default
                    // value instead of stopping the other properties.
                    try
                    {
                        if (loginUser != null)
                        {
                            var config = configs.FirstOrDefault(x => x.ConfigName == propertyDef.Name);
                            if (config != null)
                            {
                                object serializedValue = SerializedValueUtils.ConvertStringToSerializedValue(config.ConfigValue);
                                propertyValue.SerializedValue = serializedValue;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionLoggerUtilities.AppendExceptionToLogFile(ex);
                        result.Add(new SettingsPropertyValue(propertyDef));
                        continue;
                    }

                    result.Add(propertyValue);
                }
            }
            catch (Exception ex)
            {
                ExceptionLoggerUtilities.AppendExceptionToLogFile(ex);
                foreach (SettingsProperty propertyDef in collection)
                {
                    if (result[propertyDef.Name] == null)
                    {
                        result.Add(new SettingsPropertyValue(propertyDef));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Set all user setting to database according to the configId and login user id
        /// </summary>
        /// <param name="context"></param>
        /// <param name="collection"></param>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            User loginUser = UserSession.CurrentLoginUser;
            if (loginUser == null)
            {
                return;
            }

            try
            {
                string configId = this.GetConfigId(context);
                List<UserConfiguration> configs = new List<UserConfiguration>();
                List<SettingsPropertyValue> savedValues = new List<SettingsPropertyValue>();

                foreach (SettingsPropertyValue propertyValue in collection)
                {
                    // Only dirty values are saved, and each one is marked clean after the save
                    // succeeds. If the save fails, they stay dirty.
                    if (propertyValue.IsDirty)
                    {
                        string serializedValue = string.Empty;
                        // A null serialized value is stored as an empty string, which reads back
                        // as null.
                        if (propertyValue.SerializedValue != null)
                        {
                            serializedValue = SerializedValueUtils.ConvertSerializedValueToString(propertyValue);
                        }

                        UserConfiguration config = new UserConfiguration()
                        {
                            ConfigId = configId,
                            ConfigName = propertyValue.Name,
                            ConfigValue = serializedValue,
                            UserId = UserSession.CurrentLoginUser.Id
                        };
                        configs.Add(config);
                        savedValues.Add(propertyValue);
                    }
                }

                using (IUserConfigRepository configRepository = RepositoryFactory.CreateUserConfigRepository())
                {
                    configRepository.SaveUserConfigurations(configs);
                }

                foreach (SettingsPropertyValue savedValue in savedValues)
                {
                    savedValue.IsDirty = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionLoggerUtilities.AppendExceptionToLogFile(ex);
            }
        }

        /// <summary>
        /// get the Application Name which is the assembly name
        /// </summary>        
        public override string ApplicationName
        {
            get { return Assembly.GetExecutingAssembly().GetName().Name; }
            set
            {
                // do nothing              
            }
        }

        /// <summary>
        /// Initial the database settings provider
        /// </summary>
        /// <param name="name"></param>
        /// <param name="config"></param>
        public override void Initialize(string name, NameValueCollection config)
        {
            // Ignores the passed name and uses the assembly name.
            base.Initialize(this.ApplicationName, config);
        }

        #region IApplicationSettingsProvider implement

        /// <summary>
        /// Not supported because there is no version support.
        /// </summary>
        /// <param name="context">This parameter is ignored.</param>
        /// <param name="property">This parameter is ignored.</param>
        /// <returns>Never returns; always throws <see cref="NotImplementedException"/>.</returns>
        public SettingsPropertyValue GetPreviousVersion(SettingsContext context, SettingsProperty property)
        {
            // No version support.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not supported because there is no version support.
        /// </summary>
        /// <param name="context">This parameter is ignored.</param>
        public void Reset(SettingsContext context)
        {
            // No version support.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not supported because there is no version support.
        /// </summary>
        /// <param name="context">This parameter is ignored.</param>
        /// <param name="properties">This parameter is ignored.</param>
        public void Upgrade(SettingsContext context, SettingsPropertyCollection properties)
        {
            // No version support.
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Generates a config Id from the settings context.
        /// </summary>
        /// <param name="context">Settings context to generate config id from.</param>
        /// <returns>Config Id that consists of context group name and settings key and encoded with XMLEncoding using Invariant Culture.</returns>
        private string GetConfigId(SettingsContext context)
        {
            // Gives "GroupName" or "GroupName.SettingsKey", XML-encoded so that any character is
            // valid in a local name.
            string configId = (string)context["GroupName"];
            string settingsKey = (string)context["SettingsKey"];
            if (!String.IsNullOrEmpty(settingsKey))
            {
                configId = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", configId, settingsKey);
            }
            return XmlConvert.EncodeLocalName(configId);
        }
    }

    /// <summary>
    /// Stored form: one leading digit for the serialize kind, followed by the payload.
    /// </summary>
    internal static class SerializedValueUtils
    {
        /// <summary>
        /// convert the Property value to string. the first charactor represent the type of its original serialized value type which use to do the revert method.
        /// </summary>
        /// <param name="setting"></param>
        /// <returns>its string expression</returns>
        public static string ConvertSerializedValueToString(SettingsPropertyValue setting)
        {
            string result;

            switch (setting.Property.SerializeAs)
            {
                case SettingsSerializeAs.String:
                    // The enum value is written as a single prefix character. Decoding reads only
                    // one character, so each value must be 0 to 9.
                    result = (int)SettingSerializeType.String + setting.SerializedValue.ToString();
                    break;
                case SettingsSerializeAs.Binary:
                    result = (int)SettingSerializeType.Binary + BytesStringConverter.ToBase64String((byte[])setting.SerializedValue);
                    break;
                case SettingsSerializeAs.Xml:
                    result = (int)SettingSerializeType.Xml + setting.SerializedValue.ToString();
                    break;
                default:
                    throw new NotImplementedException(string.Format("ConvertSerializedValueToString: New serialize type '{0} need to be handled.'", setting.Property.SerializeAs));
                    
            }
            
            return result;
        }

        /// <summary>
        /// convert string to object value according to the first charactor
        /// </summary>
        /// <param name="serializedString"></param>
        /// <returns>the convert Object</returns>
        public static object ConvertStringToSerializedValue(string serializedString)
        {
            // Null or empty input gives null, to match how null values are written.
            if (string.IsNullOrEmpty(serializedString))
            {
                return null;
            }

            string typeString = serializedString.Substring(0, 1);
            // int.Parse throws on a non-digit prefix. GetPropertyValues catches this and uses the
            // property's default value.
            SettingSerializeType type = (SettingSerializeType)int.Parse(typeString);
            string realValueStr = serializedString.Substring(1);

            switch (type)
            {
                case SettingSerializeType.String:
                case SettingSerializeType.Xml:
                    return realValueStr;
                case SettingSerializeType.Binary:
                    return BytesStringConverter.FromBase64String(realValueStr);
                default:
                    throw new NotImplementedException(string.Format("ConvertStringToSerializedValue: New serialize type '{0} need to be handled.'", type));                    
            }
        }
    }
}
