/*
 * Keeps a protocol's list of data set references matched to the data sets of its worklist entry,
 * and carries each edit to the sheets and gates that use those references. CheckObject enforces
 * the rule that the list holds exactly DataSetCount references and that each reference's Index
 * equals its list position. Most edits end by calling it, so the worklist entry must already
 * reflect the change. After any reorder or removal, Adjust renumbers the references. In most of
 * these edits, correlation items, overlay layers, event displays, information sheet cells and
 * gates are updated along with the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
    public sealed partial class DataSetRefCollection
    {
        /// <summary>
        /// Appends a reference for each missing position up to DataSetCount, and for each new one
        /// adds a data set slot to every correlation sheet item. For example, with one reference
        /// and three data sets, references 1 and 2 are added and each correlation item gets two new
        /// slots. If the list is already longer than DataSetCount, the loop does nothing and
        /// CheckObject throws.
        /// </summary>
        internal void Add()
        {
			for (int index = DataSetCount, i = _List.Count; i < index; i++)
            {
                _List.Add(new DataSetRef(this, i));
                foreach (CorrelationSheetItem item in _Owner.Sheets.AllNodes.Select(node => node.Item).OfType<CorrelationSheetItem>())
                {
                    item.CorrelationDataSets.Add();
                }
            }

            CheckObject();
        }

        /// <summary>
        /// Add or delete the number of DataSetRef.
        /// </summary>
        /// <param name="count">Number of DataSetRef.</param>
        public void AdjustQCDataSetRef(int count)
        {
            // This loop only grows the list: references are appended from the current count up to
            // count, and a count at or below the current size changes nothing. No CheckObject runs
            // here, so the list may differ from DataSetCount until a later check.
            for (int i = this._List.Count; i < count; i++)
            {
                _List.Add(new DataSetRef(this, i));
            }
        }

        /// <summary>
        /// Throws unless the list length equals DataSetCount and every reference's Index equals its
        /// position; for example, indexes 0 and 2 at positions 0 and 1 fail the second test.
        /// </summary>
        private void CheckObject()
        {
            if (_List.Count != DataSetCount)
            {
                throw new InvalidOperationException("The number of data set references for this protocol does not match the number of data sets in the worklist entry.");
            }

            if (_List.Where((a, n) => a.Index != n).Any())
            {
                throw new InvalidOperationException("One or more data set reference indexes are incorrect in this protocol.");
            }
        }

        /// <summary>
        /// Trims or pads the list to DataSetCount, then binds every dependent to the first
        /// reference. Event displays on index 0 are repointed to _List[0] and the others lose their
        /// sheet nodes. Correlation items keep one slot, and overlay layers on later indexes are
        /// removed. Gates on later indexes are removed, while index-0 gates are repointed.
        /// </summary>
        internal void Clear()
        {
			int index = DataSetCount;

            while (_List.Count > index)
            {
                _List.RemoveAt(_List.Count - 1);
            }

            while (_List.Count < index)
            {
                _List.Add(new DataSetRef(this, _List.Count));
            }

            // Node IDs are collected here and removed after the loop, so the node sequence is not
            // changed while AllNodes is being enumerated.
            List<int> removedIDs = new List<int>();

            foreach (SheetItem item in _Owner.Sheets.AllNodes.Select(a => a.Item))
            {
                IDisplaysEvents eventDisplay = item as IDisplaysEvents;

                if (eventDisplay != null)
                {
                    if (eventDisplay.DataSetRef.Index == 0)
                    {
                        eventDisplay.DataSetRef = _List[0];
                    }
                    else
                    {
                        removedIDs.Add(item.Owner.ID);
                    }
                }

                CorrelationSheetItem correlationItem = item as CorrelationSheetItem;

                if (correlationItem != null)
                {
                    while (correlationItem.CorrelationDataSets.Count > 1)
                    {
                        correlationItem.CorrelationDataSets.RemoveAt(correlationItem.CorrelationDataSets.Count - 1);
                    }
                }

                OverlaySheetItem overlayItem = item as OverlaySheetItem;
                if (overlayItem != null)
                {
                    // Walks backwards so that RemoveAt does not shift layers that have not been
                    // checked yet.
                    for (int i = overlayItem.OverlayLayers.Count - 1; i >= 0; i--)
                    {
                        var layer = overlayItem.OverlayLayers[i];
                        if (layer.DataSetRef.Index > 0)
                        {                            
                            overlayItem.OverlayLayers.RemoveAt(i);
                        }
                    }
                }
            }

            foreach (int id in removedIDs)
            {
                _Owner.Sheets.RemoveNodeByID(id, true);
            }

            {
                // Gates are sorted into kept and removed lists first, so the gate collection is
                // not changed while AllGates is enumerated.
                List<Gate> removedGates = new List<Gate>();

                {
                    List<Gate> changedDS = new List<Gate>();

                    foreach (Gate gate in _Owner.Gates.AllGates)
                    {
                        if (gate.DataSetRef.Index == 0)
                        {
                            changedDS.Add(gate);
                        }
                        else
                        {
                            removedGates.Add(gate);
                        }
                    }

                    _Owner.Gates.Remove(removedGates);

                    foreach (Gate gate in changedDS)
                    {
                        gate.DataSetRef = _List[0];
                    }

                    CheckObject();
                }
            }
        }

        /// <summary>
        /// Clear the existing datasets when downloading a new protocol.
        /// </summary>
        internal void ClearQC()
        {
            // Trims the list the same way as Clear, but deletes nothing for later data sets: event
            // displays and gates on a nonzero index are repointed to the first reference instead.
            // removedIDs and removedGates stay empty, so the node and gate removal calls below
            // have nothing to remove. Correlation items and overlay layers are trimmed exactly as
            // in Clear.
            int index = DataSetCount;

            while (_List.Count > index)
            {
                _List.RemoveAt(_List.Count - 1);
            }

            while (_List.Count < index)
            {
                _List.Add(new DataSetRef(this, _List.Count));
            }

            List<int> removedIDs = new List<int>();

            foreach (SheetItem item in _Owner.Sheets.AllNodes.Select(a => a.Item))
            {
                IDisplaysEvents eventDisplay = item as IDisplaysEvents;
            
                if (eventDisplay != null && eventDisplay.DataSetRef.Index != 0)
                {
                        eventDisplay.DataSetRef = _List[0];                    
                }

                CorrelationSheetItem correlationItem = item as CorrelationSheetItem;

                if (correlationItem != null)
                {
                    while (correlationItem.CorrelationDataSets.Count > 1)
                    {
                        correlationItem.CorrelationDataSets.RemoveAt(correlationItem.CorrelationDataSets.Count - 1);
                    }
                }

                OverlaySheetItem overlayItem = item as OverlaySheetItem;
                if (overlayItem != null)
                {
                    for (int i = overlayItem.OverlayLayers.Count - 1; i >= 0; i--)
                    {
                        var layer = overlayItem.OverlayLayers[i];
                        if (layer.DataSetRef.Index > 0)
                        {                            
                            overlayItem.OverlayLayers.RemoveAt(i);
                        }
                    }
                }
            }

            foreach (int id in removedIDs)
            {
                _Owner.Sheets.RemoveNodeByID(id, true);
            }

            {
                List<Gate> removedGates = new List<Gate>();

                {
                    List<Gate> changedDS = new List<Gate>();

                    foreach (Gate gate in _Owner.Gates.AllGates)
                    {
                        if (gate.DataSetRef.Index != 0)
                        {
                            changedDS.Add(gate);
                        }                        
                    }

                    _Owner.Gates.Remove(removedGates);

                    foreach (Gate gate in changedDS)
                    {
                        gate.DataSetRef = _List[0];
                    }

                    CheckObject();
                }
            }
        }

        /// <summary>
        /// Starts with a single reference at index 0. _Owner is assigned before CheckObject because
        /// DataSetCount reads the owner's worklist entry; if that entry already has more than one
        /// child, the check throws.
        /// </summary>
        internal DataSetRefCollection(Protocol owner)
        {
            _List = new List<DataSetRef>() { new DataSetRef(this, 0) };
            _Owner = owner;
            CheckObject();
        }

        /// <param name="AddDataSetRefs">
        /// Workaround for Dataset counts greater than 1 cannot be read from a protocol XML file until the first download of a protocol.
        /// </param>
        internal DataSetRefCollection(Protocol owner, bool AddDataSetRefs)
        {
            _List = new List<DataSetRef>() { new DataSetRef(this, 0) };
            _Owner = owner;

			// When set, the list is padded to DataSetCount before the check, so an entry with
			// several children is accepted; when clear, this behaves like the one-argument
			// constructor.
			if (AddDataSetRefs)
            {
                for (int i = _List.Count; i < DataSetCount; i++)
                {
                    _List.Add(new DataSetRef(this, i));
                }
            }

                CheckObject();          
        }

        /// <summary>
        /// References at or after index are renumbered up by one before the new reference is
        /// inserted, so that positions and indexes agree again. For example, with indexes 0, 1, 2
        /// and an index of 1, the old 1 and 2 become 2 and 3 and the new reference sits at position
        /// 1. The final CheckObject needs the worklist entry to already contain the new data set.
        /// </summary>
        internal void Insert(int index)
        {
            foreach (DataSetRef a in _List.Where(a => a.Index >= index))
            {
                a.Adjust(a.Index + 1);
            }

            _List.Insert(index, new DataSetRef(this, index));
            
            foreach (SheetItem item in _Owner.Sheets.AllNodes.Select(a => a.Item))
            {
                CorrelationSheetItem correlationItem = item as CorrelationSheetItem;
                if (correlationItem != null)
                {
                    // Each correlation item gets a slot at the same position, which keeps its
                    // slots aligned with the references.
                    correlationItem.CorrelationDataSets.Insert(index);
                }

                // The change of dataset references requires changing navigation lists in 
                // information sheets.
                InformationSheetItem infoSheetItem = item as InformationSheetItem;
                if (infoSheetItem != null)
                {
                    foreach (InformationSheetItemRow row in infoSheetItem)
                    {
                        for (int i = 0; i < infoSheetItem.ColumnCount; i++)
                        {
                            row[i] = infoSheetItem.InterpreterContext.RenumberDataSet(row[i], index, 1);
                        }
                    }
                }

                // Do the same work for IS_Extended.
                InformationExSheetItem infoExSheetItem = item as InformationExSheetItem;
                if (infoExSheetItem != null)
                {
                    for (int i = 0; i < infoExSheetItem.RowCount; i++)
                    {
                        for (int j = 0; j < infoExSheetItem.ColumnCount; j++)
                        {
                            string value = infoExSheetItem.GetCellValue(i, j);
                            string updatedValue =
                                infoExSheetItem.InterpreterContext.RenumberDataSet(value, index, 1);
                            infoExSheetItem.UpdateCellValue(i, j, updatedValue);
                        }
                    }
                }
            }

            CheckObject();
        }

        /// <summary>
        /// Moves the references at the positions in from so that they sit, in their original
        /// relative order, before the item that was at position to. For example, with A B C D E,
        /// from {1, 3} and to 4: D then B are removed, reversed to B D, and inserted at 4 - 2 = 2,
        /// giving A C B D E before renumbering.
        /// </summary>
        [SuppressMessage("Microsoft.Performance",
            "CA1804:RemoveUnusedLocals")]
        internal void MoveBefore(int to, IEnumerable<int> from)
        {
            // The first listed reference is remembered so that its new position can be found after
            // the move.
            DataSetRef moveRef = null;

            if (from.Count() > 0)
            {
                moveRef = _List[from.First()];
            }

            List<DataSetRef> moving = new List<DataSetRef>();

            // Removing from the highest index down keeps the lower indexes in from valid.
            foreach (int index in from.OrderByDescending(n => n))
            {
                moving.Add(_List[index]);
                _List.RemoveAt(index);    
            }

            // Descending removal collected the items in reverse, so this restores their original
            // order.
            moving.Reverse();

            // Each moved item that stood before to shifts the target down by one.
            int currentTo = to - from.Count(n => n < to);
            _List.InsertRange(currentTo, moving);

            for (int index = 0; index < _List.Count; index++)
            {
                _List[index].Adjust(index);
            }

            // In QC mode only, information sheet cells are renumbered using the moved reference's
            // new one-based position; for B in the example above, which ends at position 2,
            // RenumberQCDataSet receives 3.
            if (_Owner != null && _Owner.Owner != null && moveRef != null && _Owner.Owner.Analysis.Model.IsQCMode)
            {
                int moveDSIndex = _List.FindIndex(d => d == moveRef);

                if (moveDSIndex > -1)
                {
                    SheetList sheets = _Owner.Sheets;

                    // The change of dataset references requires changing navigation lists in 
                    // information sheets.
                    foreach (SheetItem item in sheets.AllNodes.Select(a => a.Item))
                    {
                        InformationSheetItem infoSheetItem = item as InformationSheetItem;
                        if (infoSheetItem != null)
                        {
                            foreach (InformationSheetItemRow row in infoSheetItem)
                            {
                                for (int i = 0; i < infoSheetItem.ColumnCount; i++)
                                {
                                    row[i] = infoSheetItem.InterpreterContext.RenumberQCDataSet(row[i], moveDSIndex + 1);
                                }
                            }
                        }

                        // Do the same work for IS_Extended.
                        InformationExSheetItem infoExSheetItem = item as InformationExSheetItem;
                        if (infoExSheetItem != null)
                        {
                            for (int i = 0; i < infoExSheetItem.RowCount; i++)
                            {
                                for (int j = 0; j < infoExSheetItem.ColumnCount; j++)
                                {
                                    string value = infoExSheetItem.GetCellValue(i, j);
                                    string updatedValue =
                                        infoExSheetItem.InterpreterContext.RenumberQCDataSet(value, moveDSIndex + 1);
                                    infoExSheetItem.UpdateCellValue(i, j, updatedValue);
                                }
                            }
                        }
                    }
                }
            }
            CheckObject();
        }

        /// <summary>
        /// Reorders the references to the positions listed in order, then renumbers them. For
        /// example, order 2, 0, 1 over A B C gives C A B with indexes 0, 1, 2. Sheets, gates and
        /// CheckObject are not involved.
        /// </summary>
        internal void Rearrange(IEnumerable<int> order)
        {
            if (order == null)
            {
                throw new ArgumentNullException("order");
            }

            // Each element of order picks an existing position, so an index out of range throws.
            // The count must match, but duplicates are not rejected, and indexes are
            // renumbered afterwards.
            List<DataSetRef> newList = order.Select(index => _List[index]).ToList();

            // The count is checked before _List is cleared, so an order of the wrong length leaves
            // the collection unchanged.
            if (newList.Count != _List.Count)
            {
                throw new ArgumentOutOfRangeException("order");
            }

            _List.Clear();
            _List.AddRange(newList);

            for (int index = 0; index < _List.Count; index++)
            {
                _List[index].Adjust(index);
            }
        }

        /// <summary>
        /// The final check needs the worklist entry to no longer contain the removed data set; it
        /// also runs when RemoveIndex did nothing.
        /// </summary>
        internal void Remove(int index)
        {
            RemoveIndex(index);
            CheckObject();
        }

        /// <summary>
        /// Does nothing when index has no reference or when only one reference is left, so the last
        /// reference is never removed here. With an owning protocol and worklist entry, dependents
        /// are cleaned up first. Sheets whose event display uses the reference are deleted.
        /// Correlation slots at index and overlay layers on the reference are removed. Information
        /// cells are renumbered with an offset of -1, and the gate list is given the reference to
        /// remove.
        /// </summary>
        internal void RemoveIndex(int index)
        {
            DataSetRef ds = Find(index);

            if (ds != null && _List.Count > 1)
            {            
                if (_Owner != null && _Owner.Owner != null)
                {
                    SheetList sheets = _Owner.Sheets;

                    List<int> deletedIDs = new List<int>();

                    foreach (SheetItem item in sheets.AllNodes.Select(a => a.Item))
                    {
                        IDisplaysEvents eventDisplay = item as IDisplaysEvents;

                        if (eventDisplay != null && ds == eventDisplay.DataSetRef)
                        {
                            deletedIDs.Add(item.Owner.ID);
                        }

                        CorrelationSheetItem correlationItem = item as CorrelationSheetItem;
                        if (correlationItem != null)
                        {
                            correlationItem.CorrelationDataSets.RemoveAt(index);
                        }

                        OverlaySheetItem overlayItem = item as OverlaySheetItem;
                        if (overlayItem != null)
                        {
                            overlayItem.OverlayLayers.RemoveAll(layer => ds == layer.DataSetRef);
                        }

                        // The change of dataset references requires changing navigation lists in 
                        // information sheets.
                        InformationSheetItem infoSheetItem = item as InformationSheetItem;
                        if (infoSheetItem != null)
                        {
                            foreach (InformationSheetItemRow row in infoSheetItem)
                            {
                                for (int i = 0; i < infoSheetItem.ColumnCount; i++)
                                {
                                    row[i] = infoSheetItem.InterpreterContext.RenumberDataSet(row[i], index, -1);
                                }
                            }
                        }

                        // Do the same work for IS_Extended.
                        InformationExSheetItem infoExSheetItem = item as InformationExSheetItem;
                        if (infoExSheetItem != null)
                        {
                            for (int i = 0; i < infoExSheetItem.RowCount; i++)
                            {
                                for (int j = 0; j < infoExSheetItem.ColumnCount; j++)
                                {
                                    string value = infoExSheetItem.GetCellValue(i, j);
                                    string updatedValue =
                                        infoExSheetItem.InterpreterContext.RenumberDataSet(value, index, -1);
                                    infoExSheetItem.UpdateCellValue(i, j, updatedValue);
                                }
                            }
                        }
                    }

                    foreach (int id in deletedIDs)
                    {
                        sheets.RemoveNodeByID(id, false);
                    }

                    GateList gates = _Owner.Gates;
                    gates.Remove(ds);
                }

                // Remaining references are renumbered only if the removal succeeded; for example,
                // removing 1 from 0, 1, 2 turns the old 2 into 1.
                if (_List.Remove(ds))
                {
                    for (int index2 = 0; index2 < _List.Count; index2++)
                    {
                        _List[index2].Adjust(index2);
                    }
                }
            }
        }
    }
}
