using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Database.Internal.Mapping;
using SELRODEX.Kaluza.Database.Internal.Utils;
using KaluzaModes = SELRODEX.Kaluza.Core.KaluzaModes;

namespace SELRODEX.Kaluza.Database.Internal.DbContexts
{
    /// <summary>
    /// Static context instance for application
    /// </summary>
    public sealed class DbContextInstance
    {
        /// <summary>
        /// One long-lived context per mode, shared by every caller, so calls on it from several
        /// threads are not serialized here.
        /// </summary>
        private static readonly AppDbContextForKaluzaA ContextForKaluzaA;
        private static readonly AppDbContextForKaluzaC ContextForKaluzaC;
        private static readonly AutoResetEvent KaluzaADbInitlizeEvent;
        private static readonly AutoResetEvent KaluzaCDbInitlizeEvent;
        private static bool _isKaluzaADatabaseInitialized;
        private static bool _isKaluzaCDatabaseInitialized;
        
        /// <summary>
        /// Both contexts are built here, but only the one for the current mode is initialized.
        /// </summary>
        static DbContextInstance()
        {
            ContextForKaluzaA = new AppDbContextForKaluzaA();
            ContextForKaluzaC = new AppDbContextForKaluzaC();

            KaluzaADbInitlizeEvent = new AutoResetEvent(false);
            KaluzaCDbInitlizeEvent = new AutoResetEvent(false);
        }

        internal static AppDbContextForKaluzaA DbContextForKaluzaA
        {
            get{ return ContextForKaluzaA; }
        }

        internal static AppDbContextForKaluzaC DbContextForKaluzaC
        {
            get { return ContextForKaluzaC; }
        }

        // Constructor is 'private'
        private DbContextInstance(){}

        /// <summary>
        /// Starts database creation and seeding in the background and returns at once; call
        /// WaitForKaluzaDatabaseInitialized before using the context.
        /// </summary>
        public static void InitializeDbContext()
        {
            switch (ApplicationMode.CurrentMode)
            {
                case KaluzaModes.Analysis:
                    InitializeDbContextForKaluzaA();
                    return;
                case KaluzaModes.Clinical:
                    InitializeDbContextForKaluzaC();
                    return;
                default:
                    // Any mode other than these two has no database.
                    throw new NotSupportedException(string.Format("There isn't database for the application mode '{0}'.", ApplicationMode.CurrentMode));
            }
        }

        /// <summary>
        /// Blocks until the current mode's database is ready. If initialization fails, the event is
        /// still set, so this returns and later queries report the failure.
        /// </summary>
        public static void WaitForKaluzaDatabaseInitialized()
        {
            switch (ApplicationMode.CurrentMode)
            {
                case KaluzaModes.Analysis:
                    WaitForKaluzaADatabaseInitialized();
                    return;
                case KaluzaModes.Clinical:
                    WaitForKaluzaCDatabaseInitialized();
                    return;
                default:
                    throw new NotSupportedException(string.Format("There isn't database for the application mode '{0}'.", ApplicationMode.CurrentMode));
            }
        }

        private static void InitializeDbContextForKaluzaA()
        {
            var task = new Task(() =>
            {
                try
                {
                    // Running any query makes EF run the initializer. First throws on an empty
                    // Users table, so this relies on the preset data seeding at least one user.
                    DbContextForKaluzaA.Users.First(); //to force EF to initialize the database
                }
                catch (Exception exp)
                {
                    Core.ExceptionLoggerUtilities.AppendExceptionToLogFile(exp);
                    // The exception only faults the unobserved task, so nothing else reports it
                    // besides the log entry above.
                    KaluzaADbInitlizeEvent.Set();
                    throw SQLiteExceptionUtils.ToDatabaseAccessException(exp);
                }

                // AutoResetEvent releases one waiter and then resets itself, so each released
                // waiter sets it again to pass the release on to the next one.
                KaluzaADbInitlizeEvent.Set();
                _isKaluzaADatabaseInitialized = true;
            });
            task.Start();
        }

        private static void InitializeDbContextForKaluzaC()
        {
            var task = new Task(() =>
            {
                try
                {
                    DbContextForKaluzaC.Users.First(); //to force EF to initialize the database
                }
                catch (Exception exp)
                {
                    Core.ExceptionLoggerUtilities.AppendExceptionToLogFile(exp);
                    KaluzaCDbInitlizeEvent.Set();
                    throw SQLiteExceptionUtils.ToDatabaseAccessException(exp);
                }

                KaluzaCDbInitlizeEvent.Set();
                _isKaluzaCDatabaseInitialized = true;
            });
            task.Start();
        }

        /// <summary>
        /// The flag lets later callers skip the event; each released waiter sets the event again
        /// so that other waiters are released too.
        /// </summary>
        private static void WaitForKaluzaADatabaseInitialized()
        {
            if (_isKaluzaADatabaseInitialized)
                return;

            KaluzaADbInitlizeEvent.WaitOne();
            KaluzaADbInitlizeEvent.Set();
        }

        private static void WaitForKaluzaCDatabaseInitialized()
        {
            if (_isKaluzaCDatabaseInitialized)
                return;

            KaluzaCDbInitlizeEvent.WaitOne();
            KaluzaCDbInitlizeEvent.Set();
        }
    }
}
