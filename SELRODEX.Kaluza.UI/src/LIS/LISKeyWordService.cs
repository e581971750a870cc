/*
 * Reads keyword/value pairs from the Metadata of the data set that FindDataSet returns for a given
 * index in a worklist entry. One method copies every pair into a new dictionary, and the other
 * looks up a single key and reports through an out flag whether it was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.LIS
{
    public class LISKeyWordService
    {
        public Dictionary<string, string> GetAllFcsKeywordValue(WorklistEntry workListEntry, int datasetIndex)
        {
            DataSet dSet = workListEntry.FindDataSet(datasetIndex); 

            Dictionary<string, string> keyWords = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> m in dSet.Metadata)
            {
                // If a key repeats in Metadata, the first value is kept and later ones are
                // skipped, so Add never throws on a duplicate key.
                if (!keyWords.ContainsKey(m.Key))
                    keyWords.Add(m.Key, m.Value);
            }

            return keyWords;
        }


        /// <summary>
        /// Get a keyword value such as LASER DELAY from the data set metadata
        /// </summary>
        public string GetKeywordValue(WorklistEntry workListEntry, int datasetIndex, string key, out bool valid)
        {
            DataSet dSet = workListEntry.FindDataSet(datasetIndex);

            foreach (KeyValuePair<string, string> m in dSet.Metadata)
            {
                // string.Equals(string) compares ordinally and with case, so a key that differs
                // only in case is not a match and gives valid = false and an empty string.
                if(m.Key.Equals(key))
                {
                    valid = true;
                    return m.Value;
                }
            }

            valid = false;
            return string.Empty;
        }
    }
}
