namespace SELRODEX.Kaluza
{
    using System;
    using System.Security.Permissions;
    using System.Diagnostics;

    /// <summary>
    /// The data binding tracer provides means to start and stop capture of 
    /// <see cref="System.Windows.Data.Binding"/> errors. 
    /// </summary>
    public static class DataBindingTracer
    {
        /// <summary>
        /// Created lazily by DataBindingListener and reset to null by CloseTrace, so a later
        /// SetTrace gets a fresh listener.
        /// </summary>
        private static CustomTraceListener _DataBindingListener = null;

        /// <summary>
        /// Gets the <see cref="CustomTraceListener"/> instance used to listen for binding errors.
        /// </summary>
        public static CustomTraceListener DataBindingListener
        {
            get
            {
                // Not synchronized; the first access from two threads at once could create two
                // listeners.
                if (_DataBindingListener == null)
                {
                    _DataBindingListener = new CustomTraceListener();
                    // This name must match the listener name used in the config file for the
                    // config entry to refer to it.
                    _DataBindingListener.Name = "DataBindingTracer";
                }
                return _DataBindingListener;
            }
        }

        /// <summary>
        /// Gets tracer's name.
        /// </summary>
        /// <remarks>
        /// This may be used to configure this tracer in the application config file, e.g. 'App.config'.
        /// </remarks>
        public static string TracerName
        {
            get
            {
                return DataBindingListener.Name;
            }
        }

        /// <summary>
        /// Begins tracing of data binding system <see cref="System.Windows.Data.Binding"/> errors.
        /// </summary>
        /// <param name="onCaught">Specifies the <see cref="System.Action"/> to be invoked when a trace error is detected.</param>
        /// <remarks>
        /// <para>Note that the <see cref="System.Diagnostics.TraceListener"/>'s method defined in this class
        /// may be invoked even if no exception is thrown when data binding fails. In other words, 
        /// the <see cref="System.Windows.Data.Binding"/> system's internal error processing removed the 
        /// exception while binding the target source.</para>
        /// <para>Also, this may be invoked multiple times even if only a single binding failed.
        /// This is a limitation of WPF 3.5. WPF 4.0 offers solutions to this type of issue. 
        /// <seealso cref="PresentationTraceSources"/>.</para>
        /// <para>Here is a configuration example for the configuration file that allows BindingSource tracing (App.config).</para>
        /// <code filename="app.config">
        /// &lt;configuration&gt;
        ///   &lt;system.diagnostics&gt;
        ///      &lt;sources&gt;
        ///        &lt;source name="System.Windows.Data.BindingExpression" switchValue="Warning"&gt;
        ///           &lt;listeners&gt;
        ///             &lt;add name="DataBindingTracer"/&gt;
        ///           &lt;/listeners&gt;
        ///         &lt;/source&gt;
        ///      &lt;/sources&gt;
        ///      &lt;sharedListeners&gt;
        ///        &lt;add name="DataBindingTracer" 
        ///          type="SELRODEX.Kaluza.CustomTraceListener, Kaluza.UI"/&gt;
        ///      &lt;/sharedListeners&gt;
        ///    &lt;/system.diagnostics&gt;
        ///  &lt;/configuration&gt;
        /// </code>
        /// </remarks>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public static void SetTrace(Action<string> onCaught)
        {
            // Defaults to errors only, with no extra trace output options.
            SetTrace(onCaught, SourceLevels.Error, TraceOptions.None);
        }

        /// <summary>
        /// Begins tracing of data binding system <see cref="System.Windows.Data.Binding"/> errors.
        /// </summary>
        /// <param name="onCaught">Specifies the <see cref="System.Action"/> to be invoked when a trace error is detected.</param>
        /// <param name="level">A value to set the <see cref="SourceSwitch"/> level.</param>
        /// <param name="options">A value to set the <see cref="TraceOptions"/>.</param>
        /// <remarks>
        /// <para>Note that the <see cref="System.Diagnostics.TraceListener"/>'s method defined in this class
        /// may be invoked even if no exception is thrown when data binding fails. In other words, 
        /// the <see cref="System.Windows.Data.Binding"/> system's internal error processing removed the 
        /// exception while binding the target source.</para>
        /// <para>Also, this may be invoked multiple times even if only a single binding failed.
        /// This is a limitation of WPF 3.5. WPF 4.0 offers solutions to this type of issue. 
        /// <seealso cref="PresentationTraceSources"/>.</para>
        /// <para>Here is a configuration example for the configuration file.</para>
        /// <code filename="app.config">
        /// &lt;configuration&gt;
        ///   &lt;system.diagnostics&gt;
        ///      &lt;sources&gt;
        ///        &lt;source name="System.Windows.Data.BindingExpression" switchValue="Warning"&gt;
        ///           &lt;listeners&gt;
        ///             &lt;add name="DataBindingTracer"/&gt;
        ///           &lt;/listeners&gt;
        ///         &lt;/source&gt;
        ///      &lt;/sources&gt;
        ///      &lt;sharedListeners&gt;
        ///        &lt;add name="DataBindingTracer" 
        ///          type="SELRODEX.Kaluza.CustomTraceListener, Kaluza.UI"/&gt;
        ///      &lt;/sharedListeners&gt;
        ///    &lt;/system.diagnostics&gt;
        ///  &lt;/configuration&gt;
        /// </code>
        /// </remarks>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public static void SetTrace(Action<string> onCaught, SourceLevels level, TraceOptions options)
        {
            // Refresh rereads the trace settings from the config file, so the level set next has
            // to come after it or it would be overwritten.
            PresentationTraceSources.Refresh();
            
            // Refresh is retrieving the DataBindingSource 'Switch' from the config file.
            System.Diagnostics.PresentationTraceSources.DataBindingSource.Switch.Level = level;
            // Options and callback are replaced on each call, so only the most recent onCaught
            // receives messages.
            DataBindingListener.TraceOutputOptions = options;
            DataBindingListener.OnCaught = onCaught;

            // The check keeps repeated SetTrace calls from adding the same listener twice, which
            // would report each message twice.
            if (!PresentationTraceSources.DataBindingSource.Listeners.Contains(DataBindingListener))
            {
                System.Diagnostics.PresentationTraceSources.DataBindingSource.Listeners.Add(DataBindingListener);
            }
        }

        /// <summary>
        /// Ends tracing previously started with <see cref="SetTrace(Action&lt;string&gt;, SourceLevels, TraceOptions)" />method.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public static void CloseTrace()
        {
            // Tests the field, not the property, so calling CloseTrace without a prior SetTrace
            // does not create a listener just to close it.
            if (_DataBindingListener != null)
            {
                DataBindingListener.Flush();
                DataBindingListener.Close();
                PresentationTraceSources.DataBindingSource.Listeners.Remove(DataBindingListener);
                // Clearing the field means the next DataBindingListener access builds a new
                // instance.
                _DataBindingListener = null;
            }
        }
    }
}
