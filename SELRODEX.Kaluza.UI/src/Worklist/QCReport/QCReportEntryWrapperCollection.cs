/*
 * Keeps the QC report's observable rows of entry wrappers together with the loaded files they came
 * from. Insert and InsertDragFiles flatten a file's worklist into rows, one per file entry and one
 * per tube or plate child. Each row is placed where Update picks for WorkListSortStatus, up to
 * Constants.MaximumQCReportListCount, and the file is kept in the private FileContentsManager only
 * if some row came from it. RemoveAt and ExecuteOpen release a file, and Sort rebuilds the rows
 * and mirrors the order into the model's first worklist entry. After Dispose, the members that
 * call CheckNotDisposed throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    public class QCReportEntryWrapperCollection : IEnumerable<QCReportEntryWrapper>, IDisposable
    {
        /// <summary>
        /// Rows as shown, in the order set by inserts, MoveBefore and Sort; an index into it is the
        /// row index used by RemoveAt, ExecuteOpen and MoveBefore.
        /// </summary>
        private ObservableCollection<QCReportEntryWrapper> _List;
        /// <summary>
        /// Loaded files that still back at least one row; the manager disposes each file it drops.
        /// </summary>
        private FileContentsManager _FileList;
        private AnalysisModel _Model;
        private List<QCReportEntryWrapper> _SelectedList;

        /// <summary>
        /// workliset列表中的项目的排序状态，用于保证新增某一行时实时刷新排序
        /// </summary>
        public SortStatus WorkListSortStatus { get; set; }

        public QCReportEntryWrapperCollection(AnalysisModel model)
        {
            _Model = model;
            _List = new ObservableCollection<QCReportEntryWrapper>();
            _FileList = new FileContentsManager();
            _SelectedList = new List<QCReportEntryWrapper>();
            _List.CollectionChanged += new NotifyCollectionChangedEventHandler(_List_CollectionChanged);
        }

        /// <summary>
        /// Every add, remove, move or reset re-runs each wrapper's IndexString setter with its
        /// current value, so a single insert costs time linear in the list size.
        /// </summary>
        void _List_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (QCReportEntryWrapper wrapper in _List)
            {
                wrapper.IndexString = wrapper.IndexString;
            }
        }

        /// <summary>
        /// The live collection is returned, so callers see and can change the same rows this class
        /// tracks.
        /// </summary>
        public ObservableCollection<QCReportEntryWrapper> List
        {
            get
            {
                CheckNotDisposed();
                return _List;
            }
        }

        public List<QCReportEntryWrapper> SelectedList
        {
            get
            {
                CheckNotDisposed();
                return _SelectedList;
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

        public QCReportEntryWrapper this[int index]
        {
            get
            {
                CheckNotDisposed();
                return _List[index];
            }
        }
        
        /// <summary>
        /// Wrappers are disposed before the list is cleared, and every held file is disposed by the
        /// manager; SelectedList is left as it is.
        /// </summary>
        public void Clear()
        {
            CheckNotDisposed();
            foreach (QCReportEntryWrapper wrapper in _List)
            {
                wrapper.Dispose();
            }
            _List.Clear();
            _FileList.Clear();
        }

        /// <summary>
        /// Duplicates are skipped as List.Contains decides, through the wrapper's Equals; going
        /// through SelectedList makes this throw once disposed.
        /// </summary>
        public void AddSelectedList(QCReportEntryWrapper entry)
        {
            if(!SelectedList.Contains(entry))
            {
                SelectedList.Add(entry);
            }
        }

        /// <summary>
        /// Adds rows for all entries of a loaded file in worklist order, each at the position
        /// Update chooses under WorkListSortStatus, and stops as soon as the list holds
        /// Constants.MaximumQCReportListCount rows.
        /// </summary>
        public void Insert(FileContents contents)
        {
            CheckNotDisposed();
            bool reachedCapacity = false;
            bool hasInsertedEntry = false;
            int insertAt = -1;
            for (int masterIndex = 0; masterIndex < contents.Session.Analysis.Worklist.Count; masterIndex++)
            {
                WorklistEntry entry = contents.Session.Analysis.Worklist[masterIndex];
                switch (entry.ContainerType)
                {
                    case ContainerType.File:
                        // Capacity is tested with == before every single insert, so the count can
                        // reach the limit but never pass it: with one slot left, the next entry
                        // takes it and the one after sets the flag.
                        if (_List.Count == Constants.MaximumQCReportListCount)
                        {
                            reachedCapacity = true;
                        }
                        else 
                        {
                            // Index is the entry's position in the file's worklist; -1 as child
                            // index marks a file-level entry for ExecuteOpen.
                            QCReportEntryWrapper wrapper = new QCReportEntryWrapper(_Model, new FileContentsRef(contents.UniqueID, masterIndex, -1), this);
                            wrapper.Entry = entry;
                            // Only file-level wrappers copy the lock and LJ-plot flags from their
                            // data set here.
                            wrapper.IsLocked = entry.DataSet.IsQCLocked;
                            wrapper.ShowInLJPlot = entry.DataSet.QCDataSetSettings.ShowInLJPlot;
                            // Update returns the row this wrapper belongs at for the current sort
                            // status, computed against the list before the wrapper is inserted.
                            insertAt = wrapper.Update(_List, WorkListSortStatus);
                            _List.Insert(insertAt, wrapper);
                            hasInsertedEntry = true;
                        }
                        break;
                    case ContainerType.Tube:
                    case ContainerType.Plate:
                        for (int childIndex = 0; childIndex < entry.Children.Count; childIndex++)
                        {
                            if (_List.Count == Constants.MaximumQCReportListCount)
                            {
                                reachedCapacity = true;
                                // This break leaves only the child loop; the check after the
                                // switch then ends the outer loop.
                                break;
                            }
                            else
                            {
                                QCReportEntryWrapper wrapper = new QCReportEntryWrapper(_Model, new FileContentsRef(contents.UniqueID, masterIndex, childIndex), this);
                                // Each child is given its parent's file name, which changes the
                                // child entry inside the loaded file.
                                entry.Children[childIndex].FileName = entry.FileName;
                                wrapper.Entry = entry.Children[childIndex];
                                insertAt = wrapper.Update(_List, WorkListSortStatus);
                                _List.Insert(insertAt, wrapper);
                                hasInsertedEntry = true;
                            }
                        }
                        break;
                    default:
                        // Container types other than File, Tube and Plate throw, and the file is
                        // then not registered.
                        throw new NotImplementedException();
                }
                if (reachedCapacity)
                {
                    break;
                }
            }
            // A file is kept only if at least one row came from it; otherwise it is neither stored
            // nor disposed here.
            if (hasInsertedEntry)
            {
                _FileList.Add(contents);
            }
        }

        /// <summary>
        /// Same flattening and capacity rule as Insert, but each new wrapper is also added as a QC
        /// child of the model's first worklist entry at the same row index, and its RelatedUniqueID
        /// records that child. Returns true when the capacity limit stopped the insert, false when
        /// every entry fit.
        /// </summary>
        public bool InsertDragFiles(FileContents contents, AnalysisModel model)
        {
            CheckNotDisposed();
            bool reachedCapacity = false;
            bool hasInsertedEntry = false;
            int insertAt = -1;
            for (int masterIndex = 0; masterIndex < contents.Session.Analysis.Worklist.Count; masterIndex++)
            {
                WorklistEntry entry = contents.Session.Analysis.Worklist[masterIndex];
                switch (entry.ContainerType)
                {
                    case ContainerType.File:
                        if (_List.Count == Constants.MaximumQCReportListCount)
                        {
                            reachedCapacity = true;
                        }
                        else
                        {
                            QCReportEntryWrapper wrapper = new QCReportEntryWrapper(_Model, new FileContentsRef(contents.UniqueID, masterIndex, -1), this);
                            wrapper.Entry = entry;
                            wrapper.IsLocked = entry.DataSet.IsQCLocked;
                            wrapper.ShowInLJPlot = entry.DataSet.QCDataSetSettings.ShowInLJPlot;
                            insertAt = wrapper.Update(_List, WorkListSortStatus);
                            _List.Insert(insertAt, wrapper);
                            //连接LJ&分析窗口QC checkbox
                            if (model.Worklist.Count > 0)
                            {
                                WorklistUtilities.DoInsertQCChild(model, 0, entry, insertAt, true);
                                // The child is read back at insertAt, the index handed to
                                // DoInsertQCChild, which pairs row insertAt of this list with that
                                // child.
                                wrapper.RelatedUniqueID = model.Worklist[0].Children[insertAt].UniqueId;
                            }
                            hasInsertedEntry = true;
                        }
                        break;
                    case ContainerType.Tube:
                    case ContainerType.Plate:
                        for (int childIndex = 0; childIndex < entry.Children.Count; childIndex++)
                        {
                            if (_List.Count == Constants.MaximumQCReportListCount)
                            {
                                reachedCapacity = true;
                                break;
                            }
                            else
                            {
                                QCReportEntryWrapper wrapper = new QCReportEntryWrapper(_Model, new FileContentsRef(contents.UniqueID, masterIndex, childIndex), this);
                                entry.Children[childIndex].FileName = entry.FileName;
                                wrapper.Entry = entry.Children[childIndex];
                                insertAt = wrapper.Update(_List, WorkListSortStatus);
                                _List.Insert(insertAt, wrapper);
                                //连接LJ&分析窗口QC checkbox
                                if (model.Worklist.Count > 0)
                                {
                                    WorklistUtilities.DoInsertQCChild(model, 0, entry.Children[childIndex], insertAt, true);
                                    wrapper.RelatedUniqueID = model.Worklist[0].Children[insertAt].UniqueId;
                                }
                                hasInsertedEntry = true;
                            }
                        }
                        break;
                    default:
                        throw new NotImplementedException();
                }
                if (reachedCapacity)
                {
                    break;
                }
            }
            if (hasInsertedEntry)
            {
                _FileList.Add(contents);
            }
            if (reachedCapacity)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Wraps one entry with no file reference and no file registration; the insertAt argument
        /// is replaced by Update's position, and 0 is returned whatever that position is.
        /// </summary>
        public int Insert(WorklistEntry entry, int insertAt)
        {
            QCReportEntryWrapper wrapper = new QCReportEntryWrapper(_Model, entry, this);
            insertAt = wrapper.Update(_List, WorkListSortStatus);
            _List.Insert(insertAt, wrapper);
            return 0;
        }

        /// <summary>
        /// Drops a row and disposes its file only when no other row comes from the same file. With
        /// three rows from one file, removing two keeps the file loaded and removing the last
        /// disposes it. A row whose file ExecuteOpen already released finds nothing, and only its
        /// wrapper is disposed.
        /// </summary>
        public void RemoveAt(int index)
        {
            CheckNotDisposed();
            FileContentsRef fileContentsRef = _List[index].FileContentsRef;
            FileContents fileContents = _FileList.Find(fileContentsRef.UniqueID);
            if (fileContents != null)
            {
                bool fileContentReferedTo = false;
                foreach (QCReportEntryWrapper wrapper in _List)
                {
                    // Rows are matched by file UniqueID, and the row being removed is excluded by
                    // reference.
                    if (wrapper.FileContentsRef.UniqueID == fileContentsRef.UniqueID &&
                        (object)wrapper != (object)_List[index])
                    {
                        fileContentReferedTo = true;
                        break;
                    }
                }
                if (!fileContentReferedTo)
                {
                    _FileList.Remove(fileContents);
                }
            }
            _List[index].Dispose();
            _List.RemoveAt(index);
        }
        
        /// <summary>
        /// Loads the file, then points every wrapper of the same file at the freshly loaded
        /// entries. The contents then leave the manager, so a later RemoveAt will not find them.
        /// </summary>
        public void ExecuteOpen(int index)
        {
            CheckNotDisposed();
            FileContentsRef fileContentsRef = _List[index].FileContentsRef;
            FileContents fileContents = _FileList.Find(fileContentsRef.UniqueID);
            if (fileContents != null)
            {
                // The file is loaded before its Worklist is read below.
                fileContents.ExecuteLoad();
                // The scan covers the whole list, so wrappers of this file placed before it are
                // updated too.
                for (int subIndex = 0; subIndex < this.Count; subIndex++)
                {
                    QCReportEntryWrapper wrapper = _List[subIndex];
                    if (wrapper.FileContentsRef.UniqueID == fileContentsRef.UniqueID)
                    {
                        // -1 means the row wraps the file-level entry at Index; otherwise it wraps
                        // child ChildIndex of that entry.
                        if (wrapper.FileContentsRef.ChildIndex == -1)
                        {
                            wrapper.Entry = fileContents.Worklist[wrapper.FileContentsRef.Index];
                        }
                        else
                        {
                            wrapper.Entry = fileContents.Worklist[wrapper.FileContentsRef.Index].Children[wrapper.FileContentsRef.ChildIndex];
                        }
                    }
                }
                // Remove also disposes the FileContents.
                _FileList.Remove(fileContents);
            }
        }

        /// <summary>
        /// Moves the rows at the indices in from so they sit, in their original relative order,
        /// just before the row that was at to; to equal to Count moves them to the end. Returns the
        /// new index of the first moved row. With rows A,B,C,D,E, to 4 and from {0,2}: removal
        /// takes C then A, Reverse gives A,C, the list is B,D,E, and insertAt is 4 minus 2 = 2. The
        /// result is B,D,A,C,E, and 2 is returned.
        /// </summary>
        public int MoveBefore(int to, IEnumerable<int> from)
        {
            CheckNotDisposed();
            if (from == null)
            {
                throw new ArgumentNullException("from");
            }
            else if (to < 0 || to > _List.Count)
            {
                throw new ArgumentOutOfRangeException("to");
            }
            else if (from.Any(n => n < 0 || n >= _List.Count))
            {
                throw new ArgumentOutOfRangeException("from");
            }
            else
            {
                List<QCReportEntryWrapper> moveList = new List<QCReportEntryWrapper>();
                // Removing from the highest index down keeps the lower indices still to be removed
                // valid.
                foreach (int n in from.OrderByDescending(n => n))
                {
                    moveList.Add(_List[n]);
                    _List.RemoveAt(n);
                }
                moveList.Reverse();
                // from is enumerated several times, so it must yield the same indices each time.
                int insertAt = to - from.Count(n => n < to);
                for (int n = 0; n < moveList.Count; n++)
                {
                    _List.Insert(insertAt + n, moveList[n]);
                }
                return insertAt;
            }
        }
        
        /// <summary>
        /// Returns the live list's enumerator, so changing the collection while enumerating throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<QCReportEntryWrapper> GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose(false) does nothing in this class, so the finalizer releases neither wrappers
        /// nor files; only an explicit Dispose does.
        /// </summary>
        ~QCReportEntryWrapperCollection()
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
                    foreach (QCReportEntryWrapper wrapper in _List)
                    {
                        wrapper.Dispose();
                    }
                    // Nulling these fields is what CheckNotDisposed detects, and a second Dispose
                    // finds them null and does nothing.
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
            if (_List == null || _FileList == null)
            {
                throw new ObjectDisposedException("QCReportEntryWrapperCollection");
            }
        }
        #endregion

        /// <summary>
        /// Owns the FileContents objects behind the rows: Clear, Remove and Dispose each dispose
        /// the files they drop.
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
                foreach (FileContents fileContents in _List)
                {
                    fileContents.Dispose();
                }
                _List.Clear();
            }

            public void Add(FileContents contents)
            {
                _List.Add(contents);
            }

            public bool Remove(FileContents contents)
            {
                // Files are matched by UniqueID, not by reference; an absent file returns false,
                // and nothing is disposed.
                int index = _List.FindIndex(f => f.UniqueID == contents.UniqueID);
                if (index == -1)
                {
                    return false;
                }
                _List[index].Dispose();
                _List.RemoveAt(index);
                return true;
            }

            public FileContents Find(Guid uniqueID)
            {
                // Returns the first file with this UniqueID, or null when none is held.
                return _List.Find(delegate(FileContents f) { return f.UniqueID == uniqueID; });
            }

            #region IDisposable Members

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
                        foreach (FileContents fileContents in _List)
                        {
                            fileContents.Dispose();
                        }
                        _List = null;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// 专门用于worklist的列表排序,
        /// 回退最终史后worklist要按照指定的会退顺序排，这里有2中处理方式：
        /// 第一种是只处理worklist排序，这样每次有新的变化，引起ListBox更新时会换到原来的顺序，对用户不好
        /// 第二种是同事处理worklist与list的重排,这个方法相对更好一些
        /// </summary>
        public void Sort()
        {
            // Statuses other than the four below leave the order unchanged.
            switch (WorkListSortStatus)
            {
                case SortStatus.NameAsce:
                    // OrderBy is stable, so rows with equal names keep their current relative
                    // order.
                    List<QCReportEntryWrapper> sortedList = this.List.ToList().OrderBy(e => e.DataSetName).ToList();
                    ReorderList(sortedList);
                    break;
                case SortStatus.NameDesc:
                    sortedList = this.List.ToList().OrderByDescending(e => e.DataSetName).ToList();
                    ReorderList(sortedList);
                    break;
                case SortStatus.DateAsce:
                    // Rows without an IndexDate go last in both date orders, in their current
                    // order. IndexDate is compared as a string with the default culture-aware
                    // comparer, so the order follows its text, not a parsed date.
                    sortedList = this.List.ToList().Where(e => !string.IsNullOrEmpty(e.IndexDate)).OrderBy(e => e.IndexDate).ToList();
                    List<QCReportEntryWrapper> temp = this.List.ToList().Where(e => string.IsNullOrEmpty(e.IndexDate)).ToList();
                    sortedList.AddRange(temp);
                    ReorderList(sortedList);
                    break;
                case SortStatus.DateDesc:
                    sortedList = this.List.ToList().Where(e => !string.IsNullOrEmpty(e.IndexDate)).OrderByDescending(e => e.IndexDate).ToList();
                    temp = this.List.ToList().Where(e => string.IsNullOrEmpty(e.IndexDate)).ToList();
                    sortedList.AddRange(temp);
                    ReorderList(sortedList);
                    break;
            }
        }

        #region Private Methods

        /// <summary>
        /// Rebuilds the list in sortedList's order and applies the same permutation to the children
        /// of the model's first worklist entry. newOrder[i] is the new position of the row now at
        /// i: with rows A,B,C sorted to C,A,B it is 1,2,0.
        /// </summary>
        private void ReorderList(IEnumerable<QCReportEntryWrapper> sortedList)
        {
            List<int> newOrder = new List<int>();
            //找出_List中的项目在sortedList中的序号
            int index;
            foreach (QCReportEntryWrapper listEle in this.List)
            {
                index = sortedList.FirstIndex(s => object.ReferenceEquals(s, listEle));
                newOrder.Add(index);
            }

            // The selection is copied before the rebuild and restored after it, so the same
            // wrappers end up selected whatever clearing the list does to SelectedList.
            List<QCReportEntryWrapper> selectedItemBackup = new List<QCReportEntryWrapper>();
            selectedItemBackup.AddRange(this.SelectedList);

            // Clearing through the observable list rather than this.Clear keeps the wrappers and
            // files alive; the reset and each add raise CollectionChanged.
            this.List.Clear();

            foreach (var ele in sortedList)
            {
                this.List.Add(ele);
            }

            //worklist重排
            if (_Model.Worklist.Count > 0)
            {
                // Runs only when the model has a worklist entry; newOrder assumes its children
                // line up row for row with this list.
                _Model.Worklist[0].Children.RearrangeOnlyWorklist(newOrder);
                _Model.PerformChange(new ModelChangedEventArgs(null) { TriggerAfterChanged = false });
            }

            this.SelectedList.Clear();
            this.SelectedList.AddRange(selectedItemBackup);
        }
                    
        
        #endregion
    }
}
