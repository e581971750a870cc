/*
 * Tells whether a drag in progress is over one of the application's own dialogs. The public check
 * works only on the application's dispatcher thread. It first tries the file-dialog test, which
 * compares the drag point in screen coordinates with the rectangle of the window just below the
 * application window in Z order. It then scans the open windows for the listed dialog types.
 */
using System;
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Worklist
{
    public static class DragAndDropUtilities
    {
        #region Public Methods

        public static bool IsDraggingOverApplicationDialog(IDragDropManagerEventInfo info)
        {
            // Calls from any other thread get false.
            if (Application.Current.Dispatcher == Dispatcher.CurrentDispatcher)
            {
                if (IsOverFileDialog(info))
                {
                    return true;
                }
                else
                {
                    foreach (Window win in Application.Current.Windows)
                    {
                        if (win is AdvWindow || win is System.Windows.MessageBox)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #endregion

        #region Private Methods

        private static bool IsOverFileDialog(IDragDropManagerEventInfo info)
        {
            if (Common.FileDialogUtilities.IsDialogOpen)
            {
                IntPtr hWnd = NativeMethods.GetWindow(Common.WindowUtilities.AppHandle, NativeMethods.GW_HWNDNEXT);
                // With no such window the position cannot be tested, so the drag is treated as
                // over the dialog.
                if (hWnd == IntPtr.Zero)
                {
                    return true;
                }
                else
                {
                    NativeMethods.RECT rect;
                    NativeMethods.GetWindowRect(hWnd, out rect);
                    Point appWindowOffset = Application.Current.MainWindow.PointToScreen(EmptyPoint);
                    Point position = info.GetPosition(Application.Current.MainWindow);
                    // The drag position is relative to the main window, so adding the screen
                    // position of that window's origin gives screen coordinates: an origin at
                    // (100, 50) and a drag at (20, 30) give (120, 80).
                    Point absolutePosition = new Point(appWindowOffset.X + position.X, appWindowOffset.Y + position.Y);
                    Rect windowRect = new Rect(new Point((double)rect.Left, (double)rect.Top), new Point((double)rect.Right, (double)rect.Bottom));
                    if (windowRect.Contains(absolutePosition))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Public Fields

        public static readonly Point EmptyPoint = new Point(0, 0);
        #endregion
    }
}
