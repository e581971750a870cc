/*
 * Describes where a worklist drop would land: an insert position, a set of entries to replace, or
 * both, optionally inside a container. Instances come only from the static Build methods, which
 * use -1 to mean "not set" for the insert and container indexes. When an insert cannot fit because
 * the worklist or container is at its limit, they fall back to the shared Empty state or drop just
 * the insert. Callers read the result through the read-only properties and the IsInsert and
 * IsContainerState flags.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    public class DropState
    {
        /// <summary>
        /// Shared "nothing to do" state: no insert, no replace target and no container. Empty
        /// returns this same instance every time.
        /// </summary>
        private static readonly DropState _Empty = new DropState
        {
            _InsertIndex = -1,
            _ReplaceType = WorklistUnit.None,
            _ReplaceIndexes = new List<int>(0),
            _ContainerIndex = -1,
            _InsertType = InsertType.Standard
        };

        /// <summary>
        /// Position where the dragged items would be inserted, or -1 when the drop inserts nothing.
        /// </summary>
        private int _InsertIndex;

        private WorklistUnit _ReplaceType;

        /// <summary>
        /// Indexes of the entries the drop would replace, or an empty list for a pure insert. The
        /// replace builders keep the caller's list object as given.
        /// </summary>
        private IList<int> _ReplaceIndexes;

        /// <summary>
        /// Index of the target container entry, or -1 when the drop is at the top level.
        /// </summary>
        private int _ContainerIndex;

        /// <summary>
        /// Only the top-level insert builder and Empty set this. The other builders leave the
        /// enum's default value.
        /// </summary>
        private InsertType _InsertType;

        public int InsertIndex
        {
            get
            {
                return this._InsertIndex;
            }
        }

        public WorklistUnit ReplaceType
        {
            get
            {
                return this._ReplaceType;
            }
        }

        public IList<int> ReplaceIndexes
        {
            get
            {
                return this._ReplaceIndexes;
            }
        }

        public int ContainerIndex
        {
            get
            {
                return this._ContainerIndex;
            }
        }

        public InsertType InsertType
        {
            get
            {
                return this._InsertType;
            }
        }

        /// <summary>
        /// True when the drop targets a container's children rather than the top-level list.
        /// </summary>
        public bool IsContainerState
        {
            get
            {
                return this._ContainerIndex != -1;
            }
        }

        /// <summary>
        /// Based on the -1 marker, so an insert-and-replace state built at the limit reports false
        /// here while still carrying its replace indexes.
        /// </summary>
        public bool IsInsert
        {
            get
            {
                return this._InsertIndex != -1;
            }
        }

        public bool IsReplace
        {
            get
            {
                return false;
            }
        }

        public static DropState Empty
        {
            get
            {
                return _Empty;
            }
        }

        /// <summary>
        /// Top-level insert. A drop is refused only when the worklist is full and the drop comes
        /// from Windows Explorer. With the list at WorklistMax, an Explorer drop returns Empty,
        /// while an in-application drag still keeps insertIndex.
        /// </summary>
        public static DropState BuildInsertState(int insertIndex, int worklistCount, bool isFromWindowsExplorer, InsertType insertType)
        {
            if (worklistCount == WorklistUtilities.WorklistMax && isFromWindowsExplorer)
            {
                return Empty;
            }
            return new DropState
            {
                _InsertIndex = insertIndex,
                _ReplaceType = WorklistUnit.None,
                _ReplaceIndexes = new List<int>(0),
                _ContainerIndex = -1,
                _InsertType = insertType
            };
        }

        /// <summary>
        /// Replace without insert. A null index list throws ArgumentNullException; an empty list is
        /// accepted.
        /// </summary>
        public static DropState BuildReplaceState(WorklistUnit replaceType, IList<int> replaceIndexes)
        {
            if (replaceIndexes == null)
            {
                throw new System.ArgumentNullException("replaceIndexes");
            }
            return new DropState
            {
                _InsertIndex = -1,
                _ReplaceType = replaceType,
                _ReplaceIndexes = replaceIndexes,
                _ContainerIndex = -1
            };
        }

        /// <summary>
        /// Unlike BuildInsertState, a full worklist does not return Empty. The replace part is kept
        /// and only the insert is dropped, by setting its index to -1. The count is compared for
        /// equality, so only a count exactly at WorklistMax suppresses the insert.
        /// </summary>
        public static DropState BuildInsertAndReplaceState(int insertIndex, int worklistCount, WorklistUnit replaceType, IList<int> replaceIndexes)
        {
            if (replaceIndexes == null)
            {
                throw new System.ArgumentNullException("replaceIndexes");
            }
            return new DropState
            {
                _InsertIndex = worklistCount == WorklistUtilities.WorklistMax ? -1 : insertIndex,
                _ReplaceType = replaceType,
                _ReplaceIndexes = replaceIndexes,
                _ContainerIndex = -1
            };
        }

        /// <summary>
        /// Insert into a container's children. A container count exactly at ContainerMax yields
        /// Empty, so the container index is lost as well.
        /// </summary>
        public static DropState BuildInsertChildState(int containerIndex, int insertIndex, int containerCount)
        {
            if (containerCount == WorklistUtilities.ContainerMax)
            {
                return Empty;
            }
            return new DropState
            {
                _InsertIndex = insertIndex,
                _ReplaceType = WorklistUnit.None,
                _ReplaceIndexes = new List<int>(0),
                _ContainerIndex = containerIndex
            };
        }

        /// <summary>
        /// Replace inside a container with no insert. A null index list throws.
        /// </summary>
        public static DropState BuildReplaceChildState(int containerIndex, WorklistUnit replaceType, IList<int> replaceIndexes)
        {
            if (replaceIndexes == null)
            {
                throw new System.ArgumentNullException("replaceIndexes");
            }
            return new DropState
            {
                _InsertIndex = -1,
                _ReplaceType = replaceType,
                _ReplaceIndexes = replaceIndexes,
                _ContainerIndex = containerIndex
            };
        }

        /// <summary>
        /// Container version of BuildInsertAndReplaceState. At ContainerMax the insert index
        /// becomes -1, but the container index and the replace data are kept.
        /// </summary>
        public static DropState BuildInsertAndReplaceChildState(int containerIndex, int insertIndex, int containerCount, WorklistUnit replaceType, IList<int> replaceIndexes)
        {
            if (replaceIndexes == null)
            {
                throw new System.ArgumentNullException("replaceIndexes");
            }
            return new DropState
            {
                _InsertIndex = containerCount == WorklistUtilities.ContainerMax ? -1 : insertIndex,
                _ReplaceType = replaceType,
                _ReplaceIndexes = replaceIndexes,
                _ContainerIndex = containerIndex
            };
        }
    }
}
