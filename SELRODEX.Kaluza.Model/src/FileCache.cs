using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Represents an on-disk cache of ephemeral files.
    /// </summary>
    /// <threadsafety instance="false"/>
    /// <remarks>
    /// An instance of this class is meant to be shared by objects within a
    /// single process but never across processes.
    /// </remarks>
    internal sealed class FileCache :
        IDisposable
    {
        /// <summary>
        /// Acquires a copy of the specified item's file such that the current
        /// cache owns the copy. If the item already belongs to this cache then
        /// it is returned unmodified. If the item is null then null is
        /// returned.
        /// </summary>
        /// <param name="item">The item whose file is to be copied.</param>
        /// <remarks>
        /// When acquireing via copy the temporary name is guaranteed to be
        /// non-conflicting with that of the specified original file. No reuse
        /// is recommended.
        /// </remarks>
        public FileCacheItem AcquireCopy(FileCacheItem item)
        {
            if (item == null)
            {
                return null;
            }

            if (item.Cache == this)
            {
                // No cache transfer needed, already owned by this cache.

                return item;
            }

            // The copy gets a new generated name with the original's extension, so it cannot clash
            // with the source name. The source item and its cache are left as they are.
            return Create(null, Path.GetExtension(item.FullName), item.FullName);
        }

        /// <summary>
        /// Acquires the specified item and its associated file such that the
        /// current cache becomes its owner. If the item already belongs to
        /// this cache then it is returned unmodified. Otherwise the file is
        /// moved into this cache's directory under a newly generated name and
        /// the item is removed from its previous owning cache.
        /// </summary>
        /// <param name="item">The item whose ownership is to be acquired.</param>
        /// <exception cref="KaluzaException">
        /// The file could not be moved. It must still exist in its original
        /// owning cache.
        /// </exception>
        public void Acquire(FileCacheItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (item.Cache == this)
            {
                // No cache transfer needed, already owned by this cache.

                return;
            }

            // The name comes from this cache's counter. Only the extension of the old name is
            // kept.
            string name = GenerateName(Path.GetExtension(item.Name));
            string dest = Path.Combine(_Path, name);

            ModelMessage msg = FileSystem.MoveFile(item.FullName, dest);

            // A message with error code 16014 is tolerated and the transfer goes on. Any other
            // failure throws before any bookkeeping has changed, so the item still belongs to its
            // old cache.
            if (msg != null && msg.ErrorCode != 16014)
            {
                throw new KaluzaException(msg);
            }

            // The item must leave the old cache's map under its old name, so this has to come
            // before SetName.
            item.Cache._CacheItems.Remove(item.Name);
            item.Cache.Freeze(item, false);
            item.Cache = this;
            item.SetName(name);
            _CacheItems[item.Name] = new WeakReference(item);
            // Every lifetime except Object is frozen. The frozen set holds a strong reference,
            // which stops the weak entry from being collected.
            Freeze(item, item.Lifetime != FileCacheLifetime.Object);
        }

        /// <summary>
        /// Creates a cacheable file with the specified name and/or extension
        /// that may additionally be initialized to have the contents of
        /// another specified file.
        /// </summary>
        /// <param name="name">
        /// The name to give the file. There must not be an existing file of
        /// the same name in the cache.
        /// </param>
        /// <param name="extension">
        /// The file extension to apply to an arbitrary file name following
        /// a well-known pattern.
        /// </param>
        /// <param name="path">
        /// The path from which to obtain the initial content for the item.
        /// If path is null then no content is copied.
        /// </param>
        /// <returns>
        /// An object representing the created file.
        /// </returns>
        /// <remarks>
        /// Exactly one of name or extension must be non-null. A null name
        /// causes the file to be given an arbitrary name that also possesses
        /// the specified extension. Whatever string is used for extension is
        /// prepended with '.' if one does not already exist.
        /// </remarks>
        public FileCacheItem Create(string name, string extension, string path)
        {
            CheckNotDisposed();

            if (name == null && extension == null)
            {
                throw new ArgumentException(
                    "either name or extension must be non-null");
            }

            if (name != null && extension != null)
            {
                throw new ArgumentException(
                    "both name and extension cannot be non-null");
            }

            FileCacheItem item = null;

            if (name != null)
            {
                // Find drops entries whose item has been collected, so the name of a collected
                // item can be used again.
                if (Find(name) != null)
                {
                    throw new ArgumentException(
                        "name already exists in cache");
                }

                item = new FileCacheItem(this, name);
            }
            else if (extension != null)
            {
                bool success = false;

                // A generated name can still exist on disk, for example from an earlier run. Up to
                // _MaxAttempts (10) names are tried before giving up.
                for (int i = 0; i < _MaxAttempts; i++)
                {
                    name = GenerateName(extension);

                    try
                    {
                        if (!FileSystem.Exists(_Path, name))
                        {
                            string fullPath = Path.Combine(_Path, name);

                            // CreateNew fails if the file already exists, so the name is reserved
                            // even when a file appears between the Exists check and this open. The
                            // empty file stays behind as the item's file.
                            using (FileStream lockFile = new FileStream(
                                fullPath, FileMode.CreateNew,
                                FileAccess.ReadWrite, FileShare.Read))
                            {
                                item = new FileCacheItem(this, Path.GetFileName(lockFile.Name));
                                success = true;
                                break;
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // An IOException for a file that now exists counts as a name conflict and
                        // the next name is tried. Any other IOException is rethrown.
                        if (!FileSystem.Exists(_Path, name))
                        {
                            throw;
                        }
                    }
                }

                if (!success)
                {
                    throw new IOException("unresolvable name conflict");
                }
            }

            Debug.Assert(item != null);
            // Only a weak reference is kept, so an unfrozen item can be collected once its users
            // let it go.
            _CacheItems[item.Name] = new WeakReference(item);

            if (path != null)
            {
                // Truncate empties the item's file before copying, and the source is copied in
                // 8192-byte chunks. A read of zero bytes marks the end of the source.
                using (FileStream targ =
                    new FileStream(item.FullName, FileMode.Truncate, FileAccess.Write, FileShare.Read))
                {
                    byte[] buffer = new byte[8192];

                    using (FileStream src =
                        new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        for (; ; )
                        {
                            int count = src.Read(buffer, 0, buffer.Length);

                            if (count <= 0)
                            {
                                break;
                            }

                            targ.Write(buffer, 0, count);
                        }
                    }
                }
            }

            return item;
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the resources held by this object.
        /// </summary>
        public void Dispose()
        {
            // Dispose also runs from the finalizer. Every step checks its field for null and the
            // fields are nulled as they are released, so a second call repeats none of the work.
            if (_CacheMap != null)
            {
                _CacheMap.Remove(_Session);
            }

            if (_CacheItems != null)
            {
                Purge();
                _CacheItems = null;
                _Frozen = null;
            }

            if (_Lock != null)
            {
                string lockName = _Lock.Name;
                string lockFile = Path.GetFileName(lockName);

                // The lock handle is closed before the lock file is deleted; while this cache
                // holds it open, other handles are limited to reading.
                _Lock.Dispose();
                _Lock = null;

                ModelMessage msg =
                    Delete(Path.GetDirectoryName(lockName), lockFile);

                // A lock file that fails to delete with an error that is not ignorable joins the
                // scavenge list.
                if (!Util.IsIgnorableDeleteFileError(msg) && _Scavenge != null)
                {
                    _Scavenge.Add(lockFile);
                }
            }

            // The scavenge pass runs after Purge and the lock release, so files freed by those
            // steps can now be deleted. Names that still fail are kept.
            if (_Scavenge != null)
            {
                List<string> remaining = new List<string>();

                foreach (string name in _Scavenge)
                {
                    ModelMessage msg = Delete(_Path, name);

                    if (!Util.IsIgnorableDeleteFileError(msg))
                    {
                        remaining.Add(name);
                    }
                }

                _Scavenge = remaining;
            }

            // The directory is removed last, once its files are gone. _Path is cleared only when
            // removal succeeds or the error is ignorable.
            if (_Path != null)
            {
                ModelMessage msg =
                    FileSystem.RemoveDirectory(
                        Path.GetDirectoryName(_Path), Path.GetFileName(_Path));

                if (Util.IsIgnorableDeleteFileError(msg))
                {
                    _Path = null;
                }
            }
        }

        #endregion

        //--------------------------------------------------
        // CONSTRUCTOR
        //--------------------------------------------------

        /// <summary>
        /// Creates an empty file cache.
        /// </summary>
        public FileCache()
        {
            // The frozen set compares by reference, so two distinct items count separately even if
            // their Equals says they match.
            _Frozen = new HashSet<FileCacheItem>(new ReferenceComparer<FileCacheItem>());
            // Names are matched ordinally and without regard to case, so names that differ only in
            // case share one entry.
            _CacheItems = new Dictionary<string, WeakReference>(
                StringComparer.OrdinalIgnoreCase);
            _Scavenge = new List<string>();
            _Session = Guid.NewGuid();

            string temp = Path.GetTempPath();
            string name = "Kaluza";

            // Path.ChangeExtension replaces the previous suffix rather than appending to it. After
            // i = 0 the next name is "Kaluza.000000", never "Kaluza.000000.000001". The bound
            // matches MakeString's range.
            for (int i = 0; i < 1000000; i++)
            {
                // The directory "Kaluza" is tried first, then "Kaluza.000000",
                // "Kaluza.000001" and so on until one can be created.

                if (FileSystem.CreateDirectory(temp, name) == null)
                {
                    _Path = Path.Combine(temp, name);
                    // The lock file is created with CreateNew inside the new directory and kept
                    // open until Dispose.
                    _Lock = LockFile(_Path);
                    break;
                }

                name = Path.ChangeExtension(name, MakeString(i));
            }

            if (_Path == null)
            {
                throw new InvalidOperationException(
                    "unable to create file cache directory");
            }

            // The map is static and shared by all caches in the process, keyed by session.
            if (_CacheMap == null)
            {
                _CacheMap = new Dictionary<Guid, FileCache>();
            }

            // Registration lets FindCache resolve this cache from its session; Dispose removes the
            // entry again.
            _CacheMap[_Session] = this;
        }

        /// <summary>
        /// Disposes the object prior to being garbage collected.
        /// </summary>
        ~FileCache()
        {
            // Runs the full Dispose when the cache was never disposed explicitly.
            Dispose();
        }

        //--------------------------------------------------
        // METHODS
        //--------------------------------------------------

        /// <summary>
        /// Gets a cacheable file with the specified name or null if a file
        /// with that name does not exist in the cache.
        /// </summary>
        /// <param name="name">
        /// The name of the file whose instance is sought.
        /// </param>
        /// <remarks>
        /// An entry whose item has already been garbage collected is removed
        /// from the cache and null is returned.
        /// </remarks>
        public FileCacheItem Find(string name)
        {
            CheckNotDisposed();

            if (name == null)
            {
                return null;
            }

            WeakReference reference;

            // A hit whose target has been collected is removed and returns null, the same as a
            // miss.
            if (_CacheItems.TryGetValue(name, out reference))
            {
                FileCacheItem item = reference.Target as FileCacheItem;

                if (item == null)
                {
                    _CacheItems.Remove(name);
                }

                return item;
            }

            return null;
        }

        /// <summary>
        /// Finds a file cache by its unique session identifier.
        /// </summary>
        /// <param name="value">The unique session identifier.</param>
        /// <returns>The cache associated with the specified session
        /// identifier; otherwise null if no cache present matches the
        /// specified identifier.</returns>
        public static FileCache FindCache(Guid value)
        {
            if(_CacheMap != null)
            {
                FileCache cache = null;
                if(_CacheMap.TryGetValue(value, out cache))
                {
                    return cache;
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes all cached objects whose lifetime is not forever and
        /// clears internal structures as to not retain any references.
        /// </summary>
        public void Purge()
        {
            foreach (WeakReference reference in _CacheItems.Values)
            {
                FileCacheItem item = reference.Target as FileCacheItem;

                // Items with lifetime Forever keep their files. All map and frozen entries are
                // still dropped below.
                if (item != null && item.Lifetime != FileCacheLifetime.Forever)
                {
                    item.DeleteFile();
                }
            }

            _CacheItems.Clear();
            // Clearing the frozen set drops the strong references that kept frozen items alive.
            _Frozen.Clear();
        }

        /// <summary>
        /// Deletes all files that were scheduled to be deleted but could not
        /// be do to remaining file locks.
        /// </summary>
        public void ScavengeAll()
        {
            List<string> remaining = new List<string>();

            // Names that still cannot be deleted, other than with ignorable errors, are kept for a
            // later pass; the others are dropped.
            foreach (string name in _Scavenge)
            {
                ModelMessage msg = Delete(_Path, name);

                if (!Util.IsIgnorableDeleteFileError(msg))
                {
                    remaining.Add(name);
                }
            }

            _Scavenge = remaining;
        }

        //--------------------------------------------------
        // PROPERTIES
        //--------------------------------------------------

        /// <summary>
        /// Gets a full path to the cache directory.
        /// </summary>
        public string FullPath
        {
            get
            {
                CheckNotDisposed();
                return _Path;
            }
        }

        /// <summary>
        /// Gets a unique identifier for the current cache session.
        /// </summary>
        public Guid Session
        {
            get
            {
                CheckNotDisposed();
                return _Session;
            }
        }

        //--------------------------------------------------
        // PRIVATE METHODS USED INTERNALLY
        //--------------------------------------------------

        private void CheckNotDisposed()
        {
            // Dispose sets _CacheItems to null, so this field marks whether the cache has been
            // disposed.
            if (_CacheItems == null)
            {
                throw new ObjectDisposedException("FileCache");
            }
        }

        private static ModelMessage Delete(string path, string name)
        {
            // The attributes are set to normal first so that a read-only file can still be
            // deleted.
            FileSystem.SetFileAttributeNormal(path, name);
            return FileSystem.DeleteFile(path, name);
        }

        internal void Freeze(FileCacheItem item, bool set)
        {
            if (set)
            {
                _Frozen.Add(item);
            }
            else
            {
                _Frozen.Remove(item);
            }
        }

        internal string GenerateName(string extension)
        {
            // Pre-increment, so the first generated name is "000001" plus the extension.
            // ChangeExtension adds the '.' when the extension lacks one, for example "tmp" becomes
            // "000001.tmp". MakeString throws once the counter passes 999999.
            return Path.ChangeExtension(MakeString(++_NextID), extension);
        }

        private static FileStream LockFile(string path)
        {
            // CreateNew makes this throw if a lock file is already present in the directory.
            return new FileStream(
                Path.Combine(path, "lock.lock"), FileMode.CreateNew,
                FileAccess.ReadWrite, FileShare.Read);
        }

        private static string MakeString(int value)
        {
            if (value < 0 || value >= 1000000)
            {
                throw new ArgumentOutOfRangeException("value");
            }

            // The value is zero-padded to six digits with invariant culture, for example 42
            // becomes "000042".
            return String.Format(CultureInfo.InvariantCulture, "{0:000000}", value);
        }

        internal void Scavenge(string name)
        {
            _Scavenge.Add(name);
        }

        //--------------------------------------------------
        // FIELDS
        //--------------------------------------------------

        private const int _MaxAttempts = 10;
        private static Dictionary<Guid, FileCache> _CacheMap;
        private Dictionary<string, WeakReference> _CacheItems;
        private HashSet<FileCacheItem> _Frozen;
        private FileStream _Lock;
        private int _NextID;
        private string _Path;
        private List<string> _Scavenge;
        private Guid _Session;
    }
}
