/*
 * Decides whether a drag in progress should count as being over one of the application's own
 * dialogs rather than its main surface. The public check runs only on the application's dispatcher
 * thread. It first tests whether the pointer lies inside the screen rectangle of an open file
 * dialog. It then answers true if any open window is an AdvWindow or a MessageBox, wherever the
 * pointer is. On any other thread it answers false.
 */
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using System.Resources;
using System.Xml.Linq;
using DragDropUtilities = SELRODEX.Kaluza.UI.Common.DragDropUtilities;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    public static class DragAndDropUtilities
    {
        /// <summary>
        /// Origin in the main window's own coordinates; converting it to screen coordinates gives
        /// the window's top-left corner on screen.
        /// </summary>
        public static readonly Point EmptyPoint = new Point(0, 0);

        public static bool IsDraggingOverApplicationDialog(DragDropUtilities.IDragDropManagerEventInfo info)
        {
            // Application.Current.Windows and the main window belong to the UI thread, so callers
            // on other threads skip every check and get false.
            if (Application.Current.Dispatcher == Dispatcher.CurrentDispatcher)
            {
                if (IsOverFileDialog(info))
                {
                    return true;
                }
                // The first open window of either type is enough; the drag position is never
                // compared with that window's bounds.
                foreach (object window in Application.Current.Windows)
                {
                    if (window is AdvWindow)
                    {
                        return true;
                    }
                    if (window is MessageBox)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts only while a file dialog is reported open. If no window handle is found next to
        /// the application handle, the pointer is taken to be over the dialog.
        /// </summary>
        private static bool IsOverFileDialog(DragDropUtilities.IDragDropManagerEventInfo info)
        {
            if (FileDialogUtilities.IsDialogOpen)
            {
                System.IntPtr hwnd = Core.NativeMethods.GetWindow(WindowUtilities.AppHandle, 3u);
                if (hwnd == System.IntPtr.Zero)
                {
                    return true;
                }
                Core.NativeMethods.RECT rect = default(Core.NativeMethods.RECT);
                Core.NativeMethods.GetWindowRect(hwnd, out rect);
                Point screenCoords = Application.Current.MainWindow.PointToScreen(EmptyPoint);
                Point dropPoint = info.GetPosition(Application.Current.MainWindow);
                // The drag position is relative to the main window, so the window's screen origin
                // is added to it. For example, a window at (100, 50) and a drag at (20, 30) give
                // the screen point (120, 80), which is then tested against the dialog rectangle.
                Point dragPoint = new Point(screenCoords.X + dropPoint.X, screenCoords.Y + dropPoint.Y);
                Rect boundries = new Rect(new Point(rect.Left, rect.Top), new Point(rect.Right, rect.Bottom));
                if (boundries.Contains(dragPoint))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
