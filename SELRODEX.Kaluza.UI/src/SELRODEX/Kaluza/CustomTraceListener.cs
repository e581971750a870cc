namespace SELRODEX.Kaluza
{
    using System;
    using System.Diagnostics;
    using System.Text;

    /// <summary>
    /// A TraceListener that support <see cref="DataBindingTracer" />.
    /// </summary>
    public class CustomTraceListener : DefaultTraceListener
    {
        /// <summary>
        /// Collects Write fragments until WriteLine completes the message.
        /// </summary>
        private StringBuilder StringBuilder = new StringBuilder();

        /// <summary>
        /// Defines a custom handels used to output to the called method the <see cref="TraceListener.Write(System.String)"/> method is invoked with.
        /// </summary>
        public Action<string> OnCaught { get; set; }

        /// <summary>
        /// Writes the specified message to this instances.
        /// </summary>
        /// <param name="message">The message.</param>
        public override void Write(string message)
        {
            // The lock is static, so all instances share it, and their buffers are guarded
            // together.
            lock (oLock)
            {
                StringBuilder.Append(message);
            }
        }

        /// <summary>
        /// Overrides the base method.
        /// </summary>
        /// <param name="message">The message.</param>
        public override void WriteLine(string message)
        {
            string builderString;

            lock (oLock)
            {
                StringBuilder.Append(message);
                builderString = StringBuilder.ToString();
                StringBuilder.Length = 0;

                // OnCaught runs inside the lock and is skipped when not set; a slow
                // callback blocks other writers.
                OnCaught?.Invoke(builderString);
            }
        }

        private static object oLock = new object();
    }
}
