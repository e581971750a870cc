using SELRODEX.Kaluza.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Threading;

namespace SELRODEX.Kaluza.UI.Common
{
    public static class KaluzaExceptionLogger
    {
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes",
            MessageId = "System.ComponentModel.Win32Exception.#ErrorCode",
            Justification = "Not externally visible.")]
        public static bool ReportException(Exception ex)
        {
            // A Win32Exception that the shared utilities class as degenerate counts as handled: it
            // is neither logged nor shown, and the caller gets true.
            if (ExceptionLoggerUtilities.IsDegenerateWin32Exception(ex as Win32Exception))
            {
                return true;
            }

            AppendExceptionToLogFile(ex);

            return ShowProgramException(ex);
        }

        /// <summary>
        /// This property is used to check if the UI application has been initialized. See
        /// <see cref="ShowProgramException(System.Exception)"/> for more information.
        /// </summary>
        public static bool IsInitialized { get; set; }

        public static void AppendExceptionToLogFile(Exception ex)
        {
            ExceptionLoggerUtilities.AppendExceptionToLogFile(ex);
        }

        private static bool ShowProgramException(Exception ex)
        {
            // 
            // The (only) reason that ShowProgramException is conditional on
            // IsInitialized is because this may be called before ShowExceptionMessage, and
            // ShowExceptionMessage would then show the same error twice. The ShowExceptionMessage calls
            // ThemedMessageBox.Show(Window owner, KaluzaException ex); the ThemedMessageBox name should
            // give you an idea what this call might accomplish if the data template hasn't been
            // initialized.

            if (IsInitialized &&
                KaluzaException.IsKaluzaException(ex))
            {
                // The message is queued on the UI dispatcher rather than shown inline, so this
                // returns true before the user has seen anything, and any thread may report.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<Exception>(e => ShowExceptionMessage(e)), ex);
                return true;
            }
            return false;
        }

        private static bool IsShowingExceptionMessage { get; set; }

        private static readonly Queue<Exception> PendingExceptionMessages = new Queue<Exception>();

        private static void ShowExceptionMessage(Exception ex)
        {
            // Re-entry while a message is showing is queued and shown after the current box
            // closes, instead of stacking message boxes.
            if (IsShowingExceptionMessage)
            {
                PendingExceptionMessages.Enqueue(ex);
                return;
            }

            IsShowingExceptionMessage = true;
            try
            {
                // This yields null when no Kaluza exception can be obtained from ex, which falls
                // back to the plain system box with the log-formatted text.
                var tEx = KaluzaException.GetKaluzaExceptionFromGenericException(ex);
                if (tEx == null)
                {
                    string message = ExceptionLoggerUtilities.GetLogFormattedExceptionMessage(ex);
                    MessageBox.Show(message,
                        Properties.Resources.ExceptionLogTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    ThemedMessageBox.Show(owner: Application.Current?.MainWindow, ex: tEx);
                }
            }
            finally
            {
                // This is reset in finally so a failed or closed box does not leave the guard
                // stuck.
                IsShowingExceptionMessage = false;
                if (PendingExceptionMessages.Count > 0)
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<Exception>(e => ShowExceptionMessage(e)), PendingExceptionMessages.Dequeue());
                }
            }
        }
    }
}
