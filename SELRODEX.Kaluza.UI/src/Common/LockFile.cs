/*
 * Holds a "lock.lock" file open in a directory to mark the directory as in use, and deletes the
 * file on disposal. The constructor creates or truncates the file with read-write access while
 * letting others only read it, and rewraps file-system failures as KaluzaException.
 * CreateTempCacheLockFile finds an unused directory name under the temp path and locks that
 * directory.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common
{
    public class LockFile : IDisposable
    {
        private FileStream _lock;

        public LockFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            try
            {
                // With FileShare.Read, a second LockFile on the same directory fails with
                // IOException while this one is open, and the caller sees the IOError message.
                this._lock = new FileStream(Path.Combine(path, "lock.lock"), FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            }
            catch (SecurityException ex)
            {
                throw new KaluzaException(CommonMessages.SecurityError(path), ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                // DirectoryNotFoundException derives from IOException, so this handler has to stay
                // ahead of the general IOException one.
                throw new KaluzaException(CommonMessages.DirectoryNotFoundError(path), ex);
            }
            catch (IOException ex)
            {
                throw new KaluzaException(CommonMessages.IOError(path), ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new KaluzaException(CommonMessages.UnauthorizedAccessError(path), ex);
            }
        }

        public string DirectoryName
        {
            get
            {
                // After Dispose, _lock is null and this getter throws NullReferenceException.
                return Path.GetDirectoryName(this._lock.Name);
            }
        }

        ~LockFile()
        {
            // The finalizer passes false, which skips all cleanup; only an explicit Dispose
            // deletes the file.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this._lock != null)
            {
                string lockFileName = this._lock.Name;
                this._lock.Dispose();
                this._lock = null;

                try
                {
                    // Deletion failures are swallowed, so Dispose does not throw when the file
                    // cannot be removed.
                    File.Delete(lockFileName);
                }
                catch
                {
                }
            }
        }

        public static LockFile CreateTempCacheLockFile()
        {
            string tempPath = Path.GetTempPath();
            string directoryName = "Kaluza";

            for (int i = 0; i < 1000000; i++)
            {
                // The loop treats a null result from CreateDirectory as a directory it can use.
                if (FileSystem.CreateDirectory(tempPath, directoryName) == null)
                {
                    string directoryPath = Path.Combine(tempPath, directoryName);
                    return new LockFile(directoryPath);
                }

                // ChangeExtension replaces the suffix on each pass, so names run Kaluza,
                // Kaluza.000000, Kaluza.000001 and so on without stacking suffixes.
                directoryName = Path.ChangeExtension(directoryName, string.Format(CultureInfo.InvariantCulture, "{0:000000}", i));
            }

            throw new InvalidOperationException("unable to create temporary directory");
        }
    }
}
