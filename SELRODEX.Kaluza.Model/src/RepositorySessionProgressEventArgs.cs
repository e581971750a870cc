using System;
using SELRODEX.Kaluza.Entities;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Provides data for the <see cref="RepositorySession.Progress"/> event.
    /// </summary>
    public class RepositorySessionProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Fixed when constructed; these arguments are read-only snapshots of progress at the
        /// moment the event was raised.
        /// </summary>
        private long _BytesProcessed;
        private int _HandlesProcessed;
        private RepositorySession _Session;

        /// <summary>
        /// Gets the approximate number of bytes processed so far.
        /// </summary>
        public long BytesProcessed { get { return _BytesProcessed; } }

        /// <summary>
        /// Gets the number of handles processed so far.
        /// </summary>
        public int HandlesProcessed { get { return _HandlesProcessed; } }

        /// <summary>
        /// Gets the session that raised the event.
        /// </summary>
        public RepositorySession Session { get { return _Session; } }

        internal RepositorySessionProgressEventArgs(long bytes, int handles, RepositorySession session)
        {
            _BytesProcessed = bytes;
            _HandlesProcessed = handles;
            _Session = session;
        }
    }
}
