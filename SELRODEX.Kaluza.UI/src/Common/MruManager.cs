/*
 * Keeps a most-recently-used list of paths, newest first, capped at 13 entries and exposed as an
 * observable collection for binding. Adding a path moves an existing case-insensitive match to the
 * front instead of duplicating it. The list round-trips through a StringCollection for settings
 * storage. A set of accepted storage modes lets callers decide whether a path should be recorded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common
{
    public class MruManager
    {
        private const int _MaxMruCount = 13;

        private List<StorageMode> _StorageModesToAccept = new List<StorageMode>();
        private ObservableCollection<string> _MRU = new ObservableCollection<string>();

        public string MruDescription { get; set; }

        public static int MaxMruCount
        {
            get { return _MaxMruCount; }
        }

        public IList<StorageMode> StorageModesToAccept
        {
            get { return this._StorageModesToAccept; }
        }

        public ObservableCollection<string> Mru
        {
            get { return this._MRU; }
        }

        /// <summary>
        /// Linear scan; an empty StorageModesToAccept rejects every mode.
        /// </summary>
        public bool ShouldAllowAdd(StorageMode mode)
        {
            foreach (StorageMode acceptedMode in this.StorageModesToAccept)
            {
                if (acceptedMode == mode)
                {
                    return true;
                }
            }

            return false;
        }

        public void AddToMru(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // Removing first keeps paths unique: adding "File1" when "file1" is third moves it to
            // index 0 with the new casing.
            this.RemoveFromMru(path);
            this._MRU.Insert(0, path);

            // Trims from the end, so the oldest entries drop off once the count passes 13.
            while (this._MRU.Count > MaxMruCount)
            {
                this._MRU.RemoveAt(this._MRU.Count - 1);
            }
        }

        public void RemoveFromMru(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            for (int i = 0; i < this._MRU.Count; i++)
            {
                // Only the first match is removed, and entries that differ only in case count as
                // the same path.
                if (string.Compare(path, this._MRU[i], StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    this._MRU.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Removals run before additions, so a path in both lists ends up present, and the last
        /// path added ends up first.
        /// </summary>
        public void Update(IEnumerable<string> remove, IEnumerable<string> add)
        {
            if (remove != null)
            {
                foreach (string path in remove)
                {
                    this.RemoveFromMru(path);
                }
            }

            if (add != null)
            {
                foreach (string path in add)
                {
                    this.AddToMru(path);
                }
            }
        }

        public StringCollection ConvertToStringCollection()
        {
            StringCollection collection = new StringCollection();
            foreach (string path in this._MRU)
            {
                collection.Add(path);
            }

            return collection;
        }

        public void InitializeFromStringCollection(StringCollection mru)
        {
            this._MRU.Clear();

            if (mru == null)
            {
                return;
            }

            // Iterating from last to first and inserting each path at the front restores the
            // stored order. Duplicates collapse, and with more than 13 stored paths only the first
            // 13 remain.
            for (int i = mru.Count - 1; i >= 0; i--)
            {
                this.AddToMru(mru[i]);
            }
        }
    }
}
