/*
 * Immutable managed copy of one contour segment, holding two endpoints and a level.
 */
using System;
using System.Windows;

namespace SELRODEX.Kaluza.Compute
{
    internal class ComputeEngineContourEdge : IComputeEngineContourEdge
    {
        private Point _P0;
        private Point _P1;
        private Int32 _Level;

        /// <summary>
        /// The native record is read by byte offset: the floats at 0 and 4 form P0, the floats at 8
        /// and 12 form P1, and the Int32 at 16 is the level. The native layout must match these
        /// offsets.
        /// </summary>
        unsafe internal ComputeEngineContourEdge(ComputeEngine.CEContourEdge* edge)
        {
            _P0 = new Point(*(Single*)edge, *(Single*)((Byte*)edge + 4));
            _P1 = new Point(*(Single*)((Byte*)edge + 8), *(Single*)((Byte*)edge + 12));
            _Level = *(Int32*)((Byte*)edge + 16);
        }

        /// <summary>
        /// The parameterless form leaves both points at (0,0) and the level at 0.
        /// </summary>
        internal ComputeEngineContourEdge()
        {
            _Level = 0;
        }

        public virtual Point P0
        {
            get
            {
                return _P0;
            }
        }

        public virtual Point P1
        {
            get
            {
                return _P1;
            }
        }

        public virtual Int32 Level
        {
            get
            {
                return _Level;
            }
        }
    }
}
