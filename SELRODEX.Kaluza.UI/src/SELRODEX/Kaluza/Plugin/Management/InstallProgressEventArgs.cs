using System;

namespace SELRODEX.Kaluza.Plugin.Management
{
    public class InstallProgressEventArgs:EventArgs
    {
        /// <summary>
        /// Argument order is events first, then progress, the reverse of how the dialog reads them.
        /// </summary>
        public InstallProgressEventArgs(long totalEvents,long totalProgress)
        {
            this.TotalEvents = totalEvents;
            this.TotalProgress = totalProgress;
        }

        /// <summary>
        /// Gets install progress message.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets total events.
        /// </summary>
        public long TotalEvents { get; private set; }

        /// <summary>
        /// Gets the progress of current event size.
        /// </summary>
        public long TotalProgress { get; private set; }

        /// <summary>
        /// Gets ot sets the value indicating whether cancel installation process.
        /// </summary>
        public bool IsCanceled { get; set; }


        public double ProgressValue
        {
            get
            {
                // Percentage complete, e.g. 250 of 1000 gives 25.0; a TotalEvents of 0 gives NaN
                // or infinity, not an exception.
                return 100.00 * this.TotalProgress / this.TotalEvents;
            }
        }
    }
}
