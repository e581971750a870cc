/*
 * Keeps a process-wide map from Guid to LISExportItem for preview use, in a static dictionary on a
 * class that cannot be instantiated. Callers add an entry once with AddExportItem, refresh it with
 * UpdateExportItem, read it with GetExportItem and remove it with DeleteExportItem. Adding never
 * overwrites an entry and updating never adds one.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.LIS
{
    public class LISPreviewData
    {
        private LISPreviewData()
        {

        }

        private static Dictionary<Guid, LISExportItem> _ExportItemDictionary = new Dictionary<Guid, LISExportItem>();

        public static LISExportItem GetExportItem(Guid guid)
        {
            // Returns the stored instance itself, so any change the caller makes acts on the
            // dictionary's entry. An unknown guid gives null.
            if (_ExportItemDictionary.ContainsKey(guid))
            {
                return _ExportItemDictionary[guid];
            }
            return null;
        }

        public static void UpdateExportItem(LISExportItem other, Guid guid)
        {
            if (_ExportItemDictionary.ContainsKey(guid))
            {
                other.CopyTo(_ExportItemDictionary[guid]);
            }
        }

        public static void AddExportItem(LISExportItem other, Guid guid)
        {
            // An existing key is left untouched. The stored object is a new LISExportItem filled
            // through CopyTo, not the caller's own instance.
            if (!_ExportItemDictionary.ContainsKey(guid))
            {
                LISExportItem exportItem = new LISExportItem();
                other.CopyTo(exportItem);
                _ExportItemDictionary.Add(guid, exportItem);
            }
        }

        public static bool Contains(Guid guid)
        {
            return _ExportItemDictionary.ContainsKey(guid);
        }

        public static void DeleteExportItem(Guid guid)
        {
            if (_ExportItemDictionary.ContainsKey(guid))
            {
                _ExportItemDictionary.Remove(guid);
            }
        }
    }

}
