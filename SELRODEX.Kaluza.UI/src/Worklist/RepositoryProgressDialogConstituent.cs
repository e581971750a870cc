/*
 * Turns progress events from a RepositorySession into updates for a progress dialog while
 * repository files are opened or saved. The constructor subscribes to the session's Progress
 * event, and Dispose unsubscribes and drops the session and callback. Each event either completes
 * the dialog once all bytes are processed or sends a percentage, an optional set of per-file
 * segment widths and a caption chosen by whether the session is loading or saving. DoWork only
 * runs the supplied callback, and Cancel does nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Worklist
{
    public class RepositoryProgressDialogConstituent : ProgressConstituent
    {
        private Action OnLoaded;
        private RepositorySession Session;
        private NumberFormatInfo NFI;

        /// <summary>
        /// Set after the segment widths have been sent once, so later updates do not send them
        /// again.
        /// </summary>
        private bool InitialProgress;

        public RepositoryProgressDialogConstituent(RepositorySession session, Action onLoaded)
            : base(false)
        {
            OnLoaded = onLoaded;
            Session = session;
            Session.Progress += SessionProgress;

            // A culture built from its name has a writable NumberFormat, and zero decimal digits
            // makes "N" print whole percentages with group separators, e.g. 42.7 as "43".
            NFI = new CultureInfo(CultureInfo.CurrentCulture.Name).NumberFormat;
            NFI.NumberDecimalDigits = 0;

        }

        public override void DoWork()
        {
            OnLoaded();
        }

        public override void Cancel()
        {
        }

        /// <summary>
        /// When TotalBytes is zero, this branch is taken for any non-negative count, so the
        /// division further down never sees a zero total.
        /// </summary>
        private void SessionProgress(object sender, RepositorySessionProgressEventArgs e)
        {
            if (Session.TotalBytes <= e.BytesProcessed)
            {
                OnComplete();
                return;
            }

            MouseUtilities.BeginLongOperation();
            ProgressDialogEventArgs args = new ProgressDialogEventArgs();
            args.ProgressMinimum = 0;
            args.ProgressMaximum = 100;
            // Segments are sent only with the first update of a multi-file session, one per handle
            // and sized by its Length.
            if (!InitialProgress &&
                Session.TotalHandles > 1)
            {
                List<long> segments = new List<long>();
                foreach (RepositoryHandle handle in Session.Handles)
                {
                    segments.Add(handle.Length);
                }

                args.SegmentWidths = segments;
                InitialProgress = true;
            }

            // With 2000 total bytes and 500 processed this gives 25.0, shown as "25".
            args.ProgressValue = (100.0 * (double)e.BytesProcessed / (double)Session.TotalBytes);
            args.RightText = String.Format(
                CultureInfo.CurrentCulture,
                Kaluza.UI.Properties.Resources.Common_Progress,
                args.ProgressValue.ToString("N", NFI));

            // When the session is neither loading nor saving, no left caption is set.
            if (Session.IsLoading)
            {
                if (Session.TotalHandles == 1)
                {
                    args.LeftText = String.Format(
                        CultureInfo.CurrentCulture,
                        Kaluza.UI.Properties.Resources.Worklist_OpenProgress_One,
                        Path.GetFileName(Session.Handles.ElementAt(0).File));
                    // Trimming from the left keeps the end of a long file name visible.
                    args.Trim = ProgressDialogTrim.Left;
                }
                else
                {
                    // HandlesProcessed counts finished files, so adding 1 gives the file now in
                    // progress; with none finished out of 3 the arguments are 1 and 3.
                    args.LeftText = String.Format(
                        CultureInfo.CurrentCulture,
                        Kaluza.UI.Properties.Resources.Worklist_OpenProgress_Many,
                        e.HandlesProcessed + 1,
                        Session.TotalHandles);
                }
            }
            else if (Session.IsSaving)
            {
                args.LeftText = String.Format(
                    CultureInfo.CurrentCulture,
                    Kaluza.UI.Properties.Resources.Worklist_SaveProgress,
                    Path.GetFileName(Session.Handles.ElementAt(0).File));
                args.Trim = ProgressDialogTrim.Left;
            }

            OnProgressUpdate(args);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null check lets Dispose run more than once; removing the handler stops the
                // session from calling back into a disposed constituent.
                if (Session != null)
                {
                    Session.Progress -= SessionProgress;
                    Session = null;
                }

                OnLoaded = null;
                NFI = null;
            }

            base.Dispose(disposing);
        }
    }
}
