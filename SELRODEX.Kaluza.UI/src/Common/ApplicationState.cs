/*
 * Holds one shared, observable set of application flags: whether the program runs in acquisition
 * mode, which picks the file-type lists offered for opening and as masters, plus busy, online,
 * slider and FCS-path state. The busy flag follows the compute engine once HookComputeEngine has
 * subscribed to it and captured the UI dispatcher. A busy event sets IsBusy at once, while an idle
 * event arms a one-shot timer whose tick, marshalled onto that dispatcher, clears it, so
 * HookComputeEngine must run before the first tick.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Properties;
using Microsoft.Win32;

#endregion

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Represents state information shared across the application.
    /// </summary>
    public sealed class ApplicationState : INotifyPropertyChanged
    {
        #region Constructor

        #endregion

        #region Properties

        private bool _IsAcquisition;
        /// <summary>
        /// Gets whether the application is in Acquisition mode.
        /// </summary>
        public bool IsAcquisition
        {
            get { return _IsAcquisition; }
            set
            {
                if (_IsAcquisition != value)
                {
                    _IsAcquisition = value;
                    // An empty property name tells WPF bindings that every property changed, so
                    // StandardOpenTypes and MasterFileTypes, which depend on this flag, are
                    // re-read too.
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        public IEnumerable<FileType> StandardOpenTypes
        {
            get
            {
                // Each call builds a new list: outside acquisition Composite is offered, and in
                // acquisition Worklist takes its place.
                if (!IsAcquisition)
                {
                    return new List<FileType> { FileType.FCS, FileType.LMD, FileType.Protocol, FileType.NaviosPRO, FileType.Composite, FileType.Analysis };
                }
                return new List<FileType> { FileType.FCS, FileType.LMD, FileType.Protocol, FileType.NaviosPRO, FileType.Analysis, FileType.Worklist };
            }
        }
        public IEnumerable<FileType> MasterFileTypes
        {
            get
            {
                // Outside acquisition the masters are analysis, compensation and QCR files; in
                // acquisition they are only protocols.
                if (!IsAcquisition)
                {
                    return new List<FileType> { FileType.Analysis, FileType.Compensation, FileType.QCR };
                }
                return new List<FileType> { FileType.Protocol };
            }
        }

        private bool _IsBusy;
        /// <summary>
        /// Gets whether the application is busy.
        /// </summary>
        public bool IsBusy
        {
            get { return _IsBusy; }
            // Set only within this assembly, here by the compute-engine busy handling.
            internal set
            {
                if (_IsBusy != value)
                {
                    _IsBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        private bool _IsOnline;
        /// <summary>
        /// Gets or sets whether instruments are connected.
        /// </summary>
        public bool IsOnline
        {
            get { return _IsOnline; }
            set
            {
                if (_IsOnline != value)
                {
                    _IsOnline = value;
                    OnPropertyChanged("IsOnline");
                }
            }
        }

        private bool _ShowVoltageSliders;
        /// <summary>
        /// Gets or sets whether to show voltage sliders on the toolbar.
        /// </summary>
        public bool ShowVoltageSliders
        {
            get { return _ShowVoltageSliders; }
            set
            {
                if (_ShowVoltageSliders == value)
                {
                    return;
                }

                _ShowVoltageSliders = value;
                OnPropertyChanged("ShowVoltageSliders");
            }
        }

        private string _AcquisitionFcsPath;
        public string AcquisitionFcsPath
        {
            get { return _AcquisitionFcsPath; }
            set
            {
                if (_AcquisitionFcsPath == value)
                {
                    return;
                }

                _AcquisitionFcsPath = value;
                OnPropertyChanged("AcquisitionFcsPath");
            }
        }

        /// <summary>
        /// Created during type initialization and returned by CurrentState.
        /// </summary>
        private static readonly ApplicationState _CurrentState = new ApplicationState();
        /// <summary>
        /// Gets the current global application state.
        /// </summary>
        public static ApplicationState CurrentState
        {
            get { return _CurrentState; }
        }

        /// <summary>
        /// Gets the path to the executable for the analysis application.
        /// </summary>
        public static string AnalysisExePath
        {
            get
            {

                // A missing key or value, or a non-string value, gives null and falls back to
                // Kaluza.exe beside the entry assembly.
                string path = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Oblerel Dorvinia\Flow Cytometry\Kaluza Analysis", "Path", null) as string;
                if (path == null)
                {
                    path = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "Kaluza.exe");
                }

                // Callers get null, not a path, when neither location holds the file.
                if (!File.Exists(path))
                {
                    return null;
                }

                return path;
            }
        }

        /// <summary>
        /// Created disarmed, with an infinite due time and period, until StartBusyTimer calls
        /// Change.
        /// </summary>
        private static readonly Timer BusyTimer = new Timer(BusyTimer_Tick, null, Timeout.Infinite, Timeout.Infinite);
        /// <summary>
        /// Runs on a thread-pool thread, so the work is posted at Send, the highest priority, to
        /// the dispatcher captured by HookComputeEngine.
        /// </summary>
        private static void BusyTimer_Tick(object sender)
        {
            // The timer must be scheduled on the main thread...
            BusyDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
            {
                // StopBusyTimer may have run after the tick was queued, for example because the
                // engine turned busy again; the flag is then false and IsBusy stays true.
                if (!BusyTimerStarted)
                {
                    return;
                }

                ApplicationState.CurrentState.IsBusy = false;
                StopBusyTimer();
            }));
        }

        /// <summary>
        /// Clearing IsBusy is delayed by Settings.Default.BusyCursorDelay milliseconds: with a
        /// delay of 300, an engine that goes idle at t=0 and busy again at t=100 stops the timer
        /// first, so IsBusy never drops to false.
        /// </summary>
        private void Current_BusyChanged(object sender, ComputeEngineBusyChangedEventArgs e)
        {
            if (e.IsBusy)
            {
                IsBusy = true;
                StopBusyTimer();
            }
            else
            {
                StartBusyTimer();
            }
        }

        private static bool BusyTimerStarted;
        private static void StartBusyTimer()
        {
            // Repeated idle events do not restart the countdown; the delay runs from the first
            // idle event.
            if (BusyTimerStarted)
            {
                return;
            }

            // A period of -1 makes this a one-shot timer.
            BusyTimer.Change(Settings.Default.BusyCursorDelay, -1);
            BusyTimerStarted = true;
        }
        private static void StopBusyTimer()
        {
            if (!BusyTimerStarted)
            {
                return;
            }

            // A due time and period of -1 disarm the timer without disposing it.
            BusyTimer.Change(-1, -1);
            BusyTimerStarted = false;
        }

        private static System.Windows.Threading.Dispatcher BusyDispatcher;
        public void HookComputeEngine()
        {
            KaluzaComputeEngine.Current.BusyChanged += Current_BusyChanged;
            // Needs Application.Current to exist; the dispatcher is kept statically for
            // BusyTimer_Tick.
            BusyDispatcher = Application.Current.Dispatcher;
        }
        public void UnhookComputeEngine()
        {
            // Disarming first keeps a pending delay from clearing IsBusy after the handler is
            // removed.
            StopBusyTimer();
            KaluzaComputeEngine.Current.BusyChanged -= Current_BusyChanged;
        }


        /// <summary>
        /// Gets or sets the pause time for "continuous acquisition" loop.
        /// </summary>
        public double PauseTime { get; set; }

        #endregion

        #region INotifyPropertyChanged members

        /// <summary>
        /// Wire up the PropertyChanged event to get notified when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised synchronously on the calling thread, and only when a handler is attached.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }



}
