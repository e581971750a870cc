/*
 * Keeps axes in a list where each axis's position is its identifier, and rewrites every axis's
 * Index after each insert or removal so Index matches the position. Removal hands the axis to
 * Delete or Dispose before dropping it, and disposing the container disposes every axis still
 * held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The axes of a plot, gate or statistics, addressed by position. Inserting or removing an
    /// axis renumbers the ones after it.
    /// </summary>
    internal class ComputeEngineAxisContainer : ComputeEngineItem, IComputeEngineContainer<IComputeEngineAxis>
    {
        private readonly List<ComputeEngineAxis> _Axes = new List<ComputeEngineAxis>();

        public virtual IComputeEngineAxis this[int identifier]
        {
            get
            {
                CheckNotDisposed();
                // An identifier outside 0 to Count - 1 throws from the list here, whereas Contains
                // returns false for it.
                return _Axes[identifier];
            }
        }

        public virtual int Count
        {
            get
            {
                CheckNotDisposed();
                return _Axes.Count;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Contains(int identifier)
        {
            CheckNotDisposed();
            return identifier >= 0 && identifier < _Axes.Count;
        }

        /// <summary>
        /// An axis that can be deleted is deleted in the engine too; the others are disposed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Remove(int identifier)
        {
            if (!Contains(identifier))
            {
                return false;
            }

            var axis = _Axes[identifier];
            if (axis.CanDelete)
            {
                axis.Delete();
            }
            else
            {
                axis.Dispose();
            }

            _Axes.RemoveAt(identifier);
            // Example: with axes at 0, 1 and 2, removing 1 moves the old axis 2 to position 1, and
            // Renumber sets its Index to 1.
            Renumber();
            return true;
        }

        public virtual IEnumerator<IComputeEngineAxis> GetEnumerator()
        {
            CheckNotDisposed();
            return _Axes.Cast<IComputeEngineAxis>().GetEnumerator();
        }

        internal void Add(int index, ComputeEngineAxis axis)
        {
            CheckNotDisposed();
            // Index may equal Count to append; inserting at 0 into two axes shifts them, and
            // Renumber gives them Index 1 and 2.
            _Axes.Insert(index, axis);
            Renumber();
        }

        private void Renumber()
        {
            for (int i = 0; i < _Axes.Count; i++)
            {
                _Axes[i].Index = i;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check keeps a repeated Dispose from disposing the axes again.
            if (disposing && !IsDisposed)
            {
                foreach (var axis in _Axes)
                {
                    axis.Dispose();
                }

                _Axes.Clear();
            }

            base.Dispose(disposing);
        }
    }
}
