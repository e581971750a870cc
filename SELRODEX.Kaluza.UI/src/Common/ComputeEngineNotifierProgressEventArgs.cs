using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Provides information about the current state of a calculation step
    /// </summary>
    public class ComputeEngineNotifierProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The event args are created per notification; only IsCanceled is writable afterwards, so
        /// a handler can set it to ask the calculation to stop when CanCancel is true.
        /// </summary>
        public ComputeEngineNotifierProgressEventArgs(ComputeEngineNotifierProgressNotificationType type, int numberEntriesToLoadProgress, IList<int> dataSetEventsPerEntry, int dataSetEvents, int dataSetProgress, int totalEvents, int totalProgress, bool canCancel)
        {
            this.NotificationType = type;
            this.NumberEntriesToLoadProgress = numberEntriesToLoadProgress;
            // The list is stored as given, not copied, and NumberEntriesToLoad reads its Count, so
            // passing null makes that property throw.
            this.DataSetEventsPerEntry = dataSetEventsPerEntry;
            this.DataSetEvents = dataSetEvents;
            // DataSetProgress and TotalProgress are percentages, e.g. 250 of 1000 events done
            // gives 25, while DataSetEvents and TotalEvents are absolute event counts.
            this.DataSetProgress = dataSetProgress;
            this.TotalEvents = totalEvents;
            this.TotalProgress = totalProgress;
            this.CanCancel = canCancel;
        }

        /// <summary>
        /// Type of the message
        /// </summary>
        public ComputeEngineNotifierProgressNotificationType NotificationType { get; private set; }

        /// <summary>
        /// Number of entries of the data set to load
        /// </summary>
        public int NumberEntriesToLoad { get { return this.DataSetEventsPerEntry.Count; } }

        /// <summary>
        /// Number of entries the data set got loaded so far
        /// </summary>
        public int NumberEntriesToLoadProgress { get; private set; }

        /// <summary>
        /// Number of events per entry
        /// </summary>
        public IList<int> DataSetEventsPerEntry { get; private set; }

        /// <summary>
        /// Amount of events in the current data set
        /// </summary>
        public int DataSetEvents { get; private set; }

        /// <summary>
        /// How many percent of the events the current data set got calculated
        /// </summary>
        public int DataSetProgress { get; private set; }

        /// <summary>
        /// Total amount of events for the calculation
        /// </summary>
        public int TotalEvents { get; private set; }

        /// <summary>
        /// How many percent of the events the total calculation is progressed
        /// </summary>
        public int TotalProgress { get; private set; }

        /// <summary>
        /// Whether the step can get canceled
        /// </summary>
        public bool CanCancel { get; private set; }

        /// <summary>
        /// Whether the step got canceled
        /// </summary>
        public bool IsCanceled { get; set; }
    }
}
