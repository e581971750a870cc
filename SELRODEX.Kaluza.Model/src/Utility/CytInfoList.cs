/*
 * Keeps a persisted, user-scoped collection of CytInformation records, each stored as a JSON
 * string under a freshly generated GUID key in the CytometerList setting dictionary. Adding a
 * record serializes it with DataContractJsonSerializer. Every lookup, delete and update
 * deserializes each stored string in turn and matches on CytometerType case-insensitively,
 * stopping at the first match. The retrieval methods call Reload first, so they see the saved
 * settings rather than unsaved in-memory edits. Create, delete and clear call Save themselves,
 * while UpdateCytoInfo leaves saving to SaveSettings.
 */
namespace SELRODEX.Kaluza.Model.Utility
{
	using SELRODEX.Kaluza.Model.UserConfigs;
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.IO;
	using System.Runtime.Serialization.Json;
	using System.Text;
    using SELRODEX.Kaluza.Core;

	public sealed class CytInfoList : ApplicationSettingsBase
	{
        public CytInfoList()
        {
            ApplicationSettingsEx.SetDatabaseProviderIfNeeded(this);
        }

        /// <summary>
        /// The setting is user-scoped and written in binary form; keys are GUID strings and values
        /// are JSON text, as written by CreateCytInfo and UpdateCytoInfo. Every method that reads
        /// it except UpdateCytoInfo treats a null dictionary as empty.
        /// </summary>
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Binary)]
        public global::System.Collections.Generic.Dictionary<object, object> CytometerList
        {
            get
            {
                return ((global::System.Collections.Generic.Dictionary<object, object>)(this["CytometerList"]));
            }
            set
            {
                this["CytometerList"] = value;
            }
        }

        /// <summary>
        /// No check is made for an existing record with the same CytometerType, so adding one twice
        /// leaves two entries, and later lookups return whichever one the dictionary enumerates
        /// first. When the setting is null, nothing is added or saved.
        /// </summary>
        public void CreateCytInfo(CytInformation cytInfoObject)
        {
            if (null == CytometerList)
            {
                return;
            }
            using (MemoryStream objMemoryStream = new MemoryStream())
            {
                DataContractJsonSerializer objDataContractJsonSerializer = new DataContractJsonSerializer(typeof(CytInformation));
                objDataContractJsonSerializer.WriteObject(objMemoryStream, cytInfoObject);
                // Rewinds the stream so the reader starts at the JSON the serializer just wrote.
                objMemoryStream.Position = 0;
                StreamReader reader = new StreamReader(objMemoryStream);
                string guid = Guid.NewGuid().ToString();
                CytometerList.Add(guid, reader.ReadToEnd());
            }
            this.Save();
        }

        public void DeleteCytoInfo(string sCyt)
        {
            if (null == CytometerList)
            {
                return;
            }            
            string guid = string.Empty;
            CytInformation objCytInformation;
            // Only the first record whose CytometerType matches is removed. Its key is remembered
            // and removed after the loop, because changing the dictionary while enumerating Keys
            // would throw.
            foreach (string strGUID in CytometerList.Keys)
            {
                // Encoding with UTF-8 agrees with the encoding the serializer wrote, so non-ASCII
                // text is preserved.
                byte[] jsonByte = Encoding.UTF8.GetBytes(CytometerList[strGUID].ToString());
                using (MemoryStream stream = new MemoryStream(jsonByte))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(CytInformation));
                    objCytInformation = (CytInformation)ser.ReadObject(stream);
                }
                if (null != objCytInformation && (objCytInformation.CytometerType.ToLower().Equals(sCyt.ToLower())))
                {
                    guid = strGUID;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(guid))
            {
                CytometerList.Remove(guid);
            }
            // Save runs even when nothing matched.
            this.Save();
        }

        public void DeleteAllCytoInfos()
        {
            if (null == CytometerList)
            {
                return;
            }            
            CytometerList.Clear();
            this.Save();

        }

        /// <summary>
        /// CytometerList must be non-null here. The replacement happens in memory only, so call
        /// SaveSettings before any retrieval method, whose Reload would otherwise discard it.
        /// </summary>
        public void UpdateCytoInfo(CytInformation cytInfoObject)
        {            
            string guid = string.Empty;
            CytInformation objCytInformation;        
            foreach (object strGUID in CytometerList.Keys)
            {
                byte[] jsonByte = Encoding.UTF8.GetBytes(CytometerList[strGUID].ToString());
                using (MemoryStream stream = new MemoryStream(jsonByte))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(CytInformation));
                    objCytInformation = (CytInformation)ser.ReadObject(stream);
                }
                if (objCytInformation.CytometerType.ToLower().Equals(cytInfoObject.CytometerType.ToLower()))
                {
                    guid = strGUID.ToString();
                    break;
                }
            }

            // When no record matches, nothing is added; updating does not create a new entry.
            if (!string.IsNullOrEmpty(guid))
            {
                using (MemoryStream objMemoryStream = new MemoryStream())
                {
                    DataContractJsonSerializer objDataContractJsonSerializer = new DataContractJsonSerializer(typeof(CytInformation));
                    objDataContractJsonSerializer.WriteObject(objMemoryStream, cytInfoObject);
                    objMemoryStream.Position = 0;
                    StreamReader reader = new StreamReader(objMemoryStream);
                    string data = reader.ReadToEnd();
                    // Assigning after the loop keeps the record's original GUID key.
                    CytometerList[guid] = data;
                }
            }
        }

        /// <summary>
        /// Returns a freshly deserialized record for the first case-insensitive CytometerType
        /// match, or null when sCyt is null, the setting is null, or nothing matches.
        /// </summary>
        public CytInformation RetrieveCytoInfoByCyt(string sCyt)
        {
            Reload();
            if (null == CytometerList)
            {
                return null;
            }
            if (null == sCyt)
                return null;
            else
            {
                CytInformation info = null;
                bool bFound = false;
                foreach (object value in CytometerList.Values)
                {
                    byte[] jsonByte = Encoding.UTF8.GetBytes(value.ToString());
                    using (MemoryStream stream = new MemoryStream(jsonByte))
                    {
                        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(CytInformation));
                        info = (CytInformation)ser.ReadObject(stream);
                    }
                    if (null != info && info.CytometerType.ToLower().Equals(sCyt.ToLower()))
                    {
                        bFound = true;
                        break;
                    }
                }
                // When the loop ends without a match, info still holds the last record examined,
                // so the flag is needed to return null.
                if (!bFound)
                    info = null;
                return info;
            }
        }

        /// <summary>
        /// Fills the caller's object in place through CopyTo, using the first record whose
        /// CytometerType matches its own. The reference passed by ref is never replaced, and with
        /// no match the object is left as it was.
        /// </summary>
        public void RetrieveCytoInfo(ref CytInformation cytInfoObject)
        {
            if (null == cytInfoObject)
            {
                return;
            }
            Reload();
            if (null == CytometerList)
            {
                return;
            }
            CytInformation info = null;
            bool bFound = false;
            foreach (object value in CytometerList.Values)
            {
                byte[] jsonByte = Encoding.UTF8.GetBytes(value.ToString());
                using (MemoryStream stream = new MemoryStream(jsonByte))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(CytInformation));
                    info = (CytInformation)ser.ReadObject(stream);
                }
                if (null != info && info.CytometerType.ToLower().Equals(cytInfoObject.CytometerType.ToLower()))
                {
                    bFound = true;
                    break;
                }
            }
            if (bFound)
            {
                info.CopyTo(cytInfoObject);
            }
        }
        /// <summary>
        /// Deserializes every stored record into a new list in dictionary enumeration order; a null
        /// setting yields an empty list.
        /// </summary>
        public List<CytInformation> RetrieveAllCytoInfos()
        {
            Reload();
            List<CytInformation> listCytInfos = new List<CytInformation>();
            CytInformation objCytInformation;
            if (null == CytometerList)
            {
                return listCytInfos;
            }            

            foreach (object value in CytometerList.Values)
            {
                byte[] jsonByte = Encoding.UTF8.GetBytes(value.ToString());
                using (MemoryStream stream = new MemoryStream(jsonByte))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(CytInformation));
                    objCytInformation = (CytInformation)ser.ReadObject(stream);
                }
                listCytInfos.Add(objCytInformation);
            }
            return listCytInfos;
        }
        /// <summary>
        /// Counts entries without calling Reload, so the result includes unsaved in-memory changes.
        /// </summary>
        public int GetCytoInfoCount()
        {
            if (null == CytometerList)
            {
                return 0;
            }
            return CytometerList.Count;
        }

        /// <summary>
        /// Persists pending in-memory changes, notably those from UpdateCytoInfo.
        /// </summary>
        public void SaveSettings()
        {
            this.Save();
        }



    }


   
}
