namespace SELRODEX.Kaluza.Database.Repositories.Internal
{
    /// <summary>
    /// Synchronization lock.
    /// </summary>
    internal static class DbSyncLock
    {
        static DbSyncLock()
        {
            // This one process-wide object is shared by every repository, so all locked database
            // calls run one at a time.
            Locker = new object();
        }

        /// <summary>
        /// Gets the lock object.
        /// </summary>
        /// <value>
        /// The Locker object.
        /// </value>
        public static object Locker { get; private set; }
    }
}
