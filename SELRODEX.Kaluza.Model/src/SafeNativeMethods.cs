/*
 * Declares P/Invoke entry points into kernel32 for copying, moving and deleting files and for
 * creating and removing directories, plus the enums and callback delegate that CopyFileEx takes.
 * Each import uses Unicode strings and SetLastError, so a caller that gets false can read the
 * failure code with Marshal.GetLastWin32Error right after the call.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Win32 file functions that <see cref="FileSystem"/> and the model call. Each sets the
    /// last Win32 error on failure.
    /// </summary>
    internal static class SafeNativeMethods
    {
        internal enum CopyProgressResult : uint
        {
            /// <summary>
            /// Returned from a progress callback, zero tells CopyFileEx to keep copying.
            /// </summary>
            Continue = 0,
        }

        internal enum CopyProgressCallbackReason : uint
        {
        }

        [Flags]
        internal enum CopyFileFlags : uint
        {
            /// <summary>
            /// Makes CopyFileEx fail instead of overwriting an existing destination.
            /// </summary>
            FailIfExists = 0x1,
        }

        /// <summary>
        /// CopyFileEx calls this as data moves; the total and transferred byte counts give the
        /// copy's progress.
        /// </summary>
        internal delegate CopyProgressResult CopyProgressRoutine(long totalFileSize, long totalBytesTransferred, long streamSize, long streamBytesTransferred, uint streamNumber, CopyProgressCallbackReason callbackReason, IntPtr sourceFile, IntPtr destinationFile, IntPtr data);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CopyFileEx(string existingFileName, string newFileName, CopyProgressRoutine progressRoutine, IntPtr data, ref int cancel, CopyFileFlags copyFlags);

        /// <summary>
        /// IntPtr.Zero as securityAttributes gives the new directory default security.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CreateDirectory(string pathName, IntPtr securityAttributes);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteFile(string fileName);

        /// <summary>
        /// MoveFile fails when newFileName already exists; it does not replace the target.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool MoveFile(string existingFileName, string newFileName);

        /// <summary>
        /// RemoveDirectory only removes an empty directory.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool RemoveDirectory(string pathName);
    }
}
