namespace SELRODEX.Kaluza.Model
{
	using System;
	using System.IO;

	/// <summary>
	/// A reference to a file that is contained within a cache.
	/// </summary>
	/// <remarks>
	/// If this item is finalized while its lifetime is still
	/// <see cref="FileCacheLifetime.Object"/>, the corresponding file will be deleted.
	/// </remarks>
	internal sealed class FileCacheItem : IEquatable<FileCacheItem>
	{
		private FileCache _Cache;
		private string _FullName;
		private FileCacheLifetime _Lifetime;
		private string _Name;

		/// <summary>
		/// Initializes a new instance of a <see cref="FileCacheItem"/> class.
		/// </summary>
		/// <param name="cache">
		/// The owner cache object.
		/// </param>
		/// <param name="name">
		/// The name of the cached item.
		/// </param>
		internal FileCacheItem(FileCache cache, string name)
		{
			_Cache = cache;
			// New items start at the shortest lifetime, so their file is deleted on finalization
			// unless the item is promoted.
			_Lifetime = FileCacheLifetime.Object;
			this.SetName(name);
		}

		/// <summary>
		/// Gets the size, in bytes, of this file cache item.
		/// </summary>
		public long Length
		{
			get
			{
				FileInfo fi = new FileInfo(_FullName);
				if (!fi.Exists)
				{
					// A missing file reads as length 0, not as an error.
					return 0;
				}

				return fi.Length;
			}
		}

		/// <summary>
		/// Gets the lifetime of this instance.
		/// </summary>
		public FileCacheLifetime Lifetime
		{
			get { return _Lifetime; }
		}

		/// <summary>
		/// Gets the name of this cached item.
		/// </summary>
		public string Name
		{
			get { return _Name; }
		}

		/// <summary>
		/// Gets the full name of this cached item, including its path.
		/// </summary>
		public string FullName
		{
			get { return _FullName; }
		}

		/// <summary>
		/// Gets or sets the owner cache object.
		/// </summary>
		internal FileCache Cache
		{
			get { return _Cache; }
			set { _Cache = value; }
		}

		/// <summary>
		/// Compares two file cache items for equality based on their contents.
		/// </summary>
		/// <param name="other">
		/// The other object.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if this object is equal to <paramref name="other"/>,
		/// <see langword="false"/> otherwise.
		/// </returns>
		public bool Equals(FileCacheItem other)
		{
			if (other == null)
			{
				return false;
			}

			// Equality reads both files, so it can throw FileNotFoundException and costs time
			// proportional to the file size.
			return FileSystem.CompareFiles(_FullName, other._FullName);
		}

		/// <summary>
		/// Compares two file cache items for equality based on their contents.
		/// </summary>
		/// <param name="obj">
		/// The other object.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if this object is equal to <paramref name="obj"/>,
		/// <see langword="false"/> otherwise.
		/// </returns>
		public override bool Equals(object obj)
		{
			return this.Equals(obj as FileCacheItem);
		}

		/// <summary>
		/// Releases the system resource of this <see cref="FileCacheItem"/> class.
		/// </summary>
		~FileCacheItem()
		{
			// Deletes the file when this instance is destroyed regardless
			// of what is referencing it (Which is most likely nothing).
			if (_Lifetime == FileCacheLifetime.Object)
			{
				// This runs on the finalizer thread. Any exception thrown by the delete would
				// escape from the finalizer.
				this.DeleteFile();
			}
		}

		/// <summary>
		/// Retrieves a hash code for this object.
		/// </summary>
		/// <returns>
		/// A hash code for this object.
		/// </returns>
		public override int GetHashCode()
		{
			// The hash depends on the length and the XOR of every byte, so files equal by content
			// hash equally, as Equals needs. Reading the file costs I/O on every call.
			int hashCode = this.Length.GetHashCode();

			byte[] buffer = new byte[8192];

			using (Stream file = this.OpenRead(buffer.Length))
			{
				int bytesRead;

				while ((bytesRead = file.Read(buffer, 0, buffer.Length)) > 0)
				{
					for (int x = 0; x < bytesRead; ++x)
					{
						unchecked
						{
							hashCode ^= buffer[x];
						}
					}
				}
			}

			return hashCode;
		}

		/// <summary>
		/// Opens this file for reading.
		/// </summary>
		/// <param name="buffer">
		/// The size of the buffer to use, in bytes.
		/// </param>
		/// <returns>
		/// A stream that is the contents of this file.
		/// </returns>
		public Stream OpenRead(int buffer)
		{
			return new FileStream(_FullName, FileMode.Open, FileAccess.Read, FileShare.Read, buffer, FileOptions.SequentialScan);
		}

		/// <summary>
		/// Promotes the lifetime of this file cache item.
		/// </summary>
		/// <param name="lifetime">
		/// The lifetime at which to promote the file cache item if this value is greater than
		/// <see cref="_Lifetime"/>.
		/// </param>
		public void Promote(FileCacheLifetime lifetime)
		{
			if (lifetime > _Lifetime)
			{
				_Lifetime = lifetime;
				// Freezing is requested only when the lifetime is something other than Object.
				// Demotion is never done here, because lower values are ignored.
				_Cache.Freeze(this, _Lifetime != FileCacheLifetime.Object);
			}
		}

		/// <summary>
		/// Retrieves the <see cref="Name"/> cached item as a string.
		/// </summary>
		/// <returns>
		/// A string representation of this cached item.
		/// </returns>
		public override string ToString()
		{
			return _Name;
		}

		/// <summary>
		/// Writes data to the file associated with this file cache item, replacing its contents.
		/// </summary>
		public void Write(params byte[] data)
		{
			// FileMode.Create truncates an existing file, so the old contents are fully replaced.
			using (FileStream file = new FileStream(_FullName, FileMode.Create, FileAccess.Write))
			{
				file.Write(data, 0, data.Length);
			}
		}

		/// <summary>
		/// Deletes the file associated with this file cache item.
		/// </summary>
		internal void DeleteFile()
		{
			ModelMessage error = this.DeleteFileHandle();

			// The cache is asked to scavenge only when the delete failed in a way that cannot be
			// ignored.
			if (!Util.IsIgnorableDeleteFileError(error))
			{
				if (_Cache != null)
				{
					_Cache.Scavenge(_Name);
				}
			}

			// Clearing the name makes a second delete a no-op, since DeleteFileHandle checks
			// _Name.
			_FullName = null;
			_Name = null;
		}

		/// <summary>
		/// Deletes the file associated with this file cache item without
		/// modifying anything else, such as the state of this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="ModelMessage"/> representing the state of the operation.
		/// </returns>
		internal ModelMessage DeleteFileHandle()
		{
			ModelMessage deleteError = null;
			if (_Name != null)
			{
				string path = Path.GetDirectoryName(_FullName);
				string name = _Name;
				FileSystem.SetFileAttributeNormal(path, name);
				deleteError = FileSystem.DeleteFile(path, name);
			}

			return deleteError;
		}

		/// <summary>
		/// Sets the lifetime of this instance.
		/// </summary>
		/// <param name="lifetime">
		/// The new lifetime value.
		/// </param>
		internal void SetLifetime(FileCacheLifetime lifetime)
		{
			_Lifetime = lifetime;
		}

		/// <summary>
		/// Sets the name of this cached item.
		/// </summary>
		/// <param name="name">
		/// The name of the cached item.
		/// </param>
		internal void SetName(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			// _Cache must already be set, because the full path is built from the cache's folder.
			_FullName = Path.Combine(_Cache.FullPath, name);
			_Name = name;
		}
	}
}
