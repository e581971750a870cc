using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
    public sealed class Worklist : IEnumerable<WorklistEntry>, IEquatable<Worklist>, IReadOnlyCollectionSource<WorklistEntry>, IDisposable
    {
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed. Suppression is OK here.")]
        private Analysis _Analysis;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed. Suppression is OK here.")]
        private readonly BitField _BitField;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed. Suppression is OK here.")]
        private List<WorklistEntry> _List;
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed. Suppression is OK here.")]
        private WorklistEntry _Owner;
        /// <summary>
        /// The sort status of the worklist entries.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed. Suppression is OK here.")]
        private SortStatus _WorkListSort = SortStatus.NoSort;
        /// <summary>
        /// Returns the parent analysis of the worklist. 
        /// </summary>
        /// <value>The parent analysis of the worklist.</value> 
        public Analysis Analysis
        {
            get
            {
                CheckNotDisposed();
                return _Analysis;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the worklist (and all its 
        /// child worklists) are tied to the internal compensation so that any
        /// change to the internal compensation applies to the worklist (and its
        /// child worklists) and vice versa. Always false if the corresponding 
        /// protocol is not linked.
        /// </summary>
        /// <value>Whether the compensation can be linked.</value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the <see cref="Worklist"/> has been disposed.
        /// </exception>
        /// <seealso cref="LinkedCompensation" />
        /// <seealso cref="LinkCompensation" />
        public bool CanLinkCompensation
        {
            get
            {
                CheckNotDisposed();
                return LinkedCompensation.CanLink(this);
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the detector settings of the worklist (and
        /// all its child worklists) are tied to the detector settings of the owner
        /// worklist entry so that any change to the detector settings of the internal 
        /// protocol applies to the worklists (and its child worklists) and vice versa. 
        /// Always false if the corresponding protocol is not linked.
        /// </summary>
        /// <value>Whether the detector settings can be linked.</value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the <see cref="Worklist"/> has been disposed.
        /// </exception>
        /// <seealso cref="LinkedDetectorSettings" />
        /// <seealso cref="LinkSettings" />
        public bool CanLinkSettings
        {
            get
            {
                CheckNotDisposed();
                return LinkedDetectorSettings.CanLink(this);
            }
        }

        /// <summary>
        /// Returns the number of <see cref="WorklistEntry"/> elements in the 
        /// worklist.
        /// </summary>
        /// <value>The number of <see cref="WorklistEntry"/> elements in the 
        /// worklist.</value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the <see cref="Worklist"/> has been disposed.
        /// </exception>
        public int Count
        {
            get
            {
                CheckNotDisposed();
                return _List.Count;
            }
        }

        /// <summary>
        /// Returns the saved link status.
        /// </summary>
        /// <value>Whether or not the compensation should be linked.</value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the <see cref="Worklist"/> has been disposed.
        /// </exception>
        public bool LinkCompensation
        {
            get
            {
                CheckNotDisposed();
                return _BitField.Get(LINK_COMPENSATION);
            }
            set
            {
                CheckNotDisposed();
                // Linking can always be turned off, but it can be turned on only while linking is
                // possible for this worklist.
                if (value && !CanLinkCompensation)
                {
                    throw new ArgumentException("Cannot set LinkCompensation to true because CanLinkCompensation is false.");
                }

                _BitField.Set(LINK_COMPENSATION, value);
            }
        }

        /// <summary>
        /// Returns the saved link status.
        /// </summary>
        /// <value>Whether or not the detector settings should be linked.</value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the <see cref="Worklist"/> has been disposed.
        /// </exception>
        public bool LinkSettings
        {
            get
            {
                CheckNotDisposed();
                return _BitField.Get(LINK_SETTINGS);
            }
            set
            {
                CheckNotDisposed();
                // Same rule as LinkCompensation: setting the flag to true requires that linking is
                // possible.
                if (value && !CanLinkSettings)
                {
                    throw new ArgumentException("Cannot set LinkSettings to true because CanLinkSettings is false.");
                }

                _BitField.Set(LINK_SETTINGS, value);
            }
        }

        /// <summary>
        /// Returns the parent worklist entry of the worklist. 
        /// </summary>
        /// <value>The parent worklist entry of the worklist.</value> 
        public WorklistEntry Owner
        {
            get
            {
                CheckNotDisposed();
                return _Owner;
            }
        }

        /// <summary>
        /// Returns the selected entries.
        /// </summary>
        /// <value>The selected entries.</value>
        public IEnumerable<WorklistEntry> SelectedEntries
        {
            get 
            {
                CheckNotDisposed();
                return _List.Where(e => e.IsSelected);
            }
        }

        /// <summary>
        /// Returns the selected entry count.
        /// </summary>
        /// <value>The selected entry count.</value>
        public int SelectedEntryCount
        {
            get 
            {
                CheckNotDisposed();
                return _List.Count(e => e.IsSelected); 
            }
        }

        /// <summary>
        /// Returns the selected entry index. If no entry is selected, 
        /// the returned value is -1.
        /// </summary>
        /// <value>The selected entry index.</value>
        public int SelectedEntryIndex 
        {
            get
            {
                CheckNotDisposed();
                return _List.FindIndex(e => e.IsSelected);
            }
        }

        /// <summary>
        /// Gets the element at the specified index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the element to get.
        /// </param>
        /// <returns>
        /// The element at the specified index.
        /// </returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the <see cref="Worklist"/> has been disposed.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// index is less than 0.
        /// -or-
        /// index is equal to or greater than <see cref="Count"/>.
        /// </exception>
        public WorklistEntry this[int index]
        {
            get
            {
                CheckNotDisposed();
                return _List[index];
            }
        }

        /// <summary>
        /// Adds a copy of the given source entry to the end of the worklist.
        /// </summary>
        /// <param name="source">The source entry to copy.</param>
        /// <returns>The newly added entry.</returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the <see cref="Worklist"/> has been disposed.
        /// </exception>
        /// <exception cref="System.NotSupportedException">
        /// Thrown if maximum number of entries is reached.
        /// </exception>
        public WorklistEntry AddCopy(WorklistEntry source)
        {
            CheckNotDisposed();
            // The limit depends on the nesting depth, so the same entry count can be allowed at
            // one level and rejected at another.
            if (_List.Count >= GetMaximumCount(Level))
            {
                throw new NotSupportedException();
            }
            WorklistEntry newEntry;
            // Both links are suspended while the copy is filled in, so half-copied values are not
            // propagated. The new entry is registered with the links only after the copy is
            // complete.
            using (LinkedCompensation.Suspend())
            using (LinkedDetectorSettings.Suspend())
            {
                newEntry = AppendNew();
                source.CopyTo(newEntry);
            }
            LinkedCompensation.AddNewEntry(newEntry);
            LinkedDetectorSettings.AddNewEntry(newEntry);
            return newEntry;
        }

        /// <summary>
        /// Adds a new entry to the end of the worklist.
        /// </summary>
        /// <returns>The newly added entry.</returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the <see cref="Worklist"/> has been disposed.
        /// </exception>
        /// <exception cref="System.NotSupportedException">
        /// Thrown if maximum number of entries is reached.
        /// </exception>
        public WorklistEntry AddNew()
        {
            CheckNotDisposed();
            int count = 0;
            int maxCount = 0;
            try
            {
                // The try and catch only rethrow. A throw of the caught variable resets the stack
                // trace to this method.
                count = _List.Count;
                maxCount = GetMaximumCount(Level);
            }
            catch(Exception e)
            {
                throw e;
            }

            if (count >= maxCount)
            {
                throw new NotSupportedException();
            }
            return AppendNew();
        }

        /// <summary>
        /// Adds a new entry to the end of the worklist.
        /// </summary>
        /// <returns>The newly added entry.</returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the <see cref="Worklist"/> has been disposed.
        /// </exception>
        public WorklistEntry AddQCNew()
        {
            CheckNotDisposed();
            // Unlike AddNew, this path applies no per-level maximum, so QC entries can go beyond
            // GetMaximumCount.
            return AppendNew();
        }

        /// <summary>
        /// Returns a read-only wrapper for the current collection.
        /// </summary>
        /// <returns>
        /// A <see cref="ReadOnlyCollection{T}"/> that acts as a read-only 
        /// wrapper around the current <see cref="ICollection{T}"/>.
        /// </returns>
        public ReadOnlyCollection<WorklistEntry> AsReadOnly()
        {
            return _List.AsReadOnly();
        }

        /// <summary>
        /// Removes all the entries from the worklist and resets the link flags. 
        /// The data set references of the owner protocol are cleared as well.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the <see cref="Worklist"/> has been disposed.
        /// </exception>
        /// <remarks>
        /// This is done synchronously. If the call takes a few seconds, the 
        /// application's UI may become unresponsive.
        /// </remarks>
        public void Clear()
        {
            CheckNotDisposed();
            // The link flags are reset even when the list is already empty. The owner's data set
            // references are cleared only when there were entries to remove.
            _BitField.Reset();
            if (_List.Count > 0)
            {
                // Entries are disposed before the list is emptied, because after Clear the list no
                // longer holds references to them.
                DisposeAll();
                _List.Clear();
                if (_Owner != null)
                {
                    _Owner.Protocol.DataSetRefs.Clear();
                }
            }
        }

        public void ClearQC()
        {
            CheckNotDisposed();
            _BitField.Reset();
            if (_List.Count > 0)
            {
                DisposeAll();
                _List.Clear();
                if (_Owner != null)
                {
                    // Same as Clear, except that only the QC part of the owner's data set
                    // references is cleared.
                    _Owner.Protocol.DataSetRefs.ClearQC();
                }
            }
        }

        /// <summary>
        /// Copies the content of the current worklist to the other worklist.
        /// </summary>
        /// <param name="other">The other worklist.</param>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the <see cref="Worklist"/> or the <paramref name="other"/>
        /// has been disposed.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="other"/> is null.
        /// </exception>
        public void CopyTo(Worklist other)
        {
            CheckNotDisposed();
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            other.CheckNotDisposed();
            // The target is cleared first, which disposes its existing entries and resets its
            // flags. Each entry is then copied into a fresh entry through AppendNew, so the
            // owner's data set references of the target grow with it.
            other.Clear();
            foreach (WorklistEntry entry in _List)
            {
                entry.CopyTo(other.AppendNew());
            }
            _BitField.CopyTo(other._BitField);
            other._WorkListSort = _WorkListSort;
        }

        /// <summary>
        /// Releases all resources used by this <see cref="Worklist"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to 
        /// the current <see cref="Worklist"/>. 
        /// </summary>
        /// <param name="obj">
        /// The <see cref="object"/> to compare with the current 
        /// <see cref="Worklist"/>. 
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the specified <see cref="object"/> is 
        /// equal to the current <see cref="Worklist"/>; 
        /// otherwise, <see langword="false"/>. 
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as Worklist);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Worklist"/> is equal to 
        /// the current <see cref="Worklist"/>. 
        /// </summary>
        /// <param name="other">
        /// The <see cref="Worklist"/> to compare with the current 
        /// <see cref="Worklist"/>. 
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the specified <see cref="Worklist"/> is 
        /// equal to the current <see cref="Worklist"/>; 
        /// otherwise, <see langword="false"/>. 
        /// </returns>
        public bool Equals(Worklist other)
        {
            CheckNotDisposed();
            if (other == null)
            {
                return false;
            }

            other.CheckNotDisposed();
            // Equality requires the same link flags, the same sort status and entries that are
            // equal in the same order.
            return Equals(_BitField, other._BitField) &&
                   _WorkListSort == other._WorkListSort &&
                   _List.SequenceEqual(other);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the worklist.
        /// </summary>
        /// <returns>
        /// A <see cref="IEnumerator{WorklistEntry}"/> that can be used to 
        /// iterate through the worklist.
        /// </returns>
        public IEnumerator<WorklistEntry> GetEnumerator()
        {
            CheckNotDisposed();
            return _List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets the hash code for the current <see cref="Worklist"/>.
        /// </summary>
        /// <returns>The hash code for the current <see cref="Worklist"/></returns>
        public override int GetHashCode()
        {
            CheckNotDisposed();
            return _BitField.GetHashCode() ^
                   _WorkListSort.GetHashCode() ^
                   _List.Aggregate(0, (hash, next) => hash ^= next.GetHashCode());
        }

        /// <summary>
        /// Gets the max number of worklist entries that a worklist can have according 
        /// to its tree level.
        /// </summary>
        /// <param name="level">
        /// The level of the tree node that the worklist belongs to, where root starts 
        /// at level 0.
        /// </param>
        /// <returns>
        /// The max number of worklist entries that a worklist can have in the specified hierarchy level.
        /// </returns>
        public static int GetMaximumCount(int level)
        {
            return AnalysisModel.ApplicationStrategy.GetMaximumWorklistCount(level);
        }

        /// <summary>
        /// Returns the index of the given worklist entry in the worklist.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>The index of the entry, or -1 if not found.</returns>
        public int IndexOf(WorklistEntry entry)
        {
            CheckNotDisposed();
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }
            return _List.IndexOf(entry);
        }

        /// <summary>
        /// Inserts a new worklist entry into the worklist at the specified index.
        /// </summary>
        /// <param name="index">The index at which the entry should be inserted.</param>
        /// <returns>The newly inserted entry.</returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the <see cref="Worklist"/> has been disposed.
        /// </exception>
        /// <exception cref="System.NotSupportedException">
        /// Thrown if maximum number of entries is reached.
        /// </exception>
        public WorklistEntry InsertNew(int index)
        {
            CheckNotDisposed();
            if (_List.Count >= GetMaximumCount(Level))
            {
                throw new NotSupportedException();
            }
            // The entry is created inside a batch update, so the change notifications for the
            // insert and the matching data set reference are grouped as one WorklistEntryChanged.
            WorklistEntry newEntry = new WorklistEntry(this);
            using (newEntry.StartBatchUpdate(SyncReason.WorklistEntryChanged))
            {
                _List.Insert(index, newEntry);
                // A reference is inserted only when the list now holds more entries than the owner
                // has references, which keeps the two counts in step without adding a duplicate
                // when a reference already exists.
                if (_Owner != null && _List.Count > _Owner.Protocol.DataSetRefs.Count)
                {
                    _Owner.Protocol.DataSetRefs.Insert(index);
                }
                return newEntry;
            }
        }

        public WorklistEntry InsertQCNew(int index)
        {
            CheckNotDisposed();
            // Same as InsertNew, but without the per-level maximum check.
            WorklistEntry newEntry = new WorklistEntry(this);
            using (newEntry.StartBatchUpdate(SyncReason.WorklistEntryChanged))
            {
                _List.Insert(index, newEntry);
                if (_Owner != null && _List.Count > _Owner.Protocol.DataSetRefs.Count)
                {
                    _Owner.Protocol.DataSetRefs.Insert(index);
                }
                return newEntry;
            }
        }

        /// <summary>
        /// Inserts a copy of the given source entry to the worklist.
        /// </summary>
        /// <param name="index">The index to insert the copy.</param>
        /// <param name="source">The source entry to copy.</param>
        /// <returns>The newly inserted entry.</returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the <see cref="Worklist"/> has been disposed.
        /// </exception>
        /// <exception cref="System.NotSupportedException">
        /// Thrown if maximum number of entries is reached.
        /// </exception>
        public WorklistEntry InsertCopy(int index, WorklistEntry source)
        {
            CheckNotDisposed();
            WorklistEntry newEntry;
            using (LinkedCompensation.Suspend())
            using (LinkedDetectorSettings.Suspend())
            {
                // InsertNew runs inside the suspension, so the maximum-count exception can be
                // thrown here before any link registration takes place.
                newEntry = InsertNew(index);
                source.CopyTo(newEntry);
            }
            LinkedCompensation.AddNewEntry(newEntry);
            LinkedDetectorSettings.AddNewEntry(newEntry);
            return newEntry;
        }

        public WorklistEntry InsertQCCopy(int index, WorklistEntry source)
        {
            CheckNotDisposed();
            WorklistEntry newEntry;
            using (LinkedCompensation.Suspend())
            using (LinkedDetectorSettings.Suspend())
            {
                newEntry = InsertQCNew(index);
                source.CopyTo(newEntry);
            }
            LinkedCompensation.AddNewEntry(newEntry);
            LinkedDetectorSettings.AddNewEntry(newEntry);
            return newEntry;
        }

        /// <summary>
        /// Moves all the specified elements to the specified location.
        /// The order of the specified elements are preserved.
        /// </summary>
        /// <param name="to">The specified location.</param>
        /// <param name="from">The indices of the elements to move.</param>
        /// <returns>
        /// The new index of the first element that has been moved.
        /// </returns>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1623:PropertySummaryDocumentationMustMatchAccessors", Justification = "Reviewed. Suppression is OK here.")]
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
            if (from.Any(n => n < 0 || n >= _List.Count))
            {
                throw new ArgumentOutOfRangeException("from");
            }

            // Get the elements to move and remove them from the list first.
            List<WorklistEntry> entries = new List<WorklistEntry>();
            // Indices are removed from highest to lowest so each RemoveAt leaves the positions
            // still to be read unchanged; ascending order would shift later entries down and
            // remove the wrong ones. Duplicate indices in from would remove two different entries.
            foreach (int nn in from.OrderByDescending(n => n)) // Must use descending order.
            {
                entries.Add(_List[nn]);
                _List.RemoveAt(nn);
            }
            // Entries were collected from highest index to lowest, so reversing restores their
            // original relative order before they are inserted again.
            entries.Reverse();

            // Insert all the elements at the specified location.
            var index = to - from.Count(n => n < to);
            _List.InsertRange(index, entries);

            // Also move the data set references of the owner protocol.
            var parent = _Owner;
            var refList = parent != null ? parent.Protocol.DataSetRefs : null;
            if (refList != null)
            {
                // The data set references get the original to and from values, not the adjusted
                // index, so they follow the same before-removal coordinates as the entry list.
                refList.MoveBefore(to, from);
            }
            return index;
        }

        /// <summary>
        /// Reorders the entries to the specified order.
        /// </summary>
        /// <param name="order">
        /// Specifies how to re-order all the entries. Each element specifies the 
        /// original index of the ith position of the re-ordered list. This 
        /// means that order[0] answers the question: which of the original 
        /// positions will be moved to position 0 of the re-ordered list? 
        /// </param>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1623:PropertySummaryDocumentationMustMatchAccessors", Justification = "Reviewed. Suppression is OK here.")]
        public void Rearrange(IEnumerable<int> order)
        {
            CheckNotDisposed();
            if (order == null)
            {
                throw new ArgumentOutOfRangeException("order");
            }
            // Each element of order is an original index, so an index out of range throws from the
            // list indexer before anything is changed. A repeated index would place the same entry
            // twice while another is dropped, and the length check below would not catch that.
            var entries = order.Select(index => _List[index]).ToList();
            // Only the total length is checked here. The list is still untouched at this point, so
            // a failure leaves the worklist unchanged.
            if (entries.Count != _List.Count)
            {
                throw new ArgumentOutOfRangeException("order");
            }
            _List.Clear();
            _List.AddRange(entries);
            // Unlike the other operations, this one checks DataSetRefs for null before reordering
            // it the same way as the entries.
            if (_Owner != null && _Owner.Protocol.DataSetRefs != null)
            {
                _Owner.Protocol.DataSetRefs.Rearrange(order);
            }
        }

        /// <summary>
        /// Reorders the entries in the worklist, but not the data set references of the owner protocol.
        /// </summary>
        /// <param name="order">
        /// Specifies how to re-order all the entries. Each element specifies the 
        /// new position of the entry at the ith original position; the entry 
        /// moved to position i is the one whose element equals i.
        /// </param>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1623:PropertySummaryDocumentationMustMatchAccessors", Justification = "Reviewed. Suppression is OK here.")]
        public void RearrangeOnlyWorklist(IEnumerable<int> order)
        {
            CheckNotDisposed();
            if (order == null)
            {
                throw new ArgumentOutOfRangeException("order");
            }
            var entries = new List<WorklistEntry>( _List.Count );
            var orderList = order.ToList();
            for( var i = 0; i < orderList.Count; i ++ )
            {
                // Here the meaning of order is inverted compared with Rearrange: position i takes
                // the entry whose order value equals i. For example, order {2, 0, 1} gives the new
                // list {1, 2, 0} in original indices. If no element equals i, FindIndex returns -1
                // and the indexer throws.
                var index = orderList.FindIndex( o => o == i );
                entries.Add(_List[index]);
            }

            // This only compares lengths. Because entries is built from orderList.Count, an order
            // that is shorter or longer than the list is rejected here, after the lookups have
            // run.
            if (entries.Count != _List.Count)
            {
                throw new ArgumentOutOfRangeException("order");
            }
            _List.Clear();
            _List.AddRange(entries);
        }

        /// <summary>
        /// Removes the worklist entry that is at the specified index of the 
        /// Worklist.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the entry to remove.
        /// </param>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the <see cref="Worklist"/> has been disposed.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// index is less than 0.
        /// -or-
        /// index is equal to or greater than <see cref="Count"/>.
        /// </exception>
        public void RemoveAt(int index)
        {
            CheckNotDisposed();
            // The entry is disposed while it is still reachable through the index. The list slot
            // is removed afterwards.
            _List[index].Dispose();
            _List.RemoveAt(index);
            if (_Owner != null)
            {
                // The data set references at the same index are removed from the owner's protocol
                // and from every child of the owner that has an unlocked protocol, so references
                // in sibling protocols stay aligned with the entry positions.
                _Owner.Protocol.DataSetRefs.Remove(index);
                foreach (WorklistEntry child in _Owner.Children)
                {
                    if (child.UnLockedProtocol != null)
                    {
                        child.UnLockedProtocol.DataSetRefs.Remove(index);
                    }
                }
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="Worklist"/> class.
        /// </summary>
        ~Worklist()
        {
            Dispose(false);
        }

        internal BitField BitField
        {
            get
            {
                return _BitField;
            }
        }

        /// <summary>
        /// Gets or sets the sort status of the worklist entries.
        /// </summary>
        /// <value>
        /// The sort status of the Worklist.
        /// </value>
        public SortStatus WorkListSort
        {
            get { return _WorkListSort; }
            // The sort status is only stored here. Setting it does not reorder the entries, and
            // unlike the other members it has no disposal check.
            set { _WorkListSort = value; }
        }

        private int Level
        {
            get
            {
                int level = 0;
                for (WorklistEntry entry = _Owner;
                     entry != null;
                     entry = (entry.Owner != null) ? entry.Owner._Owner : null)
                {
                    ++level;
                }
                return level;
            }
        }

        internal WorklistEntry AppendNew()
        {
            WorklistEntry newEntry = new WorklistEntry(this);
            using (newEntry.StartBatchUpdate(SyncReason.WorklistEntryChanged))
            {
                _List.Add(newEntry);
                if (_Owner != null)
                {
                    // A worklist with an owner keeps one data set reference in the owner's
                    // protocol for each entry, matched by position.
                    _Owner.Protocol.DataSetRefs.Add();
                }
                return newEntry;
            }
        }

        private void CheckNotDisposed()
        {
            // A null analysis is what marks the worklist as disposed. Dispose clears it, so every
            // public member throws after disposal.
            if (_Analysis == null)
            {
                throw new ObjectDisposedException("Worklist");
            }
        }

        private void DisposeAll()
        {
            if (_List != null)
            {
                _List.ForEach(s => s.Dispose());
            }
        }

        /// <summary>
        /// Entries are disposed only on an explicit Dispose. During finalization they are left
        /// alone, because they may already have been finalized. The fields are cleared in both
        /// cases.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeAll();
            }
            _Analysis = null;
            _List = null;
        }

        internal Worklist(Analysis analysis)
        {
            _Analysis = analysis;
            _BitField = new BitField();
            _List = new List<WorklistEntry>();
            _WorkListSort = SortStatus.NoSort;
        }

        /// <summary>
        /// A nested worklist takes its analysis from its owning entry, so the owner must not be
        /// null here.
        /// </summary>
        internal Worklist(WorklistEntry owner)
        {
            _Analysis = owner.Analysis;
            _BitField = new BitField();
            _WorkListSort = SortStatus.NoSort;
            _List = new List<WorklistEntry>();
            _Owner = owner;
        }

        /// <summary>
        /// Link compensation bit flag.
        /// </summary>
        /// <value>A bit flag indicating whether or not the corresponding worklist is 
        /// linked. Zero means no, not zero means yes.</value>
        private const int LINK_COMPENSATION = 1 << 2;

        /// <summary>
        /// Link settings bit flag.
        /// </summary>
        /// <value>A bit flag indicating whether or not the corresponding worklist is 
        /// linked. Zero means no, not zero means yes.</value>
        private const int LINK_SETTINGS = 1 << 3;
    }
}
