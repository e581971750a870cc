/*
 * Holds the ordered batch input list of entry wrappers together with the FileContents objects they
 * came from. Insert expands a file's worklist into wrappers, up to the maximum list count, and
 * registers the contents. Each wrapper points back through a FileContentsRef holding the contents'
 * unique ID, the worklist index and a child index. RemoveAt and ExecuteOpen look the contents up
 * by that ID and drop it when it is no longer needed. The collection disposes both the wrappers
 * and the contents it tracks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
	public class BatchEntryWrapperCollection : IEnumerable<BatchEntryWrapper>, IDisposable
	{
		/// <summary>
		/// Tracks FileContents by UniqueID and disposes whatever it clears or removes.
		/// </summary>
		private class FileContentsManager : IDisposable
		{
			private List<FileContents> _List;

			public FileContentsManager()
			{
				_List = new List<FileContents>();
			}

			public void Clear()
			{
				foreach (FileContents contents in _List)
				{
					contents.Dispose();
				}
				_List.Clear();
			}

			public void Add(FileContents contents)
			{
				_List.Add(contents);
			}

			public bool Remove(FileContents contents)
			{
				// Matches on UniqueID rather than reference and disposes the stored object;
				// returns false when nothing matches.
				int i = _List.FindIndex(delegate(FileContents f)
				{
					return f.UniqueID == contents.UniqueID;
				});
				if (i == -1)
				{
					return false;
				}
				_List[i].Dispose();
				_List.RemoveAt(i);
				return true;
			}

			public FileContents Find(Guid uniqueID)
			{
				return _List.Find(delegate(FileContents f)
				{
					return f.UniqueID == uniqueID;
				});
			}

			~FileContentsManager()
			{
				Dispose(false);
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			protected virtual void Dispose(bool disposing)
			{
				if (disposing)
				{
					if (_List != null)
					{
						foreach (FileContents contents in _List)
						{
							contents.Dispose();
						}

						_List = null;
					}
				}
			}
		}

		private ObservableCollection<BatchEntryWrapper> _List;
		private FileContentsManager _FileList;
		private AnalysisModel _Model;

		public BatchEntryWrapperCollection(AnalysisModel model)
		{
			_Model = model;
			_List = new ObservableCollection<BatchEntryWrapper>();
			_FileList = new FileContentsManager();
		}

		public ObservableCollection<BatchEntryWrapper> List
		{
			get
			{
				CheckNotDisposed();
				return _List;
			}
		}

		public int Count
		{
			get
			{
				CheckNotDisposed();
				return _List.Count;
			}
		}

		public BatchEntryWrapper this[int index]
		{
			get
			{
				CheckNotDisposed();
				return _List[index];
			}
		}

		// ------------------------------------------------------

		public void Clear()
		{
			CheckNotDisposed();
			foreach (BatchEntryWrapper wrapper in _List)
			{
				wrapper.Dispose();
			}
			_List.Clear();
			_FileList.Clear();
		}

		public int Insert(int index, FileContents contents)
		{
			CheckNotDisposed();
			bool overrun = false;
			bool inserted = false;
			int current = index;
			// Wrappers go in consecutively from index, and current advances so the file's order is
			// kept.
			for (int idx = 0; idx < contents.Session.Analysis.Worklist.Count; ++idx)
			{
				WorklistEntry entry = contents.Session.Analysis.Worklist[idx];

				switch (entry.ContainerType)
				{
					case ContainerType.Everything:
						{
							// Once the list reaches MaximumBatchInputListCount, the rest of the
							// file is skipped and the outer loop stops.
							if (_List.Count == Constants.MaximumBatchInputListCount)
							{
								overrun = true;
							}
							else
							{
								// A child index of -1 marks a top-level entry, which ExecuteOpen
								// relies on.
								BatchEntryWrapper wrapper = new BatchEntryWrapper(_Model, new FileContentsRef(contents.UniqueID, idx, -1));
								wrapper.Entry = entry;
								_List.Insert(current, wrapper);
								++current;
								inserted = true;
							}
						}
						break;
					case ContainerType.Group:
					case ContainerType.RunningList:
						{
							// Each group or running-list child gets its own wrapper; the parent
							// itself is not listed.
							for (int idx2 = 0; idx2 < entry.Children.Count; ++idx2)
							{
								if (_List.Count == Constants.MaximumBatchInputListCount)
								{
									overrun = true;
									break;
								}
								BatchEntryWrapper wrapper = new BatchEntryWrapper(_Model, new FileContentsRef(contents.UniqueID, idx, idx2));
								// Copies the parent's file name onto the child so the wrapper's
								// ToolTip can show it.
								entry.Children[idx2].FileName = entry.FileName;
								wrapper.Entry = entry.Children[idx2];
								_List.Insert(current, wrapper);
								++current;
								inserted = true;
							}
						}
						break;
					default:
						throw new NotImplementedException();
				}
				if (overrun)
				{
					break;
				}
			}
			// Contents are tracked only if at least one wrapper was inserted; otherwise the
			// collection neither keeps nor disposes them.
			if (inserted)
			{
				_FileList.Add(contents);
			}
			// Returns the count inserted: starting at index 3 and adding two wrappers leaves
			// current at 5 and returns 2.
			return (current - index);
		}

		public void RemoveAt(int index)
		{
			CheckNotDisposed();
			FileContentsRef reference = _List[index].FileContentsRef;
			FileContents contents = _FileList.Find(reference.UniqueID);
			if (contents != null)
			{
				bool contains = false;
				// The contents are released only when no other wrapper still refers to the same
				// UniqueID.
				foreach (BatchEntryWrapper wrapper in _List)
				{
					if (wrapper.FileContentsRef.UniqueID == reference.UniqueID && wrapper != _List[index])
					{
						contains = true;
						break;
					}
				}
				if (!contains)
				{
					_FileList.Remove(contents);
				}
			}
			_List[index].Dispose();
			_List.RemoveAt(index);
		}

		public void ExecuteOpen(int index)
		{
			CheckNotDisposed();
			FileContentsRef reference = _List[index].FileContentsRef;
			FileContents contents = _FileList.Find(reference.UniqueID);
			if (contents != null)
			{
				contents.ExecuteLoad();
				// Only wrappers at or after index are re-pointed at entries from the loaded
				// contents.
				for (int idx = index; idx < Count; ++idx)
				{
					BatchEntryWrapper wrapper = _List[idx];
					if (wrapper.FileContentsRef.UniqueID == reference.UniqueID)
					{
						if (wrapper.FileContentsRef.ChildIndex == -1)
						{
							wrapper.Entry = contents.Worklist[wrapper.FileContentsRef.Index];
						}
						else
						{
							wrapper.Entry = contents.Worklist[wrapper.FileContentsRef.Index].Children[wrapper.FileContentsRef.ChildIndex];
						}
					}
				}
				// The contents are then removed and disposed, so later lookups by this ID find
				// nothing.
				_FileList.Remove(contents);
			}
		}

		public int MoveBefore(int to, IEnumerable<int> from)
		{
			CheckNotDisposed();
			if (from == null)
			{
				throw new ArgumentNullException("from");
			}
			if (to < 0 || to > _List.Count)
			{
				throw new ArgumentOutOfRangeException("to");
			}
			if (from.Any(delegate(int n) { return n < 0 || n >= _List.Count; }))
			{
				throw new ArgumentOutOfRangeException("from");
			}
			List<BatchEntryWrapper> fromThings = new List<BatchEntryWrapper>();
			// Removing in descending order keeps the indices still to be removed valid; Reverse
			// then restores ascending order.
			foreach (int n in from.OrderByDescending(delegate(int n) { return n; }))
			{
				fromThings.Add(_List[n]);
				_List.RemoveAt(n);
			}
			fromThings.Reverse();
			// Example: for [A,B,C,D,E] with to=4 and from={1,3}, two indices lie below 4, so
			// actualTo is 2 and the result is [A,C,B,D,E], with B and D before E.
			int actualTo = to - from.Count(delegate(int n) { return n < to; });
			for (int idx = 0; idx < fromThings.Count; ++idx)
			{
				_List.Insert(actualTo + idx, fromThings[idx]);
			}
			return actualTo;
		}

		// ------------------------------------------------------

		public IEnumerator<BatchEntryWrapper> GetEnumerator()
		{
			return _List.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		~BatchEntryWrapperCollection()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_List != null)
				{
					foreach (BatchEntryWrapper wrapper in _List)
					{
						wrapper.Dispose();
					}
					_List = null;
				}
				if (_FileList != null)
				{
					_FileList.Dispose();
					_FileList = null;
				}
				_Model = null;
			}
		}

		private void CheckNotDisposed()
		{
			// The collection counts as disposed when either field is null.
			if (_List == null || _FileList == null)
			{
				throw new ObjectDisposedException("BatchEntryWrapperCollection");
			}
		}
	}
}
