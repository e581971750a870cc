/*
 * Immutable locator for one QC report row: the UniqueID of the loaded file, the entry's index in
 * that file's worklist, and a child index that is -1 for a file-level entry and otherwise selects
 * a tube or plate child.
 */
using System;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    public class FileContentsRef
    {
        private Guid _UniqueID;
        private int _Index;
        private int _ChildIndex;

        public FileContentsRef(Guid uniqueID, int index, int childIndex)
        {
            _UniqueID = uniqueID;
            _Index = index;
            _ChildIndex = childIndex;
        }

        public Guid UniqueID
        {
            get { return _UniqueID; }
        }

        public int Index
        {
            get { return _Index; }
        }

        public int ChildIndex
        {
            get { return _ChildIndex; }
        }
    }
}
