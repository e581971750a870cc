/*
 * Progress-dialog step that runs a load callback and turns the compute engine's progress
 * notifications into dialog updates. The constructor subscribes to the notifier, and DoWork
 * invokes the callback and then reports completion. Each Progress notification builds the
 * percentage text and a data-set counter, plus segment widths once for multi-entry loads. Cancel
 * only sets a flag, which the next cancellable notification passes back to the engine. Dispose
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    public class LoadProgressDialogConstituent : ProgressConstituent
    {
        private Action _onLoaded;
        private ComputeEngineNotifier _notifier;
        private NumberFormatInfo _numberFormat;
        private bool _initialProgress;
        private bool _isCanceled;

        public LoadProgressDialogConstituent(bool allowsCancel, ComputeEngineNotifier notifier, Action onLoaded)
            : base(allowsCancel)
        {
            this._onLoaded = onLoaded;
            this._notifier = notifier;
            this._notifier.Progress += this.NotifierProgress;
            // The culture is recreated by name so its format can be changed. NumberDecimalDigits
            // of 0 makes "N" print whole percentages, so 42.7 shows as "43".
            this._numberFormat = new CultureInfo(CultureInfo.CurrentCulture.Name).NumberFormat;
            this._numberFormat.NumberDecimalDigits = 0;
        }

        public override void DoWork()
        {
            // The callback runs synchronously, and OnComplete is reported only if it returns
            // without throwing.
            this._onLoaded();
            this.OnComplete();
        }

        public override void Cancel()
        {
            this._isCanceled = true;
        }

        private void NotifierProgress(object sender, ComputeEngineNotifierProgressEventArgs e)
        {
            switch (e.NotificationType)
            {
                case ComputeEngineNotifierProgressNotificationType.Progress:
                    ProgressDialogEventArgs args = new ProgressDialogEventArgs { ProgressMinimum = 0d, ProgressMaximum = 100d };

                    // Segment widths are sent only with the first Progress notification of a
                    // multi-entry load, one width per data set's event count; single-entry loads
                    // never get segments.
                    if (!this._initialProgress && e.NumberEntriesToLoad > 1)
                    {
                        List<long> segmentWidths = new List<long>();
                        for (int i = 0; i < e.DataSetEventsPerEntry.Count; i++)
                        {
                            segmentWidths.Add((long)e.DataSetEventsPerEntry[i]);
                        }

                        args.SegmentWidths = segmentWidths;
                        this._initialProgress = true;
                    }

                    // Percentage of all events: 250 of 1000 gives 25. With a TotalEvents of zero
                    // this double division yields NaN or infinity instead of throwing.
                    args.ProgressValue = (double)e.TotalProgress / (double)e.TotalEvents * 100d;
                    args.RightText = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Main_LoadingProgress_Progress, args.ProgressValue.ToString("N", this._numberFormat));
                    // A single entry shows the protocol label; otherwise the composite text is
                    // formatted with the loaded and total entry counts.
                    args.LeftText = e.NumberEntriesToLoad == 1
                        ? Properties.Resources.Main_LoadingProgress_DataSetProgress_Protocol
                        : string.Format(CultureInfo.CurrentCulture, Properties.Resources.Main_LoadingProgress_DataSetProgress_Composite, e.NumberEntriesToLoadProgress, e.NumberEntriesToLoad);

                    this.OnProgressUpdate(args);
                    break;
                case ComputeEngineNotifierProgressNotificationType.Starting:
                    break;
                case ComputeEngineNotifierProgressNotificationType.Finished:
                    break;
            }

            // Cancellation reaches the engine only through notifications that allow it, including
            // Starting and Finished ones, so a Cancel call takes effect at the next such
            // notification.
            if (e.CanCancel)
            {
                e.IsCanceled = this._isCanceled;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._notifier != null)
                {
                    // Unsubscribing drops the notifier's reference to this object through the
                    // handler.
                    this._notifier.Progress -= this.NotifierProgress;
                    this._notifier = null;
                }

                this._onLoaded = null;
                this._numberFormat = null;
            }

            base.Dispose(disposing);
        }
    }
}
