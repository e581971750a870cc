/*
 * Declares the kernel32 and user32 functions, constants and structures that the user interface
 * calls through platform invoke. Most imports are public and called directly. CreateFile is the
 * exception: it wraps a private import so that the Windows error code is read straight after the
 * call. The structures use sequential layout so their fields marshal in the order Windows expects.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// The Windows functions, structures and constants that the user interface calls: files,
    /// windows, monitors, the cursor, the mouse buttons and the plain message box.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Access rights for desiredAccess; combine them with OR to open a file for both reading
        /// and writing.
        /// </summary>
        public const uint GENERIC_READ = 0x80000000;
        public const uint GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// A share mode of zero makes other opens of the file fail while this handle is held.
        /// </summary>
        public const uint FILE_SHARE_NONE = 0;
        /// <summary>
        /// Windows error codes, to be compared with the lastError that CreateFile returns.
        /// </summary>
        public const int ERROR_FILE_NOT_FOUND = 2;
        public const int ERROR_PATH_NOT_FOUND = 3;

        public const uint GW_HWNDNEXT = 2;
        /// <summary>
        /// Makes MonitorFromWindow return the nearest monitor when the window lies on none.
        /// </summary>
        public const uint MONITOR_DEFAULTTONEAREST = 2;
        /// <summary>
        /// With both flags set, SetWindowPos ignores x, y, width and height and changes only the Z
        /// order.
        /// </summary>
        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOMOVE = 0x0002;
        /// <summary>
        /// Zero places the window at the top of the Z order; -1 makes it topmost, above every
        /// window that is not topmost.
        /// </summary>
        public static readonly IntPtr HWND_TOP = IntPtr.Zero;
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        /// <summary>
        /// Flags for FlashWindowEx; OR them together to flash both the caption and the taskbar
        /// button.
        /// </summary>
        public const uint FLASHW_CAPTION = 0x00000001;
        public const uint FLASHW_TRAY = 0x00000002;

        /// <summary>
        /// Virtual-key codes of the mouse buttons, passed to GetKeyState.
        /// </summary>
        public const int VK_LBUTTON = 0x01;
        public const int VK_RBUTTON = 0x02;
        public const int VK_MBUTTON = 0x04;
        public const int VK_XBUTTON1 = 0x05;
        public const int VK_XBUTTON2 = 0x06;

        public enum CreationDisposition : uint
        {
            /// <summary>
            /// Two is CREATE_ALWAYS, which creates the file or truncates an existing one. Cast it
            /// to uint for creationDisposition.
            /// </summary>
            CreateAlways = 2
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Win32Point
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;

            /// <summary>
            /// Flashes the window the given way three times at the cursor's blink rate.
            /// </summary>
            public FLASHWINFO(IntPtr hwnd, uint flags)
            {
                // Windows checks that cbSize holds the structure's size, so it is set from the
                // marshalled layout.
                cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO));
                this.hwnd = hwnd;
                dwFlags = flags;
                uCount = 3;
                dwTimeout = 0;
            }
        }

        /// <summary>
        /// This is a class, not a struct, so GetMonitorInfo can fill it in place through [In, Out].
        /// Its CharSet must match the import's so that szDevice has the same character width on
        /// both sides. Set cbSize to MONITORINFOEXSize before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFOEX
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
            /// <summary>
            /// The device name is a fixed buffer of 32 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szDevice;
        }

        /// <summary>
        /// Computed once for filling cbSize.
        /// </summary>
        public static readonly int MONITORINFOEXSize = Marshal.SizeOf(typeof(MONITORINFOEX));

        /// <summary>
        /// Kept private so that callers go through CreateFile. SetLastError lets
        /// Marshal.GetLastWin32Error return this call's error code.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateFileW")]
        private static extern SafeFileHandle CreateFileW(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        /// <summary>
        /// Opens or creates the file; when the handle is invalid, lastError holds the Windows error code.
        /// </summary>
        public static SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile, out int lastError)
        {
            SafeFileHandle handle = CreateFileW(fileName, desiredAccess, shareMode, securityAttributes, creationDisposition, flagsAndAttributes, templateFile);
            // The error is read at once, before any other call can overwrite it. It is zero on
            // success; a missing folder, for example, gives ERROR_PATH_NOT_FOUND, which is 3.
            lastError = handle.IsInvalid ? Marshal.GetLastWin32Error() : 0;
            // The caller owns the handle and disposes it.
            return handle;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FlashWindowEx(ref FLASHWINFO info);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint command);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hWnd, uint flags);

        /// <summary>
        /// HandleRef keeps the monitor handle's owner alive until the call returns.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMonitorInfo(HandleRef hMonitor, [In, Out] MONITORINFOEX info);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(ref Win32Point point);

        /// <summary>
        /// The result is negative, its high bit set, while the key or button is down.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern short GetKeyState(int virtualKey);

        /// <summary>
        /// The interval is in milliseconds.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetDoubleClickTime();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int MessageBox(IntPtr hWnd, string text, string caption, uint type);
    }
}
