/*
 * Describes where a dragged item would land in the worklist: an insert position, a set of units to
 * replace, or both, optionally among the children of a container. Instances are built only through
 * the static Build methods and never change afterwards. A value of -1 marks an absent insert index
 * or container, and an empty replace list marks no replacement. Limits from WorklistUtilities
 * decide when a build falls back to Empty or drops the insert part.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Worklist
{
    public class DropState
    {
        #region Public Properties

        public int InsertIndex
        {
            get { return _InsertIndex; }
        }

        public WorklistUnit ReplaceType
        {
            get { return _ReplaceType; }
        }

        public IList<int> ReplaceIndexes
        {
            get { return _ReplaceIndexes; }
        }

        public int ContainerIndex
        {
            get { return _ContainerIndex; }
        }

        public InsertType InsertType
        {
            get { return _InsertType; }
        }

        /// <summary>
        /// Any value other than -1 names the container whose children are affected; -1 means a
        /// top-level target.
        /// </summary>
        public bool IsContainerState
        {
            get { return _ContainerIndex != -1; }
        }

        public bool IsInsert
        {
            get { return _InsertIndex != -1; }
        }

        /// <summary>
        /// A null list also counts as no replacement, though the Build methods never store null.
        /// </summary>
        public bool IsReplace
        {
            get
            {
                return
                    (_ReplaceIndexes != null) &&
                    (_ReplaceIndexes.Count > 0);
            }
        }
        #endregion

        #region Public Static Properties

        /// <summary>
        /// Shared instance with no insert, no replacement and no container, so IsInsert, IsReplace
        /// and IsContainerState are all false.
        /// </summary>
        public static DropState Empty
        {
            get { return _Empty; }
        }
        #endregion

        #region Other Static Methods

        public static DropState BuildInsertState(int insertIndex, int worklistCount, bool isFromWindowsExplorer, InsertType insertType)
        {
            // A full worklist rejects drops from Windows Explorer outright, while other drags
            // still get an insert state with the requested index and type; below the limit both
            // kinds get that same insert state.
            if (worklistCount == WorklistUtilities.WorklistMax)
            {
                if (isFromWindowsExplorer)
                {
                    return Empty;
                }
                else
                {
                    return new DropState()
                    {
                        _InsertIndex = insertIndex,
                        _ReplaceType = WorklistUnit.None,
                        _ReplaceIndexes = new List<int>(0),
                        _ContainerIndex = -1,
                        _InsertType = insertType
                    };
                }
            }
            else
            {
                return new DropState()
                {
                    _InsertIndex = insertIndex,
                    _ReplaceType = WorklistUnit.None,
                    _ReplaceIndexes = new List<int>(0),
                    _ContainerIndex = -1,
                    _InsertType = insertType
                };
            }
        }

        public static DropState BuildReplaceState(WorklistUnit replaceType, IList<int> replaceIndexes)
        {
            if (replaceIndexes == null)
            {
                throw new ArgumentNullException("replaceIndexes");
            }

            // The caller's list is stored by reference, and InsertType is left at the enum's
            // default value.
            return new DropState()
            {
                _InsertIndex = -1,
                _ReplaceType = replaceType,
                _ReplaceIndexes = replaceIndexes,
                _ContainerIndex = -1
            };
        }

        public static DropState BuildInsertAndReplaceState(int insertIndex, int worklistCount, WorklistUnit replaceType, IList<int> replaceIndexes)
        {
            if (replaceIndexes == null)
            {
                throw new ArgumentNullException("replaceIndexes");
            }

            // At the worklist limit only the replacement survives: with worklistCount equal to
            // WorklistMax, insertIndex 3 and indexes {1, 2} give IsInsert false and IsReplace
            // true.
            return new DropState()
            {
                _InsertIndex = (worklistCount == WorklistUtilities.WorklistMax ? -1 : insertIndex),
                _ReplaceType = replaceType,
                _ReplaceIndexes = replaceIndexes,
                _ContainerIndex = -1
            };
        }

        public static DropState BuildInsertChildState(int containerIndex, int insertIndex, int containerCount)
        {
            // A full container yields Empty, so nothing can be dropped into it; below the limit
            // the insert type is not set on the built state.
            if (containerCount == WorklistUtilities.ContainerMax)
            {
                return Empty;
            }

            return new DropState()
            {
                _InsertIndex = insertIndex,
                _ReplaceType = WorklistUnit.None,
                _ReplaceIndexes = new List<int>(0),
                _ContainerIndex = containerIndex
            };
        }

        /// <summary>
        /// Replaces units among the children of the given container; as with the top-level replace,
        /// the list must not be null.
        /// </summary>
        public static DropState BuildReplaceChildState(int containerIndex, WorklistUnit replaceType, IList<int> replaceIndexes)
        {
            if (replaceIndexes == null)
            {
                throw new ArgumentNullException("replaceIndexes");
            }

            return new DropState()
            {
                _InsertIndex = -1,
                _ReplaceType = replaceType,
                _ReplaceIndexes = replaceIndexes,
                _ContainerIndex = containerIndex
            };
        }

        public static DropState BuildInsertAndReplaceChildState(int containerIndex, int insertIndex, int containerCount, WorklistUnit replaceType, IList<int> replaceIndexes)
        {
            if (replaceIndexes == null)
            {
                throw new ArgumentNullException("replaceIndexes");
            }

            // As in the top-level case, a full container keeps only the replacement part of the
            // state.
            return new DropState()
            {
                _InsertIndex = (containerCount == WorklistUtilities.ContainerMax) ? -1 : insertIndex,
                _ReplaceType = replaceType,
                _ReplaceIndexes = replaceIndexes,
                _ContainerIndex = containerIndex
            };
        }
        #endregion

        #region Private Static Fields

        private static readonly DropState _Empty = new DropState()
        {
            _InsertIndex = -1,
            _ReplaceType = WorklistUnit.None,
            _ReplaceIndexes = new List<int>(0),
            _ContainerIndex = -1,
            _InsertType = InsertType.Standard
        };
        #endregion

        #region Private Instance Fields

        private int _InsertIndex;
        private WorklistUnit _ReplaceType;
        private IList<int> _ReplaceIndexes;
        private int _ContainerIndex;
        private  InsertType _InsertType;
        #endregion
    }
}
