/*
 * Holds the process-wide application mode; the getter and setter take the same lock, so every
 * thread reads the last value set.
 */
using SELRODEX.Kaluza.Core.KaluzaAInstallerHelper;

namespace SELRODEX.Kaluza.Core
{
    public static class ApplicationMode
    {
        private static readonly object LockObject = new object();

        /// <summary>
        /// Holds the enum's default value until CurrentMode is first set.
        /// </summary>
        private static KaluzaModes _currentMode;

        public static KaluzaModes CurrentMode
        {
            get
            {
                lock (LockObject)
                {
                    return _currentMode;
                }
            }

            set
            {
                lock (LockObject)
                {
                    _currentMode = value;
                }
            }
        }
    }
}
