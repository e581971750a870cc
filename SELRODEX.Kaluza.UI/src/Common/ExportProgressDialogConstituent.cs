/*
 * Turns progress events raised by the data export and the animation export into progress dialog
 * updates. The constructor subscribes to both static Progress events, DoWork runs the export
 * action and then calls OnComplete, and Dispose removes the subscriptions. Cancel only sets a
 * flag, which each later progress event copies into its arguments so that the code raising the
 * event can read it.
 */
using System;
using SELRODEX.Kaluza.UI.Common.Utilities;
using SELRODEX.Kaluza.UI.Sheet.Output;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Constituent of the progress dialog that implement the exportation progress change event.
    /// </summary>
    internal class ExportProgressDialogConstituent : ProgressConstituent
    {
        private Action OnExport;
        private bool IsCanceled;

        public ExportProgressDialogConstituent(Action onExport)
            : base(true)
        {
            this.OnExport = onExport;
            // Both events are static, so they hold a reference to this instance until Dispose
            // removes the handlers.
            ExportDataUtilities.Progress += ExportProgress;
            SheetItemImageUtilities.Progress += ExportGifProgress;
        }

        public override void DoWork()
        {
            this.OnExport.Invoke();
            // If the export action throws, OnComplete is not reached.
            OnComplete();
        }

        public override void Cancel()
        {
            // Nothing is stopped here; the flag only takes effect when the next progress event
            // arrives.
            IsCanceled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing OnExport makes the unsubscribe run once even if Dispose is called
                // again.
                if (OnExport != null)
                {
                    OnExport = null;
                    ExportDataUtilities.Progress -= ExportProgress;
                    SheetItemImageUtilities.Progress -= ExportGifProgress;
                }
            }
            base.Dispose(disposing);
        }

        private void ExportProgress(object sender, ExportProgressEventArgs e)
        {
            var args = new ProgressDialogEventArgs()
            {
                ProgressMinimum = 0,
                ProgressMaximum = 100,
                ProgressValue = e.ProgressValue,
                LeftText = Properties.Resources.Common_ExportEventData,
                RightText = e.ProgressText
            };
            // The dialog is updated before the cancel flag is copied, so the step that carries the
            // cancellation is still shown.
            OnProgressUpdate(args);
            if (IsCanceled)
            {
                // The event arguments are the only path by which cancellation reaches the code
                // that raised the event.
                e.IsCanceled = true;
            }
        }

        private void ExportGifProgress(object sender, ExportProgressEventArgs e)
        {
            var args = new ProgressDialogEventArgs()
            {
                ProgressMinimum = 0,
                ProgressMaximum = 100,
                ProgressValue = e.ProgressValue,
                LeftText = Properties.Resources.Common_ExportAnimation,
                RightText = e.ProgressText
            };
            OnProgressUpdate(args);
            if (IsCanceled)
            {
                e.IsCanceled = true;
            }
        }
    }

    /// <summary>
    /// Event arguements used when the export data progress is changed.
    /// </summary>
    public class ExportProgressEventArgs : EventArgs
    {
        public ExportProgressEventArgs(int totalEvents, int totalProgress)
        {
            TotalEvents = totalEvents;
            TotalProgress = totalProgress;
        }

        /// <summary>
        /// Total events to export.
        /// </summary>
        public int TotalEvents { get; private set;}

        /// <summary>
        /// Total progress exported.
        /// </summary>
        public int TotalProgress { get; private set; }

        /// <summary>
        /// true if need to abort the exportation.
        /// </summary>
        public bool IsCanceled { get; set;}

        /// <summary>
        /// Progress value.
        /// </summary>
        public double ProgressValue { get { return 100d * this.TotalProgress / this.TotalEvents; } }

        /// <summary>
        /// ProgressValue is 100 times TotalProgress over TotalEvents, so 50 of 200 gives 25; with
        /// N0 formatting a value of 25.6 is shown as "26".
        /// </summary>
        public string ProgressText { get { return String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Common_Progress, this.ProgressValue.ToString("N0", System.Globalization.CultureInfo.CurrentCulture)); } }
    }
}
