using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Output;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Represents a <see cref="BatchRecoverableKaluzaException"/> that occurs during a CSV export.
    /// </summary>
    [Serializable]
    public class CsvBatchRecoverableKaluzaException : BatchRecoverableKaluzaException
    {
        /// <summary>
        /// The <see cref="StatisticsAccumulator"/> instances for recovery.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, StatisticsAccumulator> RetryState = new Dictionary<string, StatisticsAccumulator>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvBatchRecoverableKaluzaException"/> class.
        /// </summary>
        /// <param name="message">A describing what went wrong.</param>
        /// <param name="accumulator">The accumulator to be recovered</param>
        /// <param name="path">The path of the CSV file</param>
        public CsvBatchRecoverableKaluzaException(KaluzaMessage message, StatisticsAccumulator accumulator, string path) : base(message)
        {
            // The path is the dictionary key and the accumulator the value, so both must be
            // present before the single retry entry is added.
            if (accumulator == null)
            {
                throw new ArgumentNullException("accumulator");
            }

            // An empty path is refused as well as a null one, because it could never be written to
            // on retry.
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            // This instance starts with exactly one pending write, keyed by the target CSV path.
            this.RetryState.Add(path, accumulator);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvBatchRecoverableKaluzaException"/> class.
        /// </summary>
        /// <param name="messages">A collection of messages describing what went wrong.</param>
        /// <param name="retryState">The accumulators to be recovered.</param>
        public CsvBatchRecoverableKaluzaException(IEnumerable<KaluzaMessage> messages, Dictionary<string, StatisticsAccumulator> retryState) : base(messages)
        {
            // A null map is refused so that Recover can always enumerate its retry state.
            if (retryState == null)
            {
                throw new ArgumentNullException("retryState");
            }

            // The caller's dictionary is kept as given, so it holds every export that failed again
            // in the previous Recover pass.
            this.RetryState = retryState;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvBatchRecoverableKaluzaException"/> class.
        /// </summary>
        public CsvBatchRecoverableKaluzaException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvBatchRecoverableKaluzaException"/> class.
        /// </summary>
        /// <param name="message">The message describing the objective's failure.</param>
        public CsvBatchRecoverableKaluzaException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvBatchRecoverableKaluzaException"/> class.
        /// </summary>
        /// <param name="message">The message describing the objective's failure.</param>
        /// <param name="inner">The inner exception causing the failure</param>
        public CsvBatchRecoverableKaluzaException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvBatchRecoverableKaluzaException"/> class from a serialized state.
        /// </summary>
        /// <param name="info">A base SerializationInfo class to deserialize into.</param>
        /// <param name="context">A SerializationContext describing the state to deserialize from.</param>
        protected CsvBatchRecoverableKaluzaException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Attempts to retry the objective.
        /// </summary>
        public override void Recover()
        {
            // The fixed-column user setting is read once per recovery, so every retried file in
            // this pass uses the same header mode.
            bool useEmbeddedColumnHeaders = !Properties.Settings.Default.User_Options_UseFixedColumnExport;
            // Failures are gathered into a fresh map rather than the current one, because the
            // current map is being enumerated and cannot be changed during the loop.
            var newRetryState = new Dictionary<string, StatisticsAccumulator>();
            var messages = new List<KaluzaMessage>();

            // Each pending export is retried on its own, so one failure does not stop the
            // remaining files from being attempted.
            foreach (KeyValuePair<string, StatisticsAccumulator> tuple in this.RetryState)
            {
                try
                {
                    // The key is the CSV path and the value the accumulator whose statistics are
                    // written to it.
                    tuple.Value.Write(tuple.Key, useEmbeddedColumnHeaders);
                }
                catch (CsvBatchRecoverableKaluzaException exception)
                {
                    // The failed entry is kept under the same path, so a later Recover retries the
                    // same file.
                    newRetryState.Add(tuple.Key, tuple.Value);
                    messages.AddRange(exception.Messages);
                }
            }

            // When every write succeeds, Recover returns normally and the error is treated as
            // resolved.
            if (newRetryState.Count > 0)
            {
                // All repeated failures come back together as one new exception, with their
                // messages merged, so the user can retry them as a batch again.
                throw new CsvBatchRecoverableKaluzaException(messages, newRetryState);
            }
        }
    }
}
