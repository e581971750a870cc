using System;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Provides event args for handling <see cref="IModel.LowMemoryResources" /> events.
    /// </summary>
    public class LowMemoryResourcesEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="LowMemoryResourcesEventArgs" />
        /// class.
        /// </summary>
        public LowMemoryResourcesEventArgs()
        {}

        /// <summary>
        /// Gets and sets a value indicating whether the low memory situation
        /// has been handled and the model should retry the failed operation
        /// that triggered the low memory situation.
        /// </summary>
        public bool Retry { get; set; }
    }
}
