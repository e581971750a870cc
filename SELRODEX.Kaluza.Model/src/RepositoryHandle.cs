/*
 * Records a file together with the entries stored for it, each with a length and a cache item.
 * Entries are added through the internal AddEntry and can be read back only inside the assembly.
 * Length is recomputed on each call as the sum of the entry lengths.
 */
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
    internal sealed class RepositoryHandleEntry
    {
        public string Entry { get; set; }
        public long Length { get; set; }
        public FileCacheItem Item { get; set; }
    }

    public sealed class RepositoryHandle
    {
        List<RepositoryHandleEntry> _Entries;
        string _File;

        internal IEnumerable<RepositoryHandleEntry> Entries
        {
            get { return _Entries; }
        }

        public string File
        {
            get { return _File; }
        }

        public long Length
        {
            // Entries of 727 and 100 give 827; with no entries the result is 0.
            get { return _Entries.Sum(e => e.Length); }
        }

        internal void AddEntry(string entry, long length, FileCacheItem item)
        {
            RepositoryHandleEntry re = new RepositoryHandleEntry();

            re.Entry = entry;
            re.Length = length;
            re.Item = item;
            _Entries.Add(re);
        }

        internal RepositoryHandle(string file)
        {
            _Entries = new List<RepositoryHandleEntry>();
            _File = file;
        }
    }
}
