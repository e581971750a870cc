using System;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.AnalysisLicense;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.UserMgnt;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Represents the main graphical user interface for the Kaluza for Flow Cytometry Analysis application.
    /// </summary>
    public abstract class KaluzaApplication
        : Application, IDisposable
    {
        private CommandLineParameters _Parameters;
        private KaluzaWindow _Mainframe;
        /// <summary>
        /// May be null; closing it is skipped in that case.
        /// </summary>
        private readonly SplashScreen Splash;

        /// <summary>
        /// Private constant to hold title for error messages.
        /// </summary>
        static readonly string FatalErrorMessage = String.Format(CultureInfo.CurrentCulture, UI.Properties.Resources.Common_ErrorCode,
            UI.Properties.Resources.Main_FatalError, 99999);

        /// <summary>
        /// Creates the main window of the application.
        /// </summary>
        protected abstract void CreateMainframe();

        /// <summary>
        /// Initializes an instance of the <see cref="KaluzaApplication"/> class.
        /// </summary>
        /// <param name="parameters">Command-line parameters passed to the application.</param>
        /// <param name="splash">The splash screen to close once the application has started.</param>
        protected KaluzaApplication(CommandLineParameters parameters, SplashScreen splash)
        {
            // Parameters are read throughout startup, so they must exist from construction.
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            Parameters = parameters;
            Splash = splash;
            // Handlers are installed in the constructor so that failures during OnStartup are also
            // reported.
            WatchForUnhandledExceptions(true);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="KaluzaApplication"/> class.
        /// </summary>
        ~KaluzaApplication()
        {
            // Dispose(false) returns immediately, so the finalizer releases nothing.
            Dispose(false);
        }

        /// <summary>
        /// Gets the main Kaluza graphical user interface.
        /// </summary>
        public KaluzaWindow Mainframe
        {
            get
            {
                if (_Mainframe == null)
                {
                    // Throws until a main window is assigned. Code that only needs to test for a
                    // window should check _Mainframe instead.
                    throw new InvalidOperationException();
                }
                return _Mainframe;
            }
            protected set
            {
                // If there was an existing mainframe object, shut it down first.

                if (_Mainframe != null)
                {
                    // Assigning a new window disposes the previous one, so a window that has been
                    // replaced must not be used.
                    _Mainframe.Dispose();
                }
                _Mainframe = value;
            }
        }

        /// <summary>
        /// get the application is initialized or not
        /// </summary>
        public Boolean IsInitialized { get; private set; }

        /// <summary>
        /// Gets the application's parameters.
        /// </summary>
        public CommandLineParameters Parameters
        {
            get { return _Parameters; }
            private set
            {
                _Parameters = value;
            }
        }

        /// <summary>
        /// Launches the application.
        /// </summary>
        /// <param name="e">An <see cref="StartupEventArgs"/> instance that contains event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // abstract
            CreateMainframe();

            // if it is audit trail mode or audit report mode, login
            if (ApplicationMode.CurrentMode == KaluzaModes.Analysis || ApplicationMode.CurrentMode == KaluzaModes.Clinical)
            {
                Boolean loginSuccess = LoginAssistant.LoginAndLoadSettings();

                if (!loginSuccess)
                {
                    Shutdown(-1);
                    return;
                }

                // Control text is reloaded after login because logging in loads the user's
                // settings.
                Mainframe.ReloadControlText();
            }

            // abstract
            if (SpecialProcessAfterMainframeCreated() == false)
            {
                Shutdown(-1);
            }

            // load window state
            Mainframe.LoadState();

            Mainframe.Show();

            // when restore bound is empty do not restore
            if (!Parameters.Reset && (Settings.Default.RestoreBounds != Rect.Empty))
            {
                Mainframe.Left = Settings.Default.RestoreBounds.X;
                Mainframe.Top = Settings.Default.RestoreBounds.Y;
            }

            // Maximizing after the position is set makes the window maximize on the monitor where
            // it was last placed.
            Mainframe.WindowState = WindowState.Maximized;

            // Load window state AGAIN because maximizing the window causes some bad geometry changes
            Mainframe.LoadState();

            // Now get the window to layout so that we know its shape before we start showing stuff
            Mainframe.UpdateLayout();

            // Open the compute engine.
            KaluzaComputeEngine.Open(AccelerationHint);

            // The engine is subscribed right after it opens, so engine errors reach
            // ReportException like any other fatal error.
            KaluzaComputeEngine.Current.UnhandledError += ComputeEngineUnhandledError;
            KaluzaComputeEngine.Current.IsAcqusition = ApplicationState.CurrentState.IsAcquisition;

            // Attach the compute engine to the current application state.
            ApplicationState.CurrentState.HookComputeEngine();

            // The logger is marked ready only after the engine exists, because the hardware name
            // comes from it.
            KaluzaExceptionLogger.IsInitialized = true;
            ExceptionLoggerUtilities.Hardware = KaluzaComputeEngine.Current.HardwareName;

            // Have the splash screen go away now.
            if (Splash != null)
                Splash.Close(TimeSpan.FromMilliseconds(0));

            // Process command-line file-open requests.
            Mainframe.ProcessCommandLineFiles(Parameters.Files);

            // Set last, so it becomes true only after every startup step has run.
            IsInitialized = true;
        }

        protected virtual Boolean SpecialProcessAfterMainframeCreated()
        {
            return true;
        }

        /// <summary>
        /// Performs specific shutdown tasks.
        /// </summary>
        /// <param name="e">An <see cref="ExitEventArgs"/> instance that contains event data.</param>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // The licence that is released depends on the mode: acquisition uses the dongle,
            // analysis uses the licence provider.
            if (ApplicationState.CurrentState.IsAcquisition)
            {
                Dongle.Terminate();
            }
            else
            {
                AnalysisLicense.LicensesProvider.AppLicense.DisconnectToLicense();
            }

            KaluzaExceptionLogger.IsInitialized = false;
        }

        /// <summary>
        /// Activates the application, bringing it to the foreground, most likely for the purpose
        /// of handling a newly opened file.
        /// </summary>
        public void Activate()
        {
            // A minimized window is first restored to its last restored state; otherwise
            // activating it would leave it minimized.
            if (Mainframe.WindowState == WindowState.Minimized)
            {
                Mainframe.WindowState = Mainframe.LastRestoredWindowState;
            }

            Mainframe.Activate();
        }

        /// <summary>
        /// Handles <see cref="KaluzaComputeEngine.Current"/>'s <see cref="KaluzaComputeEngine.UnhandledError"/> event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Unused.</param>
        private void ComputeEngineUnhandledError(object sender, ComputeEngineUnhandledErrorEventArgs e)
        {
            // The Handled flag keeps the same error from being reported twice.
            if (e.Handled) { return; }
            e.Handled = true; // so it doesn't get reported twice

            // Report the error. This will (generally) cause the app to crash.
            ReportException(e.Error);
        }

        /// <summary>
        /// Handles <see cref="Application.DispatcherUnhandledException"/> for this application.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">A <see cref="DispatcherUnhandledExceptionEventArgs"/> instance that contains event data.</param>
        private void KaluzaApplicationDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Exception ex = e.Exception;
            // An exception raised on another dispatcher is wrapped so the log shows it came from a
            // non-application thread.
            if (!ReferenceEquals(Dispatcher, e.Dispatcher))
            {
                ex = new KaluzaFatalException("Unhandled exception on non-application thread!", ex);
            }

            ReportException(ex);

            e.Handled = true;
        }

        /// <summary>
        /// Handles <see cref="AppDomain.UnhandledException"/> for the current domain.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">A <see cref="UnhandledExceptionEventArgs"/> instance that contains event data.</param>
        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            // A terminating exception is wrapped so the log shows the runtime is ending the
            // process.
            if (e.IsTerminating)
            {
                ex = new KaluzaFatalException("CLR terminating because of unhandled exception!", ex);
            }
            ReportException(ex);
        }

        /// <summary>
        /// Gets handling of unhandled exceptions.
        /// </summary>
        public void ReportException(Exception ex)
        {
            // we need to release user analyses when OutOfMemoryException to avoid infinite loop.
            if (KaluzaException.IsOutOfMemoryException(ex) && Mainframe != null)
            {
                // Analyses that are not selected are released first on out-of-memory, so reporting
                // does not loop on further allocation failures.
                Mainframe.Notifier.FlushNonSelectedComputeEngineAnalyses();
            }

            // When the logger takes the exception, reporting stops here and the application keeps
            // running.
            if (KaluzaExceptionLogger.ReportException(ex))
            {
                return;
            }

            // If the application has not been initialized to the point that it can show
            // its Mainframe, just got nowhere.
            if (_Mainframe != null)
            {
                // Hide all our controls from the visual tree. This reduces the chance that the Presentation Framework
                // will try to dispatch LateDispatched events while we're shutting down---which can result in infinite loops.

                Mainframe.Visibility = Visibility.Hidden;
                // Every element is hidden, not only the window, so that no part of the tree stays
                // visible.
                VisualTreeUtilities.WalkVisualTree(Mainframe, o =>
                    {
                        UIElement uie = o as UIElement;
                        if (uie != null)
                        {
                            uie.Visibility = Visibility.Hidden;
                        }
                    });
            }

            // Stop watching for unhandled errors.
            WatchForUnhandledExceptions(false);

            // Stop executing messages
            Dispatcher.ExitAllFrames();

            // We may be called from Main() or any exception handler; abort the application.
            try
            {
                // A Win32 message box with no owner window and an error icon is used, so it does
                // not depend on the WPF dispatcher that has just been stopped.
                NativeMethods.MessageBox(IntPtr.Zero, FatalErrorMessage, null, 0x00000010);
            }
            catch (Exception errorDialogException)
            {
                // A failure to show the dialog is only logged; the fatal exception below is still
                // thrown.
                KaluzaExceptionLogger.AppendExceptionToLogFile(errorDialogException);
            }

            // Unless the logger has handled the error, this method always ends by throwing.
            throw new KaluzaFatalException(UI.Properties.Resources.Main_FatalErrorException, ex);
        }

        /// <summary>
        /// Start or stop watching for unhandled exceptions.
        /// </summary>
        /// <param name="watch">
        /// If <c>true</c>, watch for unhandled exceptions; otherwise, stop watching for them.
        /// </param>
        private void WatchForUnhandledExceptions(bool watch)
        {
            if (watch)
            {
                UnhandledEventHandlerProxy.Initialize(this, KaluzaApplicationDispatcherUnhandledException,
                    CurrentDomainUnhandledException);
            }
            else
            {
                // Stopping the handlers here keeps the rethrown fatal exception from re-entering
                // ReportException.
                UnhandledEventHandlerProxy.Terminate();
            }
        }

        /// <summary>
        /// Gets the application's required compute engine acceleration.
        /// </summary>
        private ComputeEngineAccelerationHint AccelerationHint
        {
            get
            {
                // Priority order: acquisition mode and the host switch both force host computing;
                // without the CUDA switch the engine chooses automatically.
                if (ApplicationState.CurrentState.IsAcquisition)
                    return ComputeEngineAccelerationHint.Host;

                if (Parameters.Host)
                    return ComputeEngineAccelerationHint.Host;

                if (!Parameters.Cuda)
                    return ComputeEngineAccelerationHint.Auto;

                return ComputeEngineAccelerationHint.CudaThenHost;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer does nothing useful, so suppressing it loses nothing.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by this instance and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// If <c>true</c>, release both managed and unmanaged resources; otherwise, release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Everything released below is managed, so nothing happens when called from the
            // finalizer.
            if (!disposing) { return; }

            // Stop watching for unhandled errors.
            WatchForUnhandledExceptions(false);

            // Shutdown the mainframe if any
            if (_Mainframe != null)
            {
                _Mainframe.Dispose();
                _Mainframe = null;
            }

            // Detach from the current application state.
            ApplicationState.CurrentState.UnhookComputeEngine();

            KaluzaComputeEngine.Close();
        }

        #endregion
    }
}
